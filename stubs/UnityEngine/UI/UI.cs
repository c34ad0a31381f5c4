// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems, and the Canvas types of
// UnityEngine, written for this project: plain holders of what the game sets and reads; a Button's
// onClick really invokes its listeners (events are serializable, so each clone gets its own, without the
// listeners added at run time). Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A listener wired in the editor, which a data file gives: the method of that name on the target
    /// object (or the first of its components that has it), with an optional argument.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;

        internal void Invoke()
        {
            var go = target as GameObject;
            var objects = go != null ? go.GetComponents<Component>() : new[] { (Component)target };
            foreach (Component c in objects)
            {
                // Unity binds a persistent call to the overload that takes its argument (or none).
                var m = Array.Find(c.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public),
                    x => x.Name == method && x.GetParameters().Length == (argument == null ? 0 : 1));
                if (m == null) continue;
                var p = m.GetParameters();
                m.Invoke(c, p.Length == 0 ? null : new[] { Convert.ChangeType(argument, p[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) });
                return;
            }
            Debug.LogError("No method " + method + " on " + target);
        }
    }

    [Serializable]
    public class UnityEvent
    {
        public List<PersistentCall> calls = new List<PersistentCall>();
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke()
        {
            foreach (PersistentCall c in calls.ToArray()) c.Invoke();
            foreach (UnityAction a in _listeners.ToArray()) a();
        }
    }
    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke(T0 arg) { foreach (UnityAction<T0> a in _listeners.ToArray()) a(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { public Vector2 position, delta; }
    public interface IEventSystemHandler { }
    /// <summary>Sent to the dragged object when a drag ends.</summary>
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        /// <summary>The selected object: none, as nothing selects one here.</summary>
        public GameObject currentSelectedGameObject { get; private set; }
        public static GameObject PointerOverGameObject;
        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }
        public bool IsPointerOverGameObject() { return PointerOverGameObject != null; }
        public bool IsPointerOverGameObject(int pointerId) { return PointerOverGameObject != null; }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public int sortingOrder;
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
    public class CanvasRenderer : Component
    {
        float _alpha = 1f;
        Color _color = Color.white;
        public void SetAlpha(float alpha) { _alpha = alpha; }
        public float GetAlpha() { return _alpha; }
        public void SetColor(Color color) { _color = color; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(CanvasRenderer))]
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;
    }
    public class MaskableGraphic : Graphic { public bool maskable = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public float fillAmount = 1f;
        public int fillOrigin;
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }
    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public bool IsInteractable() { return interactable && isActiveAndEnabled; }
    }
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// What a click does: onClick's listeners run when the button can be pressed. As Unity's event
        /// system does, an exception in a listener is logged and the game goes on.
        /// </summary>
        public void Press()
        {
            if (!IsInteractable()) return;
            try { onClick.Invoke(); }
            catch (Exception e) { Debug.LogException(e is System.Reflection.TargetInvocationException ? e.InnerException : e); }
        }
    }
    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        public float size = 0.2f;
        float _value;
        public float value { get { return _value; } set { float v = Mathf.Clamp01(value); if (v != _value) { _value = v; onValueChanged.Invoke(v); } } }
    }
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content;
        public bool horizontal = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
    }
    public class GridLayoutGroup : UIBehaviour { }
}
