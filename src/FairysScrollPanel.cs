/*
 * Shows one page per fairy in a horizontal scroll, highlights the selected fairy's button, and can
 * run one of three scripted sequences: a tutorial, a new-fairy reveal or a new-skill reveal.
 * OnPreShow reads the call parameters, builds a SkillPanel per fairy, subscribes to the
 * GameGlobals popup and notification events, and selects the first page; OnShowComplete then
 * chooses which sequence to start. Each sequence is a step machine driven by count and CurrentType
 * and paced by TimeBomb delays. Descriptions are localized, split on '|' and shown one popup at a
 * time. After the last popup, count is incremented and the Continue method for CurrentType is
 * called again. OnDestroy removes the event handlers and Destroy releases the panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Farfalla;
using UnityEngine;
using UnityEngine.UI;

public class FairysScrollPanel : ManagedWindow<INoModel> {

    /// <summary>
    /// Width of one page; the scroll cell size and the content width are both derived from it.
    /// </summary>
    private const float screenWidth = 800.0f;

    public GameObject FairiesScroll;
    public SkillPanel FairieOptionRenerer;
    public GameObject LivePanel;
    public GameObject BankPanel;
    public GameObject SelectAnimation;
    public SpriteMask SMask;
    public List<Button> FairyButtons;
    /// <summary>
    /// Built only in OnPreShow once the fairy pool is known to be non-empty, with one panel per
    /// fairy added in ScreenOrder order.
    /// </summary>
    private List<SkillPanel> FairyPanels;

    /// <summary>
    /// Page count, equal to the fairy pool size at show time; used by the scroll target formula.
    /// </summary>
    private int screenscount;
    private float scrollWidth;
    private Fairy TargetCharacter;
    private Skill newSkill;

    private FarysTutorial fTutorial;

    /// <summary>
    /// "fairy", "skill" or empty. Any non-empty value locks page changes and also picks the
    /// sequence that OnShowComplete starts when no tutorial is set.
    /// </summary>
    private string sParam;

    /// <summary>
    /// Step counter for the running sequence: 0 is the opening step, and each finished message
    /// chain or timer adds one.
    /// </summary>
    private int count;
    /// <summary>
    /// Working copy of the tutorial's skill entries, consumed from the front; null until the first
    /// skill step creates it.
    /// </summary>
    private List<FarysSkillTutorial> Skilllist;
    /// <summary>
    /// Tells NextMessager which Continue method to resume after the last message.
    /// </summary>
    private VisualType CurrentType;

    /// <summary>
    /// Queue of message fragments still to show, popped from index 0.
    /// </summary>
    private List<string> MesaggesList;

    private bool ActivePopClick;

    /// <summary>
    /// Removes the four handlers that OnPreShow adds; each removal is attempted only when that
    /// delegate is non-null.
    /// </summary>
    public void OnDestroy()
    {
        if (SingletonBehaviour<GameGlobals>.Instance.OnOpenPopUPPanel != null)
            SingletonBehaviour<GameGlobals>.Instance.OnOpenPopUPPanel -= FairyAnimationOff;

        if (SingletonBehaviour<GameGlobals>.Instance.OnCloseNotificationPanel != null)
            SingletonBehaviour<GameGlobals>.Instance.OnCloseNotificationPanel -= FairyAnimationOn;

        if (SingletonBehaviour<GameGlobals>.Instance.OnClosePopUPPanel != null)
            SingletonBehaviour<GameGlobals>.Instance.OnClosePopUPPanel -= FairyAnimationOn;

        if (SingletonBehaviour<GameGlobals>.Instance.OnOpenNotificationPanel != null)
            SingletonBehaviour<GameGlobals>.Instance.OnOpenNotificationPanel -= FairyAnimationOff;
    }

    /// <summary>
    /// Restores the Hud as the top layer, undoing SetLayerPositionTopPanel(gameObject) from
    /// OnPreShow, then destroys each fairy panel before the window object itself.
    /// </summary>
    public override void Destroy() {
		base.Destroy();
        fTutorial = null;
        SingletonBehaviour<GameGlobals>.Instance.SetLayerPositionTopPanel(SingletonBehaviour<GameGlobals>.Instance.Hud);
		foreach (var item in FairyPanels) {
			item.Destroy();
		}
		DestroyImmediate(gameObject);
	}
	/// <param name="ownerObj">Owner object.</param>
	/// <param name="hudObject">Hud object.</param>
	/// <param name="manager">Manager.</param>
	/// <param name="objResultModel">Object result model.</param>
	/// <param name="winID">Window ID</param>
	/// <param name="prms">Parameters.</param>
	public override void Initialize(GameObject ownerObj, GameObject hudObject, UIManager manager, object objResultModel, int winID, params object[] prms)
	{
		base.Initialize(ownerObj, hudObject, manager, objResultModel, winID, prms);
		// Zeroing both offsets stretches the owner rect to fill its parent.
		ownerObj.GetComponent<RectTransform>().offsetMax = new Vector2(0.0f, 0.0f);
		ownerObj.GetComponent<RectTransform>().offsetMin = new Vector2(0.0f, 0.0f);

		TransitionFocus transitionFocus = GetTransition() as TransitionFocus;
		// Only a TransitionFocus transition gets the top-down direction; other transition types
		// are left unchanged.
		if( transitionFocus != null) {
			transitionFocus.direction = TransitionFocus.Direction.UpToDown;
		}
	}

	public override void OnPreShow(params object[] prms)
	{
        AnalyticsController.Instance.EventUI("FairysScrollPanel");
		TargetCharacter = null;

        sParam = string.Empty;

        // When any parameter is passed, indices 0 to 4 are all read: fairy, skill, tutorial, a
        // value compared with string.Empty, and the mode string "fairy" or "skill". So a non-empty
        // prms needs at least five elements.
        if(prms.Length > 0)
		{
			TargetCharacter = (Fairy)prms[0];
            newSkill = (Skill)prms[1];
            fTutorial = (FarysTutorial)prms[2];

            if(prms[3] != string.Empty && (prms[4] as string) == "fairy")
            {
                // Fairy mode replaces any passed tutorial with a fresh one. Every skill of the
                // fairy that is found in the pool and not blocked is set to level 1 and queued as
                // an activating step. DontStartLevel keeps the end of the tutorial from loading a
                // scene. Because fTutorial is now non-null, OnShowComplete runs StartTutorial.
                sParam = "fairy";

                TargetCharacter.Tutorial = true;

                fTutorial = new FarysTutorial();
                fTutorial.Fairy = TargetCharacter.name;
                fTutorial.Skills = new List<FarysSkillTutorial>();
                fTutorial.DontStartLevel = true;

                foreach (var sName in TargetCharacter.Skills)
				{
                    Skill sk = SingletonBehaviour<GameGlobals>.Instance.Skills.Pool.FirstOrDefault(fr => fr == sName);

                    if(sk != null && !sk.Blocked)
					{
                        sk.Level = 1;

                        FarysSkillTutorial fstu = new FarysSkillTutorial();

                        fstu.ActivateSkill = true;
                        fstu.SkillName = sName.Name;

                        fTutorial.Skills.Add(fstu);
					}
				}
            }
            else if(prms[3] != string.Empty && (prms[4] as string) == "skill")
			{
                sParam = "skill";
			}
		}

        // With no fairies, nothing is subscribed or built, and base.OnPreShow is skipped.
        if(SingletonBehaviour<GameGlobals>.Instance.Fairys.Pool.Count == 0)
        {
            return;
        }

        SingletonBehaviour<GameGlobals>.Instance.OnOpenPopUPPanel += FairyAnimationOff;
        SingletonBehaviour<GameGlobals>.Instance.OnClosePopUPPanel += FairyAnimationOn;
        SingletonBehaviour<GameGlobals>.Instance.OnCloseNotificationPanel += FairyAnimationOn;
        SingletonBehaviour<GameGlobals>.Instance.OnOpenNotificationPanel += FairyAnimationOff;

        ScrollPage scroll = GetComponentInChildren<ScrollPage>(true);
        scroll.Cell = screenWidth;
        scroll.OnEndDragEvent += OnEndDrag;

        // Dragging is disabled during a tutorial or whenever a mode string was passed, so only
        // scripted selection moves the pages.
        if(fTutorial != null || (prms.Length > 4 && !string.IsNullOrEmpty((string)prms[4])))
        {
            scroll.GetComponent<ScrollRect>().horizontal = false;
        }

        SelectAnimation.gameObject.SetActive(false);
        screenscount = SingletonBehaviour<GameGlobals>.Instance.Fairys.Pool.Count;
        RectTransform scrollRec = FairiesScroll.GetComponent<RectTransform>();
        // For example, 6 fairies give 4800, and offsets of -2400 and 2400 centre the content on
        // its anchor.
        scrollWidth = screenWidth * screenscount;

        scrollRec.offsetMin = new Vector2(-(scrollWidth / 2), scrollRec.offsetMin.y);
        scrollRec.offsetMax = new Vector2(scrollWidth / 2, scrollRec.offsetMax.y);

        FairyPanels = new List<SkillPanel>();
        // Picking the fairy whose ScreenOrder equals i makes panel index, button index and page
        // index all line up.
        for(int i = 0; i < SingletonBehaviour<GameGlobals>.Instance.Fairys.Pool.Count; i++)
        {
            Fairy f = SingletonBehaviour<GameGlobals>.Instance.Fairys.Pool.FirstOrDefault(fai => fai.ScreenOrder == i);

            // The tutorial fairy is unlocked and flagged Tutorial, which is how
            // PerformNewFairyOppening later finds its panel.
            if(fTutorial != null && fTutorial.Fairy == f.name)
            {
                f.Blocked = false;
                f.Tutorial = true;
            }

            GameObject go = Instantiate(FairieOptionRenerer.gameObject);
            SkillPanel pn = go.GetComponent<SkillPanel>();

            FairyPanels.Add(pn);

            pn.Initialization(f, TypeScreen.PERSONAL_VIEWER, true);
            pn.OnCharacter += Character;
            go.transform.SetParent(FairiesScroll.transform);

            go.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        // Opens on the target fairy's page or page 0; first=true bypasses the lock that scripted
        // modes apply to page changes.
        OnClickCharacterChange(TargetCharacter != null ? TargetCharacter.ScreenOrder : 0, true);

        SingletonBehaviour<GameGlobals>.Instance.SetLayerPositionTopPanel(gameObject);

        base.OnPreShow(prms);
    }

    public override void OnShowComplete()
    {
        // A tutorial takes priority over the sParam modes.
        if(fTutorial != null)
        {
            StartTutorial();
        }
        else if(sParam == "fairy")
        {
            StartNewFairy();
        }
        else if(sParam == "skill")
        {
            StartNewSkill();
        }
    }

    public override Type GetTransitionType()
    {
        return typeof(TransitionDefault);
    }

    /// <summary>
    /// Plays the opening on every panel whose fairy owns the skill, so more than one panel can
    /// animate.
    /// </summary>
    private void PerformNewSkillOppening(Skill newSkill)
    {
        foreach (SkillPanel item in FairyPanels)
        {
            Skill sk = item.Model.Skills.Find(skl => skl == newSkill);

            if(sk != null)
            {
                item.PerformNewSkillOpening(newSkill);
            }
        }
    }

    /// <summary>
    /// Only the first panel whose fairy is flagged Tutorial plays the opening.
    /// </summary>
    private void PerformNewFairyOppening()
    {
        foreach (SkillPanel item in FairyPanels)
		{
            if(item.Model.Tutorial)
			{
                item.PerformNewFairyOpening();
                break;
			}
		}
	}

	public void OnClickBack()
	{
        // Leaving is blocked until the tutorial clears fTutorial.
        if (fTutorial != null)
            return;

        foreach (SkillPanel item in FairyPanels)
        {
            item.DestroyText();
        }

        Manager.HideWindow(Me);
    }

    public void OnClickCharacterChange(int id)
    {
        OnClickCharacterChange(id, false);
    }

	public void OnClickCharacterChange(int id, bool first)
	{
        // In tutorial or mode display, only the initial call from OnPreShow (first=true) may move
        // the pages; button clicks and drags are ignored.
        if(fTutorial != null || !string.IsNullOrEmpty(sParam))
        {
            if (!first)
                return;
        }

        ChangeStatusButton(id);

		// Pages are 800 apart. With 6 fairies, id 0 targets x = 800 × (6 − 0 − 3.5) = 2000 and id
		// 5 targets −2000. The move is tweened over 0.25 s.
		FairiesScroll.transform.DOLocalMove(new Vector3(screenWidth * (screenscount - id - 3.5f), 0f, 0f), 0.25f).SetEase(Ease.Unset).Play().OnKill(ScrollComplete);
    }

    /// <summary>
    /// The selected button fades in its child "ButtonOn{i+1}" (for example, button 0 uses
    /// "ButtonOn1") and receives SelectAnimation; the others fade that child out. In locked modes
    /// the others are also tinted half-transparent black.
    /// </summary>
    private void ChangeStatusButton(int id)
	{
		for(int i = 0; i < FairyButtons.Count; i++)
		{
			if(i != id) {
                if (fTutorial != null || !string.IsNullOrEmpty(sParam))
                {
                    FairyButtons[i].GetComponent<Image>().DOColor(new Color(0.0f, 0.0f, 0.0f, 0.5f), 0.25f).Play();
                }

				FairyButtons[i].transform.FindChild("ButtonOn" + (i + 1)).GetComponent<Image>().DOFade(0.0f, 0.25f).Play();
			}
			else {
				SelectAnimation.transform.position = FairyButtons[i].transform.position;
				FairyButtons[i].transform.FindChild("ButtonOn" + (i + 1)).GetComponent<Image>().DOFade(1.0f, 0.25f).Play();
			}
		}
	}

	private void ScrollComplete() 
	{
	}

	private void Character(Fairy caracter)
	{
	}

    private void FairyAnimationOn()
    {
        // Waits 0.1 s, then acts only if this window still holds AnimatedPanel.LockPanel.
        TimeBomb.Create(gameObject, 0.1f, "Notification_pause_timer").OnComplete += (GameObject arg0) => {
            if (AnimatedPanel.LockPanel != this)
                return;

            FairyAnimationStatus(true);
        };
    }

    private void FairyAnimationOff()
    {
        FairyAnimationStatus(false);
    }

    private void FairyAnimationStatus(bool stat)
    {
    }

    private void BuySkill(string skillName)
    {
    }

    /// <summary>
    /// The index from ScrollPage is routed through the public change so the scripted-mode lock
    /// still applies.
    /// </summary>
    private void OnEndDrag(int v)
    {
        OnClickCharacterChange(v);
    }

    #region Tutorial
    private void StartTutorial()
    {
        CurrentType = VisualType.Tutorial;
        count = 0;
        Skilllist = null;
        ContinueTutorial();
    }

    /// <summary>
    /// Tutorial step machine. Step 0 opens the fairy, then shows its description after 1 s, or
    /// advances after 2 s if there is none. Later steps take the head of Skilllist. When the list
    /// is empty, the fairy's Tutorial flag is cleared, data is marked dirty, skills are rebuilt,
    /// and either scene index 2 loads or, with DontStartLevel, fTutorial is cleared.
    /// </summary>
    private void ContinueTutorial()
    {
        if (!string.IsNullOrEmpty(fTutorial.Fairy))
        {
            string fName = fTutorial.Fairy;
            Fairy fr = SingletonBehaviour<GameGlobals>.Instance.Fairys.Pool.FirstOrDefault(f => f.name == fName);
            string description = string.Empty;

            // Set on every step, not only the first.
            SingletonBehaviour<GameGlobals>.Instance.Fairys.LeftFairy = fName;

            if (count == 0)
            {
                PerformNewFairyOppening();
                description = fTutorial.Description;

                if(!string.IsNullOrEmpty(description))
                {
                    TimeBomb.Create(null, 1f, "tutorial_fairy").OnComplete += (GameObject arg0) =>
                    {
                        MessageBuild(fName, description);
                    };
                }
                else
                {
                    TimeBomb.Create(null, 2f, "tutorial_fairy").OnComplete += (GameObject arg0) =>
                    {
                        count++;
                        ContinueTutorial();
                    };
                }
            }
            else
            {
                if(Skilllist == null)
				{
                    Skilllist = new List<FarysSkillTutorial>();

                    foreach (var fstut in fTutorial.Skills)
					{
                        Skilllist.Add(fstut);
					}
				}

                if(Skilllist.Count > 0)
                {
                    // An activating entry opens the skill on its panels, then either shows its
                    // description or advances after 2 s.
                    if(Skilllist[0].ActivateSkill)
					{
                        Skill s = SingletonBehaviour<GameGlobals>.Instance.Skills.Get(Skilllist[0].SkillName);
                        description = Skilllist[0].Description;

                        PerformNewSkillOppening(s);

                        if (!string.IsNullOrEmpty(description))
                        {
                            TimeBomb.Create(null, 2f, "tutorial_fairy").OnComplete += (GameObject arg0) =>
                            {
                                MessageBuild(fName, description);
                            };
                        }
                        else
                        {
                            TimeBomb.Create(null, 2f, "tutorial_fairy").OnComplete += (GameObject arg0) =>
                            {
                                count++;
                                ContinueTutorial();
                            };
                        }

                        // Removed right after scheduling so the next call sees the following
                        // entry; the delayed callback or the message chain supplies the count
                        // increment.
                        Skilllist.RemoveAt(0);
					}
                    else
					{
                        // Non-activating entries are dropped and skipped immediately, recursing
                        // until an activating entry or the end of the list.
                        Skilllist.RemoveAt(0);
                        count++;
                        ContinueTutorial();
					}
                }
                else
                {
				    fr.Tutorial = false;

                    SingletonBehaviour<GameGlobals>.Instance.isDataDirty = true;
                    SingletonBehaviour<GameGlobals>.Instance.Fairys.RebuildSkillsInFairy();

                    if (!fTutorial.DontStartLevel)
                    {
                        Application.LoadLevel(2);
                    }
                    else
					{
                        // Clearing fTutorial re-enables OnClickBack and, when sParam is empty,
                        // page changes.
                        fTutorial = null;
					}
                }
            }
        }
        else if (!fTutorial.DontStartLevel)
        {
            Application.LoadLevel(2);
        }
        else
		{
            fTutorial = null;
        }
    }
	#endregion

    #region New Fairy
    private void StartNewFairy()
    {
        CurrentType = VisualType.Fairy;
        count = 0;

        ContinueNewFairy();
    }

    /// <summary>
    /// Step 0 opens the fairy's panel and shows the last chapter's RewardDescription after 1 s;
    /// with no description, the flag is cleared at once. Any later step, reached after the
    /// messages, clears TargetCharacter.Tutorial.
    /// </summary>
    private void ContinueNewFairy()
    {
        LevelDesc ld = SingletonBehaviour<GameGlobals>.Instance.StoryLine.GetLastChapterData();
        string description = ld.RewardDescription;

        if (TargetCharacter != null)
        {
            if (count == 0)
            {
                PerformNewFairyOppening();

                if (!string.IsNullOrEmpty(description))
                {
                    TimeBomb.Create(null, 1f, "new_fairy").OnComplete += (GameObject arg0) =>
                    {
                        MessageBuild(TargetCharacter.name, description);
                    };
                }
                else
                {
                    TargetCharacter.Tutorial = false;
                }
            }
            else
            {
                TargetCharacter.Tutorial = false;
            }
        }
    }
	#endregion

    #region New Skill
    private void StartNewSkill()
    {
        CurrentType = VisualType.Skill;
        count = 0;

        // TargetCharacter must be set here, since it is flagged before ContinueNewSkill checks it
        // for null.
        TargetCharacter.Tutorial = true;

        ContinueNewSkill();
    }

    /// <summary>
    /// Same shape as ContinueNewFairy, but it opens newSkill and waits 2 s before showing the
    /// reward text.
    /// </summary>
    private void ContinueNewSkill()
    {
        LevelDesc ld = SingletonBehaviour<GameGlobals>.Instance.StoryLine.GetLastChapterData();
        string description = string.Empty;

        if (TargetCharacter != null)
        {
            if (count == 0)
            {
                PerformNewSkillOppening(newSkill);
                description = ld.RewardDescription;

                if(!string.IsNullOrEmpty(description))
                {
                    TimeBomb.Create(null, 2f, "new_skill").OnComplete += (GameObject arg0) =>
                    {
                        MessageBuild(TargetCharacter.name, description);
                    };
                }
                else
                {
                    TargetCharacter.Tutorial = false;
                }

                // Cleared once its opening has been triggered.
                newSkill = null;
            }
            else
            {
                TargetCharacter.Tutorial = false;
            }
        }
    }
	#endregion

    /// <summary>
    /// The key is localized and split on a literal '|' (the pattern escapes the regex alternation
    /// character). For example, "A|B" yields two popups, "A" then "B".
    /// </summary>
    private void MessageBuild(string fairyName, string description)
    {
        string locBody = Localization.GetLocalizedString(description);
        string[] lista = System.Text.RegularExpressions.Regex.Split(locBody, "\\|");

        MesaggesList = new List<string>(lista);

        if (MesaggesList == null)
            return;

        NextMessager(fairyName);
    }

    /// <summary>
    /// Shows the next fragment, or when the queue is empty, adds one to count and resumes the
    /// sequence that CurrentType names.
    /// </summary>
    private void NextMessager(string fairyName)
    {
        if (MesaggesList.Count < 1)
        {
            count++;

            if (CurrentType == VisualType.Tutorial)
                ContinueTutorial();

            if (CurrentType == VisualType.Fairy)
                ContinueNewFairy();

            if (CurrentType == VisualType.Skill)
                ContinueNewSkill();
        }
        else
        {
            string str = MesaggesList[0];
            MesaggesList.RemoveAt(0);

            MessageTutorial(fairyName, str);
        }
    }

    /// <summary>
    /// Maps the fairy name to a popup portrait id, leaving 0 when no name matches. It shows the
    /// text at offset -380 with a Continue button. Pressing it waits 0.5 s and calls NextMessager,
    /// and this chain is what advances the step machines.
    /// </summary>
    private void MessageTutorial(string fairyName, string description)
    {
        int n = 0;

        if (fairyName == GameGlobals._APPLE)
            n = NotificationPopUp.FAIRY_APPLSIE;

        if (fairyName == GameGlobals._BLUEBOY)
            n = NotificationPopUp.FAIRY_BLUMBERG;

        if (fairyName == GameGlobals._CARROT)
            n = NotificationPopUp.FAIRY_CARROT;

        if (fairyName == GameGlobals._CHERSIE)
            n = NotificationPopUp.FAIRY_CHERSIE;

        if (fairyName == GameGlobals._PEARSIE)
            n = NotificationPopUp.FAIRY_PEARSY;

        if (fairyName == GameGlobals._PLUMSIE)
            n = NotificationPopUp.FAIRY_PLAMSIE;

        NotificationPopUpNew.Show(description, -380, n, Utils.ConvertKey("key_Continue"), string.Empty, string.Empty, NotificationPopUp.GREEN_BUTTON, 0, () => {
            ActivePopClick = false;

            Farfalla.TimeBomb.Create(null, 0.5f, "tutorial_fairy").OnComplete += (GameObject a) => {
                NextMessager(fairyName);
            };
        });
    }
}
