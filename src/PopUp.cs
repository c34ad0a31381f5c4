using UnityEngine;

/// <summary>
/// Base of the pop-ups that GameGlobals.PopUpSystem.GetPopUp instantiates from Resources/popups.
/// One is up at a time: it is PopUpSystem.ActivePopUp from Show until it is hidden, and then its
/// object is destroyed.
/// </summary>
public class PopUp : AnimatedPanel
{
	public override void Show(float fadeAlpha = 0.5f)
	{
		GameGlobals.PopUpSystem.ActivePopUp = this;
		base.Show(fadeAlpha);
	}

	/// <summary>
	/// The slot is freed before OnHide, so its handlers can open the next pop-up.
	/// </summary>
	protected override void DOHideComplete()
	{
		if (GameGlobals.PopUpSystem.ActivePopUp == this)
		{
			GameGlobals.PopUpSystem.ActivePopUp = null;
		}
		base.DOHideComplete();
		Destroy(gameObject);
	}
}
