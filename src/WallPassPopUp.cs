using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers the ways past the active gate (WallPass.Current): start its wait of PassTime hours, after
/// which GameGlobals opens the gate, or pay PassPrice gems to open it now.
/// </summary>
public class WallPassPopUp : AnimatedPanel
{
	public Text TimeText;
	public Text PriceText;
	public Button WaitButton;
	public Button BuyButton;
	public Button CloseButton;

	/// <summary>
	/// Shows the pop-up on the map for the active gate, unless one is already up.
	/// </summary>
	public static void CheckAndShow()
	{
		WallPass wall = WallPass.Current;
		if (wall == null || !wall.IsActive || FindObjectOfType<WallPassPopUp>() != null)
		{
			return;
		}

		GameObject window = Load("gui/WallPassPopUp");
		window.transform.SetParent(GlobalMapMain.Current.Hud.transform);
		window.transform.localScale = new Vector3(1, 1, 1);
		window.GetComponent<WallPassPopUp>().Show();
	}

	private void Awake()
	{
		WaitButton.onClick.AddListener(WaitButtonClick);
		BuyButton.onClick.AddListener(BuyButtonClick);
		CloseButton.onClick.AddListener(CloseButtonClick);
	}

	private void Update()
	{
		WallPass wall = WallPass.Current;
		if (wall == null)
		{
			return;
		}

		GameGlobals globals = GameGlobals.Instance;
		bool waiting = globals.WallPassTime != DateTime.MinValue;
		// Before the wait starts its full length is shown, then the time still left.
		TimeSpan left = waiting ? globals.WallPassTime - globals.GlobalIngameTime : TimeSpan.FromHours(wall.PassTime);
		TimeText.text = StringHelper.TimeToString((float)Math.Max(0.0, left.TotalSeconds));
		PriceText.text = wall.PassPrice.ToString();
		WaitButton.gameObject.SetActive(!waiting);
	}

	public void WaitButtonClick()
	{
		GameGlobals globals = GameGlobals.Instance;
		if (WallPass.Current == null || globals.WallPassTime != DateTime.MinValue)
		{
			return;
		}
		globals.WallPassTime = globals.GlobalIngameTime + TimeSpan.FromHours(WallPass.Current.PassTime);
		globals.isDataDirty = true;
		CloseButtonClick();
	}

	/// <summary>
	/// Opening the gate closes this pop-up through WallPass.Open. Without enough gems the bank
	/// opens for the price.
	/// </summary>
	public void BuyButtonClick()
	{
		WallPass wall = WallPass.Current;
		if (wall == null)
		{
			return;
		}
		if (GameGlobals.Instance.CurrencyCount.Sub(wall.PassPrice))
		{
			wall.Open(WallPassReason.Gems);
		}
		else
		{
			GameGlobals.Instance.BankWindow(true, wall.PassPrice);
		}
	}

	public void CloseButtonClick()
	{
		Hide();
	}

	protected override void DOHideComplete()
	{
		base.DOHideComplete();
		Destroy(gameObject);
	}
}
