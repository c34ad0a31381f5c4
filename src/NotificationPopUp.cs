using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message from a fairy with up to three buttons, shown through GameGlobals.Notification. Each
/// button raises its event and closes the pop-up; OnHideComplete follows once it is gone.
/// </summary>
public class NotificationPopUp : PopUp
{
	public const int FAIRY_HAPPY = 0;
	public const int FAIRY_SAD = 1;
	public const int FAIRY_APPLSIE = 2;
	public const int FAIRY_BLUMBERG = 3;
	public const int FAIRY_CARROT = 4;
	public const int FAIRY_CHERSIE = 5;
	public const int FAIRY_PEARSY = 6;
	public const int FAIRY_PLAMSIE = 7;

	/// <summary>
	/// Button modes: the approve button; approve and cancel; approve, second approve and cancel.
	/// Any other value shows no button.
	/// </summary>
	public const int GREEN_BUTTON = 1;
	public const int TWO_BUTTON = 2;
	public const int THREE_BUTTONS = 3;

	public Text Message;
	/// <summary>
	/// One picture per fairy constant, in the order of the constants.
	/// </summary>
	public List<GameObject> Fairys = new List<GameObject>();
	public GameObject Base;
	public Button ApproveButton;
	public Button SecondApproveButton;
	public Button CancelButton;
	public Button CloseButton;

	public event Action OnHideComplete;
	public event Action OnAppruve;
	public event Action OnSecondApprove;
	public event Action OnCancel;

	private bool answered;

	private void Awake()
	{
		ApproveButton.onClick.AddListener(() => Answer(OnAppruve));
		SecondApproveButton.onClick.AddListener(() => Answer(OnSecondApprove));
		CancelButton.onClick.AddListener(() => Answer(OnCancel));
		CloseButton.onClick.AddListener(() => Answer(OnCancel));
	}

	/// <summary>
	/// Button labels go through Localization, so a key or a ready text both work. needClose adds
	/// the close button and lets a click on the fade close it; noBase hides the plate behind the
	/// text.
	/// </summary>
	public void Show(string message, float yPos, int fairyStatus, string btAprruveName, string btCancelName, string btAppruveTwoName, int buttons, float alpha, bool needClose, bool noBase)
	{
		Message.text = message;
		for (int i = 0; i < Fairys.Count; i++)
		{
			Fairys[i].SetActive(i == fairyStatus);
		}
		SetButton(ApproveButton, btAprruveName, buttons == GREEN_BUTTON || buttons == TWO_BUTTON || buttons == THREE_BUTTONS);
		SetButton(CancelButton, btCancelName, buttons == TWO_BUTTON || buttons == THREE_BUTTONS);
		SetButton(SecondApproveButton, btAppruveTwoName, buttons == THREE_BUTTONS);
		CloseButton.gameObject.SetActive(needClose);
		Base.SetActive(!noBase);
		ExitOnFadeClick = needClose;
		transform.localPosition = new Vector3(0f, yPos, 0f);

		Show(alpha);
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

	private void Answer(Action answer)
	{
		if (answered)
		{
			return;
		}
		answered = true;
		Hide();
		if (answer != null)
		{
			answer();
		}
	}

	protected override void DOHideComplete()
	{
		base.DOHideComplete();
		if (OnHideComplete != null)
		{
			OnHideComplete();
		}
	}
}
