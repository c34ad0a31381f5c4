using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A panel shown over the shared fade (GameGlobals.Fade) outside UIManager. While one is shown it
/// holds LockPanel, which the map, the board and the menus read as "a panel is up". Show grows it
/// from nothing and Hide shrinks it away, then gives the fade back and calls DOHideComplete.
/// OnShow is raised once it is shown (ShowComplete) and OnHide once it is hidden (DOHideComplete).
/// </summary>
public class AnimatedPanel : MonoBehaviour
{
	public static AnimatedPanel LockPanel;

	/// <summary>
	/// True while the shown panel may be closed by a click on the fade (AutoFade.OnClickExit).
	/// </summary>
	public static bool ClickExit;

	private const float ShowTime = 0.3f;
	private const float HideTime = 0.25f;

	/// <summary>
	/// Whether a click on the fade closes this panel once it is shown.
	/// </summary>
	public bool ExitOnFadeClick;

	public event Action OnShow;
	public event Action OnHide;

	private bool fadeRaised;
	private bool hiding;
	private AnimatedPanel lockedBefore;
	private Tweener tween;

	/// <summary>
	/// Instantiates the window prefab at a Resources path. The caller parents and shows it.
	/// </summary>
	public static GameObject Load(string path)
	{
		return Instantiate(Resources.Load(path)) as GameObject;
	}

	public virtual void Show(float fadeAlpha = 0.5f)
	{
		GameGlobals.Instance.Fade.SetNewFade(gameObject, fadeAlpha);
		fadeRaised = true;
		BeginShow(ShowTime);
		tween.OnComplete(ShowComplete);
	}

	/// <summary>
	/// Takes the lock and grows the panel from nothing over the given seconds. The caller raises
	/// the fade and calls ShowComplete.
	/// </summary>
	public void BeginShow(float time)
	{
		hiding = false;
		lockedBefore = LockPanel;
		LockPanel = this;
		ClickExit = false;
		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		KillTween();
		tween = transform.DOScale(Vector3.one, time).SetEase(Ease.OutBack).Play();
	}

	public void ShowComplete()
	{
		if (OnShow != null)
		{
			OnShow();
		}
		if (!ExitOnFadeClick || LockPanel != this)
		{
			return;
		}
		ClickExit = true;
		AutoFade fade = GameGlobals.Instance.Fade;
		fade.SetClickAction(fade.OnClickExit);
	}

	public void Hide()
	{
		if (hiding)
		{
			return;
		}
		hiding = true;
		if (LockPanel == this)
		{
			ClickExit = false;
		}
		KillTween();
		tween = transform.DOScale(Vector3.zero, HideTime).SetEase(Ease.InBack).Play().OnComplete(() =>
		{
			if (fadeRaised)
			{
				fadeRaised = false;
				GameGlobals.Instance.Fade.QueueFade();
			}
			DOHideComplete();
		});
	}

	/// <summary>
	/// Runs once the panel is hidden: if this panel holds the lock, it goes back to the panel that
	/// held it before, when that one is still shown, or else to nobody.
	/// </summary>
	protected virtual void DOHideComplete()
	{
		hiding = true;
		if (LockPanel == this)
		{
			LockPanel = lockedBefore != null && !lockedBefore.hiding ? lockedBefore : null;
			ClickExit = false;
		}
		if (OnHide != null)
		{
			OnHide();
		}
	}

	private void KillTween()
	{
		if (tween != null)
		{
			tween.Kill();
			tween = null;
		}
	}
}
