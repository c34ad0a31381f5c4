using System;
using System.Collections.Generic;

/// <summary>
/// A fairy's tutorial before a level: the fairy (by name) shown with its message, and the skills
/// it opens one after another.
/// </summary>
[Serializable]
public class FarysTutorial
{
    public string Fairy;

    public List<FarysSkillTutorial> Skills = new List<FarysSkillTutorial>();

    /// <summary>
    /// Keeps the fairy screen open when the tutorial ends instead of starting the level.
    /// </summary>
    public bool DontStartLevel;

    public string Description;
}
