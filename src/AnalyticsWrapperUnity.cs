/*
 * Forwards the game's analytics calls to Unity Analytics, mapping each IAnalyticsWrapper method
 * onto Analytics.CustomEvent or Analytics.Transaction, with parameters keyed by the
 * AnalyticsSettings constants. Initialize registers the user ID from the settings asset, sends the
 * app version and sets isValidState. Until that has happened, every other method returns without
 * sending anything. Level and session starts store timestamps and a level index, which the
 * matching end methods subtract from to report durations and progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsWrapperUnity : IAnalyticsWrapper
{
    #region SERVICE_VARS
    /// <summary>
    /// Set only by Initialize and never cleared. It gates UpdateUserInfo and every event method.
    /// </summary>
    private bool isValidState = false;
    #endregion

    #region GAMEPLAY_METRIC_VARS
    /// <summary>
    /// Realtime timestamps taken by the start methods. Both default to 0, so an end called without
    /// a start measures from app launch.
    /// </summary>
    private double levelTime;
    private double sessionTime;
    private int sessionStartedWithLevelIndex;
    #endregion


    public override string GetWrapperName()
    {
        return "AnalyticsWrapperUnity";
    }

    /// <summary>
    /// The integration argument is not used, and true is returned whatever the Analytics calls
    /// produce.
    /// </summary>
    public override bool Initialize(Integration intergration)
    {
        Analytics.SetUserId(AnalyticsController.Instance.analyticsSettings.UserID);
        Analytics.CustomEvent(AnalyticsSettings.EVENT_APPVERSION
                                        , new Dictionary<string, object>
                                            {
                                                { AnalyticsSettings.PARAM_APPVER, Application.version }
                                            });
        // The flag must be set before calling UpdateUserInfo, because that method returns early
        // while it is false.
        isValidState = true;
        UpdateUserInfo();

        return true;
    }

    /// <summary>
    /// Sends gender and birth year from the settings asset, and can be called again after UserAge
    /// or UserGender change.
    /// </summary>
    public override void UpdateUserInfo()
    {
        if (!isValidState)
        { return; }

        Analytics.SetUserGender(AnalyticsController.Instance.analyticsSettings.UserGender);
        // Birth year is the current year minus UserAge: an age of 30 gives the current year minus
        // 30.
        Analytics.SetUserBirthYear(System.DateTime.Now.Year - AnalyticsController.Instance.analyticsSettings.UserAge);
    }
    #region EVENTS LONGTERM
    #region EVENTS LONGTERM: SESSION
    public override void EventSessionStart(int currentLevelIndex)
    {
        if (!isValidState)
        { return; }

        // Uses the CustomEvent overload that takes a Vector3, so Vector3.one is sent as position
        // data instead of a parameter dictionary.
        Analytics.CustomEvent(AnalyticsSettings.EVENT_SESSION_START, Vector3.one);

        sessionTime = Time.realtimeSinceStartup;
        sessionStartedWithLevelIndex = currentLevelIndex;
    }

    public override void EventSessionEnd(int currentLevelIndex)
    {
        if (!isValidState)
        { return; }

        double time_interval = Time.realtimeSinceStartup - sessionTime;
        // Absolute index distance: a session started at level 2 and ending at 5 gives 3.
        int levelsCompleted = Math.Abs(currentLevelIndex - sessionStartedWithLevelIndex);
        Analytics.CustomEvent(AnalyticsSettings.EVENT_SESSION_END,
                                            new Dictionary<string, object>
                                            {
                                                {AnalyticsSettings.PARAM_TIME, time_interval },
                                                {AnalyticsSettings.PARAM_LEVELS_COMPLETED, levelsCompleted },
                                            });
    }
    #endregion
    #region EVENTS LONGTERM: IMPRESSION
    public override void EventTollBoothPassed(int levelIndex, WallPassReason reson)
    {
        if (!isValidState)
        { return; }

        // The tollbooth ID parameter holds the level name for levelIndex.
        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        Analytics.CustomEvent(AnalyticsSettings.EVENT_TOLLBOOTH_PASSED,
                                            new Dictionary<string, object>
                                            {
                                                {AnalyticsSettings.PARAM_TOLLBOOTHID, nameByIndex },
                                                {AnalyticsSettings.PARAM_REASON_PTB, reson }
                                            });
    }
    #region EVENTS LONGTERM: IMPRESSION: CURRENCY
    public override void EventIncreaseGems(int levelIndex, CurrencyAddReason reason, int value)
    {
        if (!isValidState)
        { return; }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        Analytics.CustomEvent(AnalyticsSettings.EVENT_INCREASE_GEMS,
                                            new Dictionary<string, object>
                                            {
                                                {AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex },
                                                {AnalyticsSettings.PARAM_REASON_CAR, reason },
                                                {AnalyticsSettings.PARAM_AMOUNT, value }
                                            });
    }
    public override void EventDecreaseGems(int levelIndex, CurrencySubReason reason, int value)
    {
        if (!isValidState)
        { return; }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        Analytics.CustomEvent(AnalyticsSettings.EVENT_DECREASE_GEMS,
                                            new Dictionary<string, object>
                                            {
                                                {AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex },
                                                {AnalyticsSettings.PARAM_REASON_CSR, reason },
                                                {AnalyticsSettings.PARAM_AMOUNT, value }
                                            });
    }
    public override void EventFirstGemsAdd(int levelIndex, int value)
    {
        if (!isValidState)
        { return; }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        // The amount is sent as a string in both first-gems events, whereas the increase and
        // decrease events send it as an int.
        Analytics.CustomEvent(AnalyticsSettings.EVENT_FIRST_GEMSADD,
                                            new Dictionary<string, object>
                                            {
                                                {AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex },
                                                {AnalyticsSettings.PARAM_AMOUNT, value.ToString() }
                                            });

    }
    public override void EventFirstGemsSub(int levelIndex, int value)
    {
        if (!isValidState)
        { return; }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        Analytics.CustomEvent(AnalyticsSettings.EVENT_FIRST_GEMSSUB,
                                            new Dictionary<string, object>
                                            {
                                                {AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex },
                                                {AnalyticsSettings.PARAM_AMOUNT, value.ToString() }
                                            });
    }
    public override void EventUI(string uiWindow, string uiElement)
    {
        if (!isValidState)
        { return; }

        // The event name is the prefix plus the window name, so each window becomes its own event.
        // With no element, null is passed as the data dictionary.
        if (string.IsNullOrEmpty(uiElement))
        {
            Analytics.CustomEvent(AnalyticsSettings.EVENT_UIEVENT_PREFIX + uiWindow, null);
        }
        else
        {
            Analytics.CustomEvent(AnalyticsSettings.EVENT_UIEVENT_PREFIX + uiWindow,
                                                new Dictionary<string, object>
                                                {
                                                    {AnalyticsSettings.PARAM_UIELEMENT, uiElement }
                                                });
        }
    }
    #endregion
    #endregion
    #endregion
    public override void EventPurchase(string productID, int amount, int cost, AnalyticsPurchaseResult result, string transactionID)
    {
        if (!isValidState)
        { return; }

        // Successful purchases go through Analytics.Transaction with the cost in USD, and neither
        // amount nor transaction ID is sent on that path. Any other result becomes a purchase
        // custom event with product, amount and result.
        if (result == AnalyticsPurchaseResult.Success)
        {
            Analytics.Transaction(productID, cost, "USD");
        }
        else
        {
            Analytics.CustomEvent(AnalyticsSettings.EVENT_PURCHASE,
                                            new Dictionary<string, object>
                                            {
                                                { AnalyticsSettings.PARAM_PRODUCTID, productID },
                                                { AnalyticsSettings.PARAM_AMOUNT, amount },
                                                { AnalyticsSettings.PARAM_RESULT, result}
                                            });
        }
    }

    public override void EventLevelStart(int levelIndex)
    {
        if (!isValidState)
        { return; }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        Analytics.CustomEvent(AnalyticsSettings.EVENT_LEVEL_START,
                                            new Dictionary<string, object>
                                            {
                                                {AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex }
                                            });
        // Only the timestamp is stored here. The level index is not kept, because EventUI in this
        // wrapper sends no level.
        levelTime = Time.realtimeSinceStartup;
    }

    public override void EventLevelEnd(int levelIndex, AnalyticsLevelResult result, AnalyticsLevelStars stars, AnalyticsUsedSkills usedSkills, int turnsLeft, int score)
    {
        if (!isValidState)
        { return; }

        // Elapsed seconds since EventLevelStart: 40.0 to 95.5 gives 55.5.
        double time_interval = Time.realtimeSinceStartup - levelTime;
        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        // A single level_end event covers wins and losses alike. Result, stars and skill use are
        // sent as enum name strings, while turns, score and time stay numeric.
        Analytics.CustomEvent(AnalyticsSettings.EVENT_LEVEL_END,
                                            new Dictionary<string, object>
                                            {
                                                {AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex },
                                                { AnalyticsSettings.PARAM_RESULT, result.ToString() },
                                                {AnalyticsSettings.PARAM_LEVEL_TURNSLEFT, turnsLeft },
                                                {AnalyticsSettings.PARAM_STARS, stars.ToString() },
                                                {AnalyticsSettings.PARAM_IS_USED_SKILLS, usedSkills.ToString() },
                                                {AnalyticsSettings.PARAM_SCORE, score },
                                                {AnalyticsSettings.PARAM_TIME, time_interval },
                                            });
    }

    public override void EventSkillUsed(string skillName, bool active, int currentLevelIndex)
    {
        if (!isValidState)
        { return; }

        // The level name is resolved from the index passed in rather than from any stored state.
        var nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(currentLevelIndex);
        Analytics.CustomEvent(AnalyticsSettings.EVENT_SKILLUSED,
                                            new Dictionary<string, object>
                                            {
                                                { AnalyticsSettings.PARAM_SKILLNAME, skillName },
                                                { AnalyticsSettings.PARAM_SKILLAISCTIVE, active },
                                                { AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex }
                                            });
    }
}
