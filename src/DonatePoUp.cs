using System;
using UnityEngine.UI;

/// <summary>
/// The beggar on the map asks for Price gems. OnDonated is raised once they are paid; without
/// enough gems the bank opens for the price.
/// </summary>
public class DonatePoUp : ManagedWindow<INoModel>
{
	public int Price;
	public Text PriceText;
	public Button DonateButton;
	public Button CloseButton;

	public event Action OnDonated;

	private void Awake()
	{
		DonateButton.onClick.AddListener(DonateButtonClick);
		CloseButton.onClick.AddListener(OnCloseButton);
	}

	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		PriceText.text = Price.ToString();
	}

	public void DonateButtonClick()
	{
		if (!GameGlobals.Instance.CurrencyCount.Sub(Price))
		{
			GameGlobals.Instance.BankWindow(true, Price);
			return;
		}
		if (OnDonated != null)
		{
			OnDonated();
		}
	}

	public void OnCloseButton()
	{
		Manager.HideWindow(Me);
	}
}
