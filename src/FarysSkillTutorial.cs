using System;

/// <summary>
/// One step of a fairy tutorial: the skill (by id) it opens, with an optional message.
/// </summary>
[Serializable]
public class FarysSkillTutorial
{
    public bool ActivateSkill;

    public string SkillName;

    public string Description;
}
