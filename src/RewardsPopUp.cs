using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a reward: a picture or a fairy's animation with its description. The Fly variants send
/// the picture to its counter when the player takes it. CloseCallback runs once the window is gone.
/// </summary>
public class RewardsPopUp : ManagedWindow<INoModel>
{
	private const float FlyTime = 0.5f;

	public Image Icon;
	public Text Description;
	public Text Count;
	public GameObject AnimationPlace;
	public Button CloseButton;

	public event Action CloseCallback;

	private Transform flyTo;
	private bool flyToPosition;
	private Vector3 flyPosition;
	private bool closing;

	public static UIManager.WindowScriptPair<RewardsPopUp> ShowSprite(Sprite sprite, string description)
	{
		var pair = UIManager.Instance.CreatePopupAndShow<RewardsPopUp, INoModel>(null);
		pair.winScript.SetReward(sprite, description, 0);
		return pair;
	}

	public static UIManager.WindowScriptPair<RewardsPopUp> ShowSpriteAndFlyTo(Sprite sprite, string description, Vector3 position)
	{
		var pair = ShowSprite(sprite, description);
		pair.winScript.flyToPosition = true;
		pair.winScript.flyPosition = position;
		return pair;
	}

	/// <summary>
	/// Gems fly to the gem counter and unlimited lives to the life counter, when that counter is
	/// on screen.
	/// </summary>
	public static UIManager.WindowScriptPair<RewardsPopUp> ShowGift(Sprite sprite, string description, CSDType type, int count)
	{
		var pair = UIManager.Instance.CreatePopupAndShow<RewardsPopUp, INoModel>(null);
		pair.winScript.SetReward(sprite, description, count);
		GameGlobals globals = GameGlobals.Instance;
		if (type == CSDType.Gems && globals.CurrencyButton != null)
		{
			pair.winScript.flyTo = globals.CurrencyButton.transform;
		}
		else if (type != CSDType.Gems && globals.LifeButton != null)
		{
			pair.winScript.flyTo = globals.LifeButton.transform;
		}
		return pair;
	}

	/// <summary>
	/// Plays a looped animation of the skeleton prefab at a Resources path in place of a picture.
	/// </summary>
	public static UIManager.WindowScriptPair<RewardsPopUp> ShowSkeletonAnimation(string path, string animation, string description)
	{
		var pair = UIManager.Instance.CreatePopupAndShow<RewardsPopUp, INoModel>(null);
		RewardsPopUp popUp = pair.winScript;
		popUp.SetReward(null, description, 0);
		GameObject skeleton = Instantiate(Resources.Load<GameObject>(path), popUp.AnimationPlace.transform);
		skeleton.transform.localPosition = Vector3.zero;
		skeleton.GetComponent<SkeletonAnimation>().state.SetAnimation(0, animation, true);
		return pair;
	}

	private void Awake()
	{
		CloseButton.onClick.AddListener(CloseButtonClick);
	}

	private void SetReward(Sprite sprite, string description, int count)
	{
		Icon.gameObject.SetActive(sprite != null);
		Icon.sprite = sprite;
		Description.text = Localization.GetLocalizedString(description);
		Count.gameObject.SetActive(count > 0);
		Count.text = "x" + count;
	}

	public void CloseButtonClick()
	{
		if (closing)
		{
			return;
		}
		closing = true;
		if (flyTo != null || flyToPosition)
		{
			Vector3 target = flyTo != null ? flyTo.position : flyPosition;
			Icon.transform.DOMove(target, FlyTime).SetEase(Ease.InBack).Play().OnComplete(() => Manager.HideWindow(Me));
		}
		else
		{
			Manager.HideWindow(Me);
		}
	}

	public override void OnHideComplete()
	{
		base.OnHideComplete();
		if (CloseCallback != null)
		{
			CloseCallback();
		}
	}
}
