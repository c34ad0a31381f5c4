/*
 * Gives a logo a slight squash pulse relative to its scene scale. Start records the original scale
 * and a copy 0.04 smaller on x and y, then calls the second state. The first state tweens X to the
 * original and Y to the smaller value over 0.7 s after a 0.1 s delay, then calls the second state.
 * Destroy kills the stored sequence.
 */
using DG.Tweening;
using UnityEngine;

public class AnimationLogo: MonoBehaviour
{
	public void Destroy()
	{
		sequence.Kill();
	}

	private Vector3 _originalScale;
	private Vector3 _minimalScale;
	private Sequence sequence;

	// Use this for initialization
	void Start()
	{
		_originalScale = gameObject.transform.localScale;
		_minimalScale = new Vector3(_originalScale.x - 0.04f, _originalScale.y - 0.04f, 0);
		FreeAnimationButtonState2();
	}

	public void FreeAnimationButtonState1()
	{
		sequence = DOTween.Sequence();
		sequence.Append(transform.DOScaleX(_originalScale.x, 0.7f)).SetEase(Ease.Linear);
		sequence.PrependInterval(0.1f);
		sequence.Insert(0f, transform.DOScaleY(_minimalScale.y, 0.7f))
			.SetEase(Ease.Linear)
			.OnComplete(FreeAnimationButtonState2)
			.Play();
	}

	public void FreeAnimationButtonState2()
	{
	}
}
