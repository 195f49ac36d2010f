/*
 * Drives a modal purchase dialog for the game pack through the shared IAP object. Enable stores
 * its Params, shows one message chosen by the mode, and shows the buttons that apply. Buy starts
 * the purchase, subscribes OnPurchaseCompletion and starts a ten-second countdown. Either the
 * completion callback or the end of the countdown unsubscribes, replaces the wait message with a
 * result, and leaves only OK to close.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPDialogController : MonoBehaviour
{
	/// <summary>
	/// This array is indexed by DisplayText cast to int, so its entries must follow the enum's
	/// order; SomethingWentWrong needs index 7.
	/// </summary>
	public Text[] m_displayText;
	public Text m_purchaseInfo;
	public Text m_debugText;
	public Button m_restoreButton;
	public Button m_buyButton;
	public Button m_cancelButton;
	public Button m_okButton;

	private Params m_params;
	/// <summary>
	/// Seconds left before the purchase wait is abandoned; zero or less means no wait is running.
	/// </summary>
	private float m_timeout = 0;

	public class Params
	{
		public DisplayText m_mode;
		public IAP m_iap;
		public AudioSource m_audioSource;
		public AudioClip m_buttonSelect;
		public AudioClip m_buttonNext;
		public AudioClip m_buttonBack;
		public AudioClip m_buttonError;
	}

	public enum DisplayText
	{
		Available,
		Locked,
		UnPurchased,
		LockedAndUnPurchased,
		PleaseWait,
		PurchaseSuccess,
		PurchaseFailed,
		SomethingWentWrong
	}

	void Start ()
	{
		
	}
	
	void Update ()
	{
		if (m_timeout > 0) {
			m_timeout -= Time.deltaTime;
			// Unsubscribing here means a result that arrives after the timeout no longer changes
			// the dialog.
			if (m_timeout <= 0) {
				DisableTextItems ();
				DisableButtons ();
				m_params.m_iap.UnSubscribe (OnPurchaseCompletion);
				m_displayText [(int)DisplayText.SomethingWentWrong].gameObject.SetActive (true);
				m_okButton.gameObject.SetActive (true);
			}
		}
	}

	public void Enable(Params p)
	{
		m_params = p;
		gameObject.SetActive (true);
		DisableTextItems ();
		DisableButtons ();
		m_displayText [(int)m_params.m_mode].gameObject.SetActive (true);
		m_restoreButton.gameObject.SetActive(m_params.m_iap.ShowRestoreButton());
		m_cancelButton.gameObject.SetActive (true);
		m_params.m_iap.m_iapDebugText = m_debugText;

		m_purchaseInfo.gameObject.SetActive (true);
		string t = m_params.m_iap.GetProductLocalisedText (UnlockDB.InAppPurchaseID.GamePack1);
		// A null text means no product was found for the pack, so Buy stays hidden.
		if (t != null) {
			m_purchaseInfo.text = t;
			m_buyButton.gameObject.SetActive (true);
		}else{
			m_buyButton.gameObject.SetActive (false);
		}
	}

	private void DisableTextItems()
	{
		foreach (Text t in m_displayText) {
			t.gameObject.SetActive (false);
		}
	}

	private void DisableButtons()
	{
		m_restoreButton.gameObject.SetActive (false);
		m_buyButton.gameObject.SetActive (false);
		m_cancelButton.gameObject.SetActive (false);
		m_okButton.gameObject.SetActive (false);
	}
	public void Disable()
	{
		gameObject.SetActive (false);
	}

	public void OnButton_Cancel()
	{
		m_params.m_audioSource.PlayOneShot (m_params.m_buttonBack);
		Debug.Log ("IAP Dialog Cancelled");
		gameObject.SetActive (false);
	}
	public void OnButton_Ok()
	{
		m_params.m_audioSource.PlayOneShot (m_params.m_buttonBack);
		Debug.Log ("IAP Dialog Cancelled");
		gameObject.SetActive (false);
	}

	public void OnButton_Buy()
	{
		m_params.m_audioSource.PlayOneShot (m_params.m_buttonSelect);
		// IAP ignores this request without subscribing if a purchase is already running or the
		// product is not found; the countdown then ends with the error message.
		m_params.m_iap.InitiatePurchase (UnlockDB.InAppPurchaseID.GamePack1, OnPurchaseCompletion);
		DisableTextItems ();
		DisableButtons ();
		m_displayText [(int)DisplayText.PleaseWait].gameObject.SetActive (true);
		m_purchaseInfo.gameObject.SetActive (false);
		m_timeout = 10;
	}

	public void OnPurchaseCompletion(bool success)
	{
		DisableTextItems ();
		DisableButtons ();
		m_params.m_iap.UnSubscribe (OnPurchaseCompletion);
		if (success) {
			m_displayText [(int)DisplayText.PurchaseSuccess].gameObject.SetActive (true);
		} else {
			m_displayText [(int)DisplayText.PurchaseFailed].gameObject.SetActive (true);
		}
		m_okButton.gameObject.SetActive (true);
		// Setting this to zero stops Update's countdown, so it cannot replace this result with the
		// error message.
		m_timeout = 0;
	}

	public void OnButton_Restore()
	{
		m_params.m_audioSource.PlayOneShot (m_params.m_buttonSelect);
		Debug.Log ("IAP Dialog Restore");
	}
}
