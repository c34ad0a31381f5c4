/// <summary>
/// The kind of a level gift. The unlimited-life gifts stay together in rising order, since they
/// are tested as a range.
/// </summary>
public enum CSDType
{
    PowerupCount,
    SkillLevel,
    Gems,
    UnllimLife1h,
    UnllimLife2h,
    UnllimLife4h,
    UnllimLife6h
}
