using System;
using UnityEngine.UI;

/// <summary>
/// Shown when a level is chosen with no lives left: the time to the next life, and the ways to
/// get lives now (buy them, or ask friends while Facebook is connected). It closes by itself once
/// a life comes.
/// </summary>
public class OnMoreLifs : ManagedWindow<INoModel>
{
	public Text TimeText;
	public Button BuyButton;
	public Button AskButton;
	public Button CloseButton;

	private bool closing;

	private void Awake()
	{
		BuyButton.onClick.AddListener(BuyButtonClick);
		AskButton.onClick.AddListener(AskButtonClick);
		CloseButton.onClick.AddListener(Close);
	}

	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		AskButton.gameObject.SetActive(Integration.Instance.Facebook.isConnected());
	}

	public override void Update()
	{
		base.Update();
		GameGlobals globals = GameGlobals.Instance;
		TimeSpan left = globals.TimeToAwardLife - globals.GlobalIngameTime;
		TimeText.text = StringHelper.TimeToString((float)Math.Max(0.0, left.TotalSeconds));
		if (globals.LifeCount > 0)
		{
			Close();
		}
	}

	public override void OnHide()
	{
		closing = true;
		base.OnHide();
	}

	public void BuyButtonClick()
	{
		Close();
		GameGlobals.Instance.LifeBuyWindows();
	}

	public void AskButtonClick()
	{
		Close();
		GameGlobals.Instance.LifeNotificationFriendsWindow();
	}

	private void Close()
	{
		if (!closing)
		{
			Manager.HideWindow(Me);
		}
	}
}
