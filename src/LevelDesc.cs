using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One level of the story line, as the StoryLine data sets it: its name (the prefab under
/// levels/), kind, rewards, messages and map extras. As in Unity's serialization, the tutorial and
/// message fields are never null. Index and Chapter are filled in by StoryLine.Initialize.
/// </summary>
[Serializable]
public class LevelDesc
{
    public string Name;

    public LevelType Type;

    /// <summary>
    /// The fairy freed by passing this level, by name.
    /// </summary>
    public string Fairy;

    /// <summary>
    /// The skill in this level's chest, by id.
    /// </summary>
    public string Skill;

    /// <summary>
    /// Gems given instead of a skill when the chest holds none.
    /// </summary>
    public int AltGemsCount;

    public string Description;

    public string RewardDescription;

    public FarysTutorial FrTutorial = new FarysTutorial();

    public InfistrokSystem CoreElmemex = new InfistrokSystem();

    public List<InfistrokSystem> StoryElmemex = new List<InfistrokSystem>();

    /// <summary>
    /// The gate placed after this level on the map, if any.
    /// </summary>
    public GameObject WallPass;

    public PoorGuy PoorGuy;

    public Texture Icon;

    public Texture IconGray;

    /// <summary>
    /// Position in the whole story, from 0.
    /// </summary>
    [NonSerialized]
    public int Index;

    [NonSerialized]
    public StoryLine.ChapterDesc Chapter;
}
