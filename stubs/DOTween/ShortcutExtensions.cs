// Stand-in for DOTween (DG.Tweening), written for this project: it is not the real library.
// The shortcut methods the game's scripts call on Transform, Image, SpriteRenderer and
// CanvasGroup, with the path (DOPath) and jump (DOLocalJump) tweens.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Each shortcut wraps one property of its target in a getter and a setter, passes them with
    /// the end value and duration to a tweener, registers that tweener with DOTween and returns it.
    /// Floats, Vectors and Colors differ only in how values are added and blended; the rotations
    /// pass ShortestEnd to move the end angles, and the snapping overloads round inside the setter.
    /// PathTweener and JumpTweener read the start position only in Startup, so a path or jump
    /// begins wherever the target is at that moment. SetAt then maps a fraction from 0 to 1 to a
    /// position. For a path it goes by length over samples taken in Startup: one per segment for
    /// Linear, resolution per segment for CatmullRom. For a jump it is a straight line with
    /// parabolic hops on Y, and DOLocalJump wraps it in a Sequence.
    /// </summary>
    public enum PathType { Linear, CatmullRom }

    // The mode only orients a look-ahead in DOTween; here it has no effect on positions.
    public enum PathMode { Full3D, TopDown2D }

    public static class ShortcutExtensions
    {
        // ---- value helpers ----
        static Tweener Floats(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            var t = new ValueTweener<float>(target, get, set, end, duration, (a, b) => a + b, (a, b, f) => a + (b - a) * f);
            DOTween.Register(t);
            return t;
        }

        static Tweener Vectors(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration,
                               Func<Vector3, Vector3, Vector3> fixEnd = null)
        {
            var t = new ValueTweener<Vector3>(target, get, set, end, duration, (a, b) => a + b,
                                              (a, b, f) => a + (b - a) * f, fixEnd);
            DOTween.Register(t);
            return t;
        }

        static Tweener Colors(object target, Func<Color> get, Action<Color> set, Color end, float duration)
        {
            var t = new ValueTweener<Color>(target, get, set, end, duration, (a, b) => a + b,
                                            (a, b, f) => new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f,
                                                                   a.b + (b.b - a.b) * f, a.a + (b.a - a.a) * f));
            DOTween.Register(t);
            return t;
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        }

        static float Snap(float v, bool snapping) { return snapping ? (float)Math.Round(v) : v; }

        // Each axis turns the short way (at most 180 degrees), from the current Euler angles.
        static Vector3 ShortestEnd(Vector3 start, Vector3 end)
        {
            return new Vector3(start.x + Wrap(end.x - start.x), start.y + Wrap(end.y - start.y), start.z + Wrap(end.z - start.z));
        }

        static float Wrap(float d)
        {
            d %= 360f;
            if (d > 180f) d -= 360f;
            else if (d < -180f) d += 360f;
            return d;
        }

        // ---- Transform ----
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vectors(target, () => target.position, v => target.position = Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Floats(target, () => target.position.x,
                          v => { var p = target.position; p.x = Snap(v, snapping); target.position = p; }, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Floats(target, () => target.position.y,
                          v => { var p = target.position; p.y = Snap(v, snapping); target.position = p; }, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vectors(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Floats(target, () => target.localPosition.x,
                          v => { var p = target.localPosition; p.x = Snap(v, snapping); target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Floats(target, () => target.localPosition.y,
                          v => { var p = target.localPosition; p.y = Snap(v, snapping); target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vectors(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Floats(target, () => target.localScale.x,
                          v => { var s = target.localScale; s.x = v; target.localScale = s; }, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Floats(target, () => target.localScale.y,
                          v => { var s = target.localScale; s.y = v; target.localScale = s; }, endValue, duration);
        }

        /// <summary>Rotates to the given world Euler angles, each axis the short way.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            // DOTween's DORotate takes a RotateMode (Fast by default, and other modes that can
            // turn past 360 degrees); this stub has no mode, so it cannot be asked for a full
            // spin.
            return Vectors(target, () => target.rotation.eulerAngles, v => target.rotation = Quaternion.Euler(v),
                           endValue, duration, ShortestEnd);
        }

        /// <summary>Rotates to the given local Euler angles, each axis the short way.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return Vectors(target, () => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v),
                           endValue, duration, ShortestEnd);
        }

        /// <summary>Moves the world position along a path that starts at the current position and
        /// runs through the waypoints, at an even speed (by length).</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration,
                                     PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D,
                                     int resolution = 10)
        {
            var t = new PathTweener(target, () => target.position, v => target.position = v, path, duration, pathType, resolution);
            DOTween.Register(t);
            return t;
        }

        /// <summary>Moves the local position to endValue in numJumps hops of height jumpPower.
        /// Like DOTween, it returns a Sequence (whose target is the transform).</summary>
        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps,
                                          float duration, bool snapping = false)
        {
            if (numJumps < 1) numJumps = 1;
            var jump = new JumpTweener(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping),
                                       endValue, jumpPower, numJumps, duration);
            DOTween.Register(jump);
            var s = DOTween.Sequence();
            s.target = target;
            s.Append(jump);
            return s;
        }

        // ---- colour and alpha ----
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return Colors(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Floats(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return Colors(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return Floats(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Floats(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }
    }

    /// <summary>Position along a Linear or Catmull-Rom path, by length.</summary>
    internal sealed class PathTweener : Tweener
    {
        readonly Func<Vector3> _get;
        readonly Action<Vector3> _set;
        readonly Vector3[] _waypoints;
        readonly PathType _type;
        readonly int _resolution;
        Vector3[] _points;                      // start position + waypoints
        readonly List<float> _param = new List<float>();   // segment index + fraction, per sample
        readonly List<float> _length = new List<float>();  // length from the start, per sample

        internal PathTweener(object target, Func<Vector3> get, Action<Vector3> set, Vector3[] waypoints, float duration,
                             PathType type, int resolution)
        {
            this.target = target;
            _get = get; _set = set;
            _waypoints = waypoints ?? new Vector3[0];
            this.duration = duration;
            _type = type;
            _resolution = Math.Max(1, resolution);
        }

        internal override void Startup()
        {
            _points = new Vector3[_waypoints.Length + 1];
            _points[0] = _get();
            if (isRelative) for (int i = 0; i < _waypoints.Length; i++) _points[i + 1] = _points[0] + _waypoints[i];
            else Array.Copy(_waypoints, 0, _points, 1, _waypoints.Length);

            int steps = _type == PathType.Linear ? 1 : _resolution;
            _param.Clear(); _length.Clear();
            _param.Add(0f); _length.Add(0f);
            Vector3 prev = _points[0];
            float total = 0f;
            for (int seg = 0; seg < _points.Length - 1; seg++)
            {
                for (int k = 1; k <= steps; k++)
                {
                    float u = (float)k / steps;
                    Vector3 p = Point(seg, u);
                    total += (p - prev).magnitude;
                    prev = p;
                    _param.Add(seg + u);
                    _length.Add(total);
                }
            }
        }

        Vector3 Point(int seg, float u)
        {
            Vector3 p1 = _points[seg], p2 = _points[seg + 1];
            if (_type == PathType.Linear) return p1 + (p2 - p1) * u;
            // Catmull-Rom; the missing outer control points mirror their neighbours.
            Vector3 p0 = seg > 0 ? _points[seg - 1] : p1 + (p1 - p2);
            Vector3 p3 = seg + 2 < _points.Length ? _points[seg + 2] : p2 + (p2 - p1);
            float u2 = u * u, u3 = u2 * u;
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
        }

        internal override void SetAt(float f)
        {
            if (_points == null) return;
            int last = _points.Length - 1;
            if (last == 0) { _set(_points[0]); return; }
            float total = _length[_length.Count - 1];
            if (f >= 1f || total <= 0f) { _set(_points[last]); return; }
            if (f <= 0f) { _set(_points[0]); return; }
            float d = f * total;
            int hi = _length.BinarySearch(d);
            if (hi < 0) hi = ~hi;
            if (hi <= 0) hi = 1;
            if (hi >= _length.Count) hi = _length.Count - 1;
            int lo = hi - 1;
            float span = _length[hi] - _length[lo];
            float w = span > 0f ? (d - _length[lo]) / span : 1f;
            float param = _param[lo] + (_param[hi] - _param[lo]) * w;
            int seg = Math.Min((int)Math.Floor(param), last - 1);
            _set(Point(seg, param - seg));
        }
    }

    /// <summary>A straight move with parabolic hops added on the Y axis.</summary>
    internal sealed class JumpTweener : Tweener
    {
        readonly Func<Vector3> _get;
        readonly Action<Vector3> _set;
        readonly Vector3 _endInput;
        readonly float _power;
        readonly int _jumps;
        Vector3 _start, _end;

        internal JumpTweener(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float power, int jumps, float duration)
        {
            this.target = target;
            _get = get; _set = set; _endInput = end; _power = power; _jumps = jumps;
            this.duration = duration;
            ease = Ease.Linear;     // the sequence's ease shapes the jump
        }

        internal override void Startup()
        {
            _start = _get();
            _end = isRelative ? _start + _endInput : _endInput;
        }

        internal override void SetAt(float f)
        {
            Vector3 p = _start + (_end - _start) * f;
            float h = 0f;
            if (f > 0f && f < 1f)
            {
                float x = f * _jumps;
                float local = x - (float)Math.Floor(x);
                h = 4f * local * (1f - local);
            }
            p.y += _power * h;
            _set(p);
        }
    }
}
