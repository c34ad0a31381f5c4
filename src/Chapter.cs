using UnityEngine;

/// <summary>
/// Sits on a chapter's map prefab and gives the sky and fog that the map blends between chapters.
/// </summary>
public class Chapter : MonoBehaviour
{
    public Color SkyUpColor;

    public Color SkyDownColor;

    public float FogStartDistance;

    public float FogEndDistance;
}
