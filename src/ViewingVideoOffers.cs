using System.Collections.Generic;
using ADS;
using RewardSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map's video offer: after a rewarded video from the ad host, the Thimblerig chest game deals
/// Rewards, and the offer is then used up (GameGlobals.ViewingVideoOffers). With no video to show,
/// it says so.
/// </summary>
public class ViewingVideoOffers : ManagedWindow<INoModel>
{
	public List<ItemReward> Rewards = new List<ItemReward>();
	public GameObject NoVideoMessage;
	public Button WatchButton;
	public Button CloseButton;

	private void Awake()
	{
		WatchButton.onClick.AddListener(WatchButtonClick);
		CloseButton.onClick.AddListener(() => Manager.HideWindow(Me));
	}

	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		NoVideoMessage.SetActive(false);
	}

	public void WatchButtonClick()
	{
		if (!SuperSonicHost.Instance.ShowRewardedVideo(OnVideoWatched))
		{
			NoVideoMessage.SetActive(true);
		}
	}

	private void OnVideoWatched()
	{
		Manager.HideWindow(Me);
		var game = Manager.CreateWindowAndShow<Thimblerig, INoModel>("gui/Thimblerig");
		game.winScript.Pool.AddRange(Rewards);
		game.winScript.OnTakeVideoReward = () =>
		{
			GameGlobals.Instance.ViewingVideoOffers = true;
			GameGlobals.Instance.isDataDirty = true;
		};
	}
}
