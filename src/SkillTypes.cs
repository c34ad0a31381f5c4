/// <summary>
/// Where a skill panel or button is shown: the fairy list, one fairy's page, the level's bottom
/// panel, or the booster reel.
/// </summary>
public enum TypeScreen
{
    ALL_VIEWER,
    PERSONAL_VIEWER,
    DOWN_VIEWER,
    REEL_VIEWER
}

public enum SkillsType
{
    None,
    All,
    Skill,
    Booster,
    Powerup
}

/// <summary>
/// Whether a skill must first be applied to, or applied to and then used on, a blocker cell.
/// </summary>
public enum ScenarioType
{
    None,
    BlockersApply,
    BlockersApplyAndUse
}

public enum MoveLimitsType
{
    No,
    Yes
}

public enum SpecificSkill
{
    None,
    PowerBust
}
