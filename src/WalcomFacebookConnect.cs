using UnityEngine.UI;

/// <summary>
/// Invites a player who is not signed in to connect with Facebook.
/// </summary>
public class WalcomFacebookConnect : PopUp
{
	public Button ConnectButton;
	public Button CloseButton;

	private void Awake()
	{
		ConnectButton.onClick.AddListener(ConnectButtonClick);
		CloseButton.onClick.AddListener(Hide);
	}

	public void ConnectButtonClick()
	{
		Hide();
		GlobalMapMain.Current.ConnectFBClick();
	}
}
