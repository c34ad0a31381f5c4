/*
 * Runs the global map scene: it places the cameras for the screen aspect ratio, makes sure a
 * persistent GameGlobals exists, shows the win or lose window for the level that just ended, and
 * then initializes the terrain. Level choice goes through LevelPointPressed, which loads the level
 * prefab from Resources into GameGlobals and then starts a fairy tutorial, opens the start window
 * or loads scene 2. After a win, GetPassedLevelRewards picks a reward and ShowWinWindow wires the
 * WinPanel callbacks to the fairy, skill-chest or helper handlers. Those handlers use TimeBomb
 * delays and mark the level WallPassed, which later makes GetPassedLevelRewards return None.
 * Shared state lives in GameGlobals.Instance and the static Current; the test region repeats the
 * win flow with fairy and skill names picked by hand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Farfalla;
using System.Linq;
using UnityEngine.EventSystems;
using RewardSystem;
using ADS;

using AppMetricaBinding;

public class GlobalMapMain : MonoBehaviour
{
    #region Inspector

    /// <summary>
    /// Used by OnStartDefaultLevel and CloseInfoStartWin as both the level name and the label name,
    /// so it must match a prefab under Resources "levels/".
    /// </summary>
    public static string LevelNameDefault = "001";

    public GameObject Hud;
    public AutoFade Fade;
    public Button FBbButton;
    public Button FaryButton;
    public Button MailButton;
    public Button ADButton;
    public MeshRenderer SkyRenderer;
    public Camera Camera3D;
    public Text MailCountText;
    public Text Mailcount;
    public GameObject DBbuttonStatisic;
    public GameObject BTUnlockLevels;
    public GameObject RewardFairy;
    public GameObject RewardSkill;
    public GameObject MailCounter;
    public GameObject DBProfileResetButton;
    /// <summary>
    /// OnADButton copies this inspector list for each offer screen, so the serialized list itself
    /// is never changed.
    /// </summary>
    [SerializeField]
    private List<ItemReward> rewards = new List<ItemReward>();
    /// <summary>
    /// When lives are at GameGlobals.MaxLifes, OnADButton removes this entry from the copied list,
    /// so it is not offered.
    /// </summary>
    [SerializeField]
    private ItemReward ignoreOnFullLifes = null;

    public DConsole DConsole;

    #endregion

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it points to the live map only while this scene
    /// object exists.
    /// </summary>
    public static GlobalMapMain Current { get; set; }

    private TerrainRoll terrain;

    #region Private methods

    private void Awake()
    {
        SuperSonicHost.Instance.Register();

        Current = this;
        // Replaces any inspector value with the Camera on the scene object named "Camera3D". If no
        // such active object exists, Find returns null and the GetComponent call throws.
        Camera3D = GameObject.Find("Camera3D").GetComponent<Camera>();

        Application.targetFrameRate = 60;

        // The 16:9 and 3:2 cases put the main camera at the same spot and differ only in how high
        // and far back Camera3D sits. Every other ratio moves the main camera nearer (z -643
        // instead of -705) and lowers Camera3D.
        switch (GameGlobals.AspectRatio)
        {
            case AspectRatio.AS_16_9:
                Camera.main.transform.position = new Vector3(0, 234, -705.0f);
                Camera3D.transform.position = new Vector3(0, 3.5f, -4.5f);
                break;
            case AspectRatio.AS_3_2:
                Camera.main.transform.position = new Vector3(0, 234, -705.0f);
                Camera3D.transform.position = new Vector3(0, 3.2f, -4.1f);
                break;            
            default:
                Camera.main.transform.position = new Vector3(0, 234, -643.0f);
                Camera3D.transform.position = new Vector3(0, 2.7f, -3.6f);
                break;
        }

        // The 40° downward tilt is set after the position, and it is the same for every aspect
        // ratio.
        Camera3D.transform.eulerAngles = new Vector3(40, 0, 0);

        Debug.Log("Current screen width: " + Screen.width);
        Debug.Log("Current screen height: " + Screen.height);
    }

    void Start()
    {
        Debug.Log("--------------||||Start||||------------------");

        // A fresh dictionary is built on every map start, so chests stored on earlier visits are
        // dropped. OnOpenSkillChest looks chests up here by level index.
        Chest.Chests = new Dictionary<int, Chest>();
        // Mail UI starts hidden. CheckFacebookConnectionAndGetMail or a Facebook connect shows the
        // mail button, and Update then manages the counter.
        MailCounter.gameObject.SetActive(false);
        MailButton.gameObject.SetActive(false);

        Debug.Log("--------------||||AppMetrick||||------------------");
        var appMetrica = AppMetrica.Instance;

        GameGlobals gameGlobals = GameGlobals.Instance;
        // If no instance exists yet, one is created on a new object and kept across scene loads
        // with DontDestroyOnLoad. Initialize runs only in that case.
        if (gameGlobals == null)
        {
            gameGlobals = new GameObject("GameGlobals").AddComponent<GameGlobals>();
            DontDestroyOnLoad(gameGlobals);
            gameGlobals.Initialize();
        }

        // The ad button shows only when CurrentLevelIndex is above 0, so it stays hidden at index
        // 0.
        if (ADButton != null)
            ADButton.gameObject.SetActive(gameGlobals.CurrentLevelIndex > 0);

        // The fairy button shows only when at least one fairy is active.
        FaryButton.gameObject.SetActive(!(gameGlobals.Fairys.GetActiveCount() == 0));
        // Fade and Hud are handed to GameGlobals before InitializationTopPanel, so the top panel
        // setup runs after the map objects are registered.
        gameGlobals.Fade = Fade;
        gameGlobals.Hud = Hud;
        gameGlobals.GlobalMap = true;
        gameGlobals.InitializationTopPanel();

        var winWindowShown = false;
        
        // None means the map was entered without finishing a level. Win shows the win window,
        // which reports whether this was the first pass. Every other finish type is handled as a
        // loss.
        switch (gameGlobals.LevelFinishType)
        {
            case Match3.FinishType.None:
                break;
            case Match3.FinishType.Win:
                winWindowShown = ShowWinWindow();
                break;
            default:
                ShowLoseWindow();
                break;
        }
        // Reset right away so the next map start shows no result window unless another level has
        // ended.
        gameGlobals.LevelFinishType = Match3.FinishType.None;

        // FindObjectOfType must find a TerrainRoll in the scene or the next call throws. The
        // terrain is told whether the win window counted as a first-time win.
        TerrainRoll terrain = GameObject.FindObjectOfType<TerrainRoll>();
        terrain.Initialize(winWindowShown);
    }

    /// <summary>
    /// FaceBook
    /// </summary>
    public void CheckFacebookConnectionAndGetMail()
    {
        // The Facebook button and the mail button are always toggled in opposite ways. Only when
        // logged in does the Facebook integration also get an Update with this frame's delta time.
        if (Integration.Instance.Facebook.IsLoggedIn)
        {
            FBbButton.gameObject.SetActive(false);
            MailButton.gameObject.SetActive(true);

            Integration.Instance.Facebook.Update(Time.deltaTime);
        }
        else
        {
            FBbButton.gameObject.SetActive(true);
            MailButton.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // The Menu key opens options only when no panel holds AnimatedPanel.LockPanel. A Menu
        // press while a panel is locked falls through to the Escape check.
        if (Input.GetKeyUp(KeyCode.Menu) && AnimatedPanel.LockPanel == null)
            GetComponentInChildren<OptionSetPanel>().ClickOptionButton();
        else if (Input.GetKeyUp(KeyCode.Escape))
        {
            // With no locked panel, Escape asks whether to quit. With a locked panel, it closes
            // the current window instead.
            if (AnimatedPanel.LockPanel == null)
            {
                string localizedText = Utils.ConvertKey("key_check_quit");
                float popupDelay = 0.0f; // We don't need to wait to start this popup
    
                int popupBehaviorId = NotificationPopUpNew.FAIRY_SAD;
                string topButtonKey = "Yes";
                string centralButtonKey = string.Empty; // Central button is off
                string bottomButtonKey = "No";
                // Two-button mode with an empty central key, so only the Yes and No buttons
                // appear. The callback calls Application.Quit.
                int closeMode = NotificationPopUpNew.TWO_BUTTON;
    
                float popupAnimationDelay = 0.5f;
                NotificationPopUpNew.Show(localizedText, popupDelay, popupBehaviorId,
                    topButtonKey, centralButtonKey, bottomButtonKey, closeMode,
                    popupAnimationDelay, () => { Application.Quit(); });
            }
            else
            {
                // Simulates pressing the fade's close button and then tapping the window
                // substrate, so Escape closes whatever the UI manager has open.
                Fade.xButton.onClick.Invoke();
                UIManager.Instance.OnWindowSubstrateTap();
            }
        }

        // The counter refreshes every frame, but only while the mail button is visible, that is,
        // while Facebook is logged in.
        if (MailButton.gameObject.activeSelf)
        {
            Inbox inbox = GameGlobals.Instance.Inbox;

            // Counts inbox entries of the three request and gift types. For example, 2 ASK_LIFE
            // plus 1 LIFE shows "3", and 0 hides the counter. A new HashSet is built for each
            // call.
            int mailCnt = ((from entry in inbox.GetEntries(new HashSet<Inbox.Type>(){ Inbox.Type.ASK_LIFE, Inbox.Type.LIFE, Inbox.Type.ASK_PASS }) select entry)).Count();
            if (mailCnt > 0)
            {
                MailCounter.gameObject.SetActive(true);
                Mailcount.text = mailCnt.ToString();
            }
            else
            {
                MailCounter.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Touch input uses the first touch's fingerId and mouse input uses -1, which EventSystem
    /// treats as the mouse pointer. Clicks over UI are ignored. Otherwise the method only logs.
    /// </summary>
    public void OnMouseDown()
    {
        if (IsPointerOverGameObject(Input.touchCount > 0 ? Input.GetTouch(0).fingerId : -1) == true)
        {
            Debug.Log("Hit UI button, Ignore Touch");
            return;
        }

        Debug.Log("Clicked on BG");

        if (gameObject.name == "Kitchen")
        {
            Debug.Log("Tapped on Kitchen");
        }
    }

    /// <summary>
    /// Сheck if the click went on the uiObject
    /// </summary>
    private bool IsPointerOverGameObject(int fingerId)
    {
        Debug.Log("Finger ID" + fingerId);

        EventSystem eventSystem = EventSystem.current;
        return eventSystem.IsPointerOverGameObject(fingerId) && eventSystem.currentSelectedGameObject != null && eventSystem.currentSelectedGameObject.tag != null;
    }

    #endregion

    #region Level start stuff

    /// <summary>
    /// Starts the level that follows the one stored in ToLoadLevelObject, by name, through the
    /// usual LevelPointPressed checks.
    /// </summary>
    void OnClickNext()
    {
        string levelName = GameGlobals.Instance.StoryLine.NextLevelName(GameGlobals.Instance.ToLoadLevelObject.name);
        LevelPointPressed(levelName);
    }

    /// <summary>
    /// Does not load anything itself. It sets a flag that the TerrainRoll acts on.
    /// </summary>
    void OnClickNextMove()
    {
        TerrainRoll terrain = GameObject.FindObjectOfType<TerrainRoll>();
        terrain.StartNextLevel = true;
    }

    /// <summary>
    /// Replays the level stored in ToLoadLevelObject, so that field must still be set when the
    /// window button is pressed.
    /// </summary>
    void OnClickRetry()
    {
        LevelPointPressed(GameGlobals.Instance.ToLoadLevelObject.name);
    }

    public void OnClickFairyBtn()
    {
        ShowFairyWindow();
    }

    /// <summary>
    /// The level is marked WallPassed at once, so GetPassedLevelRewards will not offer this reward
    /// again. The fairy is granted only after the 2.3 s freeing animation delay.
    /// </summary>
    public void OnGetNewFairy()
    {
        string targetLevel = GameGlobals.Instance.ToLoadLevelObject.name;
        LevelPoint.SetStateNow(targetLevel, LevelPoint.LevelPointStates.WallPassed, true);
        TimeBomb.Create(null, 2.3f, "fairy freeing animation delay").OnComplete += delegate(GameObject obj)
        {
            // The fairy comes from the last chapter data at the moment the timer fires, not from
            // the level named above. If that data is null, nothing is granted.
            LevelDesc levelData = GameGlobals.Instance.StoryLine.GetLastChapterData();
            if (levelData == null)
                return;

            Fairy fairy = GameGlobals.Instance.Fairys.GetFairyByName(levelData.Fairy);
            if (fairy)
            {
                // Activate Fairy
                GameGlobals.Instance.Fairys.ActiveFairyByName(fairy.name);

                // Each skill of the new fairy is added to the global skill set by its Id before
                // the reward popup opens.
                if (fairy.Skills.Count > 0)
                {
                    foreach (var skill in fairy.Skills)
                        GameGlobals.Instance.Skills.AddSkillByName(skill.Id);
                }

                ShowFairyOptionWindowReward(fairy);
                // LeftFairy is set right after the popup opens, before it is closed.
                GameGlobals.Instance.Fairys.LeftFairy = fairy.name;
            }
        };
    }

    /// <summary>
    /// The first-description key is set only when the popup closes, and only for the six fairy
    /// names listed. Any other name keeps its current firstDescription.
    /// </summary>
    void ShowFairyOptionWindowReward(Fairy fairy)
    {
        var window = RewardsPopUp.ShowSkeletonAnimation("fairyanimation/F" + fairy.name, "happy", fairy.Description);
        window.winScript.CloseCallback += delegate
        {
            switch (fairy.name)
            {
                case "Pear":
                    fairy.firstDescription = "key_yellowFairyGain_bm";
                    break;
                case "BlueBoy":
                    fairy.firstDescription = "key_blueFairyGain_bm";
                    break;
                case "Apple":
                    fairy.firstDescription = "key_greenFairyGain_bm";
                    break;
                case "Cherry":
                    fairy.firstDescription = "key_redFairyGain_bm";
                    break;
                case "Carrot":
                    fairy.firstDescription = "key_orangeFairyGain_bm";
                    break;
                case "Plum":
                    fairy.firstDescription = "key_violetFairyGain_bm";
                    break;
            }
        };
    }

    /// <summary>
    /// The chest is looked up by the last chapter's level index. The entry is removed whether or
    /// not a chest was found, so a second call for the same level opens nothing.
    /// </summary>
    public void OnOpenSkillChest()
    {
        LevelDesc levelData = GameGlobals.Instance.StoryLine.GetLastChapterData();
        if (levelData == null)
            return;

        Chest chest = null;
        Chest.Chests.TryGetValue(levelData.Index, out chest);
        if (chest != null)
        {
            chest.Open();
        }
        Chest.Chests.Remove(levelData.Index);
    }

    /// <summary>
    /// After a 0.2 s delay the skill reward opens. A null level is replaced by the last chapter
    /// data when the timer fires. A level with a skill gets the skill popup; otherwise, if it has
    /// alternate gems, the gems are paid as a gift.
    /// </summary>
    public void OnGetNewSkill(LevelDesc level = null)
    {
        TimeBomb.Create(null, 0.2f, "open skill reward popup delay").OnComplete += delegate(GameObject obj)
        {
            if (level == null)
            {
                level = GameGlobals.Instance.StoryLine.GetLastChapterData();
            }

            Skill skill = GameGlobals.Instance.Skills.Get(level.Skill);
            int alterGems = level.AltGemsCount;
            string description = null;

            // The level is marked WallPassed before the popup opens, whether the reward is a skill
            // or gems.
            LevelPoint.SetStateNow(level.Name, LevelPoint.LevelPointStates.WallPassed, true);
            if (skill != null)
            {
                description = skill.Id;
                // Description priority: the level's own description, then the description of the
                // current skill level entry. When skill.Level is above Levels.Count, the skill Id
                // is used.
                if (skill.Levels.Count >= skill.Level)
                {
                    if (!String.IsNullOrEmpty(level.Description))
                    {
                        description = level.Description;
                    }
                    else
                    {
                        // Index rule: a Level of 0 or less is used as is, otherwise Level - 1. For
                        // example, Level 3 reads entry 2 and Level 0 reads entry 0.
                        description = skill.Levels[skill.Level <= 0 ? skill.Level : (skill.Level - 1)].Description;
                    }

                }
                var window = RewardsPopUp.ShowSprite(skill.Levels[skill.Level <= 0 ? skill.Level : (skill.Level - 1)].Icon, description);
                window.winScript.CloseCallback += delegate
                {
                    // The skill is unblocked and counted as first opened only when the reward
                    // popup closes, not when it appears.
                    skill.Blocked = false;
                    skill.FirstOpenSkillCount();
                    TimeBomb.Create(null, 0.5f, "Next level").OnComplete += delegate(GameObject oo)
                    {
                        // The next level starts only after the reward popup closes, plus a 0.5 s
                        // delay; it is opened first if it is still locked.
                        string next = GameGlobals.Instance.StoryLine.NextLevelName(level.Name);
                        if (GameGlobals.Instance.LevelsStatistics[next].IsLocked())
                            LevelPoint.SetStateNow(next, LevelPoint.LevelPointStates.Active, true);
                        LevelPointPressed(next);
                    };
                };
            }
            else if (alterGems > 0)
            {
                // The gem grant is wrapped in an action that UpdatePurchaseData("Gift") is given
                // to run, so the currency is added only when that call invokes it.
                Action actionGem = () =>
                {
                    List<InAppProduct> purchaseCurrencyData = Integration.Instance.DB.GetPurchaseData("Gift");
                    // The text uses "key_yougain" with the count, followed by the plural key for 2
                    // or more gems and the singular key for 1.
                    string descriptionGem = string.Format(Localization.GetLocalizedString("key_yougain"), alterGems) + (alterGems >= 2 ? Localization.GetLocalizedString("key_gems") : Localization.GetLocalizedString("key_gem"));
                    Sprite gemSprite = Resources.Load<Image>("rewards/PremiumCurrency").sprite;

                    // The add reason is set before Add, so currency analytics record these gems as
                    // a gift.
                    GameGlobals.Instance.CurrencyCount.Analytics.SetAddOperationReason(CurrencyAddReason.Gift);
                    GameGlobals.Instance.CurrencyCount.Add(alterGems);

                    RewardsPopUp.ShowSprite(gemSprite, descriptionGem);
                };
                Integration.Instance.DB.UpdatePurchaseData("Gift", actionGem);
            }
        };
    }

    /// <summary>
    /// Acts as a toggle. When logged out, it connects and the callback swaps in the mail button
    /// after checking both buttons are not null. When logged in, it logs out without changing the
    /// buttons here.
    /// </summary>
    public void ConnectFBClick()
    {
        if (GameGlobals.Instance == null || Integration.Instance.Facebook == null)
            return;

        Debug.Log("GlobalMapMain ConnectFBClick: GameGlobals.Instance: " + GameGlobals.Instance);
        Debug.Log("GlobalMapMain ConnectFBClick: GameGlobals.Instance.Integration: " + Integration.Instance);
        Debug.Log("GlobalMapMain ConnectFBClick: Integration.Instance.Facebook: " + Integration.Instance.Facebook);
        if (!Integration.Instance.Facebook.IsLoggedIn)
        {
            Integration.Instance.Facebook.Connect(() =>
            {
                if (FBbButton != null && MailButton != null)
                {
                    FBbButton.gameObject.SetActive(false);
                    MailButton.gameObject.SetActive(true);
                }
            });
        }
        else
        {
            Integration.Instance.Facebook.LogOut();
        }
    }

    public void MailButtonClick()
    {
    }

    /// <summary>
    /// Passes the default name as both the level and the label.
    /// </summary>
    public void OnStartDefaultLevel()
    {
        LevelPointPressed(LevelNameDefault, LevelNameDefault);
    }
    #endregion

    #region Public interface
    /// <summary>
    /// Начинает загружать на выбраный уровень.
    /// </summary>
    /// <param name="levelName">Индекс уровня</param>
    /// <param name="labelName">Если не null показать метку с этим именем</param>
    public void LevelPointPressed(string levelName, string labelName = null)
    {
        // Load data is cleared first. The prefab at "levels/" plus the name is then stored in
        // GameGlobals and renamed to levelName. Later retry, next and win lookups read that name
        // back. If no prefab is found, the method logs and stops before any other step.
        GameGlobals.Instance.RemoveLoadData();
        GameGlobals.Instance.ToLoadLevelObject = Resources.Load("levels/" + levelName) as GameObject;
        if (GameGlobals.Instance.ToLoadLevelObject == null)
        {
            Debug.LogError("Not level found! levels/" + levelName);
            return;
        }
        GameGlobals.Instance.ToLoadLevelObject.name = levelName;
        GameGlobals.Instance.ToLoadLevelData = GameGlobals.Instance.ToLoadLevelObject.GetComponent<Match3.MatchLevel>();
        GameGlobals.Instance.Fade = Fade;

        // With UnlockLevels off and zero lives, the lives UI opens instead and no level starts.
        // The prefab stays stored in ToLoadLevelObject.
        if (!GameGlobals.Instance.UnlockLevels && GameGlobals.Instance.LifeCount == 0)
        {
            UnityEngine.Object.FindObjectOfType<LifeCountButton>().OnLifeButton();
            return;
        }

        // With active fairies the player sees the start window. With none, scene index 2 is loaded
        // directly. In both cases a pending fairy tutorial takes priority.
        int fairyCount = GameGlobals.Instance.Fairys.GetActiveCount();
        if (fairyCount > 0)
        {
            if (!StartTutorialLevel())
            {
                ShowLevelStartWindow();
            }
        }
        else
        {
            if (!StartTutorialLevel())
            {
                Application.LoadLevel(2);
            }
        }
    }

    /// <summary>
    /// Returns true only when it opened a tutorial window. That happens when the last chapter's
    /// level is not yet Used, names a tutorial fairy, and that fairy is absent from the pool or
    /// still blocked.
    /// </summary>
    private bool StartTutorialLevel()
    {

        // Works from the last chapter data, not from the level name passed to LevelPointPressed.
        LevelDesc level = GameGlobals.Instance.StoryLine.GetLastChapterData();
        if (level == null)
            return false;
        LevelStatistics stat = GameGlobals.Instance.LevelsStatistics[level.Name];
        bool useLevel = stat.State == LevelPoint.LevelPointStates.Used;
        if (useLevel)
            return false;
        if (level.FrTutorial != null && !string.IsNullOrEmpty(level.FrTutorial.Fairy))
        {
            Fairy tutorialFairy = GameGlobals.Instance.Fairys.Pool.FirstOrDefault(fr => fr.name == level.FrTutorial.Fairy);
            if (tutorialFairy != null && tutorialFairy.Blocked != true)
            {
                return false;
            }
            Fairy fairy = GameGlobals.Instance.Fairys.GetFairyByName(level.FrTutorial.Fairy);
            if (fairy == null)
            {
                // A missing fairy is only logged, and the tutorial window still opens with a null
                // character.
                Debug.LogError("ERROR tutorialFairy - " + level.FrTutorial.Fairy + fairy);
            }
            ShowFairyOptionWindow(fairy, level.FrTutorial);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Показывает окно перед стартом уровня.
    /// </summary>
    public void ShowLevelStartWindow()
    {
        // The start window links its fairy and info panels to this map. While it is shown, the
        // fairy button is hidden, and so is the Facebook button when logged out. Hiding the window
        // restores them.
        var window = UIManager.Instance.CreateWindowAndShow<LevelStartWindow, INoModel>("gui/LevelStartWindow");
        window.winScript.OnFairyPanel += OnClickFairyBtn;
        window.winScript.OnInfoPanel += ShowInfoWindow;

        window.winScript.OnShowEvent += delegate
        {
            if (!Integration.Instance.Facebook.IsLoggedIn)
            {
                FBbButton.gameObject.SetActive(false);
            }
            if (FaryButton != null)
            {
                FaryButton.gameObject.SetActive(false);
            }
        };

        window.winScript.OnHideEvent += delegate
        {
            if (!Integration.Instance.Facebook.IsLoggedIn)
            {
                FBbButton.gameObject.SetActive(true);
            }
            // The fairy button comes back only if there is still at least one active fairy,
            // matching the check in Start.
            if (FaryButton != null && GameGlobals.Instance.Fairys.GetActiveCount() != 0)
            {
                FaryButton.gameObject.SetActive(true);
            }

        
        };
    }

    /// <summary>
    /// Shows window with choosen fairy.
    /// </summary>
    public void ShowFairyWindow()
    {
        UIManager.Instance.CreateWindowAndShow<FairysScreen, INoModel>("gui/character/FairysScreen");
    }

    public void ShowFairyRewardOptionWindow(Fairy character)
    {
        // Opens the option screen on the "fairy" item. Because openItem is not empty, the extra
        // init flag below is false.
        ShowFairyOptionWindow(character, null, null, "fairy");
    }

    public void ShowFairyOptionWindow(Fairy character)
    {
        // Passes no tutorial and, through the next overload, an empty openItem, so the init flag
        // is true.
        ShowFairyOptionWindow(character, null);
    }

    /// <summary>
    /// Shows window with fairy skills
    /// </summary>
    public void ShowFairyOptionWindow(Fairy character, FarysTutorial fTutorial)
    {

        ShowFairyOptionWindow(character, null, fTutorial, string.Empty);
    }

    /// <summary>
    /// Shows window with fairy skills
    /// </summary>
    /// <param name="character">Character.</param>
    /// <param name="newSkill">New skill for this character</param>
    public void ShowFairyOptionWindow(Fairy character, Skill newSkill, FarysTutorial fTutorial, string openItem)
    {
        // The WinTransitionBase init flag is true only when there is no tutorial and openItem is
        // exactly string.Empty. The reward and tutorial variants therefore open with the flag
        // false.
        UIManager.Instance.CreateWindowAndShow<FairysScrollPanel, INoModel>("gui/character/FairysOptionScreen", null, 
                                character,
                                newSkill,
                                fTutorial,
                                TransitionUtils.AddParam<WinTransitionBase.ParamForInit>(fTutorial == null && openItem == string.Empty),
                                openItem);
    }

    public void ShowFairyWin()
    {
        // Opens the second fairy in the pool, so the pool must hold at least two fairies.
        ShowFairyOptionWindow(GameGlobals.Instance.Fairys.Pool[1]);
    }


    public void ShowInfoWindow()
    {
        // The panel is parented under the Hud, and its scale is reset to 1 after SetParent so it
        // shows at normal size.
        var window = AnimatedPanel.Load("gui/InfoPanelWin");
        window.transform.SetParent(Hud.transform);
        window.transform.localScale = new Vector3(1, 1, 1);

        InfoPanel iPanel = window.GetComponent<InfoPanel>();
        iPanel.Show();
    }

    /// <summary>
    /// If a level is pending, it is pressed again, repeating the life and tutorial checks.
    /// Otherwise the default level starts once the current fade-out completes.
    /// </summary>
    public void CloseInfoStartWin()
    {
        if (GameGlobals.Instance.ToLoadLevelObject != null)
        {
            LevelPointPressed(GameGlobals.Instance.ToLoadLevelObject.name);
        }
        else
        {
            GameGlobals.Instance.Fade.OnFadeOutComplete += delegate
            {
                LevelPointPressed(LevelNameDefault, LevelNameDefault);
            };
        }
    }

    /// <summary>
    /// Показывает окно выигрыша.
    /// </summary>
    public bool ShowWinWindow()
    {
        // An empty name is used when no level object is stored, and that key is then looked up in
        // LevelsStatistics.
        string passedLevel = GameGlobals.Instance.ToLoadLevelObject == null ? string.Empty : GameGlobals.Instance.ToLoadLevelObject.name;

        LevelDesc levelData = GameGlobals.Instance.StoryLine.NextLevel(passedLevel);
        LevelStatistics passedStatistics = GameGlobals.Instance.LevelsStatistics[passedLevel];
        // A win counts as new only when the level was still Active. It then becomes Used and is
        // saved, so a replay of the same level returns false.
        bool win = passedStatistics.State == LevelPoint.LevelPointStates.Active;

        print("TMPFLG Level passed " + (passedLevel) + " " + (passedStatistics.State.ToString()));

        // The reward is computed before the window is created, so WinPanel gets it as a parameter
        // and Continue can be wired to match.
        RewardType passedLevelReward = GetPassedLevelRewards();

        var window = UIManager.Instance.CreateWindowAndShow<WinPanel, INoModel>("gui/WinPanel", null, passedLevelReward);
        window.winScript.OnActivationLevel += LevelPointPressed;
        window.winScript.OnReplay += OnClickRetry;
        if (win)
        {
            passedStatistics.State = LevelPoint.LevelPointStates.Used;
            GameGlobals.Instance.Save();

            // After a first pass, Next hands the move to the terrain through OnClickNextMove
            // instead of loading the level directly.
            window.winScript.OnNext += OnClickNextMove;
        }
        else
        {
            // If there is no next level, or it is still locked, Next goes to the wall point, if
            // one exists, instead of loading a level.
            if (levelData == null ||
                GameGlobals.Instance.LevelsStatistics[levelData.Name].IsLocked())
            {
                if (WallPass.Current != null)
                    window.winScript.OnNext += WallPass.Current.OnMouseUpAsButton;
            }
            else
            {
                window.winScript.OnNext += OnClickNext;
            }
        }

        // Continue runs the handler for the chosen reward. None adds no Continue handler.
        if (passedLevelReward == RewardType.NewFairy)
        {
            window.winScript.OnContinue += OnGetNewFairy;
        }
        else if (passedLevelReward == RewardType.NewSkill)
        {
            window.winScript.OnContinue += OnOpenSkillChest;
        }
        else if (passedLevelReward == RewardType.HelpUs)
            window.winScript.OnContinue += () => { PoorGuy.Current.ShowWindow(); };

        return win;
    }
    
    /// <summary>
    /// Priority order: a blocked fairy, then any skill, then the helper level, otherwise None. A
    /// level already marked WallPassed returns None, because the fairy and skill handlers set that
    /// state when they grant the reward.
    /// </summary>
    public RewardType GetPassedLevelRewards()
    {
        LevelDesc levelData = GameGlobals.Instance.StoryLine.GetLastChapterData();
        if (levelData == null || GameGlobals.Instance.LevelsStatistics[levelData.Name].State == LevelPoint.LevelPointStates.WallPassed)
        {
            return RewardType.None;
        }

        Fairy fairy = GameGlobals.Instance.Fairys.GetFairyByName(levelData.Fairy);
        if (fairy != null && fairy.Blocked)
        {
            return RewardType.NewFairy;
        }

        Skill skill = GameGlobals.Instance.Skills.Get(levelData.Skill);
        if (skill != null)
        {
            return RewardType.NewSkill;
        }

        // A level gets HelpUs when its index equals PoorGuy.Index and it has no fairy or skill
        // reward.
        if (PoorGuy.Index == levelData.Index)
            return RewardType.HelpUs;

        return RewardType.None;
    }

    public enum RewardType
    {
        None = 0,
        NewFairy = 1,
        NewSkill = 2,
        HelpUs = 3
    };

    /// <summary>
    /// Показывает окно проигрыша.
    /// </summary>
    public void ShowLoseWindow()
    {
        // The lose window hooks only level activation and replay. Unlike the win window, it has no
        // Next or Continue.
        var window = UIManager.Instance.CreateWindowAndShow<LosePanel, INoModel>("gui/LosePanel");
        window.winScript.OnActivationLevel += LevelPointPressed;
        window.winScript.OnReplay += OnClickRetry;
    }

    void WalcomFBPanel()
    {
        // Shown with a 0.5 s delay, and only when the popup system returns a panel.
        WalcomFacebookConnect panelFB = GameGlobals.PopUpSystem.GetPopUp<WalcomFacebookConnect>(Hud);
        if (panelFB != null)
        {
            panelFB.Show(0.5f);
        }
    }

    #endregion

    #region TEST BUTTON

    public void OnDestroy()
    {
        // Clears the static reference so code using Current does not reach this destroyed map.
        Current = null;
    }

    public void OnSendStatisticButton()
    {
    }

    public void OnResetProfile()
    {
        // Runs once per GameGlobals lifetime. It wipes every PlayerPrefs key, saves, and sets the
        // flag that blocks repeat calls.
        if (GameGlobals.Instance.PlayerProfileReseted) return;

        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        GameGlobals.Instance.PlayerProfileReseted = true;
    }

    public void OnUnlockLevels()
    {
        // Toggles the flag that LevelPointPressed reads to skip the zero-lives check.
        GameGlobals.Instance.UnlockLevels = !GameGlobals.Instance.UnlockLevels;
    }

    public void OnDropDBProfile()
    {
        Integration.Instance.DB.DropDBProfile();

    }



    /// <summary>
    /// The chosen skill name is stored. When the picker hides, that skill is unblocked and a test
    /// win window with the NewSkill reward is shown.
    /// </summary>
    public void OnAddSkill()
    {
        var fakeSkillScreen = GameGlobals.PopUpSystem.GetPopUp<FakeLevelButtonScreen>(Hud);
        if (fakeSkillScreen != null)
        {
            fakeSkillScreen.OnSkill += delegate(string name)
            {
                ActivationSkill = name;
                fakeSkillScreen.OnHide += delegate
                {
                    ActiveFairySkill(ActivationSkill);
                    ShowWinTestRewardWindow(RewardType.NewSkill);
                };
            };
            fakeSkillScreen.Show(true, 0.5f);
        }
    }

    /// <summary>
    /// Same flow as OnAddSkill, but for a fairy, which is unblocked directly and followed by a
    /// NewFairy test window.
    /// </summary>
    public void OnAddFairy()
    {
        var fakeFairyScreen = GameGlobals.PopUpSystem.GetPopUp<FakeChoiceFairy>(Hud);
        if (fakeFairyScreen != null)
        {
            fakeFairyScreen.OnChangeRewardFairy += delegate(string name)
            {
                ActivationFairy = name;
                fakeFairyScreen.OnHide += delegate
                {
                    ActiveFairyByName(ActivationFairy);
                    ShowWinTestRewardWindow(RewardType.NewFairy);
                };
            };
            fakeFairyScreen.Show(true, true, 0.5f);
        }
    }

    /// <summary>
    /// Builds the same win window as ShowWinWindow but with a reward passed in. Here Next opens the
    /// next level only when the level is WallPassed; any other state falls back to the wall point.
    /// </summary>
    public bool ShowWinTestRewardWindow(RewardType reward = RewardType.None)
    {
        string passedLevel = GameGlobals.Instance.ToLoadLevelObject == null ? string.Empty : GameGlobals.Instance.ToLoadLevelObject.name;

        LevelStatistics passedStatistics = GameGlobals.Instance.LevelsStatistics[passedLevel];
        bool win = passedStatistics.State == LevelPoint.LevelPointStates.Active;

        print("TMPFLG Level passed " + (passedLevel) + " " + (passedStatistics.State.ToString()));

        var window = UIManager.Instance.CreateWindowAndShow<WinPanel, INoModel>("gui/WinPanel", null, reward);
        window.winScript.OnActivationLevel += LevelPointPressed;
        window.winScript.OnReplay += OnClickRetry;
        if (win)
        {
            passedStatistics.State = LevelPoint.LevelPointStates.Used;
            GameGlobals.Instance.Save();

            window.winScript.OnNext += OnClickNextMove;
        }
        else
        {
            if (passedStatistics.State != LevelPoint.LevelPointStates.WallPassed)
            {
                if (WallPass.Current != null)
                    window.winScript.OnNext += WallPass.Current.OnMouseUpAsButton;
            }
            else
            {
                window.winScript.OnNext += OnClickNext;
            }
        }

        if (reward == RewardType.NewFairy)
        {
            window.winScript.OnContinue += OnGetNewTestFairy;
        }
        else if (reward == RewardType.NewSkill)
        {
            window.winScript.OnContinue += OnGetNewTestSkill;
        }

        return win;
    }

    /// <summary>
    /// Default for the test fairy flow, overwritten by OnAddFairy's selection.
    /// </summary>
    private string ActivationFairy = "Apple";

    /// <summary>
    /// Default skill Id for the test skill flow, overwritten by OnAddSkill's selection.
    /// </summary>
    private string ActivationSkill = "DamagePreference";

    /// <summary>
    /// Finds the fairy by name and only clears its Blocked flag. It does not go through
    /// Fairys.ActiveFairyByName as the real reward path does.
    /// </summary>
    private void ActiveFairyByName(string name)
    {
        var fairy = GameGlobals.Instance.Fairys.Pool.FirstOrDefault(fr => fr.name == name);
        if (fairy)
        {
            fairy.Blocked = false;
        }
    }

    private void ActiveFairySkill(string name)
    {
        var skill = GameGlobals.Instance.Skills.Pool.FirstOrDefault(fr => fr.Id == name);
        if (skill != null)
            skill.Blocked = false;
    }

    /// <summary>
    /// Test version of the fairy reward. It has no delay, does not mark the level WallPassed, and
    /// does not set LeftFairy.
    /// </summary>
    private void OnGetNewTestFairy()
    {
        Fairy fairy = GameGlobals.Instance.Fairys.GetFairyByName(ActivationFairy);
        if (fairy)
        {
            // Activate Fairy
            GameGlobals.Instance.Fairys.ActiveFairyByName(fairy.name);

            if (fairy.Skills.Count > 0)
            {
                foreach (var skill in fairy.Skills)
                    GameGlobals.Instance.Skills.AddSkillByName(skill.Id);
            }

            ShowFairyOptionWindowReward(fairy);
        }
    }

    /// <summary>
    /// Test version of the skill reward. It uses the same 0.2 s delay and icon index rule, uses the
    /// skill Id as the description, and does not start the next level.
    /// </summary>
    private void OnGetNewTestSkill()
    {
        TimeBomb.Create(null, 0.2f, "open skill reward popup delay").OnComplete += delegate(GameObject obj)
        {
            Skill skill = GameGlobals.Instance.Skills.Get(ActivationSkill);
            string description = null;
            
            if (skill != null)
            {
                description = skill.Id;
                var window = RewardsPopUp.ShowSprite(skill.Levels[skill.Level <= 0 ? skill.Level : (skill.Level - 1)].Icon, description);
                window.winScript.CloseCallback += delegate
                {
                    skill.Blocked = false;
                    skill.FirstOpenSkillCount();

                };
            }

        };
    }
           
    /// <summary>
    /// The inspector rewards are copied into a local list, so removing the life reward never
    /// changes the serialized list.
    /// </summary>
    public void OnADButton()
    {
        var videoOffersScreen = UIManager.Instance.CreateWindowAndShow<ViewingVideoOffers, INoModel>("gui/ViewingVideoOffers");

        var rewards = new List<ItemReward>();
        var globals = GameGlobals.Instance;

        rewards.AddRange(this.rewards);

        if (ignoreOnFullLifes != null && globals.LifeCount >= GameGlobals.MaxLifes)
        {
            // List.Remove takes out only the first match. For example, [Gems, Life, Life] with
            // full lives becomes [Gems, Life].
            rewards.Remove(ignoreOnFullLifes);
        }

        videoOffersScreen.winScript.Rewards.AddRange(rewards); // It's okay to have duplicates here!
    }

    #endregion

    #region Updaters

    DateTime iOSUpdate = DateTime.Now;

    #endregion
}
