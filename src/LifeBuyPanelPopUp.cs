using UnityEngine.UI;

/// <summary>
/// Refills the lives to GameGlobals.MaxLifes for Price gems. Without enough gems the bank opens
/// for the price.
/// </summary>
public class LifeBuyPanelPopUp : ManagedWindow<INoModel>
{
	public int Price;
	public Text PriceText;
	public Button BuyButton;
	public Button CloseButton;

	private void Awake()
	{
		BuyButton.onClick.AddListener(BuyButtonClick);
		CloseButton.onClick.AddListener(() => Manager.HideWindow(Me));
	}

	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		PriceText.text = Price.ToString();
	}

	public void BuyButtonClick()
	{
		GameGlobals globals = GameGlobals.Instance;
		if (globals.LifeCount < GameGlobals.MaxLifes)
		{
			if (!globals.CurrencyCount.Sub(Price))
			{
				globals.BankWindow(true, Price);
				return;
			}
			globals.LifeCount = GameGlobals.MaxLifes;
		}
		Manager.HideWindow(Me);
	}
}
