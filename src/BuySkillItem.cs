/*
 * Fills in one offer row of the skill purchase list from a SkillPrice and its Skill, showing
 * either a level-up layout or an item-pack layout. A click raises OnBuySkill with the row's
 * BuyIndex, so the listener can tell which offer was picked.
 */
using System;
using Farfalla;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using UnityEngine.Purchasing;

public class BuySkillItem : MonoBehaviour
{
    public GameObject StandartBack;
    public GameObject SpecialBack;
    public GameObject PowerUpPanel;
    public GameObject SkillItemPanel;
    public Image SkillIcon;
    public Text TimerText;
    public Text MarketingText;
    public Text PriceText;
    public Text CountItemText;
    public Text xText;
    public Text LevelCountText;
    public Text levelupText;
    /// <summary>
    /// Index of this offer, passed back unchanged through OnBuySkill; it is set by Initialization.
    /// </summary>
    [HideInInspector] public int BuyIndex;
    public event Action<int> OnBuySkill;

    public void Destroy()
    {
        OnBuySkill = null;
    }

    public void Initialization(int bIndex, SkillPrice priceItem, Skill skill)
    {
        BuyIndex = bIndex;

        // Every optional part is hidden first, so a reused row carries nothing over from a
        // previous offer.
        StandartBack.SetActive(false);
        SpecialBack.SetActive(false);
        PowerUpPanel.SetActive(false);
        SkillItemPanel.SetActive(false);
        levelupText.gameObject.SetActive(false);
        CountItemText.gameObject.SetActive(false);
        xText.gameObject.SetActive(false);
        TimerText.gameObject.SetActive(false);
        MarketingText.gameObject.SetActive(false);

        // Level-up offers show the power-up panel and the level-up label on the standard
        // background. Other offers show the pack count, and special offers add a countdown on the
        // special background.
        if (priceItem.LevelUP)
        {
            StandartBack.SetActive(true);
            PowerUpPanel.SetActive(true);
            levelupText.gameObject.SetActive(true);
        }
        else
        {
            SkillItemPanel.SetActive(true);
            if (priceItem.Special)
            {
                SpecialBack.SetActive(true);
                TimerText.gameObject.SetActive(true);
                TimerText.text = StringHelper.TimeToString(priceItem.ActionTimer);
            }
            else
            {
                StandartBack.SetActive(true);
            }
            CountItemText.gameObject.SetActive(true);
            xText.gameObject.SetActive(true);
            CountItemText.text = priceItem.ItemCount.ToString(CultureInfo.CurrentCulture);
        }

        // The price and the level are formatted for the player's current culture; the marketing
        // label appears only when the offer has text.
        PriceText.text = priceItem.Price.ToString(CultureInfo.CurrentCulture);
        if (priceItem.MarketingText != null)
        {
            MarketingText.gameObject.SetActive(true);
            MarketingText.text = priceItem.MarketingText;
        }
        LevelCountText.text = skill.Level.ToString(CultureInfo.CurrentCulture);
        // Picks the icon for the current level with a floor of zero: level 3 uses Levels[2], and
        // levels 0 and 1 both use Levels[0].
        SkillIcon.sprite = skill.Levels[skill.Level == 0 ? skill.Level : skill.Level - 1].Icon;
    }

    public void OnBuyButtonClick()
    {
        if (OnBuySkill != null) OnBuySkill(BuyIndex);
    }
}
