/*
 * Sends the game's analytics to DeltaDNA through the Singleton<DDNA> SDK instance, turning each
 * IAnalyticsWrapper call into a GameEvent built from the AnalyticsSettings name constants.
 * Initialize stops any running SDK session, sets logging and the client version, starts the SDK
 * with the live environment key and the two URLs, then records a game_version event. Every event
 * method first calls ValidateState, which reinitializes the SDK when it is not started or has no
 * user ID, and drops the event if that still fails. Level and session starts store timestamps and
 * level indices that the matching end methods and EventUI read later.
 */
using UnityEngine;
using DeltaDNA;
using System;

public class AnalyticsWrapperDeltaDNA : IAnalyticsWrapper
{
    /// <summary>
    /// Holds the Time.realtimeSinceStartup value captured by EventLevelStart. The field defaults to
    /// 0, so an end without a prior start measures from application launch.
    /// </summary>
    private double levelTime;
    private double sessionTime;
    /// <summary>
    /// The level index at session start, which EventSessionEnd uses to count levels progressed.
    /// </summary>
    private int sessionStartedWithLevelIndex;
    /// <summary>
    /// Updated by both EventLevelStart and EventSessionStart. EventUI tags UI events with the level
    /// name from whichever of those two ran last.
    /// </summary>
    private int lastLevelStartedIndex;

    private Integration _integration;

    /// <summary>
    /// Returns the integration client's GUID when an integration was supplied, otherwise a fixed
    /// placeholder string. Initialize passes this value to StartSDK as the user ID.
    /// </summary>
    public string UniqUserID
    {
        get
        {
            if (_integration != null)
            {
                return _integration.Client.ClientGUID;
            }
            else
            {
                return "Unkwnown";
            }
        }
    }

    public override string GetWrapperName()
    {
        return "AnalyticsWrapperDeltaDNA";
    }

    /// <summary>
    /// If the SDK is not started, or its user ID is null or empty, this reruns Initialize with the
    /// stored integration, which stops and restarts the SDK. The state is checked again after that
    /// attempt, so callers get false only when the restart also failed. Because this runs on every
    /// event call, each event attempts a restart while the SDK stays unusable.
    /// </summary>
    private bool ValidateState()
    {
        if (!Singleton<DDNA>.Instance.Started || String.IsNullOrEmpty(Singleton<DDNA>.Instance.UserID))
        {
            Initialize(_integration);
        }
        return Singleton<DDNA>.Instance.Started && !String.IsNullOrEmpty(Singleton<DDNA>.Instance.UserID);
    }

    public override bool Initialize(Integration intergration)
    {
        // Stored first because UniqUserID, which supplies the user ID for StartSDK below, reads
        // this field.
        _integration = intergration;

        // Stop previes session
        if (Singleton<DDNA>.Instance.Started)
        {
            Singleton<DDNA>.Instance.StopSDK();
        }

        Debug.Log("AnalyticsWrapperDeltaDNA.Initialize() +++");
        // Enum.Parse throws ArgumentException when DDNADebugLevel names no Logger.Level member,
        // and ArgumentNullException when it is null. Either way, initialization stops before the
        // SDK is started.
        DeltaDNA.Logger.Level logLevel = (DeltaDNA.Logger.Level)Enum.Parse(typeof(DeltaDNA.Logger.Level), AnalyticsController.Instance.analyticsSettings.DDNADebugLevel);
        Singleton<DDNA>.Instance.SetLoggingLevel(logLevel);
        Singleton<DDNA>.Instance.ClientVersion = Application.version;
                string _environmentKey = AnalyticsController.Instance.analyticsSettings.DDNAEnvironment_Key_LIVE;
                Singleton<DDNA>.Instance.StartSDK(_environmentKey, AnalyticsController.Instance.analyticsSettings.DDNACollect_URL, AnalyticsController.Instance.analyticsSettings.DDNAEngage_URL, UniqUserID);

        // If StartSDK left the SDK stopped, no version event is recorded and false is returned.
        // ValidateState will then try again on the next event.
        if (!Singleton<DDNA>.Instance.Started)
        {
            Debug.Log("AnalyticsWrapperDeltaDNA.Initialize() --- Fail!");
            return Singleton<DDNA>.Instance.Started;
        }
        Debug.Log("AnalyticsWrapperDeltaDNA.Initialize() --- res: " + Singleton<DDNA>.Instance.Started);

        // Recorded after every successful start, so each restart triggered through ValidateState
        // records the version again.
        GameEvent gameEventVersion = new GameEvent(AnalyticsSettings.EVENT_APPVERSION)
                                    .AddParam(AnalyticsSettings.PARAM_APPVER, Application.version);
        Singleton<DDNA>.Instance.RecordEvent(gameEventVersion);
        return Singleton<DDNA>.Instance.Started;
    }

    public override void UpdateUserInfo()
    {
    }

    public override void EventLevelStart(int levelIndex)
    {
        if (!ValidateState())
        {
            return;
        }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        GameEvent gameEventLevel
                                = new GameEvent(AnalyticsSettings.EVENT_LEVEL_START)
                                    .AddParam(AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex);
        Singleton<DDNA>.Instance.RecordEvent(gameEventLevel);

        // These fields are set only after the ValidateState check passes. An early return
        // therefore leaves the previous level's timestamp and index in place.
        levelTime = Time.realtimeSinceStartup;
        lastLevelStartedIndex = levelIndex;
    }

    public override void EventLevelEnd(int levelIndex, AnalyticsLevelResult result, AnalyticsLevelStars stars, AnalyticsUsedSkills usedSkills, int turnsLeft, int score)
    {
        if (!ValidateState())
        {
            return;
        }

        // Seconds since the last EventLevelStart: a start at 120.5 and an end at 185.0 give 64.5.
        double time_interval = Time.realtimeSinceStartup - levelTime;
        string levelID = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        GameEvent gameEventLevel;
        // The skills enum is reduced to a bool, and only AnalyticsUsedSkills.Yes gives true.
        bool isUsedSkills = (usedSkills == AnalyticsUsedSkills.Yes);
        // Any result other than Win is reported as level_failed. Both branches send the same
        // parameters.
        if (result == AnalyticsLevelResult.Win)
        {
            gameEventLevel
                            = new GameEvent(AnalyticsSettings.EVENT_LEVEL_COMPLETED)
                            .AddParam(AnalyticsSettings.PARAM_LEVEL_ID, levelID)
                            .AddParam(AnalyticsSettings.PARAM_LEVEL_TURNSLEFT, turnsLeft)
                            .AddParam(AnalyticsSettings.PARAM_STARS, stars)
                            .AddParam(AnalyticsSettings.PARAM_IS_USED_SKILLS, isUsedSkills)
                            .AddParam(AnalyticsSettings.PARAM_SCORE, score)
                            .AddParam(AnalyticsSettings.PARAM_TIME, time_interval);
        }
        else
        {
            gameEventLevel
                            = new GameEvent(AnalyticsSettings.EVENT_LEVEL_FAILED)
                            .AddParam(AnalyticsSettings.PARAM_LEVEL_ID, levelID)
                            .AddParam(AnalyticsSettings.PARAM_LEVEL_TURNSLEFT, turnsLeft)
                            .AddParam(AnalyticsSettings.PARAM_STARS, stars)
                            .AddParam(AnalyticsSettings.PARAM_IS_USED_SKILLS, isUsedSkills)
                            .AddParam(AnalyticsSettings.PARAM_SCORE, score)
                            .AddParam(AnalyticsSettings.PARAM_TIME, time_interval);

        }
        Singleton<DDNA>.Instance.RecordEvent(gameEventLevel);
    }

    public override void EventSkillUsed(string skillName, bool active, int currentLevelIndex)
    {
        if (!ValidateState())
        {
            return;
        }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(currentLevelIndex);
        GameEvent gameEventLevel
                               = new GameEvent(AnalyticsSettings.EVENT_SKILLUSED)
                                   .AddParam(AnalyticsSettings.PARAM_SKILLNAME, skillName)
                                   .AddParam(AnalyticsSettings.PARAM_SKILLAISCTIVE, active)
                                   .AddParam(AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex);
        Singleton<DDNA>.Instance.RecordEvent(gameEventLevel);
    }

    public override void EventSessionStart(int currentLevelIndex)
    {
        if (!ValidateState())
        {
            return;
        }

        GameEvent gameEvent
                                = new GameEvent(AnalyticsSettings.EVENT_SESSION_START);
        Singleton<DDNA>.Instance.RecordEvent(gameEvent);

        sessionTime = Time.realtimeSinceStartup;
        sessionStartedWithLevelIndex = currentLevelIndex;
        // Also resets the index EventUI uses, so UI events carry the session's starting level
        // until a level start is recorded.
        lastLevelStartedIndex = currentLevelIndex;
    }

    public override void EventSessionEnd(int currentLevelIndex)
    {
        if (!ValidateState())
        {
            return;
        }

        double time_interval = Time.realtimeSinceStartup - sessionTime;
        // Absolute difference of the two level indices: starting at 3 and ending at 7 gives 4. It
        // measures index distance, not a count of completions, and is never negative.
        int levelsCompleted = Math.Abs(currentLevelIndex - sessionStartedWithLevelIndex);
        GameEvent gameEvent
                                = new GameEvent(AnalyticsSettings.EVENT_SESSION_END)
                                    .AddParam(AnalyticsSettings.PARAM_TIME, time_interval)
                                    .AddParam(AnalyticsSettings.PARAM_LEVELS_COMPLETED, levelsCompleted);
        Singleton<DDNA>.Instance.RecordEvent(gameEvent);
    }

    public override void EventTollBoothPassed(int levelIndex, WallPassReason reson)
    {
        if (!ValidateState())
        {
            return;
        }

        // The tollbooth ID parameter is filled with the level name for levelIndex.
        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        GameEvent gameEvent
                                = new GameEvent(AnalyticsSettings.EVENT_TOLLBOOTH_PASSED)
                                    .AddParam(AnalyticsSettings.PARAM_TOLLBOOTHID, nameByIndex)
                                    .AddParam(AnalyticsSettings.PARAM_REASON_PTB, reson);
        Singleton<DDNA>.Instance.RecordEvent(gameEvent);
    }

    public override void EventIncreaseGems(int levelIndex, CurrencyAddReason reason, int value)
    {
        if (!ValidateState())
        {
            return;
        }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        GameEvent gameEvent
                                = new GameEvent(AnalyticsSettings.EVENT_INCREASE_GEMS)
                                    .AddParam(AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex)
                                    .AddParam(AnalyticsSettings.PARAM_REASON_CAR, reason)
                                    .AddParam(AnalyticsSettings.PARAM_AMOUNT, value);

        Singleton<DDNA>.Instance.RecordEvent(gameEvent);
    }

    public override void EventDecreaseGems(int levelIndex, CurrencySubReason reason, int value)
    {
        if (!ValidateState())
        {
            return;
        }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        GameEvent gameEvent
                                = new GameEvent(AnalyticsSettings.EVENT_DECREASE_GEMS)
                                    .AddParam(AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex)
                                    .AddParam(AnalyticsSettings.PARAM_REASON_CSR, reason)
                                    .AddParam(AnalyticsSettings.PARAM_AMOUNT, value);
        Singleton<DDNA>.Instance.RecordEvent(gameEvent);
    }

    public override void EventFirstGemsAdd(int levelIndex, int value)
    {
        if (!ValidateState())
        {
            return;
        }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        GameEvent gameEvent
                                = new GameEvent(AnalyticsSettings.EVENT_FIRST_GEMSADD)
                                    .AddParam(AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex)
                                    .AddParam(AnalyticsSettings.PARAM_AMOUNT, value);
        Singleton<DDNA>.Instance.RecordEvent(gameEvent);
    }

    public override void EventFirstGemsSub(int levelIndex, int value)
    {
        if (!ValidateState())
        {
            return;
        }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(levelIndex);
        GameEvent gameEvent
                                = new GameEvent(AnalyticsSettings.EVENT_FIRST_GEMSSUB)
                                    .AddParam(AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex)
                                    .AddParam(AnalyticsSettings.PARAM_AMOUNT, value);
        Singleton<DDNA>.Instance.RecordEvent(gameEvent);
    }

    public override void EventUI(string uiWindow, string uiElement)
    {
        if (!ValidateState())
        {
            return;
        }

        string nameByIndex = AnalyticsController.Instance.GetCurrentLevelNameByIndex(lastLevelStartedIndex);
        GameEvent gameEvent;
        // With no element, only the window and level are sent, which the base class describes as
        // tracking a view of the window. Otherwise the element is added between them.
        if (string.IsNullOrEmpty(uiElement))
        {
            gameEvent
                                = new GameEvent(AnalyticsSettings.EVENT_UIEVENT)
                                    .AddParam(AnalyticsSettings.PARAM_UIWINDOW, uiWindow)
                                    .AddParam(AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex);
        }
        else
        {
            gameEvent
                                = new GameEvent(AnalyticsSettings.EVENT_UIEVENT)
                                    .AddParam(AnalyticsSettings.PARAM_UIWINDOW, uiWindow)
                                    .AddParam(AnalyticsSettings.PARAM_UIELEMENT, uiElement)
                                    .AddParam(AnalyticsSettings.PARAM_LEVEL_ID, nameByIndex);
        }
        Singleton<DDNA>.Instance.RecordEvent(gameEvent);
    }

    public override void EventPurchase(string productID, int amount, int cost, AnalyticsPurchaseResult result, string transactionID)
    {
        if (!ValidateState())
        {
            return;
        }
        
        // A null or empty transaction ID is replaced with a fixed placeholder, so the transaction
        // ID parameter always has a value.
        string transactionID_Safe = !String.IsNullOrEmpty(transactionID) ? transactionID : "XXXX";
        GameEvent gameEvent;
        // On success, a transaction event records the gems as premium virtual currency received
        // and the cost as USD real currency spent. Any other result records transaction_failed
        // with the result enum instead.
        if (result == AnalyticsPurchaseResult.Success)
        {
                gameEvent = new GameEvent(AnalyticsSettings.EVENT_TRANSACTION)
                                    .AddParam(AnalyticsSettings.PARAM_TRANS_NAME, "Purchase GEMS")
                                    .AddParam(AnalyticsSettings.PARAM_TRANS_ID, transactionID_Safe)
                                    .AddParam(AnalyticsSettings.PARAM_TRANS_PRODUCTID, productID)
                                    .AddParam(AnalyticsSettings.PARAM_TRANS_TYPE, "PURCHASE")
                                    .AddParam(AnalyticsSettings.PARAM_TRANS_PRODUCTS_RECIVE, new Product().AddVirtualCurrency("GEMS", "PREMIUM", amount))
                                    .AddParam(AnalyticsSettings.PARAM_TRANS_PRODUCTS_SPENT, new Product().SetRealCurrency("USD", cost));
        }
        else
        {
                gameEvent = new GameEvent(AnalyticsSettings.EVENT_TRANSACTION_FAILED)
                                    .AddParam(AnalyticsSettings.PARAM_TRANS_NAME, "Purchase GEMS")
                                    .AddParam(AnalyticsSettings.PARAM_TRANS_ID, transactionID_Safe)
                                    .AddParam(AnalyticsSettings.PARAM_TRANS_PRODUCTID, productID)
                                    .AddParam(AnalyticsSettings.PARAM_RESULT, result);
        }
        Singleton<DDNA>.Instance.RecordEvent(gameEvent);
    }
}
