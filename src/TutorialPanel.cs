using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dark overlay on the level screen with see-through squares over the cells left playable. A
/// click on the dark part raises OnFadeClick.
/// </summary>
public class TutorialPanel : MonoBehaviour
{
	public Button FadeButton;
	/// <summary>
	/// Template of one see-through square, copied under FadeButton.
	/// </summary>
	public GameObject QuadMask;

	public event Action OnFadeClick;

	private readonly List<GameObject> masks = new List<GameObject>();

	/// <summary>
	/// Puts the panel over the whole level screen.
	/// </summary>
	public void Initialize()
	{
		transform.SetParent(GameGlobals.Instance.LevelMain.Hud.transform, false);
		transform.localScale = new Vector3(1f, 1f, 1f);
		RectTransform rect = GetComponent<RectTransform>();
		rect.offsetMin = Vector2.zero;
		rect.offsetMax = Vector2.zero;
		FadeButton.onClick.AddListener(() =>
		{
			if (OnFadeClick != null)
			{
				OnFadeClick();
			}
		});
	}

	/// <summary>
	/// Opens a square centred on a world position. A width or height of 0 keeps the template's
	/// size on that side.
	/// </summary>
	public void AddNewQuadMask(Vector3 position, int width, int height)
	{
		GameObject mask = Instantiate(QuadMask);
		mask.transform.SetParent(FadeButton.transform);
		mask.transform.localScale = new Vector3(1f, 1f, 1f);
		RectTransform rect = mask.GetComponent<RectTransform>();
		if (width > 0)
		{
			rect.offsetMin = new Vector2(-width / 2f, rect.offsetMin.y);
			rect.offsetMax = new Vector2(width / 2f, rect.offsetMax.y);
		}
		if (height > 0)
		{
			rect.offsetMin = new Vector2(rect.offsetMin.x, -height / 2f);
			rect.offsetMax = new Vector2(rect.offsetMax.x, height / 2f);
		}
		mask.transform.position = position;
		mask.SetActive(true);
		masks.Add(mask);
	}

	/// <summary>
	/// Drops the listeners and the squares. The caller destroys the panel's object.
	/// </summary>
	public void Destroy()
	{
		OnFadeClick = null;
		FadeButton.onClick.RemoveAllListeners();
		masks.ForEach(mask => UnityEngine.Object.Destroy(mask));
		masks.Clear();
	}
}
