/*
 * Pops a UI button in from zero scale with a bouncing stretch and a small tilt, then keeps it
 * pulsing until it is clicked. Start records the scene scale, shrinks the object to zero and runs
 * OpenButton. When that sequence ends, two state methods take over, each calling the other on
 * completion and replacing the stored sequence. A click runs CloseButton, which acts only when
 * unsizeButton is set: it kills the current pulse sequence and shrinks the button to zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AnimationButton: MonoBehaviour
{
	public bool unsizeButton = false;
	private Vector3 _originalScale;
	private Vector3 _minimalScale;
	private Sequence sequence;
	private CanvasRenderer _renderer;

	// Use this for initialization
	void Start()
	{
		GetComponent<Button>().onClick.AddListener(CloseButton);
		_originalScale = gameObject.transform.localScale;
		// Lower bound of the pulse, 0.04 smaller on x and y: a scale of (1, 1, 1) gives (0.96,
		// 0.96, 0).
		_minimalScale = new Vector3(_originalScale.x - 0.04f, _originalScale.y - 0.04f, 0);
		DefaultStatButton();
		OpenButton();
	}

	// Update is called once per frame
	void Update()
	{
	}

	System.Collections.IEnumerator StartAnimation()
	{
		yield return new WaitForSeconds(5);
		CloseButton();
	}

	void DefaultStatButton()
	{
		gameObject.transform.localScale = new Vector3(0, 0, 0);
	}

	public void OpenButton()
	{
		var seq = DOTween.Sequence();

		seq.Append(transform.DOScaleX(_originalScale.x, 0.5f))
			.SetEase(Ease.OutBounce)
			.Play();
		// The interval is added after the X tween, so X starts at 0.1 s, while the inserts at time
		// 0 start Y and the tilt at once; the tilt takes 0.3 s out and 0.3 s back.
		seq.PrependInterval(0.1f);
		// Insert returns the sequence itself, so this ease and OnComplete apply to the whole
		// sequence, and the pulse loop starts only when all three tweens have ended.
		seq.Insert(0f, transform.DOScaleY(_originalScale.y, 0.5f))
			.SetEase(Ease.OutBounce)
			.OnComplete(FreeAnimationButtonState1)
			.Play();

		seq.Insert(0f, transform.DORotate(new Vector3(0, 0, 3), 0.3f)
						   .SetEase(Ease.Linear)
						   .SetLoops(2, LoopType.Yoyo))
			.Play();
	}

	public void CloseButton()
	{
		if (unsizeButton)
		{
			sequence.Kill();
			transform.DOScale(new Vector3(0, 0, 0), 0.2f).SetEase(Ease.Linear).Play();
		}
	}

	public void FreeAnimationButtonState1()
	{
		// Stored so that CloseButton can kill whichever half of the loop is running; each call
		// overwrites the previous reference.
		sequence = DOTween.Sequence();
		sequence.Append(transform.DOScaleX(_originalScale.x, 0.7f)).SetEase(Ease.Linear).Play();
		sequence.PrependInterval(0.1f);
		sequence.Insert(0f, transform.DOScaleY(_minimalScale.y, 0.7f))
			.SetEase(Ease.Linear)
			.OnComplete(FreeAnimationButtonState2)
			.Play();
	}

	public void FreeAnimationButtonState2()
	{
		sequence = DOTween.Sequence();
		sequence.Append(transform.DOScaleX(_minimalScale.x, 0.7f)).SetEase(Ease.Linear).Play();
		sequence.PrependInterval(0.1f);
		sequence.Insert(0f, transform.DOScaleY(_originalScale.y, 0.7f))
			.SetEase(Ease.Linear)
			.OnComplete(FreeAnimationButtonState1)
			.Play();
	}

	public CanvasRenderer Renderer
	{
		get { return _renderer ?? (_renderer = (gameObject.GetComponent<CanvasRenderer>())); }
	}
}
