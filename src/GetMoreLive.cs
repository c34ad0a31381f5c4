using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The friends' lives window: in the message-box state it shows how many lives and life requests
/// from friends wait in the inbox.
/// </summary>
public class GetMoreLive : ManagedWindow<INoModel>
{
	public GameObject MessagePanel;
	public Text MessagesCount;
	public Button CloseButton;

	private void Awake()
	{
		CloseButton.onClick.AddListener(() => Manager.HideWindow(Me));
	}

	/// <summary>
	/// prms[0] is the PanelStait to open in.
	/// </summary>
	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		MessagePanel.SetActive((PanelStait)prms[0] == PanelStait.messagebox);
		int count = GameGlobals.Instance.Inbox.GetEntries(new HashSet<Inbox.Type>() { Inbox.Type.LIFE, Inbox.Type.ASK_LIFE }).Count();
		MessagesCount.text = count.ToString();
	}
}
