// Stand-in for the spine-unity runtime (namespace Spine.Unity and its SkeletonAnimation and
// SkeletonGraphic components). Written for this project; it is not Esoteric Software's code.
// The game's files use the two components both with and without `using Spine.Unity`, so they are
// declared in the global namespace, where every file finds them; Spine.Unity holds the interfaces
// that they implement. Nothing is drawn: each component keeps a list of animations (plain data
// that a data file can set) and advances its AnimationState once a frame by Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public interface IAnimationStateComponent
    {
        Spine.AnimationState AnimationState { get; }
    }

    public interface ISkeletonComponent
    {
        Spine.Skeleton Skeleton { get; }
    }

    // The runtime side of a skeleton component: built from its animation list, and rebuilt when
    // the component is a copy made by Instantiate (the owner id then differs).
    internal sealed class SkeletonRuntime
    {
        public int OwnerId;
        public Spine.Skeleton Skeleton;
        public Spine.AnimationState State;

        public static SkeletonRuntime Ensure(SkeletonRuntime current, UnityEngine.Object owner, Func<List<Spine.Animation>> animations,
            bool overwrite, string startingAnimation, bool startingLoop)
        {
            if (!overwrite && current != null && current.OwnerId == owner.GetInstanceID()) return current;
            var data = new Spine.SkeletonData(animations);
            var r = new SkeletonRuntime
            {
                OwnerId = owner.GetInstanceID(),
                Skeleton = new Spine.Skeleton(data),
                State = new Spine.AnimationState(data)
            };
            if (!string.IsNullOrEmpty(startingAnimation) && data.FindAnimation(startingAnimation) != null)
                r.State.SetAnimation(0, startingAnimation, startingLoop);
            return r;
        }
    }
}

/// <summary>A Spine skeleton in the world (drawn by the MeshRenderer beside it in Unity).</summary>
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class SkeletonAnimation : MonoBehaviour, Spine.Unity.IAnimationStateComponent, Spine.Unity.ISkeletonComponent
{
    /// <summary>The skeleton's animations; when empty, any name plays for 1 s with no events.</summary>
    public List<Spine.Animation> animations = new List<Spine.Animation>();
    /// <summary>Played from the start on Initialize when set.</summary>
    public string AnimationName;
    public bool loop;

    [NonSerialized] Spine.Unity.SkeletonRuntime runtime;

    Spine.Unity.SkeletonRuntime EnsureRuntime(bool overwrite)
    {
        return runtime = Spine.Unity.SkeletonRuntime.Ensure(runtime, this, () => animations, overwrite, AnimationName, loop);
    }

    public Spine.AnimationState state { get { return EnsureRuntime(false).State; } }
    public Spine.AnimationState AnimationState { get { return EnsureRuntime(false).State; } }
    public Spine.Skeleton skeleton { get { return EnsureRuntime(false).Skeleton; } }
    public Spine.Skeleton Skeleton { get { return EnsureRuntime(false).Skeleton; } }
    public bool valid { get { return runtime != null && runtime.OwnerId == GetInstanceID(); } }

    /// <summary>Builds the skeleton and its AnimationState; with overwrite, anew (dropping handlers).</summary>
    public void Initialize(bool overwrite) { EnsureRuntime(overwrite); }

    public void Awake() { Initialize(false); }

    public void Update()
    {
        if (valid) runtime.State.Update(Time.deltaTime);
    }
}

/// <summary>A Spine skeleton drawn as a UI graphic (its tint is Graphic.color).</summary>
public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic, Spine.Unity.IAnimationStateComponent, Spine.Unity.ISkeletonComponent
{
    /// <summary>The skeleton's animations; when empty, any name plays for 1 s with no events.</summary>
    public List<Spine.Animation> animations = new List<Spine.Animation>();
    /// <summary>Played from the start on Initialize when set.</summary>
    public string startingAnimation;
    public bool startingLoop;

    [NonSerialized] Spine.Unity.SkeletonRuntime runtime;

    Spine.Unity.SkeletonRuntime EnsureRuntime(bool overwrite)
    {
        return runtime = Spine.Unity.SkeletonRuntime.Ensure(runtime, this, () => animations, overwrite, startingAnimation, startingLoop);
    }

    public Spine.AnimationState AnimationState { get { return EnsureRuntime(false).State; } }
    public Spine.Skeleton Skeleton { get { return EnsureRuntime(false).Skeleton; } }
    public bool IsValid { get { return runtime != null && runtime.OwnerId == GetInstanceID(); } }

    /// <summary>Builds the skeleton and its AnimationState; with overwrite, anew (dropping handlers).</summary>
    public void Initialize(bool overwrite) { EnsureRuntime(overwrite); }

    public void Awake() { Initialize(false); }

    public void Update()
    {
        if (IsValid) runtime.State.Update(Time.deltaTime);
    }
}
