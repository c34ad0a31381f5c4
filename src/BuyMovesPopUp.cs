using System.Linq;
using UnityEngine.UI;

/// <summary>
/// Offered when a move-limited level runs out of moves: the "AdditionalMoves" product of the
/// purchase data gives its Value in moves for its Cost in gems. Without enough gems the bank opens
/// for the cost.
/// </summary>
public class BuyMovesPopUp : ManagedWindow<INoModel>
{
	public Text Message;
	public Text MovesText;
	public Text PriceText;
	public Button BuyButton;
	public Button CloseButton;

	private InAppProduct offer;

	private void Awake()
	{
		BuyButton.onClick.AddListener(BuyButtonClick);
		CloseButton.onClick.AddListener(() => Manager.HideWindow(Me));
	}

	/// <summary>
	/// prms[0] is the message.
	/// </summary>
	public override void OnPreShow(params object[] prms)
	{
		base.OnPreShow(prms);
		Message.text = (string)prms[0];
		offer = Integration.Instance.DB.GetPurchaseData("AdditionalMoves", 0).FirstOrDefault();
		BuyButton.gameObject.SetActive(offer != null);
		if (offer != null)
		{
			MovesText.text = "+" + offer.Value;
			PriceText.text = offer.Cost.ToString();
		}
	}

	public void BuyButtonClick()
	{
		if (!GameGlobals.Instance.CurrencyCount.Sub(offer.Cost))
		{
			GameGlobals.Instance.BankWindow(true, offer.Cost);
			return;
		}
		GameGlobals.Instance.CurrentLevel.MovesCount += offer.Value;
		Manager.HideWindow(Me);
	}
}
