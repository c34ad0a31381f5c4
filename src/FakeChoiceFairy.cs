using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Test screen: lists the fairies by name and reports the one picked as the reward fairy.
/// </summary>
public class FakeChoiceFairy : PopUp
{
	/// <summary>
	/// Row template, inactive in the prefab; one copy per fairy is made beside it.
	/// </summary>
	public Button ItemButton;
	public Button CloseButton;

	public event Action<string> OnChangeRewardFairy;

	private bool hideOnPick;

	private void Awake()
	{
		CloseButton.onClick.AddListener(Hide);
	}

	/// <summary>
	/// onlyBlocked lists only the fairies that are still blocked, the ones a reward can free.
	/// </summary>
	public void Show(bool hideOnPick, bool onlyBlocked, float fadeAlpha)
	{
		this.hideOnPick = hideOnPick;
		foreach (Fairy fairy in GameGlobals.Instance.Fairys.Pool)
		{
			if (onlyBlocked && !fairy.Blocked)
			{
				continue;
			}
			string fairyName = fairy.name;
			Button item = Instantiate(ItemButton, ItemButton.transform.parent);
			item.gameObject.SetActive(true);
			item.GetComponentInChildren<Text>().text = fairyName;
			item.onClick.AddListener(() => Pick(fairyName));
		}
		Show(fadeAlpha);
	}

	private void Pick(string fairyName)
	{
		if (OnChangeRewardFairy != null)
		{
			OnChangeRewardFairy(fairyName);
		}
		if (hideOnPick)
		{
			Hide();
		}
	}
}
