/*
 * Sends game analytics events to every backend wrapper chosen in the settings, behind one shared
 * instance. InitializesSingletone creates that instance and loads the settings. Initialize then
 * fills in missing user data, builds the wrapper list from the settings flags and initializes each
 * wrapper. Every Event method passes its arguments unchanged to each wrapper in the order they
 * were added. Initialize reads the settings, so InitializesSingletone must run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsController {

    /// <summary>
    /// Loaded settings holding the user ID, age, gender and the flags that pick wrappers; null
    /// until InitializesSingletone runs.
    /// </summary>
    AnalyticsSettings configuration;
    /// <summary>
    /// Wrappers that receive every forwarded call, in the order added; empty until Initialize runs,
    /// so events sent earlier reach no wrapper.
    /// </summary>
    List<IAnalyticsWrapper> analyticsWrappers = new List<IAnalyticsWrapper>();

    public static AnalyticsController Instance {get; private set; }

    /// <summary>
    /// Each call replaces the shared instance, so wrappers added to an earlier instance stop
    /// receiving events.
    /// </summary>
    public static void InitializesSingletone()
    {
        Instance = new AnalyticsController();
        Instance.configuration = AnalyticsSettings.Initialize();
    }



    public AnalyticsSettings analyticsSettings { get { return configuration; } }

    public void Initialize(Integration integration)
    {
        // Defaults apply only when no user ID is stored yet; an existing ID keeps its stored age
        // and gender.
        if (string.IsNullOrEmpty(configuration.UserID))
        {
            // Integration must be non-null here, because its client's GUID becomes the user ID.
            configuration.UserID = integration.Client.ClientGUID;
            configuration.UserAge = 0;
            configuration.UserGender = Gender.Unknown;
        }

        if (configuration.UseFlurry)
        {
        }
        if (configuration.UseUnity)
        {
            analyticsWrappers.Add(new AnalyticsWrapperUnity());
            Debug.Log("using Unity analytics");
        }
        if (configuration.UseDeltaDNA)
        {
            analyticsWrappers.Add(new AnalyticsWrapperDeltaDNA());
            Debug.Log("using Unity analytics");
        }

        // A wrapper that fails to initialize stays in the list and still receives later events;
        // only the log message changes.
        if (InitializeWrappers(integration))
        {
            Debug.Log("AnalyticsController initialized");
        }

        else
        {
            Debug.Log("AnalyticsController initialized with ERRORS!");
        }

        
    }

    /// <summary>
    /// Stores the values in the shared settings before each wrapper is asked to update its user
    /// info.
    /// </summary>
    public void SetUserInfo(int userAge,Gender userGender)
    {
        configuration.UserAge = userAge;
        configuration.UserGender = userGender;

        UpdateUserinfo();
    }

    /// <summary>
    /// Public and separate from Initialize, so wrappers already in the list can be initialized
    /// again.
    /// </summary>
    public bool InitializeWrappers(Integration integration)
    {
        bool result = true;

        foreach (var w in analyticsWrappers)
        {
            // Every wrapper is initialized; each one that fails is logged and makes the result false.
            if (!w.Initialize(integration))
            {
                result = false;
                Debug.Log("Error initializing wrapper: \"" + w.GetWrapperName() + "\" !");
            }
        }

        return result;
    }

    public void UpdateUserinfo()
    {
        Debug.Log("AnalyticsController UpdateUserinfo:: ");
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.UpdateUserInfo();
        }
    }


    /// <summary>
    /// Zero-based index to a one-based name: 0 gives "Level_1" and 4 gives "Level_5", while -1
    /// becomes 0 and gives "Unknown". Since the addition is unchecked by default, int.MaxValue
    /// wraps to a negative number and also gives "Unknown".
    /// </summary>
    public string GetCurrentLevelNameByIndex(int levelIndex)
    {

        levelIndex++;
        return levelIndex > 0 ? "Level_" + levelIndex : "Unknown";
    }

    public void EventLevelStart(int levelIndex)
    {
        Debug.Log("AnalyticsController EventLevelStart:: " + levelIndex);
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventLevelStart(levelIndex);
        }
    }

    /// <summary>
    /// Forwards every argument unchanged; each wrapper decides how to turn it into its own event.
    /// </summary>
    public void EventLevelEnd(int levelIndex, AnalyticsLevelResult result, AnalyticsLevelStars stars, AnalyticsUsedSkills usedSkills, int turnsLeft, int score)
    {
        Debug.Log("AnalyticsController EventLevelEnd:: " + levelIndex);
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventLevelEnd(levelIndex, result, stars, usedSkills, turnsLeft, score);
        }
    }


    public void EventSkillUsed(string skillName, bool active, int currentLevelIndex)
    {

        Debug.Log("AnalyticsController EventSkillUsed:: " + skillName);
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventSkillUsed(skillName, active, currentLevelIndex);
        }
    }

    public void EventSessionStart(int currentLevelIndex)
    {

        Debug.Log("AnalyticsController EventSessionStart");
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventSessionStart(currentLevelIndex);
        }
    }

    public void EventSessionEnd(int currentLevelIndex)
    {
        Debug.Log("AnalyticsController EventSessionEnd");
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventSessionEnd(currentLevelIndex);
        }
    }

    public void EventTollBoothPassed(int levelIndex, WallPassReason reason)
    {

        Debug.Log("AnalyticsController EventTollBothsPassed");
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventTollBoothPassed(levelIndex, reason);
        }
    }

    /// <summary>
    /// Unlike the level, skill and session methods, the gem, UI and purchase methods forward
    /// without logging.
    /// </summary>
    public void EventIncreaseGems(int levelIndex, CurrencyAddReason reason, int value)
    {
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventIncreaseGems(levelIndex, reason, value);
        }
    }
    public void EventDecreaseGems(int levelIndex, CurrencySubReason reason, int value)
    {
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventDecreaseGems(levelIndex, reason, value);
        }
    }

    public void EventFirstGemsAdd(int levelIndex, int value)
    {
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventFirstGemsAdd(levelIndex, value);
        }
    }

    public void EventFirstGemsSub(int levelIndex, int value)
    {
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventFirstGemsSub(levelIndex, value);
        }
    }

    /// <summary>
    /// If uiElement is left out, wrappers receive an empty string for it.
    /// </summary>
    public void EventUI(string uiWindow, string uiElement = "")
    {
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventUI(uiWindow, uiElement);
        }
    }

    public void EventPurchase(string productID, int amount, int cost, AnalyticsPurchaseResult result, string transactionID)
    {
        foreach (IAnalyticsWrapper w in analyticsWrappers)
        {
            w.EventPurchase(productID, amount, cost, result, transactionID);
        }
    }


}
