/*
 * Runs an endless squash loop on fixed absolute scales rather than the scene scale. State 1 tweens
 * X to 0.7 and Y to 0.67 over 0.7 s, state 2 swaps those targets, and each starts the other on
 * completion. Nothing starts the loop here, so a caller must invoke a state method; StopAnimation
 * kills the sequence stored by the latest state call.
 */
using DG.Tweening;
using UnityEngine;

public class AnimationHalfButton: MonoBehaviour
{
	private Sequence sequence;

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	public void FreeAnimationButtonState1()
	{
		sequence = DOTween.Sequence();
		sequence.Append(transform.DOScaleX(0.7f, 0.7f)).SetEase(Ease.Linear).Play();
		sequence.PrependInterval(0.1f);
		sequence.Insert(0f, transform.DOScaleY(0.67f, 0.7f))
			.SetEase(Ease.Linear)
			.OnComplete(FreeAnimationButtonState2)
			.Play();
	}

	public void FreeAnimationButtonState2()
	{
		sequence = DOTween.Sequence();
		sequence.Append(transform.DOScaleX(0.67f, 0.7f)).SetEase(Ease.Linear).Play();
		sequence.PrependInterval(0.1f);
		sequence.Insert(0f, transform.DOScaleY(0.7f, 0.7f))
			.SetEase(Ease.Linear)
			.OnComplete(FreeAnimationButtonState1)
			.Play();
	}

	public void StopAnimation()
	{
		sequence.Kill();
	}
}
