// Stand-in for UnityEngine.SceneManagement and UnityEngine.Resources, written for this project. A scene is
// built by the code that the start registers for its index; Resources reads src/Assets/Resources, where a
// piece of art with no data file is a blank placeholder named after its path and a missing asset is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static readonly Dictionary<int, Action> _builders = new Dictionary<int, Action>();
        static Scene _active = new Scene { buildIndex = -1, name = "" };
        static int? _pending;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The start registers how each scene index is built.</summary>
        public static void Register(int index, Action build) { _builders[index] = build; }

        /// <summary>As in Unity, the scene changes at the end of the current frame.</summary>
        public static void LoadScene(int index)
        {
            if (!_builders.ContainsKey(index)) { Debug.LogError("Scene " + index + " couldn't be loaded because it has not been added to the build settings"); return; }
            if (_pending == null) Runtime.OnEndOfFrame += LoadPending;
            _pending = index;
        }
        /// <summary>
        /// The mode is ignored, so an Additive load still destroys the current scene and raises
        /// sceneLoaded with Single, unlike Unity, where Additive keeps the scenes already loaded.
        /// </summary>
        public static void LoadScene(int index, LoadSceneMode mode) { LoadScene(index); }

        static void LoadPending()
        {
            Runtime.OnEndOfFrame -= LoadPending;
            int index = _pending.Value;
            _pending = null;
            LoadNow(index);
        }
        /// <summary>Builds a scene at once (the first scene, or a pending load at the end of a frame).</summary>
        public static void LoadNow(int index)
        {
            Runtime.DestroyScene();
            // The name is built from the index, unlike Unity, where a scene's name comes from its
            // scene file.
            _active = new Scene { buildIndex = index, name = "Scene" + index };
            Runtime.LoadScene(_builders[index]);
            if (sceneLoaded != null) sceneLoaded(_active, LoadSceneMode.Single);
        }
        internal static void Reset() { _builders.Clear(); _pending = null; _active = new Scene { buildIndex = -1, name = "" }; }
    }
}

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Type[] _art = { typeof(Sprite), typeof(Texture), typeof(Texture2D), typeof(Material), typeof(Shader), typeof(AudioClip), typeof(Font), typeof(AnimationClip) };
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        /// <summary>The folder read: RESOURCES_PATH, else src/Assets/Resources above the working folder.</summary>
        public static string Root
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("RESOURCES_PATH");
                if (!string.IsNullOrEmpty(env)) return env;
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    string p = Path.Combine(dir.FullName, "src", "Assets", "Resources");
                    if (Directory.Exists(p)) return p;
                }
                return Path.Combine("src", "Assets", "Resources");
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            string key = path + "|" + type.FullName;
            Object cached;
            if (_cache.TryGetValue(key, out cached) && cached != null) return cached;
            Object asset = AssetFile.Load(Path.Combine(Root, path + ".json"), path, type);
            if (asset == null && _art.Contains(type)) asset = Placeholder(path, type);
            if (asset is GameObject && typeof(Component).IsAssignableFrom(type)) asset = ((GameObject)asset).GetComponent(type);
            if (asset != null && !type.IsInstanceOfType(asset)) asset = null;
            return _cache[key] = asset;
        }
        static Object Placeholder(string path, Type type)
        {
            Object o;
            if (type == typeof(Material)) o = new Material((Shader)null);
            else if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(1, 1);
            else o = (Object)Activator.CreateInstance(type);
            o.name = Path.GetFileName(path);
            return o;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(path.TrimEnd('/') + "/" + Path.GetFileNameWithoutExtension(f), type)).Where(o => o != null).ToArray();
        }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// The request is already done when it is returned, with the asset loaded at once, unlike
        /// Unity, where LoadAsync finishes over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { asset = Load(path, type), isDone = true }; }
        public static void UnloadAsset(Object asset)
        {
            foreach (var k in _cache.Where(p => ReferenceEquals(p.Value, asset)).Select(p => p.Key).ToArray()) _cache.Remove(k);
        }
        internal static void Reset() { _cache.Clear(); }
    }
}
