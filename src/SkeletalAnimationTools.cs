using Spine;
using UnityEngine;

/// <summary>
/// Shortcuts for Spine skeletons. In the global namespace because its callers import Zenrevik,
/// Farfalla or neither.
/// </summary>
public static class SkeletalAnimationTools
{
    /// <summary>
    /// Plays the named animation on track 0 from its start. An animation the skeleton lacks throws.
    /// </summary>
    public static TrackEntry PlayAnimation(SkeletonAnimation animation, string name, bool loop)
    {
        return animation.state.SetAnimation(0, name, loop);
    }

    /// <summary>
    /// Whether the skeleton has an animation of that name.
    /// </summary>
    public static bool FindAnimation(SkeletonAnimation animation, string name)
    {
        return animation.Skeleton.Data.FindAnimation(name) != null;
    }

    /// <summary>
    /// The world size of the skeleton as drawn: the bounds of its MeshRenderer.
    /// </summary>
    public static Vector3 GetSize(SkeletonAnimation animation)
    {
        return animation.GetComponent<MeshRenderer>().bounds.size;
    }
}
