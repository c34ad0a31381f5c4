/*
 * Builds one row of skill buttons, either every booster or every power-up, from a prefab button
 * and parents them under this panel. Each button's click is routed to the inherited UsedSkill,
 * which spends the skill or opens the buy popup. On 16:9 screens in the down viewer, several
 * power-ups are restaggered after a short delay.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BoosterPanel : BaseSkills
{
    public static int ALL_VIEWER = 0;
    public static int PERSONAL_VIEWER = 1;
    public static int DOWN_VIEWER = 2;
    public static int REEL_VIEWER = 3;

    public SkillButton BoostersButton;

    private List<SkillButton> BoostersButtons;

    /// <summary>
    /// Tears down the buttons built by Initialization and empties the list; before Initialization
    /// the list is null and nothing happens.
    /// </summary>
    public void Destroy()
    {
        if (BoostersButtons != null)
        {
            foreach (SkillButton skillBtn in BoostersButtons)
            {
                skillBtn.Destroy();
            }
            BoostersButtons.Clear();
        }
    }

    public void Initialization(SkillsType skilltype, TypeScreen idScreen)
    {

        // SkillsType.All builds nothing; any other type except Booster falls through to the
        // power-up list below.
        if (skilltype == SkillsType.All)
            return;

        currentIdScreen = idScreen;
        BoostersButtons = new List<SkillButton>();

        foreach (Skill skill in skilltype != SkillsType.Booster
            ? SingletonBehaviour<GameGlobals>.Instance.Skills.GetAllPowerup()
            : SingletonBehaviour<GameGlobals>.Instance.Skills.GetAllBooster())
        {
            GameObject skillButton = Instantiate(BoostersButton.gameObject);
            skillButton.transform.SetParent(transform);

            if (skilltype == SkillsType.Booster)
            {
                // Booster buttons are drawn 1.7 times larger than power-up buttons.
                skillButton.transform.localScale = new Vector3(1.7f,1.7f, 1.7f);
            }
            else
            {
                skillButton.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            SkillButton sb = skillButton.GetComponent<SkillButton>();
            sb.OnClickSkill += UsedSkill;
            sb.Initialization(skill, idScreen, new Color(0, 0, 0, 1));
            BoostersButtons.Add(sb);
        }



        // Example: with three buttons, t starts at 20, so the y values become 20, 70, 20 in a
        // zigzag. The panel starts fully transparent and fades in over 0.25 s once the 0.10 s
        // timer ends. The grid is switched off so the new y values stay put while each button
        // keeps its existing x.
        if (skilltype == SkillsType.Powerup && currentIdScreen == TypeScreen.DOWN_VIEWER && BoostersButtons.Count>1 && GameGlobals.AspectRatio == AspectRatio.AS_16_9)
        {
            CanvasGroup cg = gameObject.GetComponent<CanvasGroup>();
            cg.alpha = 0;
            Farfalla.TimeBomb.Create(null, 0.10f, "skills").OnComplete += (a) =>
            {
                cg.DOFade(1, 0.25f).Play();
                GridLayoutGroup gl = gameObject.GetComponent<GridLayoutGroup>();
                gl.enabled = false;

                int minV = 20, t = minV;

                foreach(SkillButton sb in BoostersButtons)
                {
                    sb.transform.localPosition = new Vector3(sb.transform.localPosition.x,t,0);
                    if (t == minV)
                        t += 50;
                    else
                        t = minV;
                }
                // Lifts the whole panel 20 units, on top of the zigzag offsets.
                gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y + 20f, 0);
            };
        }
    }
}
