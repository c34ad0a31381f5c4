using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// All the fairies side by side, one SkillPanel each. Picking a fairy closes this screen and opens
/// that fairy's skill window.
/// </summary>
public class FairysScreen : ManagedWindow<INoModel>
{
	/// <summary>
	/// Panel template, inactive in the prefab; one copy per fairy is made beside it.
	/// </summary>
	public SkillPanel PanelPrefab;
	public Button CloseButton;

	private readonly List<SkillPanel> panels = new List<SkillPanel>();

	private void Awake()
	{
		CloseButton.onClick.AddListener(() => Manager.HideWindow(Me));
	}

	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		List<Fairy> fairys = GameGlobals.Instance.Fairys.Pool;
		for (int i = 0; i < fairys.Count; i++)
		{
			// Built outside the window, which is still inactive here: SkillPanel finds the skill
			// buttons it makes through GetComponentInChildren, which skips inactive objects.
			SkillPanel panel = Instantiate(PanelPrefab);
			panel.gameObject.SetActive(true);
			panel.Initialization(fairys[i], TypeScreen.ALL_VIEWER, i % 2 == 0);
			panel.transform.SetParent(PanelPrefab.transform.parent, false);
			panel.transform.localScale = new Vector3(1f, 1f, 1f);
			panel.OnCharacter += OnCharacter;
			panels.Add(panel);
		}
	}

	private void OnCharacter(Fairy fairy)
	{
		Manager.HideWindow(Me);
		GlobalMapMain.Current.ShowFairyOptionWindow(fairy);
	}

	public override void Destroy()
	{
		base.Destroy();
		panels.ForEach(panel => panel.Destroy());
	}
}
