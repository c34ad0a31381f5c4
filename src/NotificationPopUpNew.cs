using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The managed-window form of NotificationPopUp: a fairy's message with up to three buttons, slid
/// in at a given height by TransitionNotification. Each button closes it and then runs its
/// callback. Without needClose, a tap on the backdrop does not close it; Hide always does.
/// </summary>
public class NotificationPopUpNew : ManagedWindow<INoModel>
{
	public const int FAIRY_HAPPY = NotificationPopUp.FAIRY_HAPPY;
	public const int FAIRY_SAD = NotificationPopUp.FAIRY_SAD;
	public const int NOBUTTON = 0;
	public const int TWO_BUTTON = NotificationPopUp.TWO_BUTTON;

	public Text Message;
	/// <summary>
	/// One picture per NotificationPopUp fairy constant, in their order.
	/// </summary>
	public List<GameObject> Fairys = new List<GameObject>();
	public Button ApproveButton;
	public Button SecondApproveButton;
	public Button CancelButton;
	public Button CloseButton;

	private Action approve;
	private Action secondApprove;
	private Action cancel;
	private bool needClose;
	private bool hideAllowed;
	private bool hidden;

	/// <summary>
	/// buttons takes NotificationPopUp's modes (NOBUTTON shows none). alpha is how dark the
	/// backdrop gets behind it.
	/// </summary>
	/// <summary>
	/// The buttons are named from the top: approve, the central second approve (three buttons only)
	/// and cancel at the bottom.
	/// </summary>
	public static NotificationPopUpNew Show(string message, float yPos, int fairyStatus, string btAprruveName, string btAppruveTwoName, string btCancelName, int buttons, float alpha, Action backApruve = null, Action backSecondAprove = null, Action backCancel = null, bool needClose = false)
	{
		var pair = UIManager.Instance.CreatePopupAndShow<NotificationPopUpNew, INoModel>(null, new WinTransitionBase.ParamForInit { floatValue = yPos });
		if (pair == null)
		{
			return null;
		}
		UIManager.Instance.WindowsSubScript.SetTargetAlpha(alpha);

		NotificationPopUpNew popUp = pair.winScript;
		popUp.approve = backApruve;
		popUp.secondApprove = backSecondAprove;
		popUp.cancel = backCancel;
		popUp.needClose = needClose;

		popUp.Message.text = message;
		for (int i = 0; i < popUp.Fairys.Count; i++)
		{
			popUp.Fairys[i].SetActive(i == fairyStatus);
		}
		SetButton(popUp.ApproveButton, btAprruveName, buttons == NotificationPopUp.GREEN_BUTTON || buttons == NotificationPopUp.TWO_BUTTON || buttons == NotificationPopUp.THREE_BUTTONS);
		SetButton(popUp.CancelButton, btCancelName, buttons == NotificationPopUp.TWO_BUTTON || buttons == NotificationPopUp.THREE_BUTTONS);
		SetButton(popUp.SecondApproveButton, btAppruveTwoName, buttons == NotificationPopUp.THREE_BUTTONS);
		popUp.CloseButton.gameObject.SetActive(needClose);
		return popUp;
	}

	private static void SetButton(Button button, string label, bool visible)
	{
		button.gameObject.SetActive(visible);
		Text text = button.GetComponentInChildren<Text>(true);
		if (text != null)
		{
			text.text = Localization.GetLocalizedString(label);
		}
	}

	private void Awake()
	{
		ApproveButton.onClick.AddListener(() => Answer(approve));
		SecondApproveButton.onClick.AddListener(() => Answer(secondApprove));
		CancelButton.onClick.AddListener(() => Answer(cancel));
		CloseButton.onClick.AddListener(() => Answer(cancel));
	}

	public override Type GetTransitionType()
	{
		return typeof(TransitionNotification);
	}

	public override bool OnAboutToHide()
	{
		return !hidden && (needClose || hideAllowed);
	}

	public override void OnHide()
	{
		hidden = true;
		base.OnHide();
	}

	public void Hide()
	{
		if (hidden)
		{
			return;
		}
		hideAllowed = true;
		Manager.HideWindow(Me);
	}

	private void Answer(Action answer)
	{
		if (hidden)
		{
			return;
		}
		Hide();
		if (answer != null)
		{
			answer();
		}
	}
}
