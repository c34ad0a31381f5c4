/*
 * Sets up and runs the match-three level screen. Start instantiates the level prefab and its
 * background and registers this screen, the fade and the HUD in the GameGlobals singleton. It then
 * sets up the time or moves display, the monster counter, the goal panel and the star bar, and
 * starts the start queue of InfistrokSystem entries. NextStartElmemex takes Elmemexs entries from
 * the front one at a time and shows the next when the previous tween is killed; an emptied queue
 * loads the tutorial or calls the stored win/lose callback. Update, once the level is enabled,
 * refreshes limits, monster count and score bar, and the GoFruitTo family spawns flying sprites
 * counted in CurrentLevel.FlyFruitsCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using DG.Tweening;

using Farfalla;

using Match3;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/**
 * Game layout
 */
public class LevelScreen : MonoBehaviour
{
	/// <summary>
	/// Fraction of the score bar width where the bronze marker sits when the level can still give a
	/// gift; bronze, silver and gold at 0.25, 0.5 and 0.75 leave the last quarter for the gift,
	/// reached at 1.
	/// </summary>
	private const float BronzeStarFactorGift = 0.25f;

	private const float SilverStarFactorGift = 0.5f;

	private const float GoldStarFactorGift = 0.75f;

	/// <summary>
	/// Used instead of the gift factors when the level is excluded from gifts, so the three markers
	/// spread over the whole bar and gold sits at its end (1).
	/// </summary>
	private const float BronzeStarFactorNoGift = 0.33f;

	private const float SilverStarFactorNoGift = 0.66f;

	private const float GoldStarFactorNoGift = 1f;

    /// <summary>
    /// Its ElmeMexeStart, ElmeMexeFairy and ElmeMexeLose calls return tweens, and the queue moves
    /// on from their OnKill callbacks.
    /// </summary>
    public ElmeMexe ElmeMexe;

    /// <summary>
    /// Queue consumed from the front by NextStartElmemex.
    /// </summary>
    private List<InfistrokSystem> Elmemexs;

    /// <summary>
    /// Callback stored by WinLoseElmemex; while it is non-null, WinElmemex and LuseElmemex return
    /// at once, so a second win or lose request is ignored. NextStartElmemex calls it and sets it
    /// back to null when a win or lose queue runs out.
    /// </summary>
    private Action LuseWinComplete;

	/**
     * Top panel with time or moves count, score and overall stuff
     */
    public GameObject Hud;

    /// <summary>
    /// LeftText and GoalText are switched by InitElements: GoalText for a boss whose damage
    /// elements are shown as icons, LeftText when several monsters are counted.
    /// </summary>
    public Text LeftText;

    public Text GoalText;

    public RectTransform BoosterPanel;

    public OptionSetPanel OptionSetPanel;

    public AutoFade Fade;

    public Compliments Compliments;
    
    /// <summary>
    /// Remaining moves; Update feeds it through an AnimatedCounter and tints it magenta for a frame
    /// after the level's move allowance changes.
    /// </summary>
    public Text MovesValue;

    public Text TimeValue;

    public Text MovesText;

    public Image MoveTimePanel;

    /* --------------------------- */
    /** 
     * Bust item 
     * @bustitem
     */
    public GameObject BustItem;

    /* --------------------------- */
    /** 
     * Target item 
     * @targitem
     */
    public GameObject TargItem;

    public GameObject TargGroupItem;

    public Texture2D AreaTexture;

    public GameObject DashedSprite;

    /** 
     * Skill Panel
     */
    public DownSkillPanel DownPanel;

    /**
     * Score Bonus
     */
    public GameObject ScoreBonus;

    /**
     * Monster counter
     */
    public GameObject MonsterCounter;

    public GameObject MonsterLeft;

	public UnityEngine.UI.Text LevelNumber;

	public UnityEngine.UI.Text ScoreText;

	public GameObject CheatPanel;

	/// <summary>
	/// The three factors are set in Start from either the gift or the no-gift constants and are
	/// read by Update to scale and cap the score bar segments.
	/// </summary>
	private float BronzeStarFactor;

	private float SilverStarFactor;

	private float GoldStarFactor;

	private float cloudFactor;

    /**
     * Score bar player must reach during the level
     */
    public Scrollbar ScoreBar;

    public Text ScoreValue;

    public Text MonstersCount;

    /// <summary>
    /// The Back objects are markers placed on the score bar in Start; ShowStar hides the matching
    /// marker when its star is shown.
    /// </summary>
    public GameObject BronzeBack;

    public GameObject SilverBack;

    public GameObject GoldBack;

    public GameObject GiftBack;

    /// <summary>
    /// Whether each star object is active is the record of whether that star has been earned;
    /// Update picks the score bar segment from these flags.
    /// </summary>
    public GameObject BronzeStar;

    public GameObject SilverStar;

    public GameObject GoldStar;

    public GameObject Gift;

    /// <summary>
    /// MonsterCounter's local position captured in Start after its aspect-ratio placement;
    /// AfterMonstersShow slides the counter's x back to it.
    /// </summary>
    private Vector3 positionOtherMonstersIndicator = new Vector3();

    public DownSkillPanel DownSkillPanel;

    /**
     * General game elements on the top of the screen
     */
    public static MonoBehaviour UpPanel;

    public GameObject ElevatorVertical;

    public GameObject ElevatorCorner;

    /// <summary>
    /// Once true, NextStartElmemex no longer adds the booster icons or calls AddBustersInGame, so
    /// that step runs at most once per screen; a value of true set before Start skips it entirely.
    /// </summary>
    public bool AddBoosters;

    /// <summary>
    /// Taken from MovesValue at the end of Start; CheatLose and Update drive it.
    /// </summary>
    private AnimatedCounter animatedCounterMove;

    /// <summary>
    /// Last seen CurrentLevel.MovesCount, seeded in Start; Update compares it each frame to spot a
    /// change in the move allowance.
    /// </summary>
    private int CurrentMoveCount;

    /// <summary>
    /// Tracks whether the low-limit particle is shown, so TimeOutParticle toggles it only on a real
    /// change.
    /// </summary>
    private bool activTimeParticle;

    private GameObject timeParticle;

    /// <summary>
    /// Set once the monster queue has emptied, after which Update stops touching the monster
    /// counter.
    /// </summary>
    private bool unvisibleMonsters;

    /// <summary>
    /// Makes Update reset MovesValue to white only once after a move allowance change.
    /// </summary>
    private bool _finishChangeColor;

	/// <summary>
	/// Builds the start queue from the last chapter data: the core entry and any story entries
	/// flagged Start are collected, sorted by SIndex and reduced to one entry per index, then the
	/// chain is started.
	/// </summary>
	private void StartElmemex()
	{
		var store = GameGlobals.Instance.StoryLine;
		var data = store.GetLastChapterData();
		var instrocs = new List<InfistrokSystem>();
		if (Elmemexs != null)
		{
			Elmemexs.Clear();
		}
		Elmemexs = new List<InfistrokSystem>();
		// Without chapter data the tutorial starts directly. This path returns before
		// NextStartElmemex, so AddBustersInGame is not called from here.
		if (data == null)
		{
			if (GameGlobals.Instance.CurrentLevel.Addons.Monsters.Count > 0)
			{
				tutorial_load1();
			}
			else
			{
				tutorial_load2();
			}
			return;
		}
		// CoreElmemex is read without a null check, so chapter data is expected to carry one.
		if (data.CoreElmemex.Start)
		{
			instrocs.Add(data.CoreElmemex);
		}
		if (data.StoryElmemex != null)
		{
			foreach (var item in data.StoryElmemex)
			{
				if (item.Start)
				{
					instrocs.Add(item);
				}
			}
		}
		if (instrocs.Count > 1)
		{
			instrocs.Sort(SortByStartIndex);
		}
		// Fills Elmemexs with one randomly chosen entry per SIndex value, in ascending index
		// order.
		CroupDubleStartIfostrok(instrocs, TypeElmemex.Start);
		// Even with an empty queue this call goes straight to the tutorial load and the booster
		// step.
		NextStartElmemex(TypeElmemex.Start);
	}

	public void WinElmemex(string message, Action winComplete)
	{
		if (LuseWinComplete != null) return;
		WinLoseElmemex(message, winComplete, TypeElmemex.Win);
	}

	public void LuseElmemex(string message, Action luseComplete)
	{
		if (LuseWinComplete != null) return;
		WinLoseElmemex(message, luseComplete, TypeElmemex.Lose);
	}

	/// <summary>
	/// Without chapter data a single message is shown for 2 seconds and the callback runs when its
	/// tween is killed. With chapter data a win or lose queue is built the same way as the start
	/// queue, using the W or L index and flags.
	/// </summary>
	private void WinLoseElmemex(string message, Action completeLevel, TypeElmemex type)
	{
		LuseWinComplete = completeLevel;
		var store = GameGlobals.Instance.StoryLine;
		LevelDesc data = store.GetLastChapterData();
		var instrocs = new List<InfistrokSystem>();
		if (data == null)
		{
		    if (type == TypeElmemex.Win)
		    {
		        ElmeMexe.ElmeMexeFairy(message, 2f, true)
		            .OnKill(delegate
		            {
		                if (completeLevel != null)
		                {
		                    completeLevel();
		                }
		            });
		    }
		    else if (type == TypeElmemex.Lose)
		    {
		        ElmeMexe.ElmeMexeLose(message, 2f)
		            .OnKill(delegate
		            {
		                if (completeLevel != null)
		                {
		                    completeLevel();
		                }
		            });
		    }
		}
		else
		{
			if (Elmemexs != null)
			{
				Elmemexs.Clear();
			}
			Elmemexs = new List<InfistrokSystem>();
			if (type == TypeElmemex.Win)
			{
				if (data.CoreElmemex.Win)
				{
					// Writes the message into the chapter data's core entry, so the core entry
					// shown later carries this text; the change stays on that shared object.
					data.CoreElmemex.WDescription = message;
					instrocs.Add(data.CoreElmemex);
				}
				if (data.StoryElmemex != null)
				{
					foreach (var item in data.StoryElmemex)
					{
						if (item.Win)
						{
							instrocs.Add(item);
						}
					}
				}
				if (instrocs.Count > 0)
				{
					instrocs.Sort(SortByWIndex);
					CroupDubleStartIfostrok(instrocs, TypeElmemex.Win);
				}
				// Called even when nothing was collected; with an empty queue NextStartElmemex
				// immediately calls the stored callback.
				NextStartElmemex(TypeElmemex.Win);
			}
			else if (type == TypeElmemex.Lose)
			{
				if (data.CoreElmemex.Lose)
				{
					// Same as the win path: the lose message is stored on the core entry before it
					// is queued.
					data.CoreElmemex.LDescription = message;
					instrocs.Add(data.CoreElmemex);
				}
				if (data.StoryElmemex != null)
				{
					foreach (var item in data.StoryElmemex)
					{
						if (item.Lose)
						{
							instrocs.Add(item);
						}
					}
				}
				if (instrocs.Count > 0)
				{
					instrocs.Sort(SortByLIndex);
					CroupDubleStartIfostrok(instrocs, TypeElmemex.Lose);
				}
				NextStartElmemex(TypeElmemex.Lose);
			}
		}
	}

	/// <summary>
	/// Pops the front entry and shows it if it matches the phase; the recursive call in OnKill
	/// shows the next entry only after the current one's tween is killed. Entries that do not match
	/// are skipped by calling straight back in. An empty queue ends the phase.
	/// </summary>
	private void NextStartElmemex(TypeElmemex type)
	{
		if (Elmemexs.Count > 0)
		{
			var elmemex = Elmemexs[0];
			Elmemexs.RemoveAt(0);
			if (elmemex != null)
			{
				// A general entry in the start phase is shown only on levels with monsters, by its
				// SMaxVisibleTime; on other levels it falls to the skip branch. Queued entries
				// already passed the phase flag filter in CroupDubleStartIfostrok.
				if (elmemex.General)
				{
					if (type == TypeElmemex.Start && GameGlobals.Instance.CurrentLevel.Addons.Monsters.Count > 0)
					{
						if (elmemex.Start)
						{
							ElmeMexe
								.ElmeMexeStart(elmemex.SMaxVisibleTime, type)
								.OnKill(delegate
							{
								NextStartElmemex(type);
							});
						}
					}
					else if (type == TypeElmemex.Win && elmemex.Win || type == TypeElmemex.Lose && elmemex.Lose)
					{
						ElmeMexe
							.ElmeMexeStart(elmemex, type)
							.OnKill(delegate
						{
							NextStartElmemex(type);
						});
					}
					else
					{
						NextStartElmemex(type);
					}
				}
				else
				{
					if (type == TypeElmemex.Start && elmemex.Start || type == TypeElmemex.Win && elmemex.Win || type == TypeElmemex.Lose && elmemex.Lose)
					{
						ElmeMexe
							.ElmeMexeStart(elmemex, type)
							.OnKill(delegate
						{
							NextStartElmemex(type);
						});
					}
					else
					{
						NextStartElmemex(type);
					}
				}
			}
		}
		else
		{
			// End of the queue: the start phase loads the tutorial (tutorial_load1 when the level
			// has monsters, tutorial_load2 otherwise), while a win or lose phase runs its callback
			// once and clears it.
			if (type == TypeElmemex.Start)
			{
				if (GameGlobals.Instance.CurrentLevel.Addons.Monsters.Count > 0)
				{
					tutorial_load1();
				}
				else
				{
					tutorial_load2();
				}
			}
			else if (LuseWinComplete != null)
			{
				LuseWinComplete();
				LuseWinComplete = null;
			}
			// Runs whichever phase empties the queue first, normally the start phase.
			if (!AddBoosters)
			{
				AddBoosters = true;
				// The target panel shows a BustItem copy for each booster taken into the level.
				foreach (Skill booster in GameGlobals.Instance.Skills.GetAllBooster().Where(skill => skill.BoosterActive && skill.Count.Value > 0))
				{
					BusterItem item = Instantiate(BustItem, BustItem.transform.parent).GetComponent<BusterItem>();
					item.gameObject.SetActive(true);
					// Booster Level 0 or below uses Levels[0], otherwise Levels[Level - 1]; Level
					// 3 gives the icon of Levels[2]. Each copy is labelled "1".
					item.InitForScene(booster.Levels[booster.Level <= 0 ? 0 : booster.Level - 1].Icon, "1");
				}
				SingletonBehaviour<GameGlobals>.Instance.Skills.AddBustersInGame();
			}
			return;
		}
	}

	/// <summary>
	/// Finds the highest phase index, then for each index from 0 to that maximum takes the entries
	/// with that index and the phase flag and appends one of them, chosen at random, to Elmemexs.
	/// For SIndex values 0, 1, 1, 3 the queue gets the index-0 entry, one of the two index-1
	/// entries, nothing for 2 and the index-3 entry. The input order does not change the result
	/// order, and negative indices are never picked.
	/// </summary>
	private void CroupDubleStartIfostrok(List<InfistrokSystem> instroks, TypeElmemex type)
	{
		var maxIndex = 0;
		foreach (InfistrokSystem instrok in instroks)
		{
			if (type == TypeElmemex.Start)
			{
				if (instrok.SIndex > maxIndex)
				{
					maxIndex = instrok.SIndex;
				}
			}
			else if (type == TypeElmemex.Win)
			{
				if (instrok.WIndex > maxIndex)
				{
					maxIndex = instrok.WIndex;
				}
			}
			else if (type == TypeElmemex.Lose && instrok.LIndex > maxIndex)
			{
				maxIndex = instrok.LIndex;
			}
		}
		for (int i = 0; i <= maxIndex; i++)
		{
			List<InfistrokSystem> infrocks = null;
			if (type == TypeElmemex.Start)
			{
				infrocks = instroks.FindAll(str => str.SIndex == i);
			}
			else if (type == TypeElmemex.Win)
			{
				infrocks = instroks.FindAll(str => str.WIndex == i);
			}
			else if (type == TypeElmemex.Lose)
			{
				infrocks = instroks.FindAll(str => str.LIndex == i);
			}
			if (infrocks != null && infrocks.Count > 0)
			{
				infrocks.RemoveAll(delegate(InfistrokSystem istr)
				{
					return (type == TypeElmemex.Start && !istr.Start || type == TypeElmemex.Win && !istr.Win || type == TypeElmemex.Lose && !istr.Lose);
				});
			}
			if (infrocks.Count > 0)
			{
				// Integer Random.Range excludes the upper bound, so the pick is 0 to Count - 1.
				var randIndex = UnityEngine.Random.Range(0, infrocks.Count);
				Elmemexs.Add(infrocks[randIndex]);
			}
		}
	}

	/// <summary>
	/// Comparers used by List.Sort to order entries ascending by the phase index.
	/// </summary>
	private int SortByStartIndex(InfistrokSystem a, InfistrokSystem b)
	{
		return a.SIndex < b.SIndex ? -1 : 1;
	}

	private int SortByWIndex(InfistrokSystem a, InfistrokSystem b)
	{
		return a.WIndex < b.WIndex ? -1 : 1;
	}

	private int SortByLIndex(InfistrokSystem a, InfistrokSystem b)
	{
		return a.LIndex < b.LIndex ? -1 : 1;
	}

    /// <summary>
    /// Clears MessageShown, shows the level's tutorial (if any) under the HUD and enables the level
    /// at once, so play can start while the tutorial is up.
    /// </summary>
    private void tutorial_load1()
    {
        SingletonBehaviour<GameGlobals>
			.Instance.MessageShown = false;
        if (SingletonBehaviour<GameGlobals>
			.Instance.CurrentLevel.LevelTutorial != null)
        {
            Tutorial
				.Load(SingletonBehaviour<GameGlobals>
				.Instance.CurrentLevel.LevelTutorial.name, SingletonBehaviour<GameGlobals>
				.Instance.LevelMain.Hud.transform)
                .Show(0.5f);
        }
        SingletonBehaviour<GameGlobals>
			.Instance.CurrentLevel.IsEnabled = true;
    }

	/**
	 * Tutarial and displaying elements going by turn or simultaneously
	 */
    private void tutorial_load2()
    {
        // Unlike tutorial_load1, the level stays disabled until the tutorial completes. The fade
        // is set behind the tutorial when it shows, and QueueFade is called on completion. The start
        // messages are over, so, as in tutorial_load1, they no longer hold the input.
        SingletonBehaviour<GameGlobals>
			.Instance.MessageShown = false;
        if (SingletonBehaviour<GameGlobals>
			.Instance.CurrentLevel.LevelTutorial != null)
        {
            Tutorial tutorial = Tutorial.Load(SingletonBehaviour<GameGlobals>
				.Instance.CurrentLevel.LevelTutorial.name, SingletonBehaviour<GameGlobals>
				.Instance.LevelMain.Hud.transform);
            tutorial.OnShow += delegate
            {
                SingletonBehaviour<GameGlobals>
					.Instance.LevelMain.Fade.SetNewFade(tutorial.gameObject, 0.5f);
            };
            tutorial.OnComplete += delegate
            {
                SingletonBehaviour<GameGlobals>
					.Instance.CurrentLevel.IsEnabled = true;
                SingletonBehaviour<GameGlobals>
					.Instance.LevelMain.Fade.QueueFade();
            };

            tutorial.Show(0.5f);
        }
        else
        {
            // With no tutorial the level is enabled straight away.
            SingletonBehaviour<GameGlobals>
			.Instance.CurrentLevel.IsEnabled = true;
        }
    }

    /// <summary>
    /// Tears down the screen: destroys ElmeMexe, kills every DOTween tween without completing it,
    /// then forces a garbage collection.
    /// </summary>
    public void Destroy()
	{
		ElmeMexe.Destroy();
		DOTween
			.KillAll(false);
		GC
			.Collect();
    }

    /// <summary>
    /// An orthographic size is half the visible height, so 3 × height / width keeps the visible
    /// width at 6 world units on any screen; 1080×1920 gives a size of about 5.33.
    /// </summary>
    private void Awake()
    {
        Camera
            .main.orthographicSize = 3f * ((float)Screen
			.height / Screen.width);
    }
    
    /// <summary>
    /// Order matters: CurrentLevel is cleared first so Update returns early until the new level is
    /// set and enabled, and Fade and Hud are registered before anything that reads them.
    /// </summary>
    private void Start()
    {
        GameGlobals.Instance.ResetToNewLevel();
        GameGlobals.Instance.CurrentLevel = null;
        GameGlobals
			.Instance.Fade = Fade;
        GameGlobals
			.Instance.Hud = Hud;
        // ToLoadLevelObject is expected to hold a MatchLevel component, which becomes the current
        // level.
        var levelGO = Instantiate(GameGlobals.Instance.ToLoadLevelObject);
        GameGlobals
			.Instance.CurrentLevel = levelGO.GetComponent<MatchLevel>();
        if (levelGO == null)
        {
            Debug.LogError("---------------------------------------------");
            Debug.LogError("Level not found. Game Error.");
            Debug.LogError("---------------------------------------------");
            return;
        }
        
        GameObject levelBackgroundGO = null;
        // Uses the level's own background prefab or falls back to a Resources prefab; the
        // background must have a Canvas, which is bound to the main camera.
        if (GameGlobals.Instance.CurrentLevel.Background != null)
        {
            levelBackgroundGO = Instantiate(GameGlobals.Instance.CurrentLevel.Background);
        }
        else
        {
            var background = Resources.Load("backgrounds/ice_background") as GameObject;
            levelBackgroundGO = Instantiate(background);
        }
        if (levelBackgroundGO != null)
        {
            levelBackgroundGO.gameObject.transform.SetParent(gameObject.transform);
            Canvas canv = levelBackgroundGO.GetComponent<Canvas>();
            canv.worldCamera = Camera.main;
        }
        Hud.SetActive(true);
        Compliments.Initialization();
        // LevelMain is assigned before CurrentLevel.Initialize and before StartElmemex, whose
        // tutorial loading reads LevelMain.Hud and LevelMain.Fade.
        GameGlobals
			.Instance.LevelMain = this;
        GameGlobals
			.Instance.CurrentLevel.Initialize();
        GameGlobals
			.Instance.GlobalMap = false;
        // A time limit takes precedence over a move limit; the label shows TimeLimit minus
        // LevelTime already used.
        if (GameGlobals
			.Instance.CurrentLevel.UseTimeLimit)
        {
            TimeValue
				.gameObject
				.SetActive(true);
            var time = GameGlobals
				.Instance.CurrentLevel.TimeLimit - GameGlobals
				.Instance.LevelTime;
            TimeValue.text = StringHelper.TimeToString(time);
            MovesText
				.gameObject
				.SetActive(true);
            MovesText.text = Localization.GetLocalizedString("key_time");
        }
        else if (GameGlobals.Instance.CurrentLevel.UseMoveLimit)
        {
            MovesValue
				.gameObject
				.SetActive(true);
            // Remaining moves, for example MovesCount 25 with 0 moves used shows "25".
            MovesValue.text = (GameGlobals
				.Instance.CurrentLevel.MovesCount - GameGlobals
				.Instance.LevelMoves).ToString(CultureInfo.InvariantCulture);
            MovesText
				.gameObject
				.SetActive(true);
            MovesText.text = Localization.GetLocalizedString("key_moves");
        }

        // On 16:9 screens the counter is also nudged 5 units right; only the y position differs
        // otherwise.
        if (GameGlobals.AspectRatio == AspectRatio.AS_16_9)
        {
            MonsterCounter.transform.localPosition = new Vector2(MonsterCounter.transform.localPosition.x + 5f, 342f);
        }
        else
        {
            MonsterCounter.transform.localPosition = new Vector2(MonsterCounter.transform.localPosition.x, 328);
        }

        positionOtherMonstersIndicator = MonsterCounter.transform.localPosition;
        DownSkillPanel.Initialization();

        // The counter shows how many monsters exceed three: 5 monsters show "2" with the counter
        // visible, while three or fewer show "0" and hide it, whatever the destination count.
        if (GameGlobals.Instance.CurrentLevel.Addons.Monsters.Count > 0)
        {
            var count = GameGlobals.Instance.CurrentLevel.Addons.Monsters.Count - 3;
            if (count > 0)
            {
                MonstersCount
					.text = count.ToString(CultureInfo.InvariantCulture);
                MonsterCounter
					.SetActive(true);
            }
            else if (GameGlobals.Instance.CurrentLevel.NeedDestinationElementsCount > 0)
            {
                MonstersCount.text = "0";
                MonsterCounter.SetActive(false);
            }
            else
            {
                MonstersCount
					.text = "0";
                MonsterCounter
					.SetActive(false);
            }

            // AfterMonstersShow runs when the monsters' first showing tween completes, or at once
            // if there is none.
            var tweener = GameGlobals.Instance.CurrentLevel.Addons.Monsters.ShowFirstly();
            if (tweener != null)
            {
                tweener.OnComplete(AfterMonstersShow);
            }
            else
            {
                AfterMonstersShow();
            }
        }

        LevelNumber.text = Localization.GetLocalizedString("key_level") + GameGlobals.Instance.CurrentLevel.name;
		
		// Boss icons and the goal panel are set up before the start queue runs.
		InitElements();
		InitTargets();
		StartElmemex();
        // For a gift-excluded level the gift icon is hidden and LevelGetGift is set, so Update
        // never awards the gift, and the no-gift factors spread the stars over the full bar.
        bool excluded = false;
        if (GameGlobals
			.Instance.ToLoadLevelObject != null && GameGlobals
			.Instance.Gifts.IsExcluded(GameGlobals
				.Instance.ToLoadLevelObject.GetComponent<MatchLevel>().GetRealName()))
        {
            Gift.SetActive(false);
            excluded = true;
            GameGlobals
				.Instance.LevelGetGift = true;
        }
		BronzeStarFactor = !excluded ? BronzeStarFactorGift : BronzeStarFactorNoGift;
		SilverStarFactor = !excluded ? SilverStarFactorGift : SilverStarFactorNoGift;
		GoldStarFactor = !excluded ? GoldStarFactorGift : GoldStarFactorNoGift;

		ScoreValue.text = string.Empty;
		ScoreBar.size = 0f;
		var rect = ScoreBar.GetComponent<RectTransform>().rect;
		// Local x is measured from the bar's centre: a 400-wide bar with factor 0.25 puts bronze
		// at 100 − 200 = −100.
		BronzeBack.transform.localPosition = new Vector3(rect.width * BronzeStarFactor - rect.width / 2f, 0f, 0f);
		// The star is placed over its marker and hidden until earned, since Update reads its
		// active state.
		BronzeStar.transform.position = BronzeBack.transform.position;
		BronzeStar.SetActive(false);
		SilverBack.transform.localPosition = new Vector3(rect.width * SilverStarFactor - rect.width / 2f, 0f, 0f);
		SilverStar.transform.position = SilverBack.transform.position;
		SilverStar.SetActive(false);
		GoldBack.transform.localPosition = new Vector3(rect.width * GoldStarFactor - rect.width / 2f, 0f, 0f);
		GoldStar.transform.position = GoldBack.transform.position;
		GoldStar.SetActive(false);
		OptionSetPanel
			.SetActiveOption();
        SingletonBehaviour<GameGlobals>
			.Instance.LevelUsedSkills = 0;
		AnalyticsController
			.Instance.EventLevelStart(SingletonBehaviour<GameGlobals>.Instance.CurrentLevelIndex);

		LevelNumber
			.gameObject
			.SetActive(false);
		ScoreText
			.gameObject
			.SetActive(false);

		// Seeding with the current allowance keeps Update from treating the first frame as a
		// change.
		this.CurrentMoveCount = GameGlobals.Instance.CurrentLevel.MovesCount;
		animatedCounterMove = this.MovesValue.GetComponent<AnimatedCounter>();
	}

	/// <summary>
	/// Runs only while the counter is visible. With monsters it slides the counter back to its
	/// recorded x and shows the queue count; otherwise it slides it to x = 500 unless a boss is
	/// active, and clears the count.
	/// </summary>
	private void AfterMonstersShow()
	{
		if (MonsterCounter.activeSelf)
			if (GameGlobals.Instance.CurrentLevel.Addons.Monsters.Count > 0)
			{
				MonsterCounter
					.transform.DOLocalMoveX(positionOtherMonstersIndicator.x, 0.5f).SetEase(Ease.Unset).Play();
				MonstersCount
					.text = GameGlobals.Instance.CurrentLevel.Addons.Monsters.MonstersQueue.Count.ToString(CultureInfo.InvariantCulture);
				MonsterLeft
					.SetActive(true);
			}
			else
			{
				var boss = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.Addons.Monsters.Active.FirstOrDefault(mst => mst.Range == Monster.MonsterRangeType.Boss);
				if (boss == null)
				{
					MonsterCounter
					.transform.DOLocalMoveX(500, 0.5f).SetEase(Ease.Unset).Play();
				}
				MonstersCount.text = string.Empty;
				MonsterLeft
					.SetActive(false);
			}
	}

    /// <summary>
    /// The goal panel: a copy of TargItem for each kind of piece the level asks to destroy or bring
    /// down, showing how many are left; the level reports each one collected.
    /// </summary>
    private void InitTargets()
    {
        // Goal items keyed by element id; the collection handler below looks items up here.
        var items = new Dictionary<int, TargetItem>();
        foreach (var pair in GameGlobals.Instance.CurrentLevel.ElementsOnScene)
        {
            // Only pool elements that must be destroyed or brought down get a goal item; other ids
            // on the scene are skipped.
            MatchElement element = GameGlobals.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == pair.Key);
            if (element == null || !(element.MustBeDestroyed || element.NeedDestination))
                continue;
            TargetItem item = Instantiate(TargItem, TargItem.transform.parent).GetComponent<TargetItem>();
            item.gameObject.SetActive(true);
            item.Id = pair.Key;
            item.CurrentCount = pair.Value;
            item.InitForScene(element.DefaultSprite, pair.Value.ToString(CultureInfo.InvariantCulture));
            items[pair.Key] = item;
        }
        // The handler keeps the dictionary alive; ids with no goal item are ignored, need is the
        // remaining count, and completed switches to the final effect.
        GameGlobals.Instance.CurrentLevel.OnTargetElementCollected += (position, elementId, need, completed) =>
        {
            TargetItem item;
            if (!items.TryGetValue(elementId, out item))
                return;
            item.CurrentCount = need;
            item.Finish = completed;
            item.UpdateCount(need);
            if (completed)
                item.TargetFinalEffects();
            else
                item.TargetEffect();
        };
    }

    /// <summary>
    /// On a boss level with no destination goal, the monster counter shows icons of the elements
    /// that damage the boss instead of a number; with more than one monster it shows the count
    /// text.
    /// </summary>
    private void InitElements()
    {
        if (GameGlobals
			.Instance.CurrentLevel.Addons.Monsters.Active.Any(mst => mst.Range == Monster.MonsterRangeType.Boss) && GameGlobals
			.Instance.CurrentLevel.NeedDestinationElementsCount <= 0)
        {
            MonsterCounter
				.SetActive(true);
            Monster boss = GameGlobals
				.Instance.CurrentLevel.Addons.Monsters.Active.FirstOrDefault(mst => mst.Range == Monster.MonsterRangeType.Boss);
            var foundedId = new List<IntPairS>();
            if (boss != null)
            {
                var sourceName = string.Empty;
                // Family elements are kept only when BlockerLevel is below 2; other elements are
                // dropped only when their name matches the one just before, so names A, A, B, A
                // keep A, B, A.
                foreach (IntPairS damages in boss.DamageElements)
                {
                    var element = SingletonBehaviour<GameGlobals>
						.Instance.Elements.Pool.FirstOrDefault(wp => wp.InternalId == damages.Key);
                    if (element.Family != null)
                    {
                        if (element.BlockerLevel < 2)
                        {
                            foundedId.Add(damages);
                        }
                    }
                    else
                    {
                        if (sourceName != element.name)
                        {
                            foundedId.Add(damages);
                        }
                        sourceName = element.name;
                    }
                }
                // Starting offsets for the icon layout: (−18, 16) for two icons, (−16, 17)
                // otherwise.
                var movePosX = 0f;
                var movePosY = 0f;
                if (foundedId.Count == 2)
                {
                    movePosX = -18f;
                    movePosY = 16f;
                }
                else
                {
                    movePosX = -16f;
                    movePosY = 17f;
                }

                LeftText
					.gameObject
					.SetActive(false);
                GoalText
					.gameObject
					.SetActive(true);
                MonstersCount
					.gameObject
					.SetActive(false);
                // One icon sits centred at y −15. Two icons sit at (−18, −14) and (18, −14), since
                // x flips sign each time. With three or more, starting at (−16, 17) gives (−16,
                // 0), (16, 0), (−16, −34), (16, −34): y flips only after x turns negative again,
                // forming a two-column grid.
                foreach (IntPairS damages in foundedId)
                {
                    GameObject bullet = new GameObject();
                    bullet.name = "Boss_damage_element";
                    Image image = bullet.AddComponent<Image>();
                    image.transform.SetParent(bullet.transform);
                    bullet.transform.SetParent(MonsterCounter.transform);
                    image.sprite = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.FirstOrDefault(wp => wp.InternalId == damages.Key).DefaultSprite;
                    if (foundedId.Count == 1)
                    {
                        bullet.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                        bullet.transform.localPosition = new Vector3(0, -15f, 0);
                    }
                    else if (foundedId.Count == 2)
                    {
                        bullet.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                        bullet.transform.localPosition = new Vector3(movePosX, movePosY - 30f, 0);
                    }
                    else
                    {
                        bullet.transform.localScale = new Vector3(0.34f, 0.34f, 0.34f);
                        bullet.transform.localPosition = new Vector3(movePosX, movePosY - 17f, 0);
                    }
                    movePosX = -movePosX;
                    if (movePosX < 0)
                        movePosY = -movePosY;
                }
            }
        }
        else if (GameGlobals
					.Instance.CurrentLevel.Addons.Monsters.Count > 1)
        {
            LeftText
				.gameObject
				.SetActive(true);
            GoalText
				.gameObject
				.SetActive(false);
            MonstersCount
				.gameObject
				.SetActive(true);
        }
    }

    /// <summary>
	/// Activation/deactivation a particle "OutOfMovesTimeParticle"
	/// </summary>
	/// <param name="activ">If <c>true</c> Activ.</param>
	private void TimeOutParticle(bool activ)
	{
        if (SingletonBehaviour<GameGlobals>
			.Instance.ParticlesPool.ParticleOutOfMoves != null)
        {
            if (timeParticle != null)
            {
                if (activ && !activTimeParticle)
                {
					timeParticle.SetActive(true);
					activTimeParticle = true;
				}
				else if (!activ && activTimeParticle)
                {
					timeParticle.SetActive(false);
					activTimeParticle = false;
				}
			}
            else
            {
                if (activ)
                {
					activTimeParticle = true;
					timeParticle = Instantiate(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleOutOfMoves);
					timeParticle.transform.position = MoveTimePanel.transform.position;
				}
			}
        }
    }

    /// <summary>
	/// Displaying time appending elements
	/// </summary>
	private void Update()
    {
        // Nothing updates until a level exists and is enabled, so under tutorial_load2 the HUD
        // stays frozen until the tutorial completes.
        if (GameGlobals
			.Instance.CurrentLevel == null || !GameGlobals
			.Instance.CurrentLevel.IsEnabled)
        {
            return;
        }
		
		if (ScoreText.gameObject.activeSelf)
			ScoreText.text = GameGlobals.Instance.LevelScores.ToString();

        // Shows the queue count each frame; when the queue is empty it slides the counter out once
        // (unless a boss is active) and sets unvisibleMonsters so this block stops.
        if (MonsterCounter.activeSelf && !unvisibleMonsters)
        {
            if (GameGlobals.Instance.CurrentLevel.Addons.Monsters.MonstersQueue.Count > 0)
            {

                MonstersCount.text = GameGlobals.Instance.CurrentLevel.Addons.Monsters.MonstersQueue.Count.ToString(CultureInfo.InvariantCulture);
                MonsterLeft.SetActive(true);
            }
            else
            {
                var boss = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.Addons.Monsters.Active.FirstOrDefault(mst => mst.Range == Monster.MonsterRangeType.Boss);
                if (boss == null)
                {
                    MonsterCounter.transform.DOLocalMoveX(500, 0.5f).SetEase(Ease.Unset).Play();
                }
                unvisibleMonsters = true;
                MonstersCount.text = string.Empty;
                MonsterLeft.SetActive(false);
            }
        }

        // A time-limited level shows its time while AnimatedPanel.LockPanel is null or the fade
        // status is FadeIn.
        if (GameGlobals
				.Instance.CurrentLevel.UseTimeLimit && (AnimatedPanel
				.LockPanel == null || GameGlobals
					.Instance.Fade.FadeStatus == FadeStatus.FadeIn))
		{
			var num = GameGlobals
				.Instance.CurrentLevel.TimeLimit - GameGlobals
				.Instance.LevelTime;
			// Once the time runs past zero the last shown value stays; below 10 seconds the
			// warning particle is switched on.
			if (num >= 0f)
			{
				TimeValue.text = StringHelper.TimeToString(num);
				MovesText.text = Localization.GetLocalizedString("key_time");
				if (num < 10f && !activTimeParticle)
                {
					TimeOutParticle(true);
				}
				else if (num >= 10f)
                {
					TimeOutParticle(false);
				}
			}
		}
        else if (GameGlobals
					.Instance.CurrentLevel.UseMoveLimit)
        {
			var num = GameGlobals
				.Instance.CurrentLevel.MovesCount - GameGlobals
				.Instance.LevelMoves;
			// Same warning threshold as time: fewer than 10 moves left shows the particle.
			if (num >= 0)
            {
				this.animatedCounterMove.Animate(num);
				if (num < 10 && !activTimeParticle)
                {
					TimeOutParticle(true);
				}
				else if (num >= 10)
                {
					TimeOutParticle(false);
				}
			}
		}
        // The bar fills in segments: before bronze it is score / ScoreBronze scaled to
        // BronzeStarFactor, then score / ScoreSilver scaled to SilverStarFactor, and so on.
        // ScoreBronze 1000 and score 500 with the gift factors give 0.5 × 0.25 = 0.125; after
        // bronze, ScoreSilver 2000 and score 1500 give 0.75 × 0.5 = 0.375.
        if (ScoreBar != null)
        {
            var num = 0f;
            if (!BronzeStar.gameObject.activeSelf)
            {
                num = Math.Min(1f, GameGlobals
					.Instance.LevelScores / (float)GameGlobals
					.Instance.CurrentLevel.ScoreBronze) * BronzeStarFactor;
            }
            else if (!SilverStar.gameObject.activeSelf)
            {
                num = Math.Min(1f, GameGlobals
					.Instance.LevelScores / (float)GameGlobals
					.Instance.CurrentLevel.ScoreSilver) * SilverStarFactor;
            }
            else if (!GoldStar.gameObject.activeSelf)
            {
                num = Math.Min(1f, GameGlobals
					.Instance.LevelScores / (float)GameGlobals
					.Instance.CurrentLevel.ScoreGold) * GoldStarFactor;
            }
            else
            {
                num = Math.Min(1f, GameGlobals
					.Instance.LevelScores / (float)GameGlobals
					.Instance.CurrentLevel.ScoreGift);
            }
            // Each segment is capped at its own factor, which is below the next star's factor, so
            // at most one star is earned per frame.
            if (num >= BronzeStarFactor && !BronzeStar.gameObject.activeSelf)
            {
                ShowStar(BronzeStar, BronzeBack);
            }
            if (num >= SilverStarFactor && !SilverStar.gameObject.activeSelf)
            {
                num = SilverStarFactor;
                ShowStar(SilverStar, SilverBack);
            }
            if (num >= GoldStarFactor && !GoldStar.gameObject.activeSelf)
            {
                num = GoldStarFactor;
                ShowStar(GoldStar, GoldBack);
            }
            // After gold the bar uses score / ScoreGift; reaching 1 awards the gift unless it was
            // already given or the level is excluded.
            if (num >= 1f && !GameGlobals
					.Instance.LevelGetGift)
            {
                num = 1f;
                GameGlobals
					.Instance.LevelGetGift = true;
                ShowStar(Gift, GiftBack);
            }
            // An exact threshold score pins the bar to that star's marker.
            if (GameGlobals
				.Instance.LevelScores == GameGlobals
				.Instance.CurrentLevel.ScoreBronze)
            {
                num = BronzeStarFactor;
            }
            if (GameGlobals
				.Instance.LevelScores == GameGlobals
				.Instance.CurrentLevel.ScoreSilver)
            {
                num = SilverStarFactor;
            }
            if (GameGlobals
				.Instance.LevelScores == GameGlobals
				.Instance.CurrentLevel.ScoreGold)
            {
                num = GoldStarFactor;
            }
            // The bar only grows, so a new segment whose formula starts below the previous marker
            // holds the bar there until it catches up.
            if (num > ScoreBar.size)
            {
                ScoreBar.size = num;
            }
        }
		// When the level's move allowance changes, the difference is stored, passed to the
		// counter, and the moves text turns magenta; the first frame with no change turns it back
		// to white once.
		if (gameObject
			.activeSelf && CurrentMoveCount != GameGlobals
			.Instance.CurrentLevel.MovesCount)
		{
			_finishChangeColor = false;
			int num1 = GameGlobals
				.Instance.CurrentLevel.MovesCount - CurrentMoveCount;
			CurrentMoveCount += num1;
			if (animatedCounterMove != null)
			{
				this.animatedCounterMove.Animate(num1);
			}
			MovesValue.color = new Color(1f, 0f, 1f, 1f);
		}
		else if (CurrentMoveCount == GameGlobals
				.Instance.CurrentLevel.MovesCount && !_finishChangeColor)
		{
			_finishChangeColor = true;
			MovesValue
				.color = new Color(1f, 1f, 1f, 1f);
		}
	}
    
	/**
	 * Play animation for star appearance and sound accompaniment for it
	 */
    private void ShowStar(GameObject star, GameObject back)
    {
        star.SetActive(true);
        // Stars grow from zero scale; the gift starts at full scale, so its tween to 1 leaves it
        // unchanged.
        if (star != Gift)
        {
            star.transform.localScale = new Vector3(0f, 0f, 1f);
        }
        else
        {
            star.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        var endScale = 0f;
        if (star == BronzeStar)
        {
            endScale = 1f;
            GameGlobals.Instance.LevelStarCount += 1;
        }
        else if (star == SilverStar)
        {
            endScale = 1f;
            GameGlobals.Instance.LevelStarCount += 1;
        }
        else if (star == GoldStar)
        {
            endScale = 1f;
            GameGlobals.Instance.LevelStarCount += 1;
        }
        else
        {
            endScale = 1f;
        }

        if (SingletonBehaviour<GameGlobals>
			.Instance.ParticlesPool.ParticleSplusch != null)
        {
            if (star != Gift)
            {
                back.SetActive(false);
            }

            SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundGetStar, false, 1f);
            Utils
				.SpawnParticle(SingletonBehaviour<GameGlobals>
				.Instance.ParticlesPool.ParticleSplusch, star.gameObject.transform.position);
            Sequence sequence = DOTween.Sequence();
            sequence
				.Append(star
				.transform.DOScaleX(endScale, 2.5f).SetEase(Ease.OutElastic));
            sequence
				.Insert(0f, star
				.transform.DOScaleY(endScale, 2.5f).SetEase(Ease.OutElastic));
            sequence
				.Play();
        }
    }

    /// <summary>
    /// After at least one move the player is asked to confirm; one callback loads scene build index
    /// 3 with the universal loading screen, another closes the option menu after a 0.3 s timer.
    /// With no moves made the scene loads at once.
    /// </summary>
    public void ClickQuitGameButton()
    {
        if (GameGlobals
			.Instance.LevelMoves > 0)
        {
            SingletonBehaviour<GameGlobals>
				.Instance.Notification(Utils
					.ConvertKey("key_are_yo_sure_want_to_leave"), 0f, NotificationPopUp.FAIRY_SAD, Localization
					.GetLocalizedString("key_button_yes"), Localization
					.GetLocalizedString("key_button_no"), string.Empty, NotificationPopUp.TWO_BUTTON, 0.5f, delegate
					{
						GameGlobals
							.Instance.LoadingSceenType = LoadingScreenType.Universal;
						SceneManager
							.LoadScene(3);
						}, null, delegate
					{
						Farfalla.TimeBomb.Create(gameObject, 0.3f, "Close timer").OnComplete += delegate(GameObject a)
						{
							OptionSetPanel
								.CloseMenu();
						};
					}, false, false);
        }
        else
        {
            GameGlobals
				.Instance.LoadingSceenType = LoadingScreenType.Universal;
            SceneManager
				.LoadScene(3);
        }
    }

    /// <summary>
    /// The sprite first pulses from 0.5 to 1.5 and back (two yoyo loops of 0.4 s); when that tween
    /// is killed it gets a fireball trail and flies along a random curve. The returned tween is the
    /// pulse, not the flight, so callbacks a caller adds to it run before the sprite arrives.
    /// </summary>
    public Tweener GoFruitToWithPause(Vector3 startPos, Vector3 targetItemPosition, int elementId, bool isMonster)
    {
        GameObject spriteObject = new GameObject("GoFruitTo");
        MatchElement element = SingletonBehaviour<GameGlobals>
			.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == elementId);
        if (element != null)
        {
            SpriteRenderer renderer = spriteObject.AddComponent<SpriteRenderer>();
            renderer.sprite = element.DefaultSprite;
            renderer.sortingOrder = 20;
        }

        spriteObject.transform.position = startPos;
        spriteObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        
        Tweener fruitTween = spriteObject.transform.DOScale(new Vector3(1.5f, 1.5f, 1f), 0.4f).SetLoops(2, LoopType.Yoyo);
        // Counted as flying from the start of the pulse; the count drops only when the flight
        // tween is killed.
        SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.FlyFruitsCount += 1;
        fruitTween
            .Play()
            .OnKill(delegate
                {
                    var newParticle = UnityEngine.Object.Instantiate(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleTargetFireBall);
                    newParticle.transform.SetParent(spriteObject.transform);
                    newParticle.transform.localPosition = new Vector3(0, 0, -1);
                    TrailRenderer trailRen = newParticle.GetComponentInChildren<TrailRenderer>();
                    trailRen.sortingOrder = 30;

                    // Zeroing z keeps the flight in the 2D plane the TopDown2D path mode works in.
                    startPos.z = 0;
                    targetItemPosition.z = 0;
                    var points = Utils.GetRandomCurvie(startPos, targetItemPosition, 0.5f);
                    // Flight time scales with curve length: a length of 5 gives 1 s, or 0.5 s for
                    // a monster.
                    var distTime = Utils.GetLenth(ref points) * (!isMonster ? 0.2f : 0.1f);

                    var pathTween = spriteObject.transform.DOPath(points, distTime, PathType.CatmullRom, PathMode.TopDown2D, 10)
                        .SetEase(Ease.InSine, 0f, 0f)
                        .Play();
                    pathTween.OnKill(delegate
                    {
                        GameGlobals.Instance.CurrentLevel.FlyFruitsCount -= 1;
                            if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleSoftDamage != null)
                        {
                            var particle = Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleSoftDamage, spriteObject.transform.position);
                            particle.GetComponent<ParticleSystem>().Play();
                            SpriteRenderer render = spriteObject.GetComponent<SpriteRenderer>();
                            render.DOFade(0f, 0.1f).Play();
                            // The sprite fades over 0.1 s and the timer destroys it after 0.3 s.
                            Farfalla.TimeBomb.Create(spriteObject, 0.3f, "RemoveFireBall").OnComplete += 
                                delegate(GameObject a)
                                {
                                    UnityEngine.Object.DestroyImmediate(spriteObject);
                                };
                        }
                        else
                        {
                            if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleSoftDamage == null)
                            {
                                Debug.Log("ParticleSoftDamage  - null");
                            }
                        }
                    });
                });

        return fruitTween;
    }

    /// <summary>
    /// With withPause the pulsing variant is used. With noCurve the sprite flies a straight
    /// two-point path in a fixed 0.8 s (0.4 s for a monster); otherwise it follows a random curve
    /// timed by its length, as in GoFruitToWithPause.
    /// </summary>
    public Tweener GoFruitTo(Vector3 startPos, Vector3 targetItemPosition, int elementId, bool withPause = false, bool noCurve = false, bool isMonster = false)
    {
        if (withPause)
        {
            return GoFruitToWithPause(startPos, targetItemPosition, elementId, isMonster);
        }
        GameObject spriteObject = new GameObject("GoFruitTo");
        MatchElement element = SingletonBehaviour<GameGlobals>
			.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == elementId);
        if (element != null)
        {
            SpriteRenderer renderer = spriteObject.AddComponent<SpriteRenderer>();
            renderer.sprite = element.DefaultSprite;
            renderer.sortingOrder = 20;
        }
        
        spriteObject.transform.position = startPos;
        spriteObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

		GameObject newParticle = UnityEngine.Object.Instantiate(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleTargetFireBall);
		newParticle.transform.SetParent(spriteObject.transform);
		newParticle.transform.localPosition = new Vector3(0, 0, -1);
		TrailRenderer trailRen = newParticle.GetComponentInChildren<TrailRenderer>();
		trailRen.sortingOrder = 30;

		startPos.z = 0;
        targetItemPosition.z = 0;
        Vector3[] points = null;
        float distTime = 0f;
        if (noCurve)
        {
            points = new [] {startPos, targetItemPosition};
            distTime = !isMonster ? 0.8f : 0.4f;
        }
        else
        {
            points = Utils.GetRandomCurvie(startPos, targetItemPosition, 0.5f);
            distTime = Utils.GetLenth(ref points) * (!isMonster ? 0.2f : 0.1f);
        }
        
        Tweener fruitTween = spriteObject.transform.DOPath(points,
                distTime,
                PathType.CatmullRom,
                PathMode.TopDown2D,
                30)
		.SetEase(Ease.InSine, 0f, 0f)
		.Play();

		// Raised while the sprite is airborne; OnKill lowers it whether the tween completes or is
		// killed.
		SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.FlyFruitsCount += 1;
        fruitTween.OnKill(delegate
            {
                SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.FlyFruitsCount -= 1;
                if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleSoftDamage != null)
                {
                    if (spriteObject != null)
                    {
                        GameObject particle = Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleSoftDamage, spriteObject.transform.position);
                        particle.GetComponent<ParticleSystem>().Play();
                        SpriteRenderer render = spriteObject.GetComponent<SpriteRenderer>();
                        render.DOFade(0f, 0.1f).Play();
                        //спрайт фейдит и добавляется таймер на разрушение объекта
                        Farfalla.TimeBomb.Create(spriteObject, 0.3f, "RemoveFireBall").OnComplete +=  delegate(GameObject a)
                             {
                                     UnityEngine.Object.DestroyImmediate(spriteObject);
                             };   
                    }
                }
                else
                {
                    if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleSoftDamage == null)
                    {
                        Debug.Log("ParticleSoftDamage  - null");
                    }
                }
            });

        return fruitTween;
    }

    /// <summary>
    /// Instead of a fixed path the sprite chases a moving Transform through ChaseMover;
    /// FlyFruitsCount is raised here and lowered when the mover reports a catch, after which the
    /// sprite fades and is destroyed.
    /// </summary>
    public ChaseMover ChaseFruitTo(Vector3 startPosition, Transform destination, int elementId)
    {
        GameObject spriteObject = new GameObject("GoFruitTo");
        MatchElement element = SingletonBehaviour<GameGlobals>
			.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == elementId);
        if (element != null)
        {
            SpriteRenderer renderer = spriteObject.AddComponent<SpriteRenderer>();
            renderer.sprite = element.DefaultSprite;
            renderer.sortingOrder = 20;
        }

        spriteObject.transform.position = startPosition;
        spriteObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        GameObject newParticle = UnityEngine.Object.Instantiate(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleTargetFireBall);
        newParticle.transform.SetParent(spriteObject.transform);
        newParticle.transform.localPosition = new Vector3(0, 0, -1);
        TrailRenderer trailRen = newParticle.GetComponentInChildren<TrailRenderer>();
        trailRen.sortingOrder = 30;

        startPosition.z = 0;
        SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.FlyFruitsCount += 1;
        ChaseMover mover = ChaseMover.Create(spriteObject, destination, 6f);
        mover.OnCatch += delegate(GameObject gameObject, Transform transform)
        {
            SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.FlyFruitsCount -= 1;
            if (spriteObject != null)
            {
                GameObject particle = Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleSoftDamage, spriteObject.transform.position);
                particle.GetComponent<ParticleSystem>().Play();
                SpriteRenderer render = spriteObject.GetComponent<SpriteRenderer>();
                render.DOFade(0f, 0.1f).Play();
                //спрайт фейдит и добавляется таймер на разрушение объекта
                Farfalla.TimeBomb.Create(spriteObject, 0.3f, "RemoveFireBall").OnComplete += delegate (GameObject e)
                {
                    UnityEngine.Object.DestroyImmediate(spriteObject);
                };
            }
        };
        return mover;
    }

    /**
	 * Cheat for game elements shuffling
	 */
    public void CheatShuffle()
    {
        SingletonBehaviour<GameGlobals>
			.Instance.CurrentLevel.Shuffle();
    }

    /// <summary>
    /// Explodes every cell that SelectCells returns for a null argument, with fixed explosion
    /// arguments.
    /// </summary>
    public void CheatExplode()
    {
        System.Collections.Generic.IEnumerable<MatchCell> cells = SingletonBehaviour<GameGlobals>
			.Instance.CurrentLevel.SelectCells(null);
        foreach (MatchCell cell in cells)
        {
            cell.Explode(false, -1, 0f, 30, false, true, -1);
        }
    }

    
    /**
	 * Cheat for level failure
	 */
    public void CheatLose()
    {
        // Setting used moves equal to the allowance leaves zero moves remaining, and the counter
        // is shown at 0.
        GameGlobals
			.Instance.LevelMoves = GameGlobals
			.Instance.CurrentLevel.MovesCount;
        animatedCounterMove.Animate(0);
    }
}
