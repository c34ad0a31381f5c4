// Stand-in for UnityEngine's rendering, audio, particle, animation and physics components, written for
// this project. Nothing is drawn: each is a plain holder of the data that the game sets and reads.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width = 1, height = 1;
        public TextureWrapMode wrapMode;
    }
    public enum TextureWrapMode { Repeat, Clamp }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public float pixelsPerUnit = 100f;
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }
        /// <summary>
        /// The pivot is ignored, so bounds is always centred on the origin; in Unity the pivot
        /// moves the sprite's bounds.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name yields a new Shader here; Unity returns null when no shader of that name
        /// exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source._properties) _properties[p.Key] = p.Value; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        T Get<T>(string key) { object v; return _properties.TryGetValue(key, out v) ? (T)v : default(T); }
        public void SetColor(string name, Color value) { _properties[name] = value; }
        public Color GetColor(string name) { object v; return _properties.TryGetValue(name, out v) ? (Color)v : Color.white; }
        public void SetFloat(string name, float value) { _properties[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetInt(string name, int value) { _properties[name] = (float)value; }
        public void SetTexture(string name, Texture value) { _properties[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name); }
        public void SetTextureOffset(string name, Vector2 value) { _properties[name + "_ST"] = value; }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        /// <summary>
        /// Only submesh 0 is kept and the topology is dropped, so its indices become the triangles
        /// whatever they describe; Unity stores every submesh with its own topology.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { if (submesh == 0) triangles = indices; }
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(v);
                return b;
            }
        }
    }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    namespace Rendering
    {
        public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    }

    public class Renderer : Component
    {
        bool _enabled = true;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public int sortingOrder;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        bool _instanced;
        public Material[] sharedMaterials { get { return m_Materials; } set { m_Materials = value ?? new Material[0]; } }
        /// <summary>As in Unity, the renderer's own copies of its materials, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    m_Materials = Array.ConvertAll(m_Materials, m => m == null ? null : new Material(m));
                    _instanced = true;
                }
                return m_Materials;
            }
            set { m_Materials = value ?? new Material[0]; _instanced = true; }
        }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; _instanced = true; }
        }
        /// <summary>
        /// The bounds are a zero-size box at the transform's position; Unity gives the world-space
        /// box around the rendered geometry.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }
    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public void Clear() { }
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
    public class SpriteMask : Renderer
    {
        public Sprite sprite;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public Font font;
    }

    public struct CharacterInfo
    {
        public int advance;
    }
    public class Font : Object
    {
        public int fontSize = 16;
        public Material material;
        // Without glyph data every character has the same width: an em of half the size.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            info = new CharacterInfo { advance = ((size > 0 ? size : fontSize) + 1) / 2 };
            // Every call succeeds here; Unity returns false for a character that has not yet been
            // requested into the font texture.
            return true;
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float duration = 1f;
        public bool loop;
        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            // isPlaying stays true until Stop is called, even when loop is false; Unity stops a
            // non-looping system once its duration has passed and its particles have died.
            isPlaying = true;
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.isPlaying = true;
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            isPlaying = false;
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.isPlaying = false;
        }
        public void Clear() { }
    }
    public class ParticleSystemRenderer : Renderer { }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
    }
    /// <summary>Legacy Animation: plays its clips by name; Play marks the clip playing for its length.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public List<AnimationClip> clips = new List<AnimationClip>();
        public WrapMode wrapMode;
        string _playing;
        float _endsAt;
        readonly Queue<string> _queue = new Queue<string>();
        public AnimationClip GetClip(string name) { return clips.Find(c => c != null && c.name == name) ?? (clip != null && clip.name == name ? clip : null); }
        public AnimationClip this[string name] { get { return GetClip(name); } }
        public bool isPlaying { get { Advance(); return _playing != null && (Time.time < _endsAt || Looping(_playing)); } }
        public bool IsPlaying(string name) { return isPlaying && _playing == name; }
        bool Looping(string name) { AnimationClip c = GetClip(name); return c != null && (c.wrapMode == WrapMode.Loop || wrapMode == WrapMode.Loop); }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string name)
        {
            AnimationClip c = GetClip(name);
            if (c == null) return false;
            _queue.Clear();
            _playing = name; _endsAt = Time.time + c.length;
            return true;
        }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string name, PlayMode mode) { return Play(name); }
        public AnimationState PlayQueued(string name) { return PlayQueued(name, QueueMode.CompleteOthers); }
        public AnimationState PlayQueued(string name, QueueMode mode)
        {
            if (mode == QueueMode.PlayNow || !isPlaying) Play(name); else _queue.Enqueue(name);
            return new AnimationState { name = name };
        }
        public void Stop() { _playing = null; _queue.Clear(); }
        // A queued clip starts when the one before it ends (an engine component gets no Update of its own here,
        // so the queue is walked whenever the state is read).
        void Advance()
        {
            while (_playing != null && Time.time >= _endsAt && !Looping(_playing) && _queue.Count > 0)
            {
                AnimationClip c = GetClip(_queue.Dequeue());
                if (c != null) { _playing = c.name; _endsAt += c.length; }
            }
        }
        public IEnumerator GetEnumerator() { return clips.GetEnumerator(); }
    }
    public class AnimationState
    {
        public string name;
        public float speed = 1f, time;
        public WrapMode wrapMode;
    }

    public class Collider : Component { public bool enabled = true; public bool isTrigger; }
    public class BoxCollider : Collider { public Vector3 size = Vector3.one, center; }
    public class Collider2D : Behaviour { public bool isTrigger; public Vector2 offset; }
    public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }

    public class AudioClip : Object { public float length; }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, whatever the clip's length or loop; Unity clears it
        /// when a non-looping clip finishes.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
    }
    public class Light : Behaviour { public Color color = Color.white; public float intensity = 1f; }
}
