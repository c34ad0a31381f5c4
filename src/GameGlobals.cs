/*
 * Holds the game's shared state in one singleton: profile values, lives, currency, level progress,
 * and the HUD's life and currency buttons. Initialize loads the saved profile when playing and
 * then sets up the pools, story line, skills, fairies and integration hooks. Setters on scores,
 * currency and lives raise isDataDirty. Each Update advances an in-game clock by real elapsed
 * time, polls internet status every 15 seconds, refills lives every 30 minutes, and saves whenever
 * the flag is set. Pausing and quitting also save and report the session to analytics.
 * Notification and PopUpSystem allow only one pop-up at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;

public class GameGlobals : SingletonBehaviour<GameGlobals>
{
public const float BrickSwapTime = 0.2f;

    public const float FadeWait = .5f;

    /// <summary>
    /// World y of the game field's centre: half a unit below the middle, so that a nine-row field
    /// (9 x 0.64) tops out just under the monsters' row at y 2.4.
    /// </summary>
    public const float GameFieldOffsetY = -0.5f;

    public static readonly string _PEARSIE = "Pear";

    public static readonly string _APPLE = "Apple";

    public static readonly string _BLUEBOY = "BlueBoy";

    public static readonly string _CARROT = "Carrot";

    public static readonly string _PLUMSIE = "Plum";

    public static readonly string _CHERSIE = "Cherry";

    /// <summary>
    /// Cap used by lives refill, the unlimited-lives window and the life button's messages.
    /// </summary>
    public static readonly int MaxLifes = 5;

    public bool MatchCheats = true;

    public readonly BotStatistic BotStatistic = new BotStatistic();

    /// <summary>
    /// Interval between refilled lives; Update steps TimeToAwardLife by this amount.
    /// </summary>
    public readonly TimeSpan _defaultLifeWaitTime = TimeSpan.FromMinutes(30);

    public readonly TimeSpan _defaultSkillsRecoveryTime = TimeSpan.FromHours(24);

    public readonly TimeSpan _activeSkillsRecoveryTime = TimeSpan.FromHours(24);

    /// <summary>
    /// Passed to the store's PurchaseProcessing when the app resumes.
    /// </summary>
    public readonly float PurchaseProcessingMaxTime = 11f;

    public readonly Skills Skills = new Skills();

    public readonly Fairys Fairys = new Fairys();

    public readonly Elements Elements = new Elements();

    public readonly Inbox Inbox = new Inbox();

    public readonly Profiles Profiles = new Profiles();

    public readonly Queue<int> BonusMatchElements = new Queue<int>();

    /// <summary>
    /// Wall-clock time of the previous Update, used to measure how far GlobalIngameTime advances
    /// each frame.
    /// </summary>
    private DateTime oldTime = DateTime.Now;

    public bool PlayerProfileReseted;

    public bool UnlockLevels;

    public StoryLine StoryLine { get; set; }

    public AutoFade Fade { get; set; }

    public GiftsList Gifts { get; set; }

    public ParticlesPool ParticlesPool { get; set; }

    public ElmemexCharactersPool CharactersPool { get; set; }

    public NotificationDispatcher Notifications { get; set; }

    public LuseInformer FinishLoseMessage { get; set; }

    public MatchLevel CurrentLevel { get; set; }

    public LevelScreen LevelMain { get; set; }

    public bool MessageShown { get; set; }

    public bool StopGameTimer { get; set; }

    public MatchLevel ToLoadLevelData { get; set; }

    public GameObject ToLoadLevelObject { get; set; }

    public FinishType LevelFinishType { get; set; }

    public LoadingScreenType LoadingSceenType { get; set; }

    public bool ViewingVideoOffers { get; set; }

    /// <summary>
    /// Index of the last unlocked level: the entry before the first locked one, counting from index
    /// 1, so the first level's lock state is never checked. With levels A, B, C, D and C locked,
    /// the result is 1; with none locked it is Count - 1. StoryLine and LevelsStatistics must be
    /// set before this is read.
    /// </summary>
    public int CurrentLevelIndex
    {
        get
        {
            var lvlList = this.StoryLine.GetAllLevels();

            for (int i = 1; i < lvlList.Count; i++)
            {
                if (this.LevelsStatistics[lvlList[i].Name].IsLocked())
                {
                    return i - 1;
                }
            }

            return lvlList.Count - 1;
        }
    }

    public int CurrentChapter { get; set; }

    public int LastComplitedLevel { get; set; }

    private int _GlobalScores = 0;

    /// <summary>
    /// Setting it raises isDataDirty, so the next Update saves the profile.
    /// </summary>
    public int GlobalScores
    {
        get
        {
            return _GlobalScores;
        }

        set
        {
            _GlobalScores = value;
            isDataDirty = true;
        }
    }

    public bool GlobalMap { get; set; }
    public int LevelScores { get; set; }

    public int LevelMoves { get; set; }

    public float LevelTime { get; set; }

    public int LevelStarCount { get; set; }

    public bool LevelGetGift { get; set; }

    public int LevelUsedSkills { get; set; }

    /// <summary>
    /// Writing this field directly skips the dirty flag; only the CurrencyCount setter triggers a
    /// save.
    /// </summary>
    public Currency _CurrencyCount;

    public Currency CurrencyCount
    {
        get
        {
            return _CurrencyCount;
        }

        set
        {
            _CurrencyCount = value;
            isDataDirty = true;
        }
    }

    /// <summary>
    /// Writing this field directly skips the dirty flag; only the LifeCount setter triggers a save.
    /// </summary>
    public int _lifeCount;

    public int LifeCount
    {
        get
        {
            return _lifeCount;
        }

        set
        {
            _lifeCount = value;
            isDataDirty = true;
        }
    }

    public DateTime AndroidTimeInetUpdate { get; set; }

    public DateTime GlobalIngameTime { get; set; }

    /// <summary>
    /// While later than GlobalIngameTime, Update holds LifeCount at MaxLifes.
    /// </summary>
    public DateTime UndyendTime { get; set; }

    /// <summary>
    /// DateTime.MinValue means no deadline; otherwise Update opens the wall pass once
    /// GlobalIngameTime passes it.
    /// </summary>
    public DateTime WallPassTime { get; set; }

    /// <summary>
    /// In-game time at which the next life is granted while LifeCount is below MaxLifes.
    /// </summary>
    public DateTime TimeToAwardLife { get; set; }

    public DateTime AwakeGameDate { get; set; }

    public DateTime LastSessionDate { get; private set; }

    public bool AutoChangeMusics { get; set; }

    public int PinguinLife { get; set; }

    public bool BlockInput { get; set; }

    public bool IsFirstStart { get; set; }

    public LevelStatisticsDictionary LevelsStatistics { get; private set; }

    public int FadeCount { get; set; }

    /// <summary>
    /// Raised by value setters and SetSkillsDefault, and cleared by Update just before it calls
    /// Save, which batches many changes into at most one save per frame.
    /// </summary>
    public bool isDataDirty { get; set; }

    public string ClientVersion { get; set; }

    /// <summary>
    /// Invoked when a Notification pop-up opens and after it finishes hiding.
    /// </summary>
    public System.Action OnCloseNotificationPanel;

    public System.Action OnOpenNotificationPanel;

    /// <summary>
    /// Invoked around the life-buy and bank windows; DestroyTopPanel clears both handlers.
    /// </summary>
    public System.Action OnClosePopUPPanel;

    public System.Action OnOpenPopUPPanel;

    /// <summary>
    /// Uses height over width, so portrait 1080x1920 gives 1.78 (16:9), 640x960 gives 1.5 (3:2),
    /// and 768x1024 gives 1.33 (4:3). Any landscape screen has a ratio below 1 and falls to 4:3.
    /// </summary>
    public static AspectRatio AspectRatio
    {
        get
        {
            float ratio = (float)Screen.height / Screen.width;

            if (ratio >= 1.7)
                return global::AspectRatio.AS_16_9;
            else if (ratio >= 1.49)
                return global::AspectRatio.AS_3_2;
            else
                return global::AspectRatio.AS_4_3;
        }
    }

    /// <summary>
    /// Order matters: SoundManager must exist before Load sets volumes, and Load must run before
    /// the IsFirstStart check and the CurrentLevelIndex read at the end.
    /// </summary>
    public void Initialize()
    {
        if (SoundManager.Instance == null)
            gameObject.AddComponent<SoundManager>();

        if (Notifications == null)
            Notifications = gameObject.AddComponent<NotificationDispatcher>();

        if (Application.isPlaying)
        {
            Time.timeScale = 1.0f;

            Load();

            // StoryLine is assigned again after this block, so it is set whether or not the
            // application is playing.
            StoryLine = global::StoryLine.Initialize();

            SoundManager.Instance.AddMusic("Musics/Match3loop1");

            SoundManager.Instance.PlayRandomMusic();

            PopUpSystem.Initialize();
        }

        AnalyticsController.InitializesSingletone();

        AnalyticsController.Instance.Initialize(Integration.Instance);

        ParticlesPool = global::ParticlesPool.Initialize();

        CharactersPool = ElmemexCharactersPool.Initialize();

        StoryLine = global::StoryLine.Initialize();

        Skills.Initialize();

        Fairys.Initialize();

        Notifications.Initialize();

        // IsFirstStart is true only on a profile that has never been saved, because Save always
        // writes it as false.
        if (Application.isPlaying && IsFirstStart)
        {
            SetSkillsDefault();

            Fairys.RebuildSkillsInFairy();
        }

        Elements.Initialize();

        Gifts = GiftsList.Initialize();

        Gifts.Refresh();

        LoadingSceenType = LoadingScreenType.Universal;

        Inbox.Initialize();

        Integration.Instance.Initialize();

        // Each call to Initialize adds another copy of these four handlers.
        Integration.Instance.Facebook.OnLife += Inbox.OnLife;

        Integration.Instance.Facebook.OnPass += Inbox.OnPass;

        Integration.Instance.Facebook.OnAskLife += Inbox.OnAskLife;

        Integration.Instance.Facebook.OnAskPass += Inbox.OnAskPass;

        FadeCount = 0;

        Debug.Log("GameGlobals Initialize: " + CurrentLevelIndex);
        AnalyticsController.Instance.EventSessionStart(CurrentLevelIndex);
    }

    /// <summary>
    /// Clears the pending level only when a level object is queued; ToLoadLevelData alone is left
    /// as it is. It then forces a garbage collection.
    /// </summary>
    public void RemoveLoadData()
    {
        if (ToLoadLevelObject != null)
        {
            ToLoadLevelData = null;

            ToLoadLevelObject = null;

            GC.Collect();
        }
    }

    /// <summary>
    /// Clears the per-level counters before a level starts; PinguinLife restarts at 100.
    /// </summary>
    public void ResetToNewLevel()
    {
        LevelScores = 0;

        LevelMoves = 0;

        LevelTime = 0;

        LevelStarCount = 0;

        LevelGetGift = false;

        PinguinLife = 100;

        BlockInput = false;

        LevelFinishType = FinishType.None;

        FadeCount = 0;

        StopGameTimer = false;

        Skills.ResetToNewLevel();
    }

    /// <summary>
    /// Sorts a copy of the fairy pool by ScreenOrder and blocks the first six, so the pool must
    /// hold at least six fairies. The Fairy objects are shared with the pool, so the change applies
    /// there, and the dirty flag gets it saved.
    /// </summary>
    public void SetSkillsDefault()
    {
        List<Fairy> fairys = Fairys.Pool.ToList();

        fairys.Sort(SortFary);

        fairys[0].Blocked = true;

        fairys[1].Blocked = true;

        fairys[2].Blocked = true;

        fairys[3].Blocked = true;

        fairys[4].Blocked = true;

        fairys[5].Blocked = true;

        isDataDirty = true;
    }

    /// <summary>
    /// Ascending comparer on ScreenOrder: a fairy with order 2 sorts before one with order 5.
    /// </summary>
    private static int SortFary(Fairy f1, Fairy f2)
    {
        if (f1.ScreenOrder > f2.ScreenOrder)
        {
            return 1;
        }
        else if (f1.ScreenOrder < f2.ScreenOrder)
        {
            return -1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Does nothing once PlayerProfileReseted is set, so a reset profile is not overwritten. The
    /// subsystems flush first; then the keys are written, the player data is synced, and
    /// PlayerPrefs is written to disk.
    /// </summary>
    public void Save()
    {
        if (!PlayerProfileReseted)
        {
            Profiles.Flush();

            Skills.Flush();

            Fairys.Flush();

            Inbox.Flush();

            Profiles.Set("CurrentChapter", CurrentChapter);

            // Stores only whether a level is loaded, not which one.
            Profiles.Set("CurrentLevel", CurrentLevel != null);

            Profiles.Set("GlobalScores", GlobalScores);

            // Relies on LevelStatisticsDictionary's explicit string conversion; Load reads it back
            // with the reverse cast.
            Profiles.SetString("LevelsStatistics", (string)LevelsStatistics);

            Profiles.Set("PurchasedCurrencyCount", CurrencyCount.Purchased);

            Profiles.Set("FreeCurrencyCount", CurrencyCount.Free);

            Profiles.Set("FirstGemsAdded", CurrencyCount.FirstGemsAdded);

            Profiles.Set("FirstGemsSubtracted", CurrencyCount.FirstGemsSubtracted);

            Profiles.Set("AwakeGameDate", AwakeGameDate);

            Profiles.Set("LastSessionDate", DateTime.Now);

            Profiles.Set("LifeCount", LifeCount);

            // Always written as false, so the next Load treats the profile as a returning player.
            Profiles.Set("IsFirstStart", false);

            Profiles.Set("AutoChangeMusics", AutoChangeMusics);

            Profiles.SetString("LeftFairy", Fairys.LeftFairy);

            Profiles.Set("FBLogined", Integration.Instance.Facebook.IsLoggedIn);

            Profiles.Set("GlobalIngameTime", GlobalIngameTime);

            Profiles.Set("TimeToAwardLife", TimeToAwardLife);

            Profiles.Set("WallPassTime", WallPassTime);

            Profiles.Set("UndyendTime", UndyendTime);

            Profiles.Set("ViewingVideoOffers", ViewingVideoOffers);

            Profiles.Set("SFXVolume", SoundManager.Instance.GetVolume(SoundManager.AudioGroup.SFX));

            Profiles.Set("MusicVolume", SoundManager.Instance.GetVolume(SoundManager.AudioGroup.Music));

            Profiles.SetString("ClientVersion", ClientVersion);

            Integration.Instance.DB.SyncPlayerData();

            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Reads every saved key with a default for a fresh profile: 10 free currency, MaxLifes lives
    /// and IsFirstStart true. SoundManager must already exist, because the volumes are applied at
    /// the end.
    /// </summary>
    public void Load()
    {
        Debug.Log("Version compare " + PlayerPrefs.GetString("AppVersion", "0.1") + " " + Application.version);

        Profiles.Restore();

        // Starts at -1 on each load and is not read from the profile.
        LastComplitedLevel = -1;

        CurrentChapter = Profiles.GetInt("CurrentChapter", 0);

        GlobalScores = Profiles.GetInt("GlobalScores", 0);

        LevelsStatistics = (LevelStatisticsDictionary)Profiles.GetString("LevelsStatistics", string.Empty);

        CurrencyCount = new Currency(Profiles.GetInt("FreeCurrencyCount", 10), Profiles.GetInt("PurchasedCurrencyCount", 0));

        CurrencyCount.FirstGemsAdded = Profiles.GetBool("FirstGemsAdded", false);

        CurrencyCount.FirstGemsSubtracted = Profiles.GetBool("FirstGemsSubtracted", false);

        LifeCount = Profiles.GetInt("LifeCount", MaxLifes);

        IsFirstStart = Profiles.GetBool("IsFirstStart", true);

        AutoChangeMusics = Profiles.GetBool("AutoChangeMusics", false);

        Fairys.LeftFairy = Profiles.GetString("LeftFairy", string.Empty);

        GlobalIngameTime = Profiles.GetDateTime("GlobalIngameTime", DateTime.Now);

        // Set to now, so the first internet poll in Update runs as soon as the in-game clock moves
        // past it.
        AndroidTimeInetUpdate = DateTime.Now;

        // The clock catches up with the time spent offline; Update then pays the saved
        // TimeToAwardLife deadlines that fell in it, one life each. A saved time in the future
        // keeps the clock.
        if (GlobalIngameTime < DateTime.Now)
        {
            GlobalIngameTime = DateTime.Now;
        }

        // The default is computed after the catch-up above, so a fresh profile waits a full 30
        // minutes from now.
        TimeToAwardLife = Profiles.GetDateTime("TimeToAwardLife", GlobalIngameTime + _defaultLifeWaitTime);

        WallPassTime = Profiles.GetDateTime("WallPassTime", DateTime.MinValue);

        // Defaulting to now means no unlimited-lives window on a fresh profile.
        UndyendTime = Profiles.GetDateTime("UndyendTime", DateTime.Now);

        ViewingVideoOffers = Profiles.GetBool("ViewingVideoOffers", false);

        AwakeGameDate = Profiles.GetDateTime("AwakeGameDate", DateTime.Now);

        LastSessionDate = Profiles.GetDateTime("LastSessionDate", DateTime.Now);

        ClientVersion = Profiles.GetString("ClientVersion", "1.0.0");

        SoundManager.Instance.SetVolume(SoundManager.AudioGroup.SFX, Profiles.GetFloat("SFXVolume", 0.7f));

        SoundManager.Instance.SetVolume(SoundManager.AudioGroup.Music, Profiles.GetFloat("MusicVolume", 0.5f));

        SoundManager.Instance.ApplyVolume();
    }

    /// <summary>
    /// Level numbers are one-based: lvl 3 checks lvlList[2]. Any lvl below 1 or at least Count
    /// returns false, so the list's last entry is never checked.
    /// </summary>
    public bool UsedLevel(int lvl)
    {
        List<LevelDesc> lvlList = StoryLine.GetAllLevels();

        if ((lvl >= lvlList.Count) || (lvl < 1))
        {
            return false;
        }

        // Returns true only when the level's state is Used.
        LevelStatistics currStat = SingletonBehaviour<GameGlobals>.Instance.LevelsStatistics[lvlList[lvl - 1].Name];

        if (currStat.State != LevelPoint.LevelPointStates.Used)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs every frame; it advances the clock, handles lives and the wall pass, and saves if any
    /// value changed.
    /// </summary>
    private void Update()
    {
        DateTime now = DateTime.Now;

        // Real time since the last frame. It is negative if the device clock was set back, which
        // moves the in-game clock back too.
        TimeSpan deltaTime = now - oldTime;

        oldTime = now;

        GlobalIngameTime = GlobalIngameTime + deltaTime;

        // Runs about every 15 seconds of in-game time: it rechecks the internet if it is down and
        // asks the global map, if open, to check Facebook and fetch mail.
        if (AndroidTimeInetUpdate < GlobalIngameTime)
        {
            if (!Integration.Instance.InternetAvailable)
            {
                Integration.Instance.CheckInternet();
            }

            if (GlobalMapMain.Current != null)
            {
                GlobalMapMain.Current.CheckFacebookConnectionAndGetMail();
            }

            // The poll time is stepped by 15 seconds, not reset to now, so if the in-game clock
            // runs ahead, the poll runs once per frame until the poll time catches up.
            AndroidTimeInetUpdate = AndroidTimeInetUpdate + TimeSpan.FromSeconds(15);
        }

        // The check against MaxLifes avoids raising the dirty flag, and so saving, on every frame
        // of the window.
        if (UndyendTime > GlobalIngameTime)
        {
            if (LifeCount != MaxLifes)
            {
                LifeCount = MaxLifes;
            }
        }

        // Grants at most one life per frame. With 2 lives, a deadline of 10:00 and a clock at
        // 11:10, three frames give 3, 4 and 5 lives while the deadline moves to 10:30, 11:00 and
        // 11:30. At 5 lives the else branch then resets the deadline to 11:40.
        if (LifeCount < MaxLifes)
        {
            if (TimeToAwardLife < GlobalIngameTime)
            {
                LifeCount += 1;

                TimeToAwardLife += _defaultLifeWaitTime;
            }
        }
        else
        {
            // At or above the cap the deadline keeps moving, so the first life lost always waits
            // the full 30 minutes.
            TimeToAwardLife = GlobalIngameTime + _defaultLifeWaitTime;
        }

        // Open is called on every frame while the deadline has passed and a wall pass exists.
        if (WallPass.Current != null)
        {
            if (WallPassTime != DateTime.MinValue)
            {
                if (WallPassTime < GlobalIngameTime)
                {
                    WallPass.Current.Open(WallPassReason.TimeReached);
                }
            }
        }

        if (isDataDirty)
        {
            isDataDirty = false;

            Save();
        }
    }

    /// <summary>
    /// Losing focus is handled the same as pausing, and regaining focus the same as resuming.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        OnApplicationPause(!focus);
    }

    /// <summary>
    /// On pause: saves, ends the analytics session and freezes time. On resume: starts a session,
    /// restores time scale, resumes pending store purchases with an 11-second limit, and rechecks
    /// the internet and Facebook mail.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("pauseStatus " + pauseStatus);
        Debug.Log("AnalyticsController.Instance " + AnalyticsController.Instance);
        if (pauseStatus)
        {
            IsFirstStart = false;

            Save();
            Debug.Log("CurrentLevelIndex " + CurrentLevelIndex);

            AnalyticsController.Instance.EventSessionEnd(CurrentLevelIndex);

            Time.timeScale = 0.0f;
        }
        else
        {
            AnalyticsController.Instance.EventSessionStart(CurrentLevelIndex);

            Time.timeScale = 1.0f;

            Debug.Log("Integration " + Integration.Instance);
            Debug.Log("Integration.Store " + Integration.Instance.Store);
            Debug.Log("PurchaseProcessingMaxTime.Store " + PurchaseProcessingMaxTime);

            Integration.Instance.Store.PurchaseProcessing(PurchaseProcessingMaxTime);

            Integration.Instance.CheckInternet();

            if (GlobalMapMain.Current != null)
            {
                GlobalMapMain.Current.CheckFacebookConnectionAndGetMail();
            }
        }
    }

    /// <summary>
    /// Marks the profile as no longer first-start, saves it, and ends the analytics session before
    /// the base quit logic runs.
    /// </summary>
    public override void OnApplicationQuit()
    {
        IsFirstStart = false;

        Save();

        AnalyticsController.Instance.EventSessionEnd(CurrentLevelIndex);

        base.OnApplicationQuit();
    }

    public GameObject Hud { get; set; }

    /// <summary>
    /// Shows a notification pop-up built from a prefab and hooks up the given callbacks. It returns
    /// null without opening anything, and without calling OnOpenNotificationPanel, when another
    /// pop-up is active or no prefab has the component.
    /// </summary>
    public NotificationPopUp Notification(
        string message,
        float yPos = 0,
        int fairyStatus = 0,
        string btAprruveName = "key_button_ok",
        string btCancelName = "key_button_cancel",
        string btAppruveTwoName = "",
        int buttons = 0,
        float alpha = .5f,
        Action backApruve = null,
        Action backSecondAprove = null,
        Action backCancel = null,
        bool needClose = false,
        bool noBase = false)
    {
        NotificationPopUp popUp = PopUpSystem.GetPopUp<NotificationPopUp>(Hud);

        if (popUp != null)
        {
            if (this.OnOpenNotificationPanel != null)
            {
                this.OnOpenNotificationPanel();
            }

            // The close handler is read when hiding ends, so a handler assigned after this call is
            // still used.
            popUp.OnHideComplete += () =>
            {
                if (this.OnCloseNotificationPanel != null)
                {
                    this.OnCloseNotificationPanel();
                }
            };

            if (backApruve != null)
            {
                popUp.OnAppruve += backApruve;
            }

            if (backSecondAprove != null)
            {
                popUp.OnSecondApprove += backSecondAprove;
            }

            if (backCancel != null)
            {
                popUp.OnCancel += backCancel;
            }

            // Callbacks are attached before Show, so a button pressed immediately still reaches
            // them.
            popUp.Show(message, yPos, fairyStatus, btAprruveName, btCancelName, btAppruveTwoName, buttons, alpha, needClose, noBase);
        }

        return popUp;
    }

    public LifeCountButton LifeButton { get; set; }

    public CurencyCountButton CurrencyButton { get; set; }

    /// <summary>
    /// Runs only when both buttons exist. It destroys the buttons and clears the pop-up callbacks
    /// and references, so InitializationTopPanel can rebuild the panel.
    /// </summary>
    public void DestroyTopPanel()
    {
        if (this.LifeButton == null || this.CurrencyButton == null)
        {
            return;
        }

        this.LifeButton.Destroy();
        this.CurrencyButton.Destroy();

        GameObject.Destroy(this.CurrencyButton.gameObject);
        GameObject.Destroy(this.LifeButton.gameObject);

        this.OnClosePopUPPanel = null;
        this.OnOpenPopUPPanel = null;
        this.LifeButton = null;
        this.CurrencyButton = null;
    }

    /// <summary>
    /// Builds the panel only when neither button exists; with just one present it does nothing.
    /// </summary>
    public void InitializationTopPanel()
    {
        if (this.LifeButton != null || this.CurrencyButton != null)
        {
            return;
        }

        this.ShowLifeCountButton();
        this.ShowCurencyCountButton();
    }

    /// <summary>
    /// Moves both buttons to go's sibling index and then moves go three places earlier. Both
    /// buttons and go must exist.
    /// </summary>
    public void SetLayerPositionTopPanel(GameObject go)
    {
        if (this.LifeButton == null || this.CurrencyButton == null)
        {
            return;
        }

        if (go == null)
        {
            return;
        }

        // Activates the GameGlobals object itself before any reordering.
        base.gameObject .SetActive(true);
        int siblingIndex = (go.transform.GetSiblingIndex());

        this.LifeButton.gameObject.transform.SetSiblingIndex(siblingIndex);
        this.CurrencyButton.gameObject.transform.SetSiblingIndex(siblingIndex);

        go.transform.SetSiblingIndex(siblingIndex - 3);
    }

    /// <summary>
    /// Needs both buttons; it only toggles active state and destroys nothing.
    /// </summary>
    public void SetVisibleTopPanel(bool visible)
    {
        if (this.LifeButton == null || this.CurrencyButton == null)
        {
            return;
        }

        this.LifeButton.gameObject.SetActive(visible);
        this.CurrencyButton.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Loads the life counter prefab under the HUD at 1.25 scale and wires its click to a message
    /// based on the life count. Hud must be set first.
    /// </summary>
    public void ShowLifeCountButton()
    {
        GameObject buttonGo = UnityEngine.Object.Instantiate(Resources.Load("gui/LifeCounterButton")) as GameObject;
        buttonGo.transform.SetParent(this.Hud.transform);
        buttonGo.transform.localScale = Vector3.one * 1.25f;

        LifeCountButton lifeButton = buttonGo.GetComponent<LifeCountButton>();

        lifeButton.OnLife += () =>
        {
            // Order matters: above-cap or unlimited lives are reported first. At exactly 5 lives
            // the first three tests fail, and the last branch shows the full message.
            if (SingletonBehaviour<GameGlobals>.Instance.LifeCount > MaxLifes || SingletonBehaviour<GameGlobals>.Instance.UndyendTime > SingletonBehaviour<GameGlobals>.Instance.GlobalIngameTime)
            {
                NotificationPopUpNew.Show(Utils.ConvertKey("key_life_is_full"), 0f, NotificationPopUpNew.FAIRY_HAPPY, string.Empty, string.Empty, string.Empty, NotificationPopUpNew.NOBUTTON, 0.5f, null, null, null, true);
            }
            else if (SingletonBehaviour<GameGlobals>.Instance.LifeCount < 1)
            {
                // No lives left: opens the no-more-lives window.
                UIManager.Instance.CreateWindowAndShow<OnMoreLifs, INoModel>("gui/NoMoreLifePanel", null, new object[0]);
            }
            else if (SingletonBehaviour<GameGlobals>.Instance.LifeCount > 0 && SingletonBehaviour<GameGlobals>.Instance.LifeCount < MaxLifes)
            {
                // With 1 to 4 lives: a two-button notice whose approve button opens
                // LifeBuyWindows.
                SingletonBehaviour<GameGlobals>.Instance.Notification(Localization.GetLocalizedString("key_neddmorelife"), 0f, NotificationPopUp.FAIRY_HAPPY, Localization.GetLocalizedString("key_bank"), "Cancel", string.Empty, NotificationPopUp.TWO_BUTTON, 0.5f, LifeBuyWindows, null, null, true);
            }
            else if (SingletonBehaviour<GameGlobals>.Instance.LifeCount > 4)
            {
                NotificationPopUpNew.Show(Localization.GetLocalizedString("key_lifefull"), 0f, NotificationPopUpNew.FAIRY_HAPPY, string.Empty, string.Empty, string.Empty, NotificationPopUpNew.NOBUTTON, 0.5f, null, null, null, true);
            }

        };

        // The HUD's height is passed in so the button can place itself.
        float hudHeight = (this.Hud.GetComponent<RectTransform>().rect.height);
        lifeButton.Initialization(hudHeight);
        this.LifeButton = lifeButton;
    }

    /// <summary>
    /// Loads the currency counter prefab under the HUD at 1.25 scale; clicking it opens BankWindow
    /// with default arguments.
    /// </summary>
    public void ShowCurencyCountButton()
    {
        GameObject buttonGo = UnityEngine.Object.Instantiate(Resources.Load("gui/CurencyCounterButton")) as GameObject;
        buttonGo.transform.SetParent(this.Hud.transform);
        buttonGo.transform.localScale = Vector3.one * 1.25f;

        CurencyCountButton currencyButton = buttonGo.GetComponent<CurencyCountButton>();

        currencyButton.OnCurency += () =>
        {
            BankWindow();
        };

        float hudHeight = (this.Hud.GetComponent<RectTransform>().rect.height);
        currencyButton.Initialization(hudHeight);
        this.CurrencyButton = currencyButton;
    }
    /// <summary>
    /// Opens the life-buy window, firing OnOpenPopUPPanel right away and OnClosePopUPPanel once the
    /// window finishes hiding.
    /// </summary>
    public void LifeBuyWindows()
    {
        UIManager.WindowScriptPair<LifeBuyPanelPopUp> buyScript = UIManager.Instance.CreateWindowAndShow<LifeBuyPanelPopUp, INoModel>("gui/LifeBuyPanel", null, new object[0]);

        buyScript.winScript.OnHideCompleteEvent += () =>
        {
            if (this.OnClosePopUPPanel != null)
            {
                this.OnClosePopUPPanel();
            }
        };

        if (this.OnOpenPopUPPanel != null)
        {
            this.OnOpenPopUPPanel();
        }
    }

    /// <summary>
    /// Opens the currency shop, passing its arguments in order (smart, itemCost, Category, then a
    /// transition parameter). Open and close callbacks fire as in LifeBuyWindows.
    /// </summary>
    public void BankWindow(bool smart = false, int itemCost = 0, string Category = "Currency")
    {
        object[] param = new object[] {
            smart,itemCost,Category,
            TransitionUtils.AddParam<WinTransitionBase.ParamForInit>(false),
        };
        UIManager.WindowScriptPair<CurencyPopUp> buyScript = UIManager.Instance.CreateWindowAndShow<CurencyPopUp, INoModel>("popups/CurrencyBuyPanelPopUp", null, param);

        buyScript.winScript.OnHideCompleteEvent += () => {
            if (this.OnClosePopUPPanel != null)
            {
                this.OnClosePopUPPanel();
            }
        };

        if (this.OnOpenPopUPPanel != null)
        {
            this.OnOpenPopUPPanel();
        }
    }

    /// <summary>
    /// Does nothing unless Facebook is connected.
    /// </summary>
    public void LifeNotificationFriendsWindow()
    {
        if (Integration.Instance.Facebook.isConnected())
        {
            object[] arg = new object[] { PanelStait.messagebox, FriendLifsState.AllFriens, true };
            UIManager.Instance.CreateWindowAndShow<GetMoreLive, INoModel>(
            "gui/LifeWallFriendPanel", null, arg);
        }
    }

    /// <summary>
    /// Holds the loaded pop-up prefabs and creates one pop-up at a time.
    /// </summary>
    public static class PopUpSystem
    {
        public static PopUp ActivePopUp;

        [HideInInspector]
        public static readonly List<GameObject> PopUps = new List<GameObject>();

        /// <summary>
        /// Every asset under Resources/popups must be a GameObject or Cast throws. Each call adds
        /// the prefabs again, duplicating the list.
        /// </summary>
        public static void Initialize()
        {
            PopUps.AddRange(Resources.LoadAll("popups/").Cast<GameObject>());
        }

        /// <summary>
        /// Returns null while ActivePopUp is set or when no prefab carries T; otherwise creates the
        /// first matching prefab under owner.
        /// </summary>
        public static T GetPopUp<T>(GameObject owner) where T : class
        {
            if (ActivePopUp != null)
            {
                return null;
            }

            GameObject popUp = PopUps.FirstOrDefault(pu => pu.GetComponent<T>() != null);

            if (popUp == null)
            {
                return null;
            }

            GameObject go = UnityEngine.Object.Instantiate(popUp);

            go.transform.SetParent(owner.transform);
            // Sets the world position to the origin and the local scale to 1, after parenting.
            go.transform.position = new Vector3(0, 0, 0);
            go.transform.localScale = new Vector3(1, 1, 1);

            return go.GetComponent<T>();
        }
    }
}
