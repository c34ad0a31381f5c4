/*
 * Holds the analytics configuration as a Unity ScriptableObject asset, along with the event and
 * parameter name constants that both wrappers use to build their events. The serialized fields are
 * edited on the asset and read at runtime through AnalyticsController.Instance.analyticsSettings.
 * The user properties are set in code, and the Unity wrapper reads them when it registers the
 * user.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsSettings : ScriptableObject
{
    [SerializeField]
    public bool UseFlurry;

    [SerializeField]
    public bool UseUnity;

    [SerializeField]
    public bool UseDeltaDNA;

    [SerializeField]
    public string FlurryAPIKeyAndroid;

    [SerializeField]
    public string FlurryAPIKeyiOS;

    [SerializeField]
    public bool FlurryUseHttps;

    [SerializeField]
    public bool FlurryEnableCrashReporting;

    [SerializeField]
    public bool FlurryEnableDebugging;

    /// <summary>
    /// The DeltaDNA wrapper's Initialize passes the LIVE key to StartSDK.
    /// </summary>
    [SerializeField]
    public string DDNAEnvironment_Key_DEV;
    [SerializeField]
    public string DDNAEnvironment_Key_LIVE;
    /// <summary>
    /// Both URLs are passed unchanged to StartSDK, as the collect and the engage endpoints.
    /// </summary>
    [SerializeField]
    public string DDNACollect_URL;
    [SerializeField]
    public string DDNAEngage_URL;
    /// <summary>
    /// Parsed with Enum.Parse into DeltaDNA.Logger.Level, so it must exactly match one of that
    /// enum's member names. Null or an unknown name throws from the DeltaDNA wrapper's Initialize.
    /// </summary>
    [SerializeField]
    public string DDNADebugLevel;

    #region EVENTS
    #region LEVEL

    /// <summary>
    /// Event names are shared constants so both wrappers report the same keys. At level end the
    /// DeltaDNA wrapper sends level_completed or level_failed, while the Unity wrapper sends
    /// level_end with the result as a parameter.
    /// </summary>
    public const string EVENT_LEVEL_START = "level_start";
    // Param	levelID(string, e.g.: “Level_01”)
    public const string EVENT_LEVEL_END = "level_end";

    public const string EVENT_LEVEL_COMPLETED = "level_completed";
    public const string EVENT_LEVEL_FAILED = "level_failed";
    #endregion
    #region SESSION
    public const string EVENT_SESSION_START = "session_start";
    public const string EVENT_SESSION_END = "session_end";
    #endregion
    #region GENERAL
    public const string EVENT_LEVEL = "level";
    public const string EVENT_APPVERSION = "game_version";

    public const string EVENT_SKILLUSED = "skill_used";
    #endregion
    #region WALLS
    public const string EVENT_TOLLBOOTH_PASSED = "tollbooth_passed";
    #endregion
    #region CURRENCY
    public const string EVENT_INCREASE_GEMS = "increase_gems";
    public const string EVENT_DECREASE_GEMS = "decrease_gems";
    #endregion
    #region FUNNELS
    public const string EVENT_FIRST_GEMSADD = "first_gems_add";
    public const string EVENT_FIRST_GEMSSUB = "first_gems_sub";
    public const string EVENT_PURCHASE = "purchase";
    public const string EVENT_TRANSACTION_FAILED = "transaction_failed";
    public const string EVENT_TRANSACTION = "transaction";
    #endregion
    #region USER_INTERFACE EVENT
    /// <summary>
    /// The Unity wrapper builds its UI event name by appending the window name to this prefix, so
    /// "ui_" plus "Shop" gives "ui_Shop". The DeltaDNA wrapper instead always uses EVENT_UIEVENT
    /// and sends the window as a parameter.
    /// </summary>
    public const string EVENT_UIEVENT_PREFIX = "ui_";
    public const string EVENT_UIEVENT = "ui_interaction";
    #endregion
    #endregion

    #region PARAMS
    public const string PARAM_APPVER = "version";
    public const string PARAM_LEVEL_ID = "levelid";
    public const string VALUE_LEVEL_ID_PREFIX = "Level_";
    public const string PARAM_RESULT = "result";
    public const string PARAM_LEVEL_TURNSLEFT = "turns_left";
    public const string PARAM_STARS = "stars";
    public const string PARAM_IS_USED_SKILLS = "is_used_skills";
    public const string PARAM_SCORE = "userScore";
    public const string PARAM_TIME = "timesec";
    public const string PARAM_LEVELS_COMPLETED = "levels_completed";
    public const string PARAM_SKILLNAME = "skill_name";
    public const string PARAM_SKILLAISCTIVE = "skill_is_active";
    public const string PARAM_TOLLBOOTHID = "tollboothid";
    public const string PARAM_REASON_PTB = "reason_ptb";
    public const string PARAM_REASON_CAR = "reason_car";
    public const string PARAM_REASON_CSR = "reason_csr";
    public const string PARAM_VALUE = "value";
    public const string PARAM_PRODUCTID = "product";
    public const string PARAM_GEMS = "gems";
    public const string PARAM_AMOUNT = "amount";
    public const string PARAM_UIWINDOW = "window";
    public const string PARAM_UIELEMENT = "uielement";
    public const string PARAM_TRANS_NAME = "transactionName";
    public const string PARAM_TRANS_TYPE = "transactionType";
    public const string PARAM_TRANS_ID = "transactionID";
    public const string PARAM_TRANS_PRODUCTID = "productID";
    public const string PARAM_TRANS_PRODUCTS_RECIVE = "productsReceived";
    public const string PARAM_TRANS_PRODUCTS_SPENT = "productsSpent";
    #endregion

    /// <summary>
    /// Starts empty rather than null. The Unity wrapper passes it to Analytics.SetUserId during
    /// Initialize, so it should be assigned before that call.
    /// </summary>
    private string _userID = string.Empty;
    public string UserID {
        get { return _userID; }
        set {
            _userID = value;
        }
    }
    /// <summary>
    /// The Unity wrapper subtracts this from the current year to send a birth year, so the default
    /// of 0 yields the current year.
    /// </summary>
    public int UserAge {
        get;
        set;
    }
    public Gender UserGender {
        get;
        set;
    }

    /// <summary>
    /// Loads the asset named AnalyticsSettings from a Resources folder. Resources.Load returns null
    /// when no asset of this type exists under that name, so callers should check the result.
    /// </summary>
    public static AnalyticsSettings Initialize() {
        return Resources.Load<AnalyticsSettings>("AnalyticsSettings");
    }
}
