// Stand-in for UnityEngine's services (Debug, Time, Input, Camera, Screen, Application, PlayerPrefs,
// attributes), written for this project so that the game's scripts run without Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string text) { Application.Log(type, text); }
        public static void Log(object message) { Write(LogType.Log, Convert.ToString(message)); }
        /// <summary>
        /// The context object is ignored here; Unity uses it to highlight that object in the editor
        /// when the message is selected.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, Convert.ToString(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, Convert.ToString(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception e) { Write(LogType.Exception, e.ToString()); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Convert.ToString(message)); }
    }

    /// <summary>Time advances with the frames that the runtime runs, not with the wall clock.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// No smoothing happens here, so this equals deltaTime; Unity's smoothDeltaTime is averaged
        /// over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;
        internal static void Advance(float frame)
        {
            unscaledDeltaTime = frame;
            deltaTime = frame * timeScale;
            unscaledTime += frame;
            time += deltaTime;
            frameCount++;
        }
        internal static void Reset() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, F1 = 282, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2
    }
    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
    }

    /// <summary>Input state: the start's commands set it, and it holds for one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _nextDown = new HashSet<KeyCode>(), _nextUp = new HashSet<KeyCode>();
        static readonly List<Touch> _touches = new List<Touch>();
        public static Vector3 mousePosition;

        public static void PressKey(KeyCode key) { _nextDown.Add(key); }
        public static void ReleaseKey(KeyCode key) { _nextUp.Add(key); }
        internal static void BeginFrame()
        {
            // A key pressed and released between two frames is down in the first and up in the next.
            var releaseLater = new HashSet<KeyCode>(_nextUp.Where(_nextDown.Contains));
            _down.Clear(); _up.Clear();
            foreach (KeyCode k in _nextDown) { _down.Add(k); _held.Add(k); }
            foreach (KeyCode k in _nextUp) if (!releaseLater.Contains(k)) { _up.Add(k); _held.Remove(k); }
            _nextDown.Clear(); _nextUp.Clear();
            _nextUp.UnionWith(releaseLater);
        }
        internal static void EndFrame() { }

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        /// <summary>
        /// Nothing in this stub adds to the touch list, so the count is always 0 and GetTouch
        /// always throws; Unity reports the device's real touches.
        /// </summary>
        public static int touchCount { get { return _touches.Count; } }
        public static Touch GetTouch(int index) { return _touches[index]; }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed numbers that code may overwrite; in Unity they are read-only and give
        /// the size of the current window or display.
        /// </summary>
        public static int width = 720;
        public static int height = 1280;
    }


    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>Set by the start; Unity reads it from the project's settings.</summary>
        public static string version = "1.0";
        public static int targetFrameRate = -1;
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Only player values come out of this stub, never an editor, iPhone or Android value, so
        /// isMobilePlatform is always false here.
        /// </summary>
        public static RuntimePlatform platform
        {
            get { return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; }
        }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android; } }
        /// <summary>
        /// This is always NotReachable here; Unity reports the device's actual connection.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
        public static bool isQuitting { get; private set; }
        /// <summary>Raised by Quit after every script's OnApplicationQuit: the start ends there.</summary>
        public static event Action quitting;

        internal static void Log(LogType type, string text)
        {
            // With a subscriber, the text goes only to it and the stack trace is empty; Unity
            // fills in the stack trace.
            if (logMessageReceived != null) logMessageReceived(text, "", type);
            else (type == LogType.Log ? Console.Out : Console.Error).WriteLine(text);
        }
        public static void Quit()
        {
            if (isQuitting) return;
            isQuitting = true;
            foreach (GameObject go in Runtime.Roots().ToArray())
                foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true)) Runtime.Send(b, "OnApplicationQuit");
            if (quitting != null) quitting();
        }
        /// <summary>
        /// This only logs the address; Unity opens it in the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
        internal static void ResetQuit() { isQuitting = false; }
    }

    /// <summary>PlayerPrefs kept in a JSON file: its path from PLAYERPREFS_PATH, by default PlayerPrefs.json in the working folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> _values;
        public static string FilePath { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ?? "PlayerPrefs.json"; } }
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return _values;
            }
        }
        static void Put(string key, object v) { Values[key] = JsonSerializer.SerializeToElement(v); }
        public static void SetInt(string key, int value) { Put(key, value); }
        public static void SetFloat(string key, float value) { Put(key, value); }
        public static void SetString(string key, string value) { Put(key, value); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement e; return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            JsonElement e; return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement e; return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
        /// <summary>
        /// Values reach the file only when Save is called; Unity also writes PlayerPrefs to disk
        /// when the application quits.
        /// </summary>
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
        /// <summary>Forgets the values read, so that the next call reads the file again.</summary>
        public static void Reload() { _values = null; }
    }


    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        public static Camera main
        {
            get
            {
                return Runtime.SceneObjects().Where(o => o.tag == "MainCamera" && o.activeInHierarchy)
                    .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        // Half the height of the view at a distance in front of the camera, in world units.
        float HalfHeight(float distance) { return orthographic ? orthographicSize : distance * Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2); }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float unitsPerPixel = 2f * HalfHeight(local.z) / Screen.height;
            return new Vector3(Screen.width / 2f + local.x / unitsPerPixel, Screen.height / 2f + local.y / unitsPerPixel, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            float unitsPerPixel = 2f * HalfHeight(screen.z) / Screen.height;
            var local = new Vector3((screen.x - Screen.width / 2f) * unitsPerPixel, (screen.y - Screen.height / 2f) * unitsPerPixel, screen.z);
            return transform.position + transform.rotation * local;
        }
        public Ray ScreenPointToRay(Vector3 screen)
        {
            if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(screen.x, screen.y, nearClipPlane)), transform.forward);
            Vector3 far = ScreenToWorldPoint(new Vector3(screen.x, screen.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        Vector3 _direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    public struct LayerMask
    {
        public int value;
        static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only these six names are known here, so any other layer name gives -1; Unity also knows
        /// the layers named in a project's settings.
        /// </summary>
        public static int NameToLayer(string layerName) { return Array.IndexOf(_names, layerName); }
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static float fogStartDistance, fogEndDistance = 300f;
    }

    /// <summary>Immediate-mode GUI: nothing is drawn, so no button is ever pressed.</summary>
    public static class GUI
    {
        public static bool Button(Rect position, string text) { return false; }
    }

    // Attributes that Unity's editor and serializer read.
    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type type) { m_Type0 = type; }
        public RequireComponent(Type type, Type type2) { m_Type0 = type; m_Type1 = type2; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; private set; }
    }
}
