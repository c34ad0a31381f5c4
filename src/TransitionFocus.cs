/*
 * Tweens the window's local position with DOTween. Init records the resting place, OutFocus slides
 * the window 2000 units toward its direction, Focus returns it to the recorded place, and other
 * transition types go to the base class. Each new move kills the running one first.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Moves a window out of sight along its direction when another window covers it (OutFocus) and
/// back to where it was when it is on top again (Focus).
/// </summary>
public class TransitionFocus : WinTransitionBase
{
	public enum Direction
	{
		UpToDown,
		DownToUp,
		LeftToRight,
		RightToLeft
	}

	private const float focusOffset = 2000f;
	private const float focusTime = 0.4f;

	public Direction direction = Direction.DownToUp;

	private Vector3 focusPosition;
	private Tweener focusTween;

	public override void Init(params object[] prms)
	{
		base.Init(prms);
		focusPosition = transform.localPosition;
	}

	public override Tweener DOTransition(TransitionType trType, params object[] prms)
	{
		switch (trType)
		{
			case TransitionType.OutFocus:
				// A non-null tween means the window is away from its resting place or still
				// moving, so the recorded place is kept. Only the Focus tween clears the field,
				// through OnKill when it ends or is killed.
				if (focusTween != null)
				{
					focusTween.Kill();
				}
				else
				{
					focusPosition = transform.localPosition;
				}
				focusTween = transform.DOLocalMove(focusPosition + OutOffset(), focusTime).SetEase(Ease.InBack).Play();
				return focusTween;
			case TransitionType.Focus:
				if (focusTween != null)
				{
					focusTween.Kill();
				}
				focusTween = transform.DOLocalMove(focusPosition, focusTime).SetEase(Ease.OutBack).Play().OnKill(() => focusTween = null);
				return focusTween;
			default:
				return base.DOTransition(trType, prms);
		}
	}

	private Vector3 OutOffset()
	{
		switch (direction)
		{
			case Direction.UpToDown:
				return new Vector3(0f, -focusOffset, 0f);
			case Direction.DownToUp:
				return new Vector3(0f, focusOffset, 0f);
			case Direction.LeftToRight:
				return new Vector3(focusOffset, 0f, 0f);
			// RightToLeft lands here and shifts the window 2000 units left.
			default:
				return new Vector3(-focusOffset, 0f, 0f);
		}
	}
}
