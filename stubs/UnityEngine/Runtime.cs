// The engine stand-in's own runtime, written for this project (Unity itself is not rebuilt): the list of
// live objects, the lifecycle messages in Unity's order, the frame loop, coroutines, Invoke, Destroy at
// the end of the frame, DontDestroyOnLoad and Instantiate. The start (play/) and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Runtime
    {
        class Routine { public MonoBehaviour Owner; public Stack<IEnumerator> Stack = new Stack<IEnumerator>(); public object Wait; public float WaitUntil; public Coroutine Handle; public IEnumerator Root; }
        class Timer { public MonoBehaviour Owner; public string Method; public float At; }
        class Lifecycle { public bool Awoken, Started, Enabled; }

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly HashSet<GameObject> _kept = new HashSet<GameObject>();
        static readonly Dictionary<Component, Lifecycle> _states = new Dictionary<Component, Lifecycle>();
        static readonly List<Routine> _routines = new List<Routine>();
        static readonly List<Timer> _timers = new List<Timer>();
        static readonly List<KeyValuePair<Object, float>> _pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        public const float FrameTime = 1f / 60f;

        /// <summary>Called at the end of every frame, after Destroy took effect (scene loads).</summary>
        public static event Action OnEndOfFrame;

        internal static void Register(GameObject go) { _objects.Add(go); }
        internal static IEnumerable<GameObject> SceneObjects() { return _objects.Where(o => !o.destroyed && !o.isAsset).ToArray(); }
        public static IEnumerable<GameObject> Roots() { return SceneObjects().Where(o => o.transform.parent == null); }

        static Lifecycle State(Component c)
        {
            Lifecycle s;
            if (!_states.TryGetValue(c, out s)) _states[c] = s = new Lifecycle();
            return s;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (_methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return _methods[key] = m;
        }

        /// <summary>Calls a message method (Awake, Update, OnMouseDown ...) if the script has one.</summary>
        public static bool Send(Component c, string method, object arg = null)
        {
            MethodInfo m = FindMethod(c.GetType(), method);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)result);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        static void Wake(Component c)
        {
            if (_loading || c.destroyed || !c.gameObject.activeInHierarchy) return;
            Lifecycle s = State(c);
            if (!s.Awoken) { s.Awoken = true; if (c is MonoBehaviour) Send(c, "Awake"); }
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (c is Behaviour && ((Behaviour)c).enabled && !s.Enabled) { s.Enabled = true; Send(c, "OnEnable"); }
        }
        static void Sleep(Component c)
        {
            Lifecycle s = State(c);
            if (s.Enabled) { s.Enabled = false; Send(c, "OnDisable"); }
            // Sleep also runs when only the script is disabled, so here disabling a script stops
            // its coroutines, unlike Unity, where coroutines keep running when a script is
            // disabled and stop only when its GameObject is deactivated or the script is
            // destroyed.
            if (c is MonoBehaviour) { StopAllCoroutines((MonoBehaviour)c); }
        }
        static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
                foreach (GameObject d in Hierarchy(child.gameObject)) yield return d;
        }

        static bool _loading;
        internal static void Added(Component c) { if (!c.gameObject.isAsset) Wake(c); }

        /// <summary>
        /// Builds a scene as Unity loads one: every object exists, and the editor's unset references have
        /// their placeholders, before the first Awake; then Awake and OnEnable run object by object.
        /// </summary>
        public static void LoadScene(Action build)
        {
            var before = new HashSet<GameObject>(_objects);
            _loading = true;
            try
            {
                build();
                foreach (GameObject go in SceneObjects().Where(o => !before.Contains(o)).ToArray())
                    foreach (Component c in go.components.ToArray()) Placeholders.Fill(c, 2);
            }
            finally { _loading = false; }
            GameObject[] made = SceneObjects().Where(o => !before.Contains(o)).ToArray();
            foreach (GameObject go in made) foreach (Component c in go.components.ToArray()) Wake(c);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject.isAsset || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b); else Sleep(b);
        }
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.isAsset || wasActive == go.activeInHierarchy) return;
            foreach (GameObject d in Hierarchy(go).ToArray())
            {
                if (go.activeInHierarchy ? !d.activeInHierarchy : !d.activeSelf) continue;
                foreach (Component c in d.components.ToArray())
                    if (go.activeInHierarchy) Wake(c); else Sleep(c);
            }
        }
        internal static void ParentChanged(GameObject go, bool wasActive)
        {
            if (go.transform.parent != null && go.transform.parent.gameObject.isAsset != go.isAsset)
                foreach (GameObject d in Hierarchy(go)) d.isAsset = go.transform.parent.gameObject.isAsset;
            ActiveChanged(go, wasActive);
        }

        internal static void Destroy(Object obj, float delay)
        {
            _pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
                _objects.Remove(go);
                _kept.Remove(go);
                return;
            }
            Component comp = obj as Component;
            // A Transform is silently left in place here, unlike Unity, which logs an error when
            // asked to destroy a Transform component.
            if (comp is Transform) return;
            if (comp != null) { DestroyComponent(comp); comp.gameObject.components.Remove(comp); return; }
            obj.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            Lifecycle s = State(c);
            if (c.gameObject.activeInHierarchy) Sleep(c);
            if (s.Awoken && c is MonoBehaviour) Send(c, "OnDestroy");
            c.destroyed = true;
            _states.Remove(c);
            _routines.RemoveAll(r => r.Owner == c);
            _timers.RemoveAll(t => t.Owner == c);
        }
        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (go != null) _kept.Add(go.transform.root.gameObject);
        }
        /// <summary>Destroys every root object that DontDestroyOnLoad does not keep (a scene change).</summary>
        public static void DestroyScene()
        {
            foreach (GameObject root in Roots().ToArray()) if (!_kept.Contains(root)) DestroyNow(root);
        }

        // Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            var r = new Routine { Owner = owner, Root = routine, Handle = new Coroutine() };
            r.Stack.Push(routine);
            _routines.Add(r);
            Step(r);
            return r.Handle;
        }
        internal static void StopCoroutine(MonoBehaviour owner, object handle)
        {
            _routines.RemoveAll(r => r.Owner == owner && (ReferenceEquals(r.Handle, handle) || ReferenceEquals(r.Root, handle)));
        }
        internal static void StopCoroutine(MonoBehaviour owner, string method)
        {
            _routines.RemoveAll(r => r.Owner == owner && r.Root.GetType().Name.Contains("<" + method + ">"));
        }
        internal static void StopAllCoroutines(MonoBehaviour owner) { _routines.RemoveAll(r => r.Owner == owner); }

        static bool Ready(Routine r, bool endOfFrame)
        {
            if (r.Wait == null) return !endOfFrame;
            if (r.Wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (r.Wait is WaitForSeconds) return Time.time >= r.WaitUntil;
            if (r.Wait is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= r.WaitUntil;
            if (r.Wait is Coroutine) return !_routines.Any(o => o.Handle == r.Wait);
            if (r.Wait is AsyncOperation) return ((AsyncOperation)r.Wait).isDone;
            if (r.Wait is CustomYieldInstruction) return !((CustomYieldInstruction)r.Wait).keepWaiting;
            return true;
        }
        static void Step(Routine r)
        {
            while (r.Stack.Count > 0)
            {
                IEnumerator top = r.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); r.Stack.Clear(); break; }
                if (!more) { r.Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator && !(y is CustomYieldInstruction)) { r.Stack.Push((IEnumerator)y); continue; }
                r.Wait = y;
                if (y is WaitForSeconds) r.WaitUntil = Time.time + ((WaitForSeconds)y).seconds;
                if (y is WaitForSecondsRealtime) r.WaitUntil = Time.realtimeSinceStartup + ((WaitForSecondsRealtime)y).seconds;
                return;
            }
            _routines.Remove(r);
        }
        static void RunRoutines(bool endOfFrame)
        {
            foreach (Routine r in _routines.ToArray())
                if (_routines.Contains(r) && !r.Owner.destroyed && r.Owner.gameObject.activeInHierarchy && Ready(r, endOfFrame)) Step(r);
        }

        // Invoke
        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            _timers.Add(new Timer { Owner = owner, Method = method, At = Time.time + delay });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            _timers.RemoveAll(t => t.Owner == owner && (method == null || t.Method == method));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return _timers.Any(t => t.Owner == owner && t.Method == method); }

        static IEnumerable<MonoBehaviour> ActiveScripts()
        {
            return SceneObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.components.ToArray()).OfType<MonoBehaviour>()
                .Where(b => b.enabled && !b.destroyed).ToArray();
        }
        static void Each(string method)
        {
            foreach (MonoBehaviour b in ActiveScripts())
            {
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                // As in Unity, Start comes before a script's first Update, also for one made earlier in this frame.
                Lifecycle s = State(b);
                if (!s.Started) { s.Started = true; Send(b, "Start"); }
                if (!b.destroyed && b.isActiveAndEnabled) Send(b, method);
            }
        }

        /// <summary>Runs one frame: Start, Update, coroutines, Invoke, tweens, LateUpdate, end of frame.</summary>
        public static void Frame()
        {
            // Time moves on by exactly FrameTime every frame in this stub, unlike Unity, where
            // deltaTime is measured for each frame and varies.
            Time.Advance(FrameTime);
            foreach (MonoBehaviour b in ActiveScripts())
            {
                Lifecycle s = State(b);
                if (!s.Started && !b.destroyed && b.isActiveAndEnabled) { s.Started = true; Send(b, "Start"); }
            }
            Input.BeginFrame();
            Pointer.Frame();
            // FixedUpdate is never sent by this frame loop, unlike Unity, which calls FixedUpdate
            // on its fixed timestep before Update.
            Each("Update");
            RunRoutines(false);
            foreach (Timer t in _timers.ToArray())
                if (Time.time >= t.At && _timers.Contains(t))
                {
                    _timers.Remove(t);
                    if (!t.Owner.destroyed) Send(t.Owner, t.Method);
                }
            DG.Tweening.DOTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime);
            Each("LateUpdate");
            RunRoutines(true);
            foreach (var p in _pendingDestroy.ToArray())
                if (Time.time >= p.Value) { _pendingDestroy.Remove(p); DestroyNow(p.Key); }
            Input.EndFrame();
            if (OnEndOfFrame != null) OnEndOfFrame();
        }

        // Instantiate
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (source == null)
            {
                Object copy = original is Material ? new Material((Material)original) : (Object)Activator.CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneShell(source, map);
            foreach (var pair in map.ToArray())
                if (!(pair.Key is GameObject) && !(pair.Key is Transform)) { CopyFields(pair.Key, pair.Value, map); Placeholders.CopyEmpty(pair.Key, pair.Value); }
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, false);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            if (parent != null && worldStays) { t.position = source.transform.position; t.rotation = source.transform.rotation; }
            foreach (GameObject d in Hierarchy(clone)) d.isAsset = false;
            if (source.activeSelf) clone.SetActive(true);
            return map[original];
        }
        static GameObject CloneShell(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, true) { tag = source.tag, layer = source.layer, isAsset = true, isPlaceholder = source.isPlaceholder };
            map[source] = go;
            Transform st = source.transform;
            if (st is RectTransform) go.ReplaceTransform(new RectTransform());
            CopyFields(st, go.transform, map);
            go.transform.ForgetCopiedHierarchy();
            map[st] = go.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType());
                if (c is Behaviour) ((Behaviour)copy).enabled = ((Behaviour)c).enabled;
                copy.Attach(go);
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                GameObject cg = CloneShell(child.gameObject, map);
                cg.SetActiveSilently(child.gameObject.activeSelf);
                cg.transform.SetParent(go.transform, false);
            }
            return go;
        }

        /// <summary>Copies the serialized fields (public or [SerializeField]) of a Unity object or a serializable class.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) || t == typeof(Transform) || t == typeof(RectTransform))
                        f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
        }
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }
        static object CopyValue(object v, Type type, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            Object uo = v as Object;
            if (!ReferenceEquals(uo, null)) { Object mapped; return map.TryGetValue(uo, out mapped) ? mapped : v; }
            if (v is Array)
            {
                var a = (Array)v;
                var copy = Array.CreateInstance(v.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), copy.GetType().GetElementType(), map), i);
                return copy;
            }
            if (v is IList && v.GetType().IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in (IList)v) list.Add(CopyValue(item, v.GetType().GetGenericArguments()[0], map));
                return list;
            }
            Type vt = v.GetType();
            // A [Serializable] struct is copied field by field as well, so that the references it holds are remapped.
            if (!vt.IsDefined(typeof(SerializableAttribute), false) || (!vt.IsValueType && vt.GetConstructor(Type.EmptyTypes) == null)) return v;
            object obj = Activator.CreateInstance(vt);
            CopyFields(v, obj, map);
            return obj;
        }

        /// <summary>Forgets every object and timer: a fresh engine for the next run.</summary>
        public static void Reset()
        {
            // Every object goes, with its components (a destroyed object's components equal null too).
            foreach (GameObject go in _objects.ToArray()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            _objects.Clear(); _kept.Clear(); _states.Clear(); _routines.Clear(); _timers.Clear(); _pendingDestroy.Clear();
            Time.Reset(); Pointer.Reset(); Resources.Reset(); SceneManagement.SceneManager.Reset(); PlayerPrefs.Reload();
            Application.ResetQuit(); DG.Tweening.DOTween.KillAll(false);
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return _predicate(); } }
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
