using UnityEngine;
using UnityEngine.UI;

public partial class WindowsSubstrate : MonoBehaviour
{
    /***
     * Unity Callbacks
     */
    #region Monobehaviour callback

    void Awake()
	{
		// Get reference on component
		SubstractImage = this.gameObject.GetComponent<Image>();
	}

    /// <summary>
    /// Start() function
    /// </summary>
    void Start()
    {
        // Start ResetAlpha as soon as we create obj
        ResetAlpha(0f);
    }

	/// <summary>
	/// Only alpha changes. The Image's colour channels stay as set on the component.
	/// </summary>
	private void UpdateImage()
	{
		// Update image alpha
		Color imC = SubstractImage.color;
		imC.a = CurrentAlpha;
		SubstractImage.color = imC;
	}

	/// <summary>
	/// Updates image alpha
	/// </summary>
	private void UpdateAlpha()
	{
		// Alpha not changing
		if (State == SubstrateState.AlphaReached)
			return;

		// Target alpha reached
		if (State == SubstrateState.Fading && IsAlphaReached())
		{
			// Reaching the target hands off to RefreshActiveState. That snaps the alpha, switches
			// to AlphaReached and may deactivate the object.
			RefreshActiveState();
			return;
		}

		// Make transparency
		float alphaStep = GetAlphaStep(Time.deltaTime);
		
		CurrentAlpha += alphaStep;

		// Keeps alpha within 0..1 when a long frame's step overshoots.
		CurrentAlpha = Mathf.Clamp(CurrentAlpha, 0f, 1f);

		UpdateImage();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		FadeTime += Time.deltaTime;
		UpdateAlpha();
	}

	#endregion
}
