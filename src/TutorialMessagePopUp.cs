using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tutorial's message box. It shows over the tutorial's own fade and leaves the lock alone, so
/// the cells the tutorial unfreezes stay playable while it is up. OnShow is raised once it has
/// grown to full size, OnHide once it is hidden.
/// </summary>
public class TutorialMessagePopUp : PopUp
{
	public Text Message;

	public void Show(float yPos, string message)
	{
		GameGlobals.PopUpSystem.ActivePopUp = this;
		Message.text = message;
		transform.localPosition = new Vector3(0f, yPos, 0f);
		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).Play().OnComplete(ShowComplete);
	}
}
