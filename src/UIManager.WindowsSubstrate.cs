/*
 * Fades the backdrop image toward a target alpha at a fixed per-second rate. SetTargetAlpha picks
 * the rate and direction and resets FadeTime. The per-frame update in the partial class adds rate
 * times deltaTime and clamps the result to 0–1. Once the target is passed, RefreshActiveState
 * snaps to the target and returns to AlphaReached. The object is switched off when both alphas are
 * near zero.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class WindowsSubstrate : MonoBehaviour
{
    /***
     * Attribute public components assignment fields   
     */

	[SerializeField]
	public Button xButton;
		
	// Components
	private Image SubstractImage;

	// States
	private SubstrateState State;
	/// <summary>
	/// Read by IsAlphaReached to decide whether reaching means rising to or falling to the target.
	/// </summary>
	private Direction Dir;

	private const float MinAlphaThreshold = 0.005f;

	/// <summary>
	/// Seconds since the last SetTargetAlpha; UIManager ignores backdrop taps until it reaches 0.5.
	/// </summary>
	[System.NonSerialized]
	public float FadeTime;

	private float CurrentAlpha;
	private float TargetAlpha;

	private float AlphaStepInSec;
	private float FadeInTime = 0.5f;
	private float FadeOutTime = 0.5f;

	private enum Direction
	{
		In,
		Out
	}

	private enum SubstrateState
	{
		AlphaReached,
		Fading
	}

	public void SetTargetAlpha(float targetAlpha)
	{
		TargetAlpha = targetAlpha;

		float dir = TargetAlpha - CurrentAlpha;
		float fadeTime = (dir < 0f) ? FadeOutTime : FadeInTime;

		// Example: going from 0 to 0.5 gives 1.0 per second, so the fade takes 0.5 seconds.
		AlphaStepInSec = dir / fadeTime;

		// A zero difference counts as Out, so IsAlphaReached reports true at once.
		if (dir > 0f)
		{
			Dir = Direction.In;
		}
		else
		{
			Dir = Direction.Out;
		}

		FadeTime = 0f;

		UpdateImage();
		RefreshActiveState();
	}

	private void ResetAlpha(float alpha = 0f)
	{
		TargetAlpha = alpha;
		CurrentAlpha = alpha;

		UpdateImage();
		RefreshActiveState();
	}

	public bool IsAlphaReached()
	{
		return (Dir == Direction.In && CurrentAlpha >= TargetAlpha) || (Dir == Direction.Out && CurrentAlpha <= TargetAlpha);
	}

	private void RefreshActiveState()
	{
		// Deactivation stops Update, so a later SetTargetAlpha above the threshold reactivates the
		// object here.
		if (CurrentAlpha < MinAlphaThreshold && TargetAlpha < MinAlphaThreshold && this.gameObject.activeSelf)
		{
			this.gameObject.SetActive(false);
		}
		else if (TargetAlpha > MinAlphaThreshold && this.gameObject.activeSelf == false)
		{
			this.gameObject.SetActive(true);
		}

		if (State == SubstrateState.Fading && IsAlphaReached())
		{
			// Removes any overshoot left by the last step.
			CurrentAlpha = TargetAlpha;
			SetState(SubstrateState.AlphaReached);
		}
		else if (State == SubstrateState.AlphaReached && Mathf.Abs(CurrentAlpha - TargetAlpha) > MinAlphaThreshold)
		{
			SetState(SubstrateState.Fading);
		}
	}

	private void SetState(SubstrateState newState)
	{
		this.State = newState;
	}

	private float GetAlphaStep(float delta)
	{
		return AlphaStepInSec * delta;
	}

}
