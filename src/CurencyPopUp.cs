using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bank: one row per gem pack of a purchase-data category, each bought through the store.
/// Params, in this order: bool smart, int itemCost, string category (and a transition param).
/// In smart mode it is opened for a price the player cannot pay: it shows the gems missing and
/// only the packs that cover them, when any does.
/// </summary>
public class CurencyPopUp : ManagedWindow<INoModel>
{
	/// <summary>
	/// Row template, inactive in the prefab: a Button with a BuyButton and the texts "Value" (the
	/// gems) and "Cost".
	/// </summary>
	public BuyButton ItemPrefab;
	public Text MissingText;
	public Button CloseButton;

	private readonly List<Button> items = new List<Button>();

	private void Awake()
	{
		CloseButton.onClick.AddListener(() => Manager.HideWindow(Me));
	}

	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		bool smart = (bool)prms[0];
		int missing = (int)prms[1] - GameGlobals.Instance.CurrencyCount.Value;
		List<InAppProduct> products = Integration.Instance.DB.GetPurchaseData((string)prms[2], 0);

		MissingText.gameObject.SetActive(smart && missing > 0);
		MissingText.text = missing.ToString();
		if (smart && products.Any(product => product.Value >= missing))
		{
			products = products.Where(product => product.Value >= missing).ToList();
		}
		foreach (InAppProduct product in products)
		{
			AddItem(product);
		}

		// The store's wait pop-up hands the buttons back when it closes, bought or not.
		Integration.Instance.Store.ButtonInteractivity += EnableItems;
		Integration.Instance.Store.ButtonsInteractive += EnableItems;
	}

	private void AddItem(InAppProduct product)
	{
		BuyButton item = Instantiate(ItemPrefab, ItemPrefab.transform.parent);
		item.gameObject.SetActive(true);
		item.transform.Find("Value").GetComponent<Text>().text = product.Value.ToString();
		item.transform.Find("Cost").GetComponent<Text>().text = product.Cost.ToString();
		Button button = item.GetComponent<Button>();
		button.onClick.AddListener(() =>
		{
			items.ForEach(b => b.interactable = false);
			Integration.Instance.Store.ShowWait();
			item.Buy(product.UnityIAPID);
		});
		items.Add(button);
	}

	private void EnableItems()
	{
		items.ForEach(b => b.interactable = true);
	}

	public override void Destroy()
	{
		base.Destroy();
		Integration.Instance.Store.ButtonInteractivity -= EnableItems;
		Integration.Instance.Store.ButtonsInteractive -= EnableItems;
	}
}
