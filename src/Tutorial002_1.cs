/*
 * Three-step tutorial for the PowerUpMagicWand skill, followed by a plain match. Like the other
 * tutorials it skips to the chain once CheckUsedLevel reports the last chapter passed. Step one
 * rings the skill button, lets only that skill be picked and waits for
 * Skills.OnTutorialSelectedSkill. Step two freezes the board except cell (2,5) and waits for it to
 * explode. Step three runs after the popup hides and a TimeBomb fires: it shows a six-cell group
 * and waits for (2,4) to explode, then awards Bonus and ends. Hand 0 points at the skill, hand 1
 * at (2,5) and hand 2 at the match.
 */
using DG.Tweening;
using UnityEngine;
using Farfalla;
using Match3;

public class Tutorial002_1 : Tutorial
{
    /// <summary>
    /// Popup heights by index; every step uses index 0.
    /// </summary>
    float[] YPosition = { 0F, 106F };

    public override void Show(float fadeAlpha = 0.5F)
    {
        if (CheckUsedLevel())
        {
            DOHideComplete();
            Destroy();
            return;
        }
        base.Show(fadeAlpha);

        Scene1_Initialize();
    }

    private void Scene1_Initialize()
    {
        // Null locks every skill; the wand is unlocked only once the popup has shown.
        GameGlobals.Instance.Skills.LockForTutorialSkills(null);

        var skill = GameGlobals.Instance.Skills.Get("PowerUpMagicWand");
        SkillsList.Add(skill);

        GameObject ringMask = Instantiate(RingMask);
        ringMask.transform.SetParent(Fade.transform);
        // The ring is a 130-unit square scaled by 1.5 and placed on the skill's InitialPosition.
        ringMask.transform.localScale = new Vector3(1.5F, 1.5F, 1.5F);
        ringMask.GetComponent<RectTransform>().offsetMax = new Vector2(0F, 130F);
        ringMask.GetComponent<RectTransform>().offsetMin = new Vector2(-130F, 0F);
        ringMask.transform.position = skill.InitialPosition;
        FadeElements.Add(ringMask);

        var pos = Hands[0].transform.position;
        // Hand 0 is moved 0.5 world units above the skill and keeps its own z.
        Hands[0].transform.position = new Vector3(skill.InitialPosition.x, skill.InitialPosition.y + 0.5F, pos.z);

        CloseAllHands();
        CloseAllFadeElements();
        var showFadeTw = OpenFade(true);
        if (showFadeTw != null)
        {
            showFadeTw.OnKill(Scene1Show);
        }
        else
        {
            Scene1Show();
        }
    }

    private void Scene1Show()
    {
        CurrentPopUp = GameGlobals.PopUpSystem.GetPopUp<TutorialMessagePopUp>(gameObject);
        if (CurrentPopUp != null)
        {
            CurrentPopUp.OnShow += () =>
            {
                foreach (var cell in ActiveCellList)
                {
                    cell.Freeze = false;
                }
                GameGlobals.Instance.Skills.LockForTutorialSkills("PowerUpMagicWand");
                OpenAllFadeElements();
                OpenHand(0);
            };
            CurrentPopUp.Show(YPosition[0], Localization.GetLocalizedString("key_tutor_powerupMW"));
        }
        // These run whether or not a popup was found, so the ring, hand and skill handler are set
        // up in both cases. With a popup, OnShow also opens them and unlocks the wand.
        OpenFadeElement(0);
        OpenHand(0);
        GameGlobals.Instance.Skills.OnTutorialSelectedSkill += Scene1ClickSkill;
    }

    private void Scene1ClickSkill()
    {
        // Step one's masks are hidden and dropped from the list, so in step two FadeElements[0] is
        // the mask for (2,5).
        CloseAllFadeElements();
        CloseAllHands();
        FadeElements.Clear();

        // Input is released and Skills.WaitForAction is set. Every cell is frozen and all skills
        // are locked before step two unfreezes its one cell.
        GameGlobals.Instance.BlockInput = false;
        GameGlobals.Instance.Skills.WaitForAction = true;
        GameGlobals.Instance.CurrentLevel.ForEachCells(cls => cls.Freeze = true);
        GameGlobals.Instance.Skills.LockForTutorialSkills(null);
        Scene2_Initialize();
    }

    private void Scene2_Initialize()
    {
        MatchCell cell = GameGlobals.Instance.CurrentLevel.CellAt(2, 5);
        ActiveCellList.Add(cell);

        cell.OnExplode += Scene2_Complete;

        foreach (var cellt in ActiveCellList)
        {
            var quadMask = Instantiate(QuadMask);
            quadMask.transform.SetParent(Fade.transform);
            quadMask.transform.localScale = new Vector3(1F, 1F, 1F);
            quadMask.GetComponent<RectTransform>().offsetMax = new Vector2(0F, cellt.GetComponent<BoxCollider2D>().size.x * 100F + 20F);
            quadMask.GetComponent<RectTransform>().offsetMin = new Vector2(-(cellt.GetComponent<BoxCollider2D>().size.x * 100F + 20F), 0F);
            quadMask.transform.position = cellt.transform.position;
            FadeElements.Add(quadMask);
        }

        // Fade stays up from step one; ActiveCellList[0] is (2,5), the only cell left unfrozen.
        OpenHand(1);
        OpenFadeElement(0);
        ActiveCellList[0].Freeze = false;
    }

    private void Scene2_Complete(MatchCell exploded)
    {
        CloseAllHands();
        CloseAllFadeElements();
        Fade.SetActive(false);
        // With no popup (step one allows for that) step three starts at once.
        if (CurrentPopUp != null)
        {
            CurrentPopUp.OnHide += Scene3_Initialize;
            CurrentPopUp.Hide();
        }
        else
        {
            Scene3_Initialize();
        }
    }

    private void Scene3_Initialize()
    {
        // Step three is built only in this TimeBomb callback. ActiveCellList is emptied first so
        // that indices 0 to 5 name its six cells.
        TimeBomb.Create(gameObject, 6F, "tutor2_1").OnComplete += a =>
        {
            ActiveCellList.Clear();

            var cell = GameGlobals.Instance.CurrentLevel.CellAt(0, 5);
            ActiveCellList.Add(cell);

            CloseAllFadeElements();
            cell = GameGlobals.Instance.CurrentLevel.CellAt(1, 5);
            ActiveCellList.Add(cell);

            cell = GameGlobals.Instance.CurrentLevel.CellAt(2, 4);
            // (2,4) ends step three; Destroy removes this handler.
            cell.OnExplode += Scene3Complete;
            ActiveCellList.Add(cell);

            cell = GameGlobals.Instance.CurrentLevel.CellAt(2, 5);
            ActiveCellList.Add(cell);

            cell = GameGlobals.Instance.CurrentLevel.CellAt(3, 5);
            ActiveCellList.Add(cell);

            cell = GameGlobals.Instance.CurrentLevel.CellAt(4, 5);
            ActiveCellList.Add(cell);

            foreach (var cellt in ActiveCellList)
            {
                var quadMask = Instantiate(QuadMask);
                quadMask.transform.SetParent(Fade.transform);
                quadMask.transform.localScale = new Vector3(1F, 1F, 1F);
                quadMask.GetComponent<RectTransform>().offsetMax = new Vector2(0F, cellt.GetComponent<BoxCollider2D>().size.x * 100F + 20F);
                quadMask.GetComponent<RectTransform>().offsetMin = new Vector2(-(cellt.GetComponent<BoxCollider2D>().size.x * 100F + 20F), 0F);
                quadMask.transform.position = cellt.transform.position;
                FadeElements.Add(quadMask);
            }

            var openFadeTw = OpenFade(true);
            if (openFadeTw != null)
            {
                openFadeTw.OnKill(Scene3Show);
            }
            else
            {
                Scene3Show();
            }
        };
    }

    private void Scene3Show()
    {
        CurrentPopUp = GameGlobals.PopUpSystem.GetPopUp<TutorialMessagePopUp>(gameObject);
        if (CurrentPopUp != null)
        {
            CurrentPopUp.OnShow += () =>
            {
                foreach (var cell in ActiveCellList)
                {
                    // Indices 2 and 3 are (2,4) and (2,5), the pair that forms the match.
                    if (cell == ActiveCellList[2] || cell == ActiveCellList[3])
                    {
                        cell.Freeze = false;
                    }
                }
                OpenAllFadeElements();
                OpenHand(2);
            };
            CurrentPopUp.Show(YPosition[0], Localization.GetLocalizedString("key_tutor_m5"));
        }
    }

    private void Scene3Complete(MatchCell exploded)
    {
        CloseAllFadeElements();
        CloseAllHands();
        Fade.SetActive(false);
        CurrentPopUp.Hide();
        CompleteTutorial(Bonus);
        // As on skip, the chained tutorial or OnComplete is started before this object is destroyed.
        // Destroy also clears the skill wait flag and the selection handler set in step one.
        DOHideComplete();
        Destroy();
    }

    /// <summary>
    /// A skipped or ended tutorial leaves no handler on the cells it watched.
    /// </summary>
    public override void Destroy()
    {
        // A C# event ignores removal of a handler it does not hold, so these lines work whichever
        // step the tutorial reached.
        GameGlobals.Instance.CurrentLevel.CellAt(2, 5).OnExplode -= Scene2_Complete;
        GameGlobals.Instance.CurrentLevel.CellAt(2, 4).OnExplode -= Scene3Complete;
        base.Destroy();
    }
}
