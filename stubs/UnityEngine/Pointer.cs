// Part of the engine stand-in, written for this project: the mouse as Unity's colliders feel it. The start's
// press/over/release commands name the object under the pointer; OnMouseDown, OnMouseDrag, OnMouseEnter,
// OnMouseOver, OnMouseExit, OnMouseUp and OnMouseUpAsButton go to its scripts as Unity sends them.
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
        static Vector3 ScreenPoint(GameObject target)
        {
            Camera cam = Camera.main;
            if (target == null) return Input.mousePosition;
            if (cam == null) return new Vector3(Screen.width / 2f + target.transform.position.x, Screen.height / 2f + target.transform.position.y, 0);
            return cam.WorldToScreenPoint(target.transform.position);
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
