/*
 * Drives a radial-360 fill image toward a level derived from Percent, each frame closing 2.5% of
 * the remaining gap.
 */
using UnityEngine;
using UnityEngine.UI;
public class RoundProgressBar : MonoBehaviour {
	public Image ProgressImage;
	public float MaxValue=0.91f;
	public float MinValue=0.09f;
	public float Percent{ get; set;}
	// Use this for initialization
	void Start () {
		ProgressImage.type = Image.Type.Filled;
		ProgressImage.fillMethod = Image.FillMethod.Radial360;
		ProgressImage.fillAmount = MaxValue;
		ProgressImage.fillOrigin = 0;
		Percent = 100;
	}
	
	// Update is called once per frame
	void Update () {
		if (Percent < 0)
						Percent = 0;
		// Maps Percent linearly from MinValue at 0 to MaxValue at 100; for example, 50 gives 0.09
		// + 0.41 = 0.5.
		float NewValue = MinValue + Mathf.Abs(Percent*(MinValue-MaxValue)/100);
		ProgressImage.fillAmount += (NewValue - ProgressImage.fillAmount) * 0.025f;
	}
}
