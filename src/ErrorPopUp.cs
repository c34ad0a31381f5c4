using System;
using UnityEngine.UI;

/// <summary>
/// A store error. It is created hidden: the caller writes the texts and then shows it through
/// UIManager.ShowWindow.
/// </summary>
public class ErrorPopUp : ManagedWindow<INoModel>, IDeferredShow
{
	public Text ErrorTitle;
	public Text ErrorDescription;
	public Button CloseButton;

	private void Awake()
	{
		CloseButton.onClick.AddListener(() => Manager.HideWindow(Me));
	}

	public override Type GetTransitionType()
	{
		return typeof(TransitionNotificationVertical);
	}
}
