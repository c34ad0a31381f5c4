/// <summary>
/// Why gems were added, as reported to analytics.
/// </summary>
public enum CurrencyAddReason
{
    Gift,
    Purchase,
    ElementBonus
}

/// <summary>
/// Why gems were spent, as reported to analytics: gems only go on the game's own offers.
/// </summary>
public enum CurrencySubReason
{
    InGamePurchase
}

/// <summary>
/// The level result sent at a level's end: 1 for a win, 0 otherwise.
/// </summary>
public enum AnalyticsLevelResult
{
    Lose = 0,
    Win = 1
}

/// <summary>
/// Stars sent at a level's end: 0 to 3, and 4 when the gift was won too.
/// </summary>
public enum AnalyticsLevelStars
{
    None = 0,
    One = 1,
    Two = 2,
    Three = 3,
    Gift = 4
}

public enum AnalyticsUsedSkills
{
    No = 0,
    Yes = 1
}

public enum AnalyticsPurchaseResult
{
    Success,
    Fail,
    ServerDoesNotAllow,
    ServerTimeout
}

/// <summary>
/// How a gate on the map was passed: its waiting time ran out, or it was paid for with gems.
/// </summary>
public enum WallPassReason
{
    TimeReached,
    Gems
}
