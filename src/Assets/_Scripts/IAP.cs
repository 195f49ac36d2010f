using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System;
using UnityEngine.UI;

[AddComponentMenu("Drifout IAP/Add")]
public class IAP : MonoBehaviour, IStoreListener
{
	public static IAP m_globalInstance = null;

	private IStoreController		m_Controller;
	private IAppleExtensions		m_AppleExtensions;
	private bool					m_PurchaseInProgress;
	private bool 					m_uiMustUpdate = false;
	private CrossPlatformValidator validator;

	public delegate void OnPurchaseCompletion(bool purchaseSucceeded);
	private event OnPurchaseCompletion m_purchaseCompletionEvent;

	public Text m_iapDebugText = null;

	public void Awake()
	{
		// The first instance survives scene loads; later copies destroy their GameObject.
		if (!m_globalInstance ) {
			m_globalInstance = this;
			DontDestroyOnLoad (gameObject);
		}else
		{
			Destroy(gameObject);
		}

		var module = StandardPurchasingModule.Instance();

		// The FakeStore supports: no-ui (always succeeding), basic ui (purchase pass/fail), and 
		// developer ui (initialization, purchase, failure code setting). These correspond to 
		// the FakeStoreUIMode Enum values passed into StandardPurchasingModule.useFakeStoreUIMode.
		module.useFakeStoreUIMode = FakeStoreUIMode.Default;

		var builder = ConfigurationBuilder.Instance (module);

		// Initialize Google Play support with your app's public key. See the manual, Google Play Advanced Topics,
		// for instructions obtaining your app's public key.
		builder.Configure<IGooglePlayConfiguration>().SetPublicKey("GOOGLE_PLAY_PUBLIC_KEY_PLACEHOLDER");

			// The product id is the enum name; InitiatePurchase and GetProductLocalisedText look
			// products up by that same string.
			builder.AddProduct (UnlockDB.InAppPurchaseID.GamePack1.ToString (), ProductType.NonConsumable, new IDs {{UnlockDB.m_iapIdToString[UnlockDB.InAppPurchaseID.GamePack1].m_googlePlay, GooglePlay.Name}});

		if (UnityEngine.Debug.isDebugBuild) {
			// Debug builds only.
			builder.Configure<IAmazonConfiguration> ().WriteSandboxJSON (builder.products);
		}

		// Receipts are checked against the store data and this app's bundle identifier.
		validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

		// UnlockDB is initialised before purchasing starts, since ProcessPurchase writes to it.
		UnlockDB.Init ();

		// Now we're ready to initialize Unity IAP.
		LOG ("Initialising Purchasing Module");
		UnityPurchasing.Initialize (this, builder);
	}

	public void LOG(string s)
	{
		UnityEngine.Debug.Log ("IAP_LOG : " + s);
	}

	// IStoreListener overrides

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Overall Purchasing system, configured with products for this application.
		m_Controller = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
		// Deferred purchases are only logged; no completion event fires for them.
		m_AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

		LOG("Available items...");
		foreach (var item in controller.products.all)
		{
			var line = string.Format("{0} - Type({1}) - Bought({2})", item.definition.id, item.definition.type, item.hasReceipt.ToString());
			var metaData = string.Join(" - ", new[] { item.metadata.localizedTitle, item.metadata.localizedDescription, item.metadata.isoCurrencyCode, item.metadata.localizedPrice.ToString(), item.metadata.localizedPriceString });
			metaData += item.availableToPurchase ? " Available for Purchase" : "Unavailable for Purchase";
			LOG("   " + line + " ... " + metaData);
		}
		// The UI polls this through MustUpdateUI and resets it with ClearUpdateUI.
		m_uiMustUpdate = true;
	}


	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
		var s = "Billing failed to initialize because " + error.ToString();
		LOG(s);
	}


	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		LOG("Purchase OK: " + e.purchasedProduct.definition.id);
		LOG("Receipt received");
		// Cleared first, so a new purchase can start whatever the outcome below.
		m_PurchaseInProgress = false;
		// Receipts are validated only on these platforms; elsewhere nothing is unlocked, no
		// completion event fires, and the purchase is still reported Complete.
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
			bool unlockPack = true;
			try
			{

				IPurchaseReceipt[] results = validator.Validate(e.purchasedProduct.receipt);
				LOG("Receipt is valid. Contents:");

				foreach (IPurchaseReceipt productReceipt in results) {
					LOG(productReceipt.productID);
					LOG(productReceipt.purchaseDate.ToString());
					LOG(productReceipt.transactionID);

					GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
					if (null != google) {
						var messageString = "GooglePlayReceipt : iap "+google.productID + " for "+google.packageName + " "+google.purchaseState.ToString()+" on "+google.purchaseDate.ToString()+" id="+google.transactionID;
						LOG(messageString);
						// A canceled or refunded Google receipt anywhere in the results blocks the
						// unlock.
						if (google.purchaseState == GooglePurchaseState.Canceled || google.purchaseState == GooglePurchaseState.Refunded) {
							unlockPack = false;
						}
					}

					AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
					if (null != apple) {
						LOG(apple.originalTransactionIdentifier);
						LOG(apple.cancellationDate.ToString());
						LOG(apple.quantity.ToString());
					}
				}

				if (unlockPack) {
					UnlockDB.AddPurchase (e.purchasedProduct.definition.id);
					m_uiMustUpdate = true;
					if (m_purchaseCompletionEvent != null) {
						m_purchaseCompletionEvent.Invoke (true);
					}
				}else{
					// Lock the pack they paid for!!
					UnlockDB.RemovePurchase (e.purchasedProduct.definition.id);
					m_uiMustUpdate = true;


					if (m_purchaseCompletionEvent != null) {
						m_purchaseCompletionEvent.Invoke (false);
					}
				}

			} catch (IAPSecurityException) {
				// Validation threw: nothing is unlocked and listeners are told of failure.
				LOG("Invalid receipt, not unlocking content");
				m_uiMustUpdate = true;
				if (m_purchaseCompletionEvent != null) {
					m_purchaseCompletionEvent.Invoke (false);
				}
			}
		}
		// Return a flag indicating wither this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		return PurchaseProcessingResult.Complete;
	}

	public bool MustUpdateUI()
	{
		return m_uiMustUpdate;
	}

	public void ClearUpdateUI()
	{
		m_uiMustUpdate = false;
	}

	public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
	{
		LOG("Purchase failed: "+item.definition.id);
		LOG(r.ToString());
		m_PurchaseInProgress = false;
		if (m_purchaseCompletionEvent != null) {
			m_purchaseCompletionEvent.Invoke (false);
		}
	}

	private void OnTransactionsRestored(bool success)
	{
		LOG("Transactions restored.");
	}

	private void OnDeferred(Product item)
	{
		LOG("Purchase deferred: " + item.definition.id);
	}

	//----------------

	public bool ShowRestoreButton()
	{
		// Restore is offered only on Apple platforms, where RestoreTransactions goes through the
		// Apple extension.
		if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ignored while a purchase is pending. The delegate is subscribed only once the product is
	/// found, and it stays on the event until UnSubscribe removes it.
	/// </summary>
	public void InitiatePurchase(UnlockDB.InAppPurchaseID id, OnPurchaseCompletion completionDelegate )
	{
		// Prevent double purchasing.
		if (m_PurchaseInProgress == true)
		{
			return;
		}

			var item = id.ToString();

			foreach(var product in m_Controller.products.all) {
				if (product.definition.id == item) {
					m_Controller.InitiatePurchase(product);
					m_PurchaseInProgress = true;
					m_purchaseCompletionEvent += completionDelegate;
					return;
				}
			}
			LOG("Unable to find item to purchase");
	}

	public void UnSubscribe(OnPurchaseCompletion d)
	{
		m_purchaseCompletionEvent -= d;
	}

	public void RestoreTransactions()
	{
		m_AppleExtensions.RestoreTransactions(OnTransactionsRestored);
	}

	public Product GetProduct(int i)
	{
		// i indexes the store's product list; an out-of-range index throws.
		return m_Controller.products.all [i];
	}

	public string GetProductLocalisedText(UnlockDB.InAppPurchaseID id)
	{
		Product product = m_Controller.products.WithID (id.ToString ());
		if (product != null) {
			// Argument {2} is the price string, so the title and price share the first line and
			// the description follows.
			string str = string.Format ("{0} : {2}\n{1}", product.metadata.localizedTitle, product.metadata.localizedDescription, product.metadata.localizedPriceString, product.metadata.isoCurrencyCode);
			return str;
		}
		// null when the store does not know the product; the dialog then hides Buy.
		return null;
	}

}
