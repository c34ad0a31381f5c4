using UnityEngine;

/// <summary>
/// The speech bubble over a map object that tells what passing its level brings: the freed fairy,
/// the skill chest, the gate or the beggar. One bubble is shown at a time, for ShowTime seconds; a
/// second press on the same object hides it.
/// </summary>
public class BubbleMessage : MonoBehaviour
{
    public const float ShowTime = 3f;

    private static BubbleMessage Current;

    private GameObject owner;

    public static void OnPreShow(LevelPoint point, GameObject owner)
    {
        bool sameOwner = Current != null && Current.owner == owner;
        Reset();
        if (sameOwner)
            return;

        var bubble = Instantiate(Resources.Load<BubbleMessage>("chapters/BubbleMessage"));
        bubble.owner = owner;
        bubble.transform.SetParent(owner.transform);
        bubble.transform.localPosition = new Vector3(0, 0.5f, 0);
        bubble.gameObject.layer = owner.layer;
        // Level numbers are shown from 1.
        string text = point == null
            ? Localization.GetLocalizedString(MessageKey(null, owner))
            : Localization.GetLocalizedString(MessageKey(point, owner), point.Info.Index + 1);
        bubble.GetComponentInChildren<TextMesh>().text = text;
        Current = bubble;
        Destroy(bubble.gameObject, ShowTime);
    }

    public static void Reset()
    {
        if (Current != null)
            Destroy(Current.gameObject);
        Current = null;
    }

    private static string MessageKey(LevelPoint point, GameObject owner)
    {
        // Without a level it is the start marker of the first scroll.
        if (point == null)
            return "key_bubble_start";
        if (owner.GetComponentInParent<WallPass>() != null)
            return "key_bubble_wallpass";
        if (owner.GetComponentInParent<Chest>() != null)
            return "key_bubble_chest";
        if (owner.GetComponentInParent<PoorGuy>() != null)
            return "key_bubble_poorguy";
        return "key_bubble_fairy";
    }

    private void Update()
    {
        // Keeps the bubble facing the same way as the map camera.
        transform.rotation = GlobalMapMain.Current.Camera3D.transform.rotation;
    }
}
