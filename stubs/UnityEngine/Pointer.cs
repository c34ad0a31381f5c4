// Part of the engine stand-in, written for this project: the mouse as Unity's colliders feel it. The start's
// press/over/release commands name the object under the pointer; OnMouseDown, OnMouseDrag, OnMouseEnter,
// OnMouseOver, OnMouseExit, OnMouseUp and OnMouseUpAsButton go to its scripts as Unity sends them.
using System.Linq;

namespace UnityEngine
{
    public static class Pointer
    {
        static GameObject _pressed, _over;

        static void Send(GameObject target, string message)
        {
            if (target == null || !target.activeInHierarchy) return;
            foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>()) Runtime.Send(b, message);
        }
        // UI objects are under the pointer where the main camera shows them; a scene object where the
        // nearest camera shows it (standing in for the layers each camera renders).
        static Vector3 ScreenPoint(GameObject target)
        {
            if (target == null) return Input.mousePosition;
            Vector3 at = target.transform.position;
            Camera cam = target.transform is RectTransform ? Camera.main : Runtime.SceneObjects()
                .Where(o => o.activeInHierarchy && !o.isPlaceholder).Select(o => o.GetComponent<Camera>())
                .Where(c => c != null && c.enabled).OrderBy(c => (c.transform.position - at).sqrMagnitude).FirstOrDefault();
            if (cam == null) return new Vector3(Screen.width / 2f + at.x, Screen.height / 2f + at.y, 0);
            return cam.WorldToScreenPoint(at);
        }

        public static void Press(GameObject target)
        {
            MoveOver(target);
            _pressed = target;
            Input.PressKey(KeyCode.Mouse0);
            Send(target, "OnMouseDown");
        }
        public static void MoveOver(GameObject target)
        {
            Input.mousePosition = ScreenPoint(target);
            if (target == _over) return;
            Send(_over, "OnMouseExit");
            _over = target;
            Send(target, "OnMouseEnter");
        }
        public static void Release()
        {
            Input.ReleaseKey(KeyCode.Mouse0);
            GameObject pressed = _pressed;
            _pressed = null;
            Send(pressed, "OnMouseUp");
            if (pressed != null && pressed == _over) Send(pressed, "OnMouseUpAsButton");
        }
        internal static void Frame()
        {
            Send(_pressed, "OnMouseDrag");
            Send(_over, "OnMouseOver");
        }
        internal static void Reset() { _pressed = _over = null; }
    }
}
