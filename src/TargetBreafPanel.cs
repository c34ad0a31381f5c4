/*
 * Shows a briefing panel with description text and two effect objects, and Destroy drops the
 * references and hides the effects. CompleteShow attaches a completion handler to a timer created
 * on this object with 0.1, which tweens the panel to y 745 over half a second.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TargetBreafPanel:MonoBehaviour
{
	public Image ImageBreaf;
	public Text TextBreaf;
	public GameObject SnowTales;
	public GameObject WindIdle;

	public void Destroy()
	{
		ImageBreaf = null;
		TextBreaf = null;
		SnowTales.SetActive(false);
		WindIdle.SetActive(false);
	}

	public void Show(string descript, Image image=null)
	{
		gameObject.SetActive(true);

		// A non-null image only replaces the ImageBreaf reference; null keeps the current one.
		if(image != null)
		{
			ImageBreaf = image;
		}

		TextBreaf.text = descript;
		SnowTales.SetActive(true);
		WindIdle.SetActive(true);
	}

	void CompleteShow()
	{
		Zenrevik.TimeBomb.Create(gameObject, 0.1f, "EffectExecute").OnComplete += delegate (GameObject a)
		{
			transform.DOMove(new Vector3(0f, 745f, 0f), 0.5f).SetEase(Ease.InExpo).OnKill (
				delegate(){}
			).Play();
		};
	}
}
