using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The skill shop for one skill (prms[0]): a BuySkillItem row per offer in Prices. An offer adds
/// ItemCount bought uses of the skill, or one level with LevelUP, for its Price in gems. Without
/// enough gems the bank opens for the price.
/// </summary>
public class SkillBuyPopUp : ManagedWindow<INoModel>
{
	public List<SkillPrice> Prices = new List<SkillPrice>();
	/// <summary>
	/// Row template, inactive in the prefab; its Button buys the row's offer.
	/// </summary>
	public BuySkillItem ItemPrefab;
	public Text SkillName;
	public Button CloseButton;

	private Skill skill;
	private readonly List<BuySkillItem> items = new List<BuySkillItem>();

	private void Awake()
	{
		CloseButton.onClick.AddListener(() => Manager.HideWindow(Me));
	}

	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		skill = (Skill)prms[0];
		SkillName.text = Localization.GetLocalizedString(skill.Name);
		for (int i = 0; i < Prices.Count; i++)
		{
			BuySkillItem item = Instantiate(ItemPrefab, ItemPrefab.transform.parent);
			item.gameObject.SetActive(true);
			item.Initialization(i, Prices[i], skill);
			item.OnBuySkill += Buy;
			item.GetComponentInChildren<Button>(true).onClick.AddListener(item.OnBuyButtonClick);
			items.Add(item);
		}
	}

	private void Buy(int index)
	{
		SkillPrice price = Prices[index];
		GameGlobals globals = GameGlobals.Instance;
		if (!globals.CurrencyCount.Sub(price.Price))
		{
			globals.BankWindow(true, price.Price);
			return;
		}
		if (price.LevelUP)
		{
			globals.Skills.IncreaceLevel(skill.Id);
		}
		else
		{
			globals.Skills.IncreaceCount(skill.Id, price.ItemCount, false);
		}
		Manager.HideWindow(Me);
	}

	public override void Destroy()
	{
		base.Destroy();
		items.ForEach(item => item.Destroy());
	}
}
