// Stand-in for the Spine runtime (namespace Spine, the old 2.x-era API: TrackEntry/AnimationState
// events with (state, trackIndex, loopCount) and (state, trackIndex, Event), Animation.name).
// Written for this project; it is not Esoteric Software's code. Nothing is drawn: an animation is a
// name, a duration and a list of timed events, and AnimationState.Update plays them over time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spine
{
    /// <summary>An event key of an animation: its name and its time in seconds from the start.</summary>
    [Serializable]
    public class EventKey
    {
        public string name;
        public float time;
    }

    /// <summary>
    /// A named animation: how long one pass lasts and the events raised during it. Plain fields so
    /// that a data file can list them on a skeleton component.
    /// </summary>
    [Serializable]
    public class Animation
    {
        public string name;
        public float duration = SkeletonData.DefaultDuration;
        public List<EventKey> events = new List<EventKey>();

        public Animation() { }
        public Animation(string name, float duration) { this.name = name; this.duration = duration; }
        public override string ToString() { return name; }
    }

    public class EventData
    {
        public EventData(string name) { Name = name; }
        public string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    public class Event
    {
        public Event(float time, EventData data) { Time = time; Data = data; }
        public EventData Data { get; private set; }
        public float Time { get; private set; }
        public override string ToString() { return Data.Name; }
    }

    /// <summary>
    /// The animations of one skeleton. A skeleton with no listed animations knows every name: each
    /// plays for DefaultDuration with no events.
    /// </summary>
    public class SkeletonData
    {
        public const float DefaultDuration = 1f;
        readonly Func<IList<Animation>> source;
        readonly Dictionary<string, Animation> unlisted = new Dictionary<string, Animation>();

        public SkeletonData(IEnumerable<Animation> animations)
        {
            var copy = animations == null ? new List<Animation>() : new List<Animation>(animations);
            source = () => copy;
        }

        /// <summary>Reads the list anew at each look-up (a component's list that data may set late).</summary>
        public SkeletonData(Func<IList<Animation>> source) { this.source = source; }

        public IList<Animation> Animations
        {
            get
            {
                var result = new List<Animation>();
                IList<Animation> list = source();
                if (list != null) foreach (Animation a in list) if (a != null) result.Add(a);
                return result.AsReadOnly();
            }
        }

        /// <summary>The animation of that name, or null when the data lists others but not it.</summary>
        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException("animationName");
            IList<Animation> listed = Animations;
            if (listed.Count > 0)
            {
                foreach (Animation a in listed) if (a.name == animationName) return a;
                return null;
            }
            Animation made;
            if (!unlisted.TryGetValue(animationName, out made))
                unlisted[animationName] = made = new Animation(animationName, DefaultDuration);
            return made;
        }
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data) { Data = data; }
        public SkeletonData Data { get; private set; }
    }

    /// <summary>One animation playing on one track.</summary>
    public class TrackEntry
    {
        readonly AnimationState state;
        float time;            // seconds into the current pass
        float lastTime = -1f;  // events after this time and up to `time` are due
        int loopCount;
        bool done;

        internal TrackEntry(AnimationState state, int trackIndex, Animation animation, bool loop)
        {
            this.state = state;
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        public Animation Animation { get; private set; }
        public int TrackIndex { get; private set; }
        public bool Loop { get; set; }
        /// <summary>Seconds played in the current pass.</summary>
        public float Time { get { return time; } }

        public event AnimationState.CompleteDelegate Complete;
        public event AnimationState.EventDelegate Event;

        internal void Advance(float delta)
        {
            float duration = Math.Max(0f, Animation.duration);
            while (!done)
            {
                float end = time + delta;
                if (end < duration)
                {
                    if (!FireEvents(end)) return;
                    time = end;
                    return;
                }
                if (!FireEvents(duration)) return;
                time = duration;
                delta = end - duration;
                loopCount++;
                if (Complete != null) Complete(state, TrackIndex, loopCount);
                if (!state.IsCurrent(this)) return;
                state.RaiseComplete(TrackIndex, loopCount);
                if (!state.IsCurrent(this)) return;
                if (!Loop) { done = true; return; }
                // A looping animation of no length completes once per update, not endlessly.
                if (duration <= 0f) return;
                time = 0f;
                lastTime = -1f;
            }
        }

        // Raises the events in (lastTime, upTo]; false when a handler replaced this entry.
        bool FireEvents(float upTo)
        {
            List<EventKey> keys = Animation.events;
            if (keys != null)
            {
                float from = lastTime;
                var due = keys.Where(k => k != null && k.time > from && k.time <= upTo).OrderBy(k => k.time).ToList();
                foreach (EventKey k in due)
                {
                    lastTime = k.time;
                    var e = new Event(k.time, new EventData(k.name));
                    if (Event != null) Event(state, TrackIndex, e);
                    if (!state.IsCurrent(this)) return false;
                    state.RaiseEvent(TrackIndex, e);
                    if (!state.IsCurrent(this)) return false;
                }
            }
            lastTime = upTo;
            return true;
        }
    }

    /// <summary>
    /// The tracks of one skeleton. Update(deltaTime) advances each current entry by
    /// deltaTime * TimeScale, raising its events and, at each end of a pass, Complete.
    /// </summary>
    public class AnimationState
    {
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(SkeletonData data)
        {
            Data = data ?? new SkeletonData((IEnumerable<Animation>)null);
            TimeScale = 1f;
        }

        public SkeletonData Data { get; private set; }
        public float TimeScale { get; set; }

        public event CompleteDelegate Complete;
        public event EventDelegate Event;

        /// <summary>Plays the named animation on the track, replacing what it played.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation animation = Data.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
            return SetAnimation(trackIndex, animation, loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException("animation");
            if (trackIndex < 0) throw new ArgumentOutOfRangeException("trackIndex");
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var entry = new TrackEntry(this, trackIndex, animation, loop);
            tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>The entry on the track (kept after a non-looping one ends), or null.</summary>
        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public void Update(float deltaTime)
        {
            float delta = deltaTime * TimeScale;
            if (delta < 0f) return;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry != null) entry.Advance(delta);
            }
        }

        internal bool IsCurrent(TrackEntry entry)
        {
            return entry.TrackIndex < tracks.Count && tracks[entry.TrackIndex] == entry;
        }

        internal void RaiseComplete(int trackIndex, int loopCount)
        {
            if (Complete != null) Complete(this, trackIndex, loopCount);
        }

        internal void RaiseEvent(int trackIndex, Event e)
        {
            if (Event != null) Event(this, trackIndex, e);
        }
    }
}
