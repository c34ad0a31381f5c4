/*
 * Shows the player's currency from GameGlobals and keeps a plus icon placed just after the number.
 * Initialization copies the current value into the text and positions the widget. Each frame,
 * Update compares the cached count with the global value; when IsAnimated is set, it hands any new
 * value to the AnimatedCounter on the text. While that counter runs, it repositions the plus icon.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CurencyCountButton : MonoBehaviour
{
	public Text CountText;
	public GameObject Plus;
	public bool IsAnimated = true;
	AnimatedCounter animatedCounter;
	int CurrentCount;

	public event Action OnCurency;

	void Start()
	{
		animatedCounter = CountText.GetComponent<AnimatedCounter>();
	}

	public void Destroy()
	{
		OnCurency = null;
		CurrentCount = 0;
	}

	public void Initialization(float hp)
	{
		CurrentCount = SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Value;
		CountText.text = CurrentCount.ToString();
		// Vertical position follows the passed height: hp 200 gives y = 100 - 60 = 40.
		transform.localPosition = new Vector3(40, hp / 2 - 60, 0);
		UpdateWidth();
	}

	void Update()
	{
		if (gameObject.activeSelf && CurrentCount != SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Value && IsAnimated)
		{
			int curency = SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Value - CurrentCount;
			CurrentCount += curency;
			if (animatedCounter != null)
			{
				animatedCounter.Animate(SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Value);
			}
		}
		if (animatedCounter != null && animatedCounter.Animated)
		{
			UpdateWidth();
		}
	}

	public void OnCurencyButton()
	{
		if(OnCurency != null) OnCurency();
		
	}

	void UpdateWidth()
	{
		int width = 0;
		string str = CurrentCount.ToString();
		// Width is the sum of the glyph advances of the cached count, not of the text being shown,
		// so the icon lands where the final number ends: three digits with an advance of 20 each
		// at text scale 1 put it 60 units to the right.
		foreach (char c in str)
		{
			CharacterInfo ci;
			CountText.font.GetCharacterInfo(c, out ci, CountText.fontSize);
			width += ci.advance;
		}
		Plus.transform.localPosition = CountText.transform.localPosition + new Vector3(width*CountText.transform.localScale.x, 0, 0);
	}
}
