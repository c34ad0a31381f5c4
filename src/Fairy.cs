using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fairy, kept as a prefab under fairys/: the skills it brings, its texts and its looks. A
/// blocked fairy is still to be freed on the map.
/// </summary>
public class Fairy : MonoBehaviour
{
    public List<Skill> Skills = new List<Skill>();

    /// <summary>
    /// The localization key of its name.
    /// </summary>
    public string FairyName;

    public string Description;

    public string firstDescription;

    /// <summary>
    /// Place on the fairy screen, from 0.
    /// </summary>
    public int ScreenOrder;

    public Color ItemColor;

    /// <summary>
    /// Active from the start, before any level frees it.
    /// </summary>
    public bool DefaultActive;

    public Sprite SpriteFaide;

    public Sprite SpriteSmall;

    public SkeletonGraphic GUIAnimation;

    [System.NonSerialized]
    public bool Blocked;

    /// <summary>
    /// Set while the fairy's tutorial is running.
    /// </summary>
    [System.NonSerialized]
    public bool Tutorial;
}
