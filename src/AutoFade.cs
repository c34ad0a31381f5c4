/*
 * Drives a single dimming overlay Image that sits just beneath the UI object most recently passed
 * to SetNewFade. Each SetNewFade pushes that object and its target alpha onto a stack, moves the
 * overlay behind it and switches to fading in. QueueFade pops the top entry and either re-places
 * the overlay under the previous object with that entry's alpha or, when the stack is empty,
 * switches to fading out. Update moves the alpha toward the target at one unit per second and
 * fires the one-shot completion events. After fading out, it hides the overlay and releases UI
 * focus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AutoFade : MonoBehaviour
{
	public FadeStatus FadeStatus;
	public bool ActiveFade;
	public Button xButton;
	/// <summary>
	/// Stack of pushed objects, newest last; each entry is a one-item dictionary mapping the object
	/// to its target alpha.
	/// </summary>
	List<Dictionary<GameObject, float>> StackObjects;
	float CurentAlpha;

	[NonSerialized]
	public float FadeTime;

	//Ивент срабатывает после полного показа фейда
	public event Action OnFadeInComplete;
	//Ивент срабатывает после полного исчезновения фейда
	public event Action OnFadeOutComplete;

	public void Destroy()
	{
		OnFadeInComplete = null;
		if (StackObjects != null) StackObjects.Clear();
		StackObjects = null;
	}

	void Awake()
	{
		FadeStatus = FadeStatus.FadeOut;
		CurentAlpha = 0.5f;
	}

	void Update()
	{
		// Time since the latest SetNewFade, which resets it to zero; SetClickAction reads it to
		// ignore early clicks.
		FadeTime += Time.deltaTime;
		Image img = gameObject.GetComponent<Image>();
		Color c = img.color;
		if (!gameObject.activeSelf)
		{
			return;
		}
		if (FadeStatus == FadeStatus.FadeOut)
		{
			if (c.a > 0.0f)
			{
				// Alpha drops by deltaTime, so full opacity 1 clears in about one second; it may
				// dip below zero on the last step, which the 0.01 check below still catches.
				c.a = c.a - Time.deltaTime;
				img.color = c;
			}
			if (c.a <= 0.01f && gameObject.activeSelf)
			{
				if (xButton != null) xButton.onClick.RemoveAllListeners();
				if (OnFadeOutComplete != null)
				{
					OnFadeOutComplete();
					//Костыль
					OnFadeOutComplete = null;
				}
				if (gameObject.activeSelf)
				{
					gameObject.SetActive(false);
					if (UIManager.IsAlive) UIManager.Instance.ExternalFocusRelease();
				}
			}
		}
		else if (FadeStatus == FadeStatus.FadeIn)
		{
			// The 0.01 band around the target keeps the alpha from oscillating: a target of 0.5
			// reached from 0 takes about 0.5 s, and movement stops once the alpha is 0.49 or more.
			if (c.a < CurentAlpha - 0.01f)
			{
				c.a = c.a + Time.deltaTime;
				img.color = c;
			}
			else if (c.a > CurentAlpha + 0.01f)
			{
				c.a = c.a - Time.deltaTime;
				img.color = c;
			}
			if (c.a >= CurentAlpha - 0.01f && c.a <= CurentAlpha + 0.01f && OnFadeInComplete != null)
			{
				OnFadeInComplete();
				// Cleared after firing so that each handler subscribed before this point runs
				// once.
				OnFadeInComplete = null;
			}
		}
		if (FadeStatus == FadeStatus.FadeIn)
		{
			ActiveFade = true;
		}
		else
		{
			ActiveFade = false;
		}
	}

	void SetFadeOut()
	{
		FadeStatus = FadeStatus.FadeOut;
		Image img = gameObject.GetComponent<Image>();
		Color c = img.color;
	}

	void SetFadeLayerUp()
	{
		gameObject.SetActive(true);
		int index = transform.GetSiblingIndex();
		transform.SetSiblingIndex(index + 1);
	}

	void SetFadeLayerDown()
	{
		gameObject.SetActive(true);
		int index = transform.GetSiblingIndex();
		transform.SetSiblingIndex(index - 1);
	}

	void SetUpWard()
	{
		gameObject.SetActive(true);
		transform.SetSiblingIndex(1000);
	}

	void SetDownWard()
	{
		gameObject.SetActive(true);
		transform.SetSiblingIndex(0);
	}

	void SetFadeUnderObject(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		gameObject.SetActive(true);
		int index = go.transform.GetSiblingIndex();
		transform.SetSiblingIndex(index);
		go.transform.SetSiblingIndex(index + 1);
	}

	void SetFadeOverObject(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		gameObject.SetActive(true);
		int index = go.transform.GetSiblingIndex();
		transform.SetSiblingIndex(index);
	}

	public void SetNewFade(GameObject go, float a = 0.5f)
	{
		if (go == null) return;
		CurentAlpha = a;
		if (FadeStatus == FadeStatus.FadeOut)
			FadeStatus = FadeStatus.FadeIn;
		if (UIManager.IsAlive) UIManager.Instance.ExternalFocusCapture();
		gameObject.SetActive(true);
		if (StackObjects == null) StackObjects = new List<Dictionary<GameObject, float>>();
		int index = go.transform.GetSiblingIndex();
		// Placing the overlay at the object's index and the object one above it keeps the object
		// drawn over the overlay, since later siblings render on top.
		transform.SetSiblingIndex(index);
		go.transform.SetSiblingIndex(index + 1);
		Dictionary<GameObject, float> dict = new Dictionary<GameObject, float>();
		dict.Add(go, a);
		StackObjects.Add(dict);
		FadeTime = 0;
	}

	public void QueueFade()
	{
		if (StackObjects == null || StackObjects.Count < 1) return;
		if (UIManager.IsAlive) UIManager.Instance.ExternalFocusCapture();
		gameObject.SetActive(true);
		// Drops the newest entry; the entry now on top decides where the overlay sits and restores
		// its alpha as the new target.
		StackObjects.RemoveAt(StackObjects.Count - 1);
		if (StackObjects.Count == 0)
		{
			FadeStatus = FadeStatus.FadeOut;
		}
		else
		{
			Dictionary<GameObject, float> queue = StackObjects[StackObjects.Count - 1];
			foreach (KeyValuePair<GameObject, float> item in queue)
			{
				int index = item.Key.transform.GetSiblingIndex();
				transform.SetSiblingIndex(index);
				item.Key.transform.SetSiblingIndex(index + 1);
				CurentAlpha = item.Value;
			}

		}
	}

	public void OnClickExit()
	{
		if (AnimatedPanel.ClickExit && AnimatedPanel.LockPanel != null) AnimatedPanel.LockPanel.Hide();
	}

	public void SetClickAction(UnityEngine.Events.UnityAction call)
	{
		// FadeTime is reset only by SetNewFade, so clicks within 0.5 s of the latest push are
		// dropped; all listeners are removed once a fade-out completes.
		xButton.onClick.AddListener(() =>
		{
			//Если после показа прошло 0.5 с
			if (FadeTime >= 0.5f)
			{
				call();
			}
		});
	}
}
