/*
 * Base panel for guided match-three tutorials. Show locks the level: option buttons off, each cell
 * and the field frozen, TutorialLock set, and the panel and its Fade stretched over the parent.
 * Destroy releases those locks and removes the mask objects. Subclasses build their steps from the
 * helpers here: they fade in the Fade overlay, enable masks kept in FadeElements and show Hands
 * over cells. When a run ends, by skip or by the last step, DOHideComplete either shows the Next
 * prefab as a new tutorial or invokes OnComplete, and Destroy follows it.
 */
using DG.Tweening;
using Match3;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : AnimatedPanel
{
    /// <summary>
    /// Static, so one flag is shared by every tutorial; Show sets it and Destroy clears it.
    /// </summary>
    public static bool TutorialLock = false;

    public bool IsComplete { get; set; }

    public GameObject Next = null;
    public GameObject Fade = null;
    public GameObject QuadMask = null;
    public GameObject RingMask = null;
    public List<GameObject> Hands = null;
    /// <summary>
    /// Invoked by DOHideComplete only when Next is null, so in a chain of tutorials only the last
    /// one reaches it.
    /// </summary>
    public System.Action OnComplete = null;
    /// <summary>
    /// The gems that CompleteTutorial gives when the tutorial is played to its end.
    /// </summary>
    public int Bonus;

    protected TutorialMessagePopUp CurrentPopUp = null;
    /// <summary>
    /// Mask objects that subclasses instantiate under Fade; Destroy destroys every one still
    /// listed.
    /// </summary>
    protected List<GameObject> FadeElements = new List<GameObject>();
    protected List<MatchCell> ActiveCellList = new List<MatchCell>();
    protected List<Monster> MonstersList = new List<Monster>();
    protected List<Skill> SkillsList = new List<Skill>();

    public virtual void Destroy()
    {
        // Teardown clears the wait flags and the input block, removes the skill selection handler,
        // unfreezes the field, unlocks skills and enables the option buttons again.
        DOTween.Kill(this);
        GameGlobals.Instance.CurrentLevel.Addons.WaitForAction = false;
        GameGlobals.Instance.BlockInput = false;
        GameGlobals.Instance.Skills.WaitForAction = false;
        GameGlobals.Instance.Skills.OnTutorialSelectedSkill = null;
        GameGlobals.Instance.CurrentLevel.UnfreezeField();
        GameGlobals.Instance.Skills.UNLockForTutorialSkills();
        GameGlobals.Instance.LevelMain.OptionSetPanel.EnableButtons(true);
        TutorialLock = false;
        ActiveCellList.Clear();
        // After this ActiveCellList and SkillsList are null, so subclass overrides do their own
        // cleanup before calling base.Destroy.
        ActiveCellList = null;
        SkillsList.Clear();
        SkillsList = null;
        CurrentPopUp = null;
        FadeElements.ForEach(element => UnityEngine.Object.Destroy(element));
        // DestroyImmediate removes the panel at once, so it comes last; the masks go through
        // Object.Destroy and are removed later in the frame.
        UnityEngine.Object.DestroyImmediate(gameObject);
    }

    public override void Show(float fadeAlpha = 0.5F)
    {
        GameGlobals.Instance.LevelMain.OptionSetPanel.EnableButtons(false);
        TutorialLock = true;
        gameObject.transform.position = new Vector3(0F, 0F, 0F);
        gameObject.transform.localScale = new Vector3(1F, 1F, 0F);
        // Zero offsets on both corners make the RectTransform fill its anchors, so the panel and
        // the Fade overlay cover the parent area.
        gameObject.GetComponent<RectTransform>().offsetMax = new Vector2(0F, 0F);
        gameObject.GetComponent<RectTransform>().offsetMin = new Vector2(0F, 0F);
        if (Fade != null)
        {
            Fade.GetComponent<RectTransform>().offsetMax = new Vector2(0F, 0F);
            Fade.GetComponent<RectTransform>().offsetMin = new Vector2(0F, 0F);
        }
        // Every cell is frozen here; subclasses then unfreeze only the cells the player should
        // move.
        GameGlobals.Instance.CurrentLevel.ForEachCells(cls => cls.Freeze = true);
        GameGlobals.Instance.CurrentLevel.FreezeField();
    }

    /// <summary>
    /// Returns true when there is no last chapter, or when that chapter is passed (Used, or
    /// WallPassed once its reward is given). Subclasses then skip the tutorial.
    /// </summary>
    protected bool CheckUsedLevel()
    {
        LevelDesc lastChapter = GameGlobals.Instance.StoryLine.GetLastChapterData();
        if (lastChapter == null)
        {
            return true;
        }
        LevelStatistics last = GameGlobals.Instance.LevelsStatistics[lastChapter.Name];
        bool used = last.IsPassed();

        if (used)
        {
            return true;
        }
        return false;
    }

    protected virtual void OpenHand(int index)
    {
        // A null Hands list, or an index at or past its end, does nothing; the fade element
        // helpers use the same index guard.
        if (Hands != null && index < Hands.Count)
        {
            Hands[index].SetActive(true);
        }
    }

    protected virtual void CloseHand(int index)
    {
        if (Hands != null && index < Hands.Count)
        {
            Hands[index].SetActive(false);
        }
    }

    protected virtual void CloseAllHands()
    {
        if (Hands != null)
        {
            foreach (var hand in Hands)
            {
                hand.SetActive(false);
            }
        }
    }

    protected virtual void OpenFadeElement(int index)
    {
        if (index < FadeElements.Count)
        {
            FadeElements[index].SetActive(true);
        }
    }

    protected virtual void CloseFadeElement(int index)
    {
        if (index < FadeElements.Count)
        {
            FadeElements[index].SetActive(false);
        }
    }

    protected virtual void CloseAllFadeElements()
    {
        foreach (var el in FadeElements)
        {
            el.SetActive(false);
        }
    }

    protected virtual void OpenAllFadeElements()
    {
        foreach (var el in FadeElements)
        {
            el.SetActive(true);
        }
    }

    protected virtual Tweener OpenFade(bool onElements)
    {
        // The overlay's Image starts fully transparent and reaches full alpha over 0.5 s. Callers
        // chain their next step on the returned tween, and null (no Fade) tells them to go on at
        // once.
        if (Fade != null)
        {
            Fade.SetActive(true);
            Fade.transform.GetComponent<Image>().color = new Color(0F, 0F, 0F, 0F);
            return Fade.transform.GetComponent<Image>().DOFade(1F, 0.5F).Play();
        }
        return null;
    }

    protected virtual Tweener CloseFade()
    {
        if (Fade != null)
        {
            Fade.SetActive(true);
            // Fade stays active while alpha runs to 0 and is deactivated only when the tween
            // completes.
            return Fade.transform.GetComponent<Image>().DOFade(0F, 0.5F).Play().OnComplete(() =>
            {
                Fade.SetActive(false);
            });
        }
        return null;
    }

    public void OnSkip()
    {
        // Skip is ignored while another panel holds the lock.
        if (LockPanel != null && LockPanel != this)
        {
            return;
        }
        // The panel slides 20 world units right over 0.5 s. When the tween is killed at its end,
        // the chained tutorial or OnComplete starts and this object is destroyed.
        this.transform.DOMove(transform.position + new Vector3(20F, 0F, 0F), 0.5F).SetEase(Ease.InExpo).Play().OnKill(() =>
        {
            DOHideComplete();
            Destroy();
        });
    }

    protected override void DOHideComplete()
    {
        base.DOHideComplete();
        if (Next != null)
        {
            // The Next prefab is placed in this panel's parent at local origin with unit scale and
            // shown, so it must carry a Tutorial component.
            var go = Instantiate(Next);
            go.transform.SetParent(transform.parent);
            go.transform.localScale = new Vector3(1F, 1F, 1F);
            go.transform.localPosition = new Vector3(0F, 0F, 0F);
            go.GetComponent<Tutorial>().Show(0.5F);
        }
        else if (OnComplete != null)
        {
            OnComplete.Invoke();
        }
    }

    public static Tutorial Load(string filename, Transform parent)
    {
        // The prefab path is "tutorials/" plus filename, and the instance takes filename as its
        // name; it is parented and reset as in Create.
        var go = Instantiate(Resources.Load("tutorials/" + filename)) as GameObject;
        go.name = filename;
        go.transform.SetParent(parent.transform);
        go.transform.localScale = new Vector3(1F, 1F, 1F);
        go.transform.localPosition = new Vector3(0F, 0F, 0F);
        return go.GetComponent<Tutorial>();
    }

    public static Tutorial Create(GameObject prefab, Transform parent)
    {
        GameObject go = Instantiate(prefab);
        go.transform.SetParent(parent);
        go.transform.localScale = new Vector3(1F, 1F, 1F);
        go.transform.localPosition = new Vector3(0F, 0F, 0F);
        return go.GetComponent<Tutorial>();
    }

    protected void CompleteTutorial(int bonus)
    {
        // The reason is set before Add so that the amount is recorded as a gift.
        GameGlobals.Instance.CurrencyCount.Analytics.SetAddOperationReason(CurrencyAddReason.Gift);
        GameGlobals.Instance.CurrencyCount.Add(bonus, true);
    }

    protected NotificationPopUp ShowNotificationContinue(string msg, float y)
    {
        var infoMsg = GameGlobals.Instance.Notification(msg, y, NotificationPopUp.FAIRY_HAPPY, "Continue", string.Empty, string.Empty, NotificationPopUp.GREEN_BUTTON, .5F);
        // The Continue button only hides the notification; callers can attach more handlers to the
        // returned popup.
        infoMsg.OnAppruve += infoMsg.Hide;
        return infoMsg;
    }
}
