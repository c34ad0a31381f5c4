using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A skill chest on the map beside the level that gives the skill. Chests holds the chests on the
/// loaded map by level index; opening one plays its opening and hands out the skill of its level.
/// </summary>
public class Chest : MonoBehaviour
{
    public static Dictionary<int, Chest> Chests;

    private LevelPoint point;

    public static Chest Init(LevelPoint point)
    {
        TerrainRoll terRoll = FindObjectOfType<TerrainRoll>();
        var ret = Instantiate(terRoll.Chest);
        ret.point = point;
        ret.transform.SetParent(point.transform);
        ret.transform.localPosition = new Vector3(0, 0.15f, 0.25f);
        ret.gameObject.layer = LayerMask.NameToLayer("GlobalMap");
        Chests[point.Info.Index] = ret;
        return ret;
    }

    public void Update()
    {
        // Keeps the chest facing the same way as the map camera.
        transform.rotation = GlobalMapMain.Current.Camera3D.transform.rotation;
    }

    void OnMouseDown()
    {
        FindObjectOfType<TerrainRoll>().OnMouseDown();
    }

    void OnMouseDrag()
    {
        FindObjectOfType<TerrainRoll>().OnMouseDrag();
    }

    void OnMouseUp()
    {
        FindObjectOfType<TerrainRoll>().OnMouseUp();
    }

    void OnMouseUpAsButton()
    {
        if (AnimatedPanel.LockPanel != null)
            return;
        BubbleMessage.OnPreShow(point, gameObject);
    }

    /// <summary>
    /// The skill reward opens 0.2 s later, while the lid comes up.
    /// </summary>
    public void Open()
    {
        var anim = GetComponentInChildren<SkeletonAnimation>();
        if (anim != null)
            SkeletalAnimationTools.PlayAnimation(anim, "open", false);
        BubbleMessage.Reset();
        GlobalMapMain.Current.OnGetNewSkill(point.Info);
    }
}
