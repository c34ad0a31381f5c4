using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Test panel: one button per skill level; the level picked is reported, counted from 1.
/// </summary>
public class FakeBusterLevelPanel : PopUp
{
	public List<Button> LevelButtons = new List<Button>();
	public Button CloseButton;

	public event Action<int> OnActivationLevel;

	private void Awake()
	{
		for (int i = 0; i < LevelButtons.Count; i++)
		{
			int level = i + 1;
			LevelButtons[i].onClick.AddListener(() => Pick(level));
		}
		CloseButton.onClick.AddListener(Hide);
	}

	private void Pick(int level)
	{
		if (OnActivationLevel != null)
		{
			OnActivationLevel(level);
		}
		Hide();
	}
}
