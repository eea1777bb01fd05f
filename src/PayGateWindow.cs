using UnityEngine;
using Accounting;
using static Accounting.Ledger;

/// <summary>
/// Pay Gate Window, displays the pay gate option and handles purchases with the related currency.
/// </summary>
public class PayGateWindow : MonoBehaviour
{
	/// <summary>
	/// Tween Group for when an option is selected.
	/// </summary>
	private static readonly int TG_SELECT_OPTION = 1;

	/// <summary>
	/// Tween Group for when an option is unselected.
	/// </summary>
	private static readonly int TG_UNSELECT_OPTION = 2;

	#region Public Variables
	/// <summary>
	/// Title label of the Pay Gate Window.
	/// </summary>
	public UILabel m_payGateTitleLabel;

	/// <summary>
	/// Title label for the Pay Gate Options.
	/// </summary>
	public UILabel m_payGateOptionsLabel;

	/// <summary>
	/// Label for the Basic Currency option.
	/// </summary>
	public UILabel m_basicCurrencyLabel;

	/// <summary>
	/// Label for the Premium Currency option.
	/// </summary>
	public UILabel m_premiumCurrencyLabel;

	/// <summary>
	/// Label for an option for Free Gems.
	/// </summary>
	public UILabel m_freeGemsLabel;

	/// <summary>
	/// Label for the Free Gems Icon button.
	/// </summary>
	public UILabel m_freeGemsIconLabel;

	/// <summary>
	/// The automatic unlock label.
	/// </summary>
	public UILabel m_automaticUnlockLabel;

	/// <summary>
	/// The automatic unlock time label.
	/// </summary>
	public UILabel m_automaticUnlockTimeLabel;

	/// <summary>
	/// Root for the Basic Currency Purhcase button.
	/// </summary>
	public GameObject m_basicCurrencyRoot;

	/// <summary>
	/// Root for the Premium Currency Purhcase button.
	/// </summary>
	public GameObject m_premiumCurrencyRoot;

	/// <summary>
	/// Pay Gate title.
	/// </summary>
	public LocalizationText m_unlockPayGateTitle;

	/// <summary>
	/// Select gate options text.
	/// </summary>
	public LocalizationText m_selectPayGateOptionText;

	/// <summary>
	/// Purchase Box confirmation title string.
	/// </summary>
	public LocalizationText m_purchaseBoxConfirmationTitle;

	/// <summary>
	/// Purhcase Box confirmation body string.
	/// </summary>
	public LocalizationText m_purchaseBoxConfirmationBody;

	/// <summary>
	/// Free gems text.
	/// </summary>
	public LocalizationText m_freeGemsText;

	/// <summary>
	/// Free gems icon text.
	/// </summary>
	public LocalizationText m_freeGemsIconText;

	/// <summary>
	/// Automatic unlock text.
	/// </summary>
	public LocalizationText m_automaticUnlockText;

	/// <summary>
	/// Reward Preview icon.
	/// </summary>
	public NGUITexture m_purhcasePayGateIcon;
	#endregion

	#region Private Variables
	/// <summary>
	/// The pay gate data instance.
	/// </summary>
	private PayGateDataInstance m_payGateDataInstance;

	/// <summary>
	/// The zone data.
	/// </summary>
	private GlobalMapManager.ZoneData m_zoneData;

	/// <summary>
	/// The automatic unlock timer.
	/// </summary>
	private PersistentUseTimer m_autoUnlockTimer;

	/// <summary>
	/// The purchased callback.
	/// </summary>
	private EventDelegate.Callback m_purchasedCallback;

	/// <summary>
	/// Set while a selection tween is playing, blocking a second option from being chosen until the
	/// confirmation opens.
	/// </summary>
	private bool m_selectedOption;
	#endregion

	#region Instance
	/// <summary>
	/// An instance variable.
	/// </summary>
	public static PayGateWindow Instance { get; private set; }
	#endregion

	#region Open Close
	/// <summary>
	/// Open the pay gate window.
	/// </summary>
	/// <param name="a_payGateDataInstance"> The pay gate.</param>
	/// <param name="a_zoneData">The Zone Data that the pay gate guards.</param>
	/// <param name="a_purchasedCallback">Callback for when the pay gate is purchased.</param>
	public static void OpenPayGateWindow(PayGateDataInstance a_payGateDataInstance, GlobalMapManager.ZoneData a_zoneData,
		EventDelegate.Callback a_purchasedCallback)
	{
		// The false argument is passed through to the instantiation helper, whose return value is
		// checked for null.
		GameObject payGateWindowPrefab = UIUtils.InstantiateFromString("UI/UI_PayGateWindow", false);

		if (payGateWindowPrefab == null) {
			Platform.Logging.Logger.LogError ("PayGateWindow", "OpenPayGateWindow - Unable to instantiate pay gate object from prefab");
			return;
		}
		UIUtils.AttachToUICamera(payGateWindowPrefab.transform);
		PayGateWindow payGateWindow = payGateWindowPrefab.GetComponent<PayGateWindow> ();
		payGateWindow.Init(a_payGateDataInstance, a_zoneData, a_purchasedCallback);
	}

	/// <summary>
	/// Determines whether this instance is open.
	/// </summary>
	/// <returns><c>true</c> if this instance is open; otherwise, <c>false</c>.</returns>
	public static bool IsOpen()
	{
		// Instance is set at the end of Init and cleared only in OnDestroy, so this is true while
		// one window exists.
		return Instance != null;
	}

	/// <summary>
	/// Initialize the Pay Gate Window.
	/// </summary>
	private void Init(PayGateDataInstance a_payGateDataInstance, GlobalMapManager.ZoneData a_zoneData,
		EventDelegate.Callback a_purchasedCallback)
	{
		m_payGateDataInstance = a_payGateDataInstance;
		m_zoneData = a_zoneData;
		m_purchasedCallback = a_purchasedCallback;

		// Static event; the matching removal in OnDestroy is required, or a destroyed window would
		// keep receiving unlock events.
		PayGateDataInstance.OnPayGateAutoUnlock += OnPayGateAutoUnlock;

		// Set Labels.
		m_payGateTitleLabel.text = m_unlockPayGateTitle.Text;
		m_payGateOptionsLabel.text = m_selectPayGateOptionText.Text;
		m_basicCurrencyLabel.text = m_payGateDataInstance.PayGateDataTemp.m_basicCurrencyPrice.ToString();
		m_premiumCurrencyLabel.text = m_payGateDataInstance.PayGateDataTemp.m_premiumCurrencyPrice.ToString();
		m_freeGemsLabel.text = m_freeGemsText.Text;
		m_freeGemsIconLabel.text = m_freeGemsIconText.Text;
		m_automaticUnlockLabel.text = m_automaticUnlockText.Text;

		// Set timer.
		m_autoUnlockTimer = MonsterClient.Instance.PlayerDataManager.GetTimer(a_payGateDataInstance.AutoUnlockTimerID);
		if (m_autoUnlockTimer == null) {
			Platform.Logging.Logger.LogError ("PayGateWindow", "Unable to get Automatic Unlock timer for PayGate with timerId - " + m_payGateDataInstance.AutoUnlockTimerID);
		}

		GlobalMapView globalMapView = GameObject.FindObjectOfType<GlobalMapView>();

		if(globalMapView)
		{
			// Map buttons are hidden while the window is open and shown again in RemoveWindow.
			globalMapView.HideButtons(false);
		}

		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON,
		                                                           OnAndroidBackButton);

		Instance = this;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		if (m_autoUnlockTimer != null && m_automaticUnlockTimeLabel != null) {
			// Update the automatic unlock timer.
			m_automaticUnlockTimeLabel.text = UIUtils.FormatTime (m_autoUnlockTimer.GetSecondsRemaining (),
				                                                  m_autoUnlockTimer.GetDuration ());
		}
	}

	/// <summary>
	/// Remove the window.
	/// </summary>
	private void RemoveWindow()
	{
		GlobalMapView globalMapView = GameObject.FindObjectOfType<GlobalMapView>();
		
		if(globalMapView)
		{
			globalMapView.ShowButtons();
		}

		// Delete self.
		GameObject.Destroy(gameObject);
	}

	/// <summary>
	/// This function is called when the object is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		PayGateDataInstance.OnPayGateAutoUnlock -= OnPayGateAutoUnlock;

		// On shutdown the client may already be gone, so the back button handler is only
		// unregistered when it still exists.
		if (MonoSingleton<BaseClient>.HasInstance && MonsterClient.Instance.ClientEventManager != null)
		{
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		}

		Instance = null;
	}		
	#endregion

	#region Callbacks
	/// <summary>
	/// Raises the pay gate purchased event.
	/// </summary>
	private void OnPayGatePurchased()
	{
		if (m_purchasedCallback != null)
		{
			// The caller's callback runs before the window is destroyed, while this window's data
			// is still valid.
			m_purchasedCallback();
		}

		AudioManager.Instance().Play("UI_Map_IncreaseRange");
		RemoveWindow();
	}

	/// <summary>
	/// Raises the cancel button event.
	/// </summary>
	public void OnCancelButton()
	{
		RemoveWindow();
	}

	/// <summary>
	/// Raises the basic currency selected event.
	/// </summary>
	public void OnBasicCurrencySelected()
	{
		if (m_selectedOption) {
			return;
		}

		m_selectedOption = true;

		// The confirmation opens only when the select tween finishes; the final true is passed
		// through to the helper.
		UIUtils.SetLastTweenCallback (m_basicCurrencyRoot, TG_SELECT_OPTION, OpenBasicCurrencyConfirmation, true);
		UIUtils.ReenableTweens (m_basicCurrencyRoot, TG_SELECT_OPTION);
	}

	/// <summary>
	/// Raises the premium currency selected event.
	/// </summary>
	public void OnPremiumCurrenySelected()
	{
		if (m_selectedOption) {
			return;
		}

		m_selectedOption = true;

		UIUtils.SetLastTweenCallback (m_premiumCurrencyRoot, TG_SELECT_OPTION, OpenPremiumCurrencyConfirmation, true);
		UIUtils.ReenableTweens (m_premiumCurrencyRoot, TG_SELECT_OPTION);
	}

	/// <summary>
	/// Raises the free gems selected event.
	/// </summary>
	public void OnFreeGemsSelected()
	{
		FreeGemsWindow.Open ();
	}

	/// <summary>
	/// Callback when pay gates are automatically unlocked.
	/// </summary>
	/// <param name="a_autoUnlockGate">A pay gate.</param>
	private void OnPayGateAutoUnlock(PayGateDataInstance a_autoUnlockGate) {
		if (a_autoUnlockGate == null) {
			return;
		}

		// Any gate unlocking raises the static event, so only the gate this window shows closes
		// it.
		if (m_payGateDataInstance == a_autoUnlockGate) {
			RemoveWindow ();
		}
	}

	/// <summary>
	/// Turn off the pay gate window if the back  hardware back button is pressed (Android only).
	/// </summary>
	/// <param name="a_participant">A_participant.</param>
	/// <param name="a_event">A_event.</param>
	public void OnAndroidBackButton(EventParticipant a_participant, Events a_event)
	{
		// The back button is left to an open free gems window or message box, so one press closes
		// only the top window.
		if (!(FreeGemsWindow.IsOpen() || MessageBox.IsOpen()))
		{
			OnCancelButton();
		}
	}
	#endregion

	#region Helpers
	/// <summary>
	/// Open the basic currency confirmation.
	/// </summary>
	private void OpenBasicCurrencyConfirmation()
	{	
		// Setup the confirmation.
		MessageBox.PurchaseBoxData confirmationData = new MessageBox.PurchaseBoxData();
		
		confirmationData.m_spendingAmount = m_payGateDataInstance.PayGateDataTemp.m_basicCurrencyPrice.ToString();
		confirmationData.m_spendingIcon = MonsterClientUtility.GetCurrencyIcon(PlayerDataManager.ResourceType.RESOURCE_BASIC);
		
		confirmationData.m_title = m_purchaseBoxConfirmationTitle.Text;
		confirmationData.m_receivingIcon = m_purhcasePayGateIcon;
		confirmationData.m_receivingAmount = m_purchaseBoxConfirmationBody.Text;

		// The gate's debug name is hashed and passed with the item type to the purchase call.
		uint debugHashId = HashAlgorithms.DJBHash(m_zoneData.m_payGateData.m_ETLDebugName);
		ItemType itemType = ItemType.GetItemType("PayGate");
	
		// Purchases one gate; OnPayGatePurchased runs only on success, and null is passed for the
		// other callback.
		CurrencyPurchaseMessageBox.DoPurchaseWithConfirmation(confirmationData, m_payGateDataInstance.PayGateDataTemp.m_basicCurrencyPrice, 1,
		                                               PlayerDataManager.ResourceType.RESOURCE_BASIC, OnPayGatePurchased, null, debugHashId, itemType);

		// The option is freed as soon as the confirmation opens, so cancelling it allows another
		// selection.
		m_selectedOption = false;

		UIUtils.ReenableTweens (m_basicCurrencyRoot, TG_UNSELECT_OPTION);
	}
		
	/// <summary>
	/// Open the premium currency confirmation.
	/// </summary>
	private void OpenPremiumCurrencyConfirmation()
	{	
		// Setup the confirmation.
		MessageBox.PurchaseBoxData confirmationData = new MessageBox.PurchaseBoxData();
		
		confirmationData.m_spendingAmount = m_payGateDataInstance.PayGateDataTemp.m_premiumCurrencyPrice.ToString();
		confirmationData.m_spendingIcon = MonsterClientUtility.GetCurrencyIcon(PlayerDataManager.ResourceType.RESOURCE_PREMIUM);
		
		confirmationData.m_title = m_purchaseBoxConfirmationTitle.Text;
		confirmationData.m_receivingIcon = m_purhcasePayGateIcon;
		confirmationData.m_receivingAmount = m_purchaseBoxConfirmationBody.Text;

		uint debugHashId = HashAlgorithms.DJBHash(m_zoneData.m_payGateData.m_ETLDebugName);
		ItemType itemType = ItemType.GetItemType("PayGate");

		// Same flow as the basic purchase, but priced and charged in premium currency.
		CurrencyPurchaseMessageBox.DoPurchaseWithConfirmation(confirmationData, m_payGateDataInstance.PayGateDataTemp.m_premiumCurrencyPrice, 1, 
		                                               PlayerDataManager.ResourceType.RESOURCE_PREMIUM, OnPayGatePurchased, null, debugHashId, itemType);
		
		m_selectedOption = false;

		UIUtils.ReenableTweens (m_premiumCurrencyRoot, TG_UNSELECT_OPTION);
	}
	#endregion
}
