using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The help window, loaded from "gui/InfoPanelWin": pages turned with next and back, closed with
/// its button, and destroyed once hidden.
/// </summary>
public class InfoPanel : AnimatedPanel
{
	public List<GameObject> Pages = new List<GameObject>();
	public Button NextButton;
	public Button PrevButton;
	public Button CloseButton;

	private int page;

	private void Awake()
	{
		NextButton.onClick.AddListener(() => ShowPage(page + 1));
		PrevButton.onClick.AddListener(() => ShowPage(page - 1));
		CloseButton.onClick.AddListener(Hide);
		ShowPage(0);
	}

	private void ShowPage(int index)
	{
		page = Mathf.Clamp(index, 0, Mathf.Max(Pages.Count - 1, 0));
		for (int i = 0; i < Pages.Count; i++)
		{
			Pages[i].SetActive(i == page);
		}
		PrevButton.gameObject.SetActive(page > 0);
		NextButton.gameObject.SetActive(page < Pages.Count - 1);
	}

	protected override void DOHideComplete()
	{
		base.DOHideComplete();
		Destroy(gameObject);
	}
}
