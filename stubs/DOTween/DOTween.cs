// Stand-in for DOTween (DG.Tweening), written for this project: it is not the real library.
// It holds only what the game's scripts call. Tweens really run: DOTween.ManualUpdate, called
// once per frame by the engine stand-in's frame loop, advances every active tween.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening
{
    public enum Ease
    {
        /// <summary>
        /// DOTween has more eases than these, such as InQuad, OutQuad and InBounce; this stub holds
        /// only the ones listed here.
        /// </summary>
        Unset, Linear, InSine, OutSine, InOutQuad, OutCubic, InOutCubic, InExpo, OutExpo,
        InElastic, OutElastic, InBack, OutBack, OutBounce, Flash
    }

    public enum LoopType { Restart, Yoyo }

    public delegate void TweenCallback();

    /// <summary>The tween registry and the frame update.</summary>
    public static class DOTween
    {
        // Root tweens in creation order. Tweens nested in a sequence are taken out of it.
        static readonly List<Tween> _tweens = new List<Tween>();

        internal static void Register(Tween t) { _tweens.Add(t); }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Register(s);
            return s;
        }

        /// <summary>Advances every playing tween by deltaTime (scaled game time). Tweens created
        /// during this call (in a callback) start at the next call.</summary>
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            _tweens.RemoveAll(t => !t.active || t.sequenced);
            // Unlike DOTween, whose ManualUpdate advances only tweens set to UpdateType.Manual,
            // this stub advances every tween with deltaTime and ignores unscaledDeltaTime.
            foreach (var t in _tweens.ToArray()) t.RootUpdate(deltaTime);
            _tweens.RemoveAll(t => !t.active || t.sequenced);
        }

        /// <summary>Kills the root tweens whose target is targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int n = 0;
            foreach (var t in _tweens.ToArray())
            {
                // Unlike DOTween's Kill, which matches a tween's id as well as its target, this
                // stub has no ids and matches targets only, so an id kills a tween only when it
                // equals that tween's target.
                if (!t.active || t.sequenced || !SameTarget(targetOrId, t.target)) continue;
                t.DoKill(complete);
                n++;
            }
            return n;
        }

        // Engine objects match by reference (two destroyed objects are "equal" by Unity's rule).
        static bool SameTarget(object a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            return !(a is UnityEngine.Object) && a.Equals(b);
        }

        /// <summary>Kills every root tween (and so the tweens nested in sequences).</summary>
        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (var t in _tweens.ToArray())
            {
                if (!t.active || t.sequenced) continue;
                t.DoKill(complete);
                n++;
            }
            _tweens.RemoveAll(t => !t.active || t.sequenced);
            return n;
        }

        internal static void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e)
            {
                // As DOTween's safe mode does: a callback error is reported, not thrown.
                UnityEngine.Debug.LogWarning("An error inside a tween callback was taken care of: " + e);
            }
        }
    }

    public abstract class Tween
    {
        /// <summary>The object the tween animates (the component for shortcuts), or null.</summary>
        public object target;

        internal float duration;            // one loop
        internal int loops = 1;             // -1 = infinite
        internal LoopType loopType = LoopType.Restart;
        internal float delay, elapsedDelay;
        internal bool delayDone = true;
        internal Ease ease;
        internal float overshoot = 1.70158f, period;
        internal bool isRelative;
        internal bool autoKill = true;
        internal bool active = true, playing = true, started, complete, sequenced;
        internal int completedLoops;
        internal float position;            // inside the current loop
        internal TweenCallback onComplete, onKill;

        /// <summary>Elapsed time over all loops, delay excluded. Setting it is Goto.</summary>
        public float fullPosition
        {
            get { return completedLoops * duration + position; }
            set { DoGoto(value, playing); }
        }

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

        internal bool TargetGone { get { var o = target as UnityEngine.Object; return !ReferenceEquals(o, null) && o == null; } }

        internal virtual void Startup() { }
        /// <summary>Renders the loop-local position (already mirrored for a Yoyo loop going back).</summary>
        internal abstract void Apply(float loopPosition, int loopIndex);
        internal virtual void KillNested() { }

        internal void RootUpdate(float dt)
        {
            if (!active || sequenced || !playing) return;
            if (TargetGone) { DoKill(false); return; }
            if (!delayDone)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                delayDone = true;
            }
            GotoFull(fullPosition + dt);
            if (!active) return;
            if (complete)
            {
                playing = false;
                if (autoKill) DoKill(false);
            }
        }

        /// <summary>Moves to a position over all loops, rendering it and raising OnComplete
        /// when the end is reached.</summary>
        internal void GotoFull(float to)
        {
            if (!started)
            {
                started = true;
                try { Startup(); }
                catch (Exception e) { UnityEngine.Debug.LogWarning("Tween startup failed: " + e.Message); }
            }
            bool wasComplete = complete;
            int loopIndex;
            if (loops >= 0 && to >= duration * loops)
            {
                complete = true;
                loopIndex = Math.Max(loops - 1, 0);
                completedLoops = loopIndex;     // fullPosition then reads the full duration
                position = duration;
            }
            else
            {
                complete = false;
                if (duration <= 0) { completedLoops = 0; position = 0; }
                else
                {
                    completedLoops = (int)Math.Floor(to / duration);
                    position = to - completedLoops * duration;
                    if (position < 0) position = 0;
                }
                loopIndex = completedLoops;
            }
            float p = position;
            if (loopType == LoopType.Yoyo && (loopIndex & 1) == 1) p = duration - p;
            Apply(p, loopIndex);
            if (!active) return;
            if (complete && !wasComplete) DOTween.Fire(onComplete);
        }

        internal void DoGoto(float to, bool andPlay)
        {
            if (!active || sequenced) return;
            if (to < 0) to = 0;
            delayDone = true;
            GotoFull(to);
            if (!active) return;
            playing = andPlay && !complete;
            if (complete && autoKill) DoKill(false);
        }

        internal void DoKill(bool completeFirst)
        {
            if (!active || sequenced) return;
            if (completeFirst && !complete && loops >= 0)
            {
                delayDone = true;
                GotoFull(FullDuration);
                if (!active) return;        // a callback killed it already
            }
            active = false;
            playing = false;
            DOTween.Fire(onKill);
            KillNested();
        }

        internal float Eased(float loopPosition)
        {
            if (duration <= 0) return 1f;
            return EaseCurves.Evaluate(ease, loopPosition / duration, overshoot, period, duration);
        }
    }

    /// <summary>A tween of one value through a getter and a setter.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener() { ease = Ease.Unset; }
        internal abstract void SetAt(float easedFraction);

        internal override void Apply(float loopPosition, int loopIndex)
        {
            if (TargetGone) return;
            try { SetAt(Eased(loopPosition)); }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("Tween target could not be set, the tween is killed: " + e.Message);
                if (!sequenced) { active = false; playing = false; DOTween.Fire(onKill); }
            }
        }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> _get;
        readonly Action<T> _set;
        readonly T _endInput;
        readonly Func<T, T, T> _add;
        readonly Func<T, T, float, T> _lerp;
        readonly Func<T, T, T> _fixEnd;     // e.g. shortest rotation
        T _start, _end;

        internal ValueTweener(object target, Func<T> get, Action<T> set, T end, float duration,
                              Func<T, T, T> add, Func<T, T, float, T> lerp, Func<T, T, T> fixEnd = null)
        {
            this.target = target;
            _get = get; _set = set; _endInput = end; this.duration = duration;
            _add = add; _lerp = lerp; _fixEnd = fixEnd;
        }

        internal override void Startup()
        {
            _start = _get();
            _end = isRelative ? _add(_start, _endInput) : _endInput;
            if (_fixEnd != null) _end = _fixEnd(_start, _end);
        }

        internal override void SetAt(float f) { _set(_lerp(_start, _end, f)); }
    }

    /// <summary>A timeline of tweens.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item { public float start; public float length; public Tween tween; }

        readonly List<Item> _items = new List<Item>();
        float _lastPos;
        int _lastLoop;

        internal Sequence() { ease = Ease.Linear; }

        internal void AddAt(float at, Tween t)
        {
            if (started || t == null || !t.active || t.sequenced || t == this) return;
            t.sequenced = true;
            t.playing = false;
            if (t.loops < 0) t.loops = 1;   // no infinite loops inside a sequence
            var it = new Item { start = at, length = t.FullDuration, tween = t };
            _items.Add(it);
            duration = Math.Max(duration, at + it.length);
        }

        internal void PrependTime(float interval)
        {
            if (started) return;
            foreach (var it in _items) it.start += interval;
            duration += interval;
        }

        internal override void Startup()
        {
            // Stable order by start time.
            var ordered = _items.OrderBy(x => x.start).ToList();
            _items.Clear();
            _items.AddRange(ordered);
        }

        internal override void Apply(float loopPosition, int loopIndex)
        {
            float mapped = loopPosition;
            if (ease != Ease.Linear && duration > 0)
                mapped = Math.Max(0f, Math.Min(duration, duration * Eased(loopPosition)));
            if (loopIndex != _lastLoop)
            {
                // Finish the old loop, then start the new one from its beginning.
                bool oldBack = loopType == LoopType.Yoyo && (_lastLoop & 1) == 1;
                float oldEnd = oldBack ? 0f : duration;
                Render(_lastPos, oldEnd);
                if (loopType == LoopType.Restart) { Render(oldEnd, 0f); _lastPos = 0f; }
                else _lastPos = oldEnd;
                _lastLoop = loopIndex;
            }
            Render(_lastPos, mapped);
            _lastPos = mapped;
        }

        void Render(float from, float to)
        {
            if (to >= from)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    var it = _items[i];
                    if (it.start > to) continue;
                    if (it.start + it.length <= from && it.tween.complete) continue;
                    it.tween.GotoFull(Clamp(to - it.start, it.length));
                }
            }
            else
            {
                for (int i = _items.Count - 1; i >= 0; i--)
                {
                    var it = _items[i];
                    if (it.start >= from || it.start + it.length <= to) continue;
                    it.tween.GotoFull(Clamp(to - it.start, it.length));
                }
            }
        }

        static float Clamp(float v, float max) { return v < 0 ? 0 : v > max ? max : v; }

        internal override void KillNested()
        {
            foreach (var it in _items)
            {
                var t = it.tween;
                if (!t.active) continue;
                t.active = false;
                t.playing = false;
                DOTween.Fire(t.onKill);
                t.KillNested();
            }
        }
    }

    /// <summary>Settings, set before the tween starts; each returns the tween for chaining.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.ease = ease;
            t.overshoot = 1.70158f;
            t.period = 0f;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.ease = ease;
            t.overshoot = overshoot;
            t.period = 0f;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.ease = ease;
            t.overshoot = amplitude;
            t.period = period;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t == null || !t.active || t.started || t.sequenced) return t;
            t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.started || t.sequenced) return t;
            t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>The end value is taken as an offset from the start value.</summary>
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t == null || !t.active || t.started) return t;
            t.isRelative = isRelative;
            return t;
        }

        /// <summary>A wait before the start; on a sequence it is a prepended interval.</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.started) return t;
            var s = t as Sequence;
            if (s != null) s.PrependTime(delay);
            else
            {
                t.delay = delay;
                t.elapsedDelay = 0f;
                t.delayDone = delay <= 0f;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        /// <summary>Raised when the tween is killed: by Kill, or on completion (auto-kill).</summary>
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.active) s.AddAt(s.duration, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && s.active) s.AddAt(atPosition, t);
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            if (s != null && s.active) s.PrependTime(interval);
            return s;
        }
    }

    /// <summary>Control of a running tween.</summary>
    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.sequenced && !t.complete) t.playing = true;
            return t;
        }

        /// <summary>Kills the tween; with complete it first goes to its end (raising OnComplete).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.DoKill(complete);
        }

        /// <summary>Sends the tween to a position (over all loops, delay skipped), then plays or pauses it.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t != null) t.DoGoto(to, andPlay);
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.playing;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            return includeLoops ? t.FullDuration : t.duration;
        }
    }

    /// <summary>Robert Penner's easing equations, on a fraction 0..1 of the duration.</summary>
    internal static class EaseCurves
    {
        const float HalfPi = (float)(Math.PI / 2), TwoPi = (float)(Math.PI * 2);

        internal static float Evaluate(Ease ease, float t, float overshoot, float period, float duration)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic:
                    if (t < 0.5f) return 4f * t * t * t;
                    { float u = 2f * t - 2f; return 0.5f * u * u * u + 1f; }
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((overshoot + 1f) * u + overshoot) + 1f; }
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InElastic: return InElastic(t, overshoot, period, duration);
                case Ease.OutElastic: return 1f - InElastic(1f - t, overshoot, period, duration);
                case Ease.Flash: return Flash(t, overshoot);
                default: return t * (2f - t);   // Unset: DOTween's default ease, OutQuad
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }

        // Amplitude below 1 counts as 1; a period of 0 means 0.3 of the duration.
        static float InElastic(float t, float amplitude, float period, float duration)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float p = period > 0f && duration > 0f ? period / duration : 0.3f;
            float a = amplitude, s;
            if (a < 1f) { a = 1f; s = p / 4f; }
            else s = p / TwoPi * (float)Math.Asin(1f / a);
            float u = t - 1f;
            return -(a * (float)Math.Pow(2, 10 * u) * (float)Math.Sin((u - s) * TwoPi / p));
        }

        // Goes to the end and back, "flashes" times over the duration (a triangle wave).
        static float Flash(float t, float flashes)
        {
            // Unlike DOTween's Flash, which also reads the period as a power that eases each
            // flash, this stub ignores the period and ramps straight up and down.
            if (flashes <= 0f) return t;
            if (t <= 0f) return 0f;
            float step = 1f / flashes;
            int k = (int)Math.Ceiling(t / step);
            if (k < 1) k = 1;
            float local = (t - (k - 1) * step) / step;
            return (k & 1) == 1 ? local : 1f - local;
        }
    }
}
