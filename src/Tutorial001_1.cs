/*
 * Two-step match tutorial on a fixed board layout. Show skips straight to the chain
 * (DOHideComplete, then Destroy) once CheckUsedLevel reports the last chapter passed. Otherwise
 * each step picks cells by grid position, puts a square mask over each and a ring mask over the
 * first active monster, fades the overlay in, then opens a message popup. Only the two cells of
 * the shown move are unfrozen, and an OnExplode handler on one of them ends the step. Step one
 * leads to step two through the popup's OnHide and a TimeBomb; step two awards Bonus and ends the
 * tutorial.
 */
using DG.Tweening;
using UnityEngine;
using Farfalla;
using Match3;

public class Tutorial001_1 : Tutorial
{
    /// <summary>
    /// Kept as a field so Update can move it every frame; from step two on it holds that step's
    /// ring.
    /// </summary>
    private GameObject ringMask = null;
    /// <summary>
    /// Popup heights by index; both steps use index 2, which is 160.
    /// </summary>
    float[] YPosition = { -160F, 0F, 160F };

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
        // Null locks every skill, so only the board can be used.
        GameGlobals.Instance.Skills.LockForTutorialSkills(null);

        var cell = GameGlobals.Instance.CurrentLevel.CellAt(2, 4);
        ActiveCellList.Add(cell);

        cell = GameGlobals.Instance.CurrentLevel.CellAt(3, 4);
        // Only this cell ends step one; Destroy removes the handler again.
        cell.OnExplode += Scene1Complete;
        ActiveCellList.Add(cell);

        cell = GameGlobals.Instance.CurrentLevel.CellAt(4, 4);
        ActiveCellList.Add(cell);

        cell = GameGlobals.Instance.CurrentLevel.CellAt(3, 5);
        ActiveCellList.Add(cell);

        foreach (var cellt in ActiveCellList)
        {
            var quadMask = Instantiate(QuadMask);
            quadMask.transform.SetParent(Fade.transform);
            quadMask.transform.localScale = new Vector3(1F, 1F, 1F);
            // The offsets span collider width × 100 + 20 on each axis, so a width of 0.8 gives 100
            // and the hole is a little larger than the cell. The mask is then moved onto the cell.
            quadMask.GetComponent<RectTransform>().offsetMax = new Vector2(0F, cellt.GetComponent<BoxCollider2D>().size.x * 100F + 20F);
            quadMask.GetComponent<RectTransform>().offsetMin = new Vector2(-(cellt.GetComponent<BoxCollider2D>().size.x * 100F + 20F), 0F);
            quadMask.transform.position = cellt.transform.position;
            FadeElements.Add(quadMask);
        }

        var monster = GameGlobals.Instance.CurrentLevel.Addons.Monsters.Active[0];
        MonstersList.Add(monster);
        ringMask = Instantiate(RingMask);
        ringMask.transform.SetParent(Fade.transform);
        ringMask.transform.localScale = new Vector3(2F, 2F, 2F);
        FadeElements.Add(ringMask);

        CloseAllFadeElements();
        CloseAllHands();
        // With no Fade the popup opens at once instead of after the fade-in tween.
        var openFadeTw = OpenFade(true);
        if (openFadeTw != null)
        {
            openFadeTw.OnKill(Scene1Show);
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
                    // Indices 1 and 3 are (3,4) and (3,5), so only that pair can be swapped; the
                    // other masked cells stay visible but frozen.
                    if (cell == ActiveCellList[1] || cell == ActiveCellList[3])
                    {
                        cell.Freeze = false;
                    }
                }
                OpenAllFadeElements();
                OpenHand(0);
            };
            // If no popup is found, nothing is unfrozen and no hand is shown.
            CurrentPopUp.Show(YPosition[2], Localization.GetLocalizedString("key_tutor_m3m4_1"));
        }
    }

    private void Scene1Complete(MatchCell exploded)
    {
        foreach (var cell in ActiveCellList)
        {
            cell.Freeze = true;
        }
        CloseAllHands();
        CloseAllFadeElements();
        Fade.SetActive(false);
        // The handler is attached before Hide so that step two starts when the hide finishes.
        CurrentPopUp.OnHide += Scene2_Initialize;
        CurrentPopUp.Hide();
    }

    private void Scene2_Initialize()
    {
        // Step two is built only in this TimeBomb callback. The lists are cleared first so that
        // indices 0 to 4 name the new cells.
        TimeBomb.Create(gameObject, 3F, "tutor2_1").OnComplete += a =>
        {
            ActiveCellList.Clear();
            FadeElements.Clear();

            var cell = GameGlobals.Instance.CurrentLevel.CellAt(3, 5);
            ActiveCellList.Add(cell);

            CloseAllFadeElements();

            cell = GameGlobals.Instance.CurrentLevel.CellAt(4, 4);
            ActiveCellList.Add(cell);

            cell = GameGlobals.Instance.CurrentLevel.CellAt(4, 5);

            cell.OnExplode += Scene2Complete;
            ActiveCellList.Add(cell);

            cell = GameGlobals.Instance.CurrentLevel.CellAt(4, 6);
            ActiveCellList.Add(cell);

            cell = GameGlobals.Instance.CurrentLevel.CellAt(4, 7);
            ActiveCellList.Add(cell);

            var monster = GameGlobals.Instance.CurrentLevel.Addons.Monsters.Active[0];
            MonstersList.Add(monster);
            // A new ring replaces the field, so Update now drives this one.
            ringMask = Instantiate(RingMask);
            ringMask.transform.SetParent(Fade.transform);
            ringMask.transform.localScale = new Vector3(2F, 2F, 2F);
            FadeElements.Add(ringMask);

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
                openFadeTw.OnKill(Scene2Show);
            }
            else
            {
                Scene2Show();
            }
        };
    }

    private void Scene2Show()
    {
        CurrentPopUp = GameGlobals.PopUpSystem.GetPopUp<TutorialMessagePopUp>(gameObject);
        if (CurrentPopUp != null)
        {
            CurrentPopUp.OnShow += () =>
            {
                foreach (var cell in ActiveCellList)
                {
                    // Indices 0 and 2 are (3,5) and (4,5), the two cells of the step-two move.
                    if (cell == ActiveCellList[0] || cell == ActiveCellList[2])
                    {
                        cell.Freeze = false;
                    }
                }
                OpenAllFadeElements();
                OpenHand(1);
            };
            CurrentPopUp.Show(YPosition[2], Localization.GetLocalizedString("key_tutor_m3m4_2"));
        }
    }

    private void Scene2Complete(MatchCell exploded)
    {
        CloseAllFadeElements();
        CloseAllHands();
        Fade.SetActive(false);
        CurrentPopUp.Hide();
        CompleteTutorial(Bonus);
        // As on skip, the chained tutorial or OnComplete is started before this object is destroyed.
        DOHideComplete();
        Destroy();
    }

    /// <summary>
    /// A skipped or ended tutorial leaves no handler on the cells it watched.
    /// </summary>
    public override void Destroy()
    {
        // Removing a handler that was never added leaves a C# event unchanged, so these lines work
        // whichever step was reached.
        GameGlobals.Instance.CurrentLevel.CellAt(3, 4).OnExplode -= Scene1Complete;
        GameGlobals.Instance.CurrentLevel.CellAt(4, 5).OnExplode -= Scene2Complete;
        base.Destroy();
    }

    public void Update()
    {
        // Nothing runs until step one has made the ring.
        if (ringMask == null)
            return;

        // Each frame the ring is resized to the monster's skeletal size, with side size.y × 100 +
        // 50 (size.y 1.5 gives 200). It is placed at the monster, then moved right by a sixth of
        // the width and up by half the height, so size (1.2, 1.5) moves it by (0.2, 0.75).
        var monster = GameGlobals.Instance.CurrentLevel.Addons.Monsters.Active[0];
        Vector3 size = SkeletalAnimationTools.GetSize(monster.Animation);
        ringMask.GetComponent<RectTransform>().offsetMax = new Vector2(0F, size.y * 100F + 50F);
        ringMask.GetComponent<RectTransform>().offsetMin = new Vector2(-(size.y * 100F + 50F), 0F);
        ringMask.transform.position = monster.transform.position;
        ringMask.transform.position = new Vector3(ringMask.transform.position.x + size.x / 6F, ringMask.transform.position.y + size.y / 2F, ringMask.transform.position.z);
    }
}
