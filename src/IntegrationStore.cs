/*
 * Runs in-app purchases through Unity IAP and has the game server validate each receipt before
 * currency is granted. Initialize registers the database's Currency and SpecialOffer products and
 * starts UnityPurchasing, whose OnInitialized callback stores the static controller and extensions
 * that Initialized checks. ProcessPurchase stashes each receipt in ProductStash and calls
 * ServerConfirmPurchase, which sends it for validation and polls purchaseServerStatus through
 * WaitForPurchaseCheck until approval, rejection or timeout. Hiding the wait popup then triggers
 * DoAfterPurchaseProcessing to show the reward or an error, and ConfirmPurchases replays receipts
 * still left in the stash.
 */
using System;
using System.Collections.Generic;
using Farfalla;
using SeltaNix;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.UI;

public class IntegrationStore : IStoreListener
{
	/// <summary>
	/// Static, so every IntegrationStore instance shares one initialized store; it is assigned only
	/// in OnInitialized.
	/// </summary>
	private static IStoreController controller;

	private static IExtensionProvider extensionProvider;

	/// <summary>
	/// Set by ShowWait; its hide-complete event is the hook that later steps (outcome popups,
	/// button events) subscribe to.
	/// </summary>
	public NotificationPopUpNew waitPopUp;

	/// <summary>
	/// Last reward popup from ShowPremiumCurrencyReward; ConfirmPurchases waits for it to close
	/// before replaying the next stashed receipt.
	/// </summary>
	private RewardsPopUp rewardPopUp;

	private List<InAppProduct> products = new List<InAppProduct>();

	private List<Product> pendingPurchases = new List<Product>();

	/// <summary>
	/// Written by the server callbacks and the timeout branch, polled by WaitForPurchaseCheck, and
	/// reset to Unknown by ServerConfirmPurchase and DoAfterPurchaseProcessing.
	/// </summary>
	private PurchaseServerStatus purchaseServerStatus;

	/// <summary>
	/// Store transaction ID from the latest ProcessPurchase, attached to every analytics purchase
	/// event.
	/// </summary>
	private string currentTransactionID = string.Empty;

	/// <summary>
	/// True from InitiatePurchase until ProcessPurchase runs; PurchaseProcessing keeps polling only
	/// while it is set.
	/// </summary>
	public bool storePurchaseProcessing;

	/// <summary>
	/// Amount credited on approval, used by DoAfterPurchaseProcessing for the reward text; reset to
	/// 0 for each validation.
	/// </summary>
	private int rewardValue;

	/// <summary>
	/// Set by ServerConfirmPurchase and cleared when an approval is credited, so each approval is
	/// credited once.
	/// </summary>
	private bool serverResponded;

	/// <summary>
	/// True only after OnInitialized has stored both the controller and the extension provider.
	/// </summary>
	public bool Initialized
	{
		get
		{
			if (IntegrationStore.controller == null)
			{
				return false;
			}
			return IntegrationStore.extensionProvider != null;
		}
	}

	public IntegrationStore()
	{
	}

	/// <summary>
	/// Starts a store purchase for a Unity IAP product ID. If the store isn't ready it calls
	/// Initialize and re-enters with retry+1, so calls with retry 0, 1 and 2 try again and retry 3
	/// returns without buying; readiness itself arrives later through OnInitialized.
	/// </summary>
	public void BuyProductID(string productId, int retry = 0)
	{
		if (!this.Initialized)
		{
			if (retry < 3)
			{
				this.Initialize();
				this.BuyProductID(productId, retry + 1);
				Debug.Log("BuyProductID: FAIL. Retrying initialize");
			}
			return;
		}
		// Connects early so the server is reachable when the receipt later needs validation.
		if (!Integration.Instance.Client.IsConnected)
		{
			Integration.Instance.Client.Connect();
		}
		Product product = IntegrationStore.controller.products.WithID(productId);
		// Unknown IDs and products the store marks unavailable end here with a localized error
		// popup instead of a purchase.
		if (product == null || !product.availableToPurchase)
		{
			this.HideWait();
			UIManager.WindowScriptPair<ErrorPopUp> windowScriptPair = UIManager.Instance.CreatePopupAndShow<ErrorPopUp, INoModel>(null, new object[0]);
			windowScriptPair.winScript.ErrorTitle.text = Localization.GetLocalizedString("key_purchasefailedtitle");
			windowScriptPair.winScript.ErrorDescription.text = Localization.GetLocalizedString("key_productnotfound");
			Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			UIManager.Instance.ShowWindow(windowScriptPair.winID, new object[0]);
			return;
		}
		Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
		// Set before InitiatePurchase so PurchaseProcessing sees a purchase in flight;
		// serverResponded stays false until ServerConfirmPurchase sets it.
		this.storePurchaseProcessing = true;
		this.serverResponded = false;
		IntegrationStore.controller.InitiatePurchase(product);
	}

	/// <summary>
	/// Both events are raised, in this order, when a wait popup created by ShowWait finishes
	/// hiding.
	/// </summary>
	public event Action ButtonInteractivity;

	public event Action ButtonsInteractive;

	/// <summary>
	/// Replays the newest receipt left in ProductStash through server validation, then chains to
	/// the next one after the wait popup and any reward popup close. counter caps a chain at three
	/// validations (counter 0, 1, 2); it needs a connected client and returns at once when GetLast
	/// reports -1 for an empty stash.
	/// </summary>
	public void ConfirmPurchases(int counter = 0)
	{
		if (counter >= 3)
		{
			return;
		}
		if (!Integration.Instance.Client.IsConnected)
		{
			return;
		}
		string id = string.Empty;
		string receipt = string.Empty;
		int index = ProductStash.GetLast(out id, out receipt);
		if (index == -1)
		{
			return;
		}
		// ShowWait must come first because ServerConfirmPurchase subscribes to the new wait
		// popup's hide event.
		this.ShowWait();
		this.ServerConfirmPurchase(id, receipt, index);
		if (this.waitPopUp == null)
		{
			return;
		}
		// Runs 0.2 s after the wait popup hides, after DoAfterPurchaseProcessing (subscribed
		// earlier) has run; if rewardPopUp is set the next replay waits for it to close too, and
		// either way it continues only while the stash still has an entry.
		this.waitPopUp.OnHideCompleteEvent += new Action(() => TimeBomb.Create(null, 0.2f, "confirm_purchase").OnComplete += (GameObject a) => {
			if (this.rewardPopUp == null)
			{
				if (ProductStash.GetLast(out id, out receipt) != -1)
				{
					this.ConfirmPurchases(counter + 1);
				}
			}
			else
			{
				this.rewardPopUp.OnHideCompleteEvent += new Action(() => {
					if (ProductStash.GetLast(out id, out receipt) != -1)
					{
						this.ConfirmPurchases(counter + 1);
					}
				});
			}
		});
	}

	/// <summary>
	/// Runs when the wait popup hides after a validation and turns the final status into UI: the
	/// reward popup for Approved, an error popup for DoesNotAllow or Timeout, nothing for Unknown.
	/// </summary>
	private void DoAfterPurchaseProcessing()
	{
		if (this.purchaseServerStatus == PurchaseServerStatus.Approved)
		{
			this.ShowPremiumCurrencyReward(this.rewardValue);
		}
		else if (this.purchaseServerStatus == PurchaseServerStatus.DoesNotAllow)
		{
			this.NotificationDisplay(Localization.GetLocalizedString("key_purchasefailedtitle"), Localization.GetLocalizedString("key_purchaseserverreject"));
		}
		else if (this.purchaseServerStatus == PurchaseServerStatus.Timeout)
		{
			this.NotificationDisplay(Localization.GetLocalizedString("key_purchasefailedtitle"), Localization.GetLocalizedString("key_purchaseservernotrespond"));
		}
		// Reset so a later hide of a wait popup doesn't show this outcome again.
		this.purchaseServerStatus = PurchaseServerStatus.Unknown;
	}

	public void HideWait()
	{
		if (this.waitPopUp != null)
		{
			this.waitPopUp.Hide();
		}
	}

	/// <summary>
	/// No-op once initialized. Otherwise it refreshes the Currency purchase data, then in that
	/// callback the SpecialOffer data, and only in the innermost callback registers every product
	/// of both categories and calls UnityPurchasing.Initialize, so the catalogue is complete before
	/// the store starts.
	/// </summary>
	public void Initialize()
	{
		if (this.Initialized)
		{
			return;
		}
		ProductStash.Initialize();
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance(), new IPurchasingModule[0]);
		Action act = () => {
			foreach (InAppProduct current in Integration.Instance.DB.GetPurchaseData("Currency", 0))
			{
				Debug.Log(string.Concat("IntegrationStore Initialize: Product name: ", current.UnityIAPID, " ", current.Category));
				IDs ids = new IDs();
				// Only the Apple and Google store IDs are mapped; the Unity IAP ID is the key used
				// everywhere else in this class.
				ids.Add(current.AppleStoreID, new string[] { "AppleAppStore" });
				ids.Add(current.GoogleStoreID, new string[] { "GooglePlay" });
				builder.AddProduct(current.UnityIAPID, current.Type, ids);
			}
			foreach (InAppProduct offer in Integration.Instance.DB.GetPurchaseData("SpecialOffer", 0))
			{
				Debug.Log(string.Concat("IntegrationStore Initialize: Product name: ", offer.UnityIAPID, " ", offer.Category));
				IDs ids = new IDs();
				ids.Add(offer.AppleStoreID, new string[] { "AppleAppStore" });
				ids.Add(offer.GoogleStoreID, new string[] { "GooglePlay" });
				builder.AddProduct(offer.UnityIAPID, offer.Type, ids);
			}
			// The result comes back asynchronously through OnInitialized or OnInitializeFailed on
			// this listener.
			UnityPurchasing.Initialize(this, builder);
		};
		Action action = () => Integration.Instance.DB.UpdatePurchaseData("SpecialOffer", act);
		Integration.Instance.DB.UpdatePurchaseData("Currency", action);
	}

	private void NotificationDisplay(string title, string desc)
	{
		UIManager.WindowScriptPair<ErrorPopUp> windowScriptPair = UIManager.Instance.CreatePopupAndShow<ErrorPopUp, INoModel>(null, new object[0]);
		windowScriptPair.winScript.ErrorTitle.text = title;
		windowScriptPair.winScript.ErrorDescription.text = desc;
		UIManager.Instance.ShowWindow(windowScriptPair.winID, new object[0]);
	}

	/// <summary>
	/// Unity IAP success callback; afterwards Initialized is true for every instance because both
	/// fields are static.
	/// </summary>
	public void OnInitialized(IStoreController controllerIn, IExtensionProvider extensionsIn)
	{
		Debug.Log("OnInitialized: PASS");
		IntegrationStore.controller = controllerIn;
		IntegrationStore.extensionProvider = extensionsIn;
	}

	/// <summary>
	/// Unity IAP failure callback; shows a localized description-only error popup and leaves the
	/// store uninitialized, so a later BuyProductID calls Initialize again.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		UIManager.WindowScriptPair<ErrorPopUp> windowScriptPair = UIManager.Instance.CreatePopupAndShow<ErrorPopUp, INoModel>(null, new object[0]);
		windowScriptPair.winScript.ErrorDescription.text = Localization.GetLocalizedString("key_storenotinitialized");
		Debug.Log(string.Concat("OnInitializeFailed InitializationFailureReason:", error));
		UIManager.Instance.ShowWindow(windowScriptPair.winID, new object[0]);
	}

	/// <summary>
	/// Unity IAP callback for a failed purchase. Looks the product up by Unity IAP ID in Currency,
	/// then SpecialOffer, to log its value and cost to analytics.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		InAppProduct inAppProduct = Integration.Instance.DB.GetPurchaseData("Currency", 0).Find((InAppProduct x) => x.UnityIAPID == product.definition.id);
		if (inAppProduct == null)
		{
			inAppProduct = Integration.Instance.DB.GetPurchaseData("SpecialOffer", 0).Find((InAppProduct x) => x.UnityIAPID == product.definition.id);
		}
		AnalyticsController.Instance.EventPurchase(product.definition.id, inAppProduct.Value, inAppProduct.Cost, AnalyticsPurchaseResult.Fail, this.currentTransactionID);
		// The error popup is queued on the wait popup's hide event before HideWait, so it appears
		// after the wait popup closes; with no wait popup only the log is written.
		if (this.waitPopUp != null)
		{
			this.waitPopUp.OnHideCompleteEvent += new Action(() => this.NotificationDisplay(Localization.GetLocalizedString("key_purchasefailedtitle"), Localization.GetLocalizedString("key_purchasefailedstore")));
		}
		this.HideWait();
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}

	/// <summary>
	/// Unity IAP callback for a successful store purchase. The receipt goes into ProductStash
	/// before validation starts, so if the server check times out the entry stays for
	/// ConfirmPurchases to replay.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		PurchaseProcessingResult purchaseProcessingResult;
		try
		{
			this.storePurchaseProcessing = false;
			int index = ProductStash.Add(args.purchasedProduct.definition.id, args.purchasedProduct.receipt);
			this.currentTransactionID = args.purchasedProduct.transactionID;
			this.ServerConfirmPurchase(args.purchasedProduct.definition.id, args.purchasedProduct.receipt, index);
			// Complete is returned on success and on exception alike, so Unity IAP treats the
			// transaction as finished; from then on only a stashed receipt can be validated again.
			purchaseProcessingResult = PurchaseProcessingResult.Complete;
		}
		catch (Exception exception)
		{
			Debug.Log(string.Concat("Error occured on ProcessPurchase() method execution: ", exception.Message));
			purchaseProcessingResult = PurchaseProcessingResult.Complete;
		}
		return purchaseProcessingResult;
	}

	/// <summary>
	/// Polls about once a second while a store purchase is in flight, subtracting the real elapsed
	/// time from timeLeft. Once timeLeft drops below zero it hides the wait popup and restores
	/// transactions. Example: from 2.5 it ticks to about 1.5, 0.5 and -0.5 and gives up on that
	/// last tick; it stops quietly once ProcessPurchase clears storePurchaseProcessing.
	/// </summary>
	public void PurchaseProcessing(float timeLeft)
	{
		if (!this.storePurchaseProcessing)
		{
			return;
		}
		float startTime = Time.time;
		if (timeLeft < 0f)
		{
			this.HideWait();
			this.RestoreTransactions();
			return;
		}
		TimeBomb.Create(null, 1f, "purchaseProcessing").OnComplete += (GameObject a) => this.PurchaseProcessing(timeLeft - (Time.time - startTime));
	}

	/// <summary>
	/// Asks the Apple extension to refresh the app receipt; both outcomes are only logged.
	/// extensionProvider must already be set by OnInitialized.
	/// </summary>
	public void RefreshAppReceipt()
	{
		IAppleExtensions extension = IntegrationStore.extensionProvider.GetExtension<IAppleExtensions>();
		extension.RefreshAppReceipt((string receipt) => Debug.Log("InegrationStore: Application receipt is fetched from Store"), () => Debug.Log("InegrationStore: Application receipt fetch fail!"));
	}

	/// <summary>
	/// Restore runs only on iPhone and macOS players through the Apple extension; other platforms
	/// just log.
	/// </summary>
	public void RestoreTransactions()
	{
		if (!this.Initialized)
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
			IntegrationStore.extensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((bool result) => Debug.Log(string.Concat("RestorePurchases continuing: ", result, ". If no further messages, no purchases available to restore.")));
			return;
		}
		Debug.Log(string.Concat("RestorePurchases FAIL. Not supported on this platform. Current = ", Application.platform));
	}

	/// <summary>
	/// Client callbacks that only record the verdict; WaitForPurchaseCheck picks it up on its next
	/// poll.
	/// </summary>
	private void OnServerBuySuccess()
	{
		this.purchaseServerStatus = PurchaseServerStatus.Approved;
	}

	private void OnServerPurchaseCheckFail()
	{
		this.purchaseServerStatus = PurchaseServerStatus.DoesNotAllow;
	}

	/// <summary>
	/// Starts server-side validation of the receipt stashed at index. Status is reset to Unknown
	/// before ValidatePurchase so an older verdict isn't read, and DoAfterPurchaseProcessing is
	/// hooked to the wait popup's hide so it runs once WaitForPurchaseCheck hides it; waitPopUp
	/// must already exist here.
	/// </summary>
	private void ServerConfirmPurchase(string id, string receipt, int index)
	{
		Debug.Log(string.Concat("IntegrationStore ServerConfirmPurchase: Purchase Successfull for item ", id, "! We will check receipt on server now!"));
		this.purchaseServerStatus = PurchaseServerStatus.Unknown;
		Integration.Instance.Client.OnBuySuccess += new Action(this.OnServerBuySuccess);
		Integration.Instance.Client.OnBuyFail += new Action(this.OnServerPurchaseCheckFail);
		Integration.Instance.Client.ValidatePurchase(receipt);
		this.rewardValue = 0;
		// WaitForPurchaseCheck credits an approval only while this is true.
		this.serverResponded = true;
		this.waitPopUp.OnHideCompleteEvent += new Action(() => this.DoAfterPurchaseProcessing());
		// The time budget for polling is the client wait limit from SeltaNixConfig.
		this.WaitForPurchaseCheck(SeltaNixConfig.MAXClientWait, id, index);
	}

	/// <summary>
	/// Shows the localized reward text with the premium currency sprite; with a currency button
	/// present the sprite flies to it, and the button's animation, switched off when the amount was
	/// credited, is switched back on after the popup hides.
	/// </summary>
	private void ShowPremiumCurrencyReward(int gemCount)
	{
		Sprite sprite = Resources.Load<Image>("rewards/PremiumCurrency").sprite;
		string str = string.Format(Localization.GetLocalizedString("key_yougetjems"), gemCount);
		if (SingletonBehaviour<GameGlobals>.Instance.CurrencyButton != null)
		{
			UIManager.WindowScriptPair<RewardsPopUp> windowScriptPair = RewardsPopUp.ShowSpriteAndFlyTo(sprite, str, SingletonBehaviour<GameGlobals>.Instance.CurrencyButton.transform.position);
			this.rewardPopUp = windowScriptPair.winScript;
			windowScriptPair.winScript.OnHideCompleteEvent += new Action(() => SingletonBehaviour<GameGlobals>.Instance.CurrencyButton.IsAnimated = true);
		}
		else
		{
			UIManager.WindowScriptPair<RewardsPopUp> windowScriptPair1 = RewardsPopUp.ShowSprite(sprite, str);
			this.rewardPopUp = windowScriptPair1.winScript;
		}
	}

	/// <summary>
	/// Replaces waitPopUp with a new localized wait popup; when it finishes hiding, both button
	/// events are raised.
	/// </summary>
	public void ShowWait()
	{
		this.waitPopUp = NotificationPopUpNew.Show(Localization.GetLocalizedString("key_purchasewait"), 0f, 0, Localization.GetLocalizedString("key_button_ok"), Localization.GetLocalizedString("key_button_cancel"), string.Empty, 0, 0.5f, null, null, null, false);
		this.waitPopUp.OnHideCompleteEvent += new Action(() => {
			this.ButtonInteractivity();
			this.ButtonsInteractive();
		});
	}

	/// <summary>
	/// Polls every 0.3 s until a verdict arrives or timeLeft runs out, subtracting the real time
	/// since this call. On approval it credits Value, removes the stash entry and hides the wait
	/// popup; on rejection it removes the entry without crediting; on timeout it sets Timeout and
	/// keeps the entry for ConfirmPurchases. Example: from 0.7 it polls at about 0.4 and 0.1, then
	/// times out at about -0.2.
	/// </summary>
	public void WaitForPurchaseCheck(float timeLeft, string id, int index)
	{
		float startTime = Time.time;
		InAppProduct inAppProduct = Integration.Instance.DB.GetPurchaseData("Currency", 0).Find((InAppProduct x) => x.UnityIAPID == id);
		if (inAppProduct == null)
		{
			inAppProduct = Integration.Instance.DB.GetPurchaseData("SpecialOffer", 0).Find((InAppProduct x) => x.UnityIAPID == id);
		}
		if (this.purchaseServerStatus == PurchaseServerStatus.Approved && this.serverResponded)
		{
			// Cleared so this approval is credited once; ServerConfirmPurchase sets it again for
			// the next receipt.
			this.serverResponded = false;
			Debug.Log("ItegrationStore WaitForPurchaseCheck: Server approved!");
			AnalyticsController.Instance.EventPurchase(id, inAppProduct.Value, inAppProduct.Cost, AnalyticsPurchaseResult.Success, this.currentTransactionID);
			SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Analytics.SetAddOperationReason(CurrencyAddReason.Purchase);
			SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Analytics.SetAddOperationReason(CurrencyAddReason.Purchase);
			if (SingletonBehaviour<GameGlobals>.Instance.CurrencyButton != null)
			{
				// Animation is paused while the amount is added; ShowPremiumCurrencyReward turns
				// it back on when its popup hides.
				SingletonBehaviour<GameGlobals>.Instance.CurrencyButton.IsAnimated = false;
			}
			SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Add(inAppProduct.Value, false);
			ProductStash.Remove(index);
			// Read by DoAfterPurchaseProcessing, which the HideWait below triggers through the
			// wait popup's hide event.
			this.rewardValue = inAppProduct.Value;
			this.HideWait();
			return;
		}
		if (this.purchaseServerStatus == PurchaseServerStatus.DoesNotAllow)
		{
			Debug.Log("ItegrationStore WaitForPurchaseCheck: Server does not allow!");
			AnalyticsController.Instance.EventPurchase(id, inAppProduct.Value, inAppProduct.Cost, AnalyticsPurchaseResult.ServerDoesNotAllow, this.currentTransactionID);
			ProductStash.Remove(index);
			this.HideWait();
			return;
		}
		if (timeLeft <= 0f)
		{
			// Timeout leaves the stash entry in place, unlike the two verdict branches.
			this.purchaseServerStatus = PurchaseServerStatus.Timeout;
			AnalyticsController.Instance.EventPurchase(id, inAppProduct.Value, inAppProduct.Cost, AnalyticsPurchaseResult.ServerTimeout, this.currentTransactionID);
			Debug.Log("ItegrationStore WaitForPurchaseCheck: Failed waiting for server!");
			this.HideWait();
			return;
		}
		TimeBomb.Create(null, 0.3f, "serverApprove").OnComplete += (GameObject a) => this.WaitForPurchaseCheck(timeLeft - (Time.time - startTime), id, index);
	}
}
