using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The result of a won level: its number, score and stars. Next goes on, or Continue when the
/// level gives a reward (prms[0], a GlobalMapMain.RewardType); Replay plays it again; the level
/// button opens the level's start again. Each button closes the panel and raises its event.
/// </summary>
public class WinPanel : ManagedWindow<INoModel>
{
	public Text LevelNumber;
	public Text ScoreText;
	public List<GameObject> Stars = new List<GameObject>();
	public Button NextButton;
	public Button ContinueButton;
	public Button ReplayButton;
	public Button LevelButton;
	public Button CloseButton;

	public event Action<string, string> OnActivationLevel;
	public event Action OnReplay;
	public event Action OnNext;
	public event Action OnContinue;

	private string levelName;

	private void Awake()
	{
		NextButton.onClick.AddListener(() => Close(OnNext));
		ContinueButton.onClick.AddListener(() => Close(OnContinue));
		ReplayButton.onClick.AddListener(() => Close(OnReplay));
		LevelButton.onClick.AddListener(() => Close(() =>
		{
			if (OnActivationLevel != null)
			{
				OnActivationLevel(levelName, levelName);
			}
		}));
		CloseButton.onClick.AddListener(() => Close(null));
	}

	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		GameGlobals globals = GameGlobals.Instance;
		GlobalMapMain.RewardType reward = (GlobalMapMain.RewardType)prms[0];
		levelName = globals.ToLoadLevelObject == null ? string.Empty : globals.ToLoadLevelObject.name;

		LevelNumber.text = Localization.GetLocalizedString("key_level") + levelName;
		ScoreText.text = globals.LevelScores.ToString();
		for (int i = 0; i < Stars.Count; i++)
		{
			Stars[i].SetActive(i < globals.LevelStarCount);
		}
		ContinueButton.gameObject.SetActive(reward != GlobalMapMain.RewardType.None);
		NextButton.gameObject.SetActive(reward == GlobalMapMain.RewardType.None);
	}

	private void Close(Action action)
	{
		Manager.HideWindow(Me);
		if (action != null)
		{
			action();
		}
	}
}
