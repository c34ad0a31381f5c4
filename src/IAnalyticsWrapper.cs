using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Analytics wrapper abstaraction
/// </summary>
public  abstract class IAnalyticsWrapper
{
    public abstract string GetWrapperName();

    /// <summary>
    /// Must run before events are recorded. Returns whether the service can now take events.
    /// </summary>
    public abstract bool Initialize(Integration intergration);
    public abstract void UpdateUserInfo();

    /// <summary>
    /// Both wrappers turn levelIndex into a name through
    /// AnalyticsController.GetCurrentLevelNameByIndex.
    /// </summary>
    public abstract void EventLevelStart(int levelIndex);
    public abstract void EventLevelEnd(int levelIndex, AnalyticsLevelResult result, AnalyticsLevelStars stars, AnalyticsUsedSkills usedSkills, int turnsLeft, int score);
    public abstract void EventSkillUsed(string skillName, bool active, int currentLevelIndex);

    /// <summary>
    /// Records the start time and level index that EventSessionEnd uses for duration and levels
    /// completed.
    /// </summary>
    public abstract void EventSessionStart(int currentLevelIndex);
    /// <summary>
    /// currentLevelIndex is compared with the index given to EventSessionStart to count levels
    /// completed.
    /// </summary>
    public abstract void EventSessionEnd(int currentLevelIndex);

    public abstract void EventTollBoothPassed(int levelIndex, WallPassReason reson);

    public abstract void EventIncreaseGems(int levelIndex, CurrencyAddReason reason, int value);
    public abstract void EventDecreaseGems(int levelIndex, CurrencySubReason reason, int value);
    public abstract void EventFirstGemsAdd(int levelIndex, int value);
    public abstract void EventFirstGemsSub(int levelIndex, int value);

    /// <summary>
    /// You have to call it one time on current UI window opening. If null is sended for
    /// uiElement param you track user view. 
    /// </summary>
    public abstract void EventUI(string uiWindow, string uiElement);

    /// <summary>
    /// Both implementations report cost in USD.
    /// </summary>
    public abstract void EventPurchase(string productID, int amount, int cost, AnalyticsPurchaseResult result, string transactionID);
}
