using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The result of a lost level, from GameGlobals.FinishLoseMessage: why it was lost, the tasks left
/// undone and their pictures. Replay plays it again; the level button opens the level's start
/// again. Each button closes the panel and raises its event.
/// </summary>
public class LosePanel : ManagedWindow<INoModel>
{
	public Text Title;
	public Text Description;
	public Text Tasks;
	/// <summary>
	/// Slots for the pictures of the tasks left undone; slots past the pictures are hidden.
	/// </summary>
	public List<Image> TaskIcons = new List<Image>();
	public Button ReplayButton;
	public Button LevelButton;
	public Button CloseButton;

	public event Action<string, string> OnActivationLevel;
	public event Action OnReplay;

	private string levelName;

	private void Awake()
	{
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
		levelName = globals.ToLoadLevelObject == null ? string.Empty : globals.ToLoadLevelObject.name;

		LuseInformer message = globals.FinishLoseMessage;
		List<Sprite> sprites = message == null ? null : message.ListIndexSprite;
		Title.text = message == null ? string.Empty : message.Title;
		Description.text = message == null ? string.Empty : message.Description;
		Tasks.text = message == null || message.IncompleteTasks == null ? string.Empty : string.Join("\n", message.IncompleteTasks.ToArray());
		for (int i = 0; i < TaskIcons.Count; i++)
		{
			bool used = sprites != null && i < sprites.Count;
			TaskIcons[i].gameObject.SetActive(used);
			if (used)
			{
				TaskIcons[i].sprite = sprites[i];
			}
		}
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
