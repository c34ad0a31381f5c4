using System;
using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The brief before a level (GameGlobals.ToLoadLevelObject): its number, its targets, and the
/// boosters to take into it. Play starts the level; the fairy and info buttons raise their events.
/// </summary>
public class LevelStartWindow : ManagedWindow<INoModel>
{
	public Text LevelNumber;
	/// <summary>
	/// Row template, inactive in the prefab; one copy per target element of the level.
	/// </summary>
	public TargetItem TargetPrefab;
	public BoosterPanel Boosters;
	public Button PlayButton;
	public Button FairyButton;
	public Button InfoButton;
	public Button CloseButton;

	public event Action OnFairyPanel;
	public event Action OnInfoPanel;

	private void Awake()
	{
		PlayButton.onClick.AddListener(PlayButtonClick);
		FairyButton.onClick.AddListener(() =>
		{
			if (OnFairyPanel != null)
			{
				OnFairyPanel();
			}
		});
		InfoButton.onClick.AddListener(() =>
		{
			if (OnInfoPanel != null)
			{
				OnInfoPanel();
			}
		});
		CloseButton.onClick.AddListener(() => Manager.HideWindow(Me));
	}

	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		GameGlobals globals = GameGlobals.Instance;
		LevelNumber.text = Localization.GetLocalizedString("key_level") + globals.ToLoadLevelObject.name;

		foreach (LevelTargetItem target in LevelTargets(globals.ToLoadLevelData))
		{
			TargetItem item = Instantiate(TargetPrefab, TargetPrefab.transform.parent);
			item.gameObject.SetActive(true);
			item.Id = target.ItemParameters.Key.Value;
			item.CurrentCount = target.ItemParameters.Value.Key;
			item.InitForBreaf(target.ItemParameters.Key.Key, item.CurrentCount.ToString());
		}

		Boosters.Initialization(SkillsType.Booster, TypeScreen.REEL_VIEWER);
	}

	/// <summary>
	/// One target per element id that the level's cells start with and that has to be brought
	/// down or destroyed: ((sprite, id), (count, 0)).
	/// </summary>
	private static List<LevelTargetItem> LevelTargets(MatchLevel level)
	{
		var counts = new Dictionary<MatchElement, int>();
		foreach (MatchCell cell in level.CellsArray)
		{
			foreach (int elementId in cell.DefaultElements)
			{
				MatchElement element = GameGlobals.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == elementId);
				if (element != null && (element.NeedDestination || element.MustBeDestroyed))
				{
					int count;
					counts.TryGetValue(element, out count);
					counts[element] = count + 1;
				}
			}
		}
		return counts.Select(pair => new LevelTargetItem
		{
			GamLayer = pair.Key.Layer == FieldLayersType.Gameplay,
			ItemParameters = new KeyValuePair<KeyValuePair<Sprite, int>, KeyValuePair<int, int>>(
				new KeyValuePair<Sprite, int>(pair.Key.DefaultSprite, pair.Key.InternalId),
				new KeyValuePair<int, int>(pair.Value, 0))
		}).ToList();
	}

	public void PlayButtonClick()
	{
		Manager.HideWindow(Me);
		SceneManager.LoadScene(2);
	}

	public override void Destroy()
	{
		base.Destroy();
		Boosters.Destroy();
	}
}
