using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Test screen: lists every skill by id and reports the one picked.
/// </summary>
public class FakeLevelButtonScreen : PopUp
{
	/// <summary>
	/// Row template, inactive in the prefab; one copy per skill is made beside it.
	/// </summary>
	public Button ItemButton;
	public Button CloseButton;

	public event Action<string> OnSkill;

	private bool hideOnPick;

	private void Awake()
	{
		CloseButton.onClick.AddListener(Hide);
	}

	public void Show(bool hideOnPick, float fadeAlpha)
	{
		this.hideOnPick = hideOnPick;
		foreach (Skill skill in GameGlobals.Instance.Skills.Pool)
		{
			string id = skill.Id;
			Button item = Instantiate(ItemButton, ItemButton.transform.parent);
			item.gameObject.SetActive(true);
			item.GetComponentInChildren<Text>().text = id;
			item.onClick.AddListener(() => Pick(id));
		}
		Show(fadeAlpha);
	}

	private void Pick(string id)
	{
		if (OnSkill != null)
		{
			OnSkill(id);
		}
		if (hideOnPick)
		{
			Hide();
		}
	}
}
