using UnityEngine;
using Platform.Utility;

/// <summary>
/// Pop-up that offers to revive the team for premium currency or an ad, closing itself as declined
/// when the countdown runs out.
/// </summary>
public class ReviveMonstersMessageBox : MonoBehaviour
{
	/// <summary>
	/// Set only after Init succeeds in Open and cleared in CloseWindow, so IsOpen is false during
	/// Init and after close.
	/// </summary>
	public static ReviveMonstersMessageBox Instance { get; private set; }

	public UIButton m_adButton;
	public UIButton	m_yesButton;
	public UIButton	m_noButton;
	public UILabel	m_messageTitle;
	public UILabel	m_costLabel;
	public UILabel	m_countdownLabel;
	public LocalizationText m_messageTitleText;
	public GlobalSoundGroup m_timerTickSound;

	/// <summary>
	/// Seconds before the box closes itself; the countdown label shows the whole seconds left.
	/// </summary>
	public float m_timeout = 10f;

	private int m_lastTime;
	private float m_timer;
	private bool m_countdown = true;
	private EventDelegate.Callback m_adWatchedCallback;
	private EventDelegate.Callback m_notPurchasedCallback;

	static readonly int OPEN_TWEEN_GROUP = 1;
	static readonly int CLOSE_TWEEN_GROUP = 2;
	static readonly int PULSE_TWEEN_GROUP = 3;

	/// <summary>
	/// Init the dialog box with appropriate callbacks and variables, must be called after instantiation.
	/// </summary>
	/// <param name="a_adWatchedCallback">The callback for when the player has finished watching their ad.</param>
	/// <param name="a_purchasedCallback">The callback for when the player finishes the purchased flow (or skips ad).</param>
	/// <param name="a_notPurchasedCallback">The callback for when the player cancels the flow without buying.</param>
	/// <param name="a_allowAd">Whether or not to allow the ad button.</param>
	public void Init(EventDelegate.Callback a_adWatchedCallback, EventDelegate.Callback a_purchasedCallback, EventDelegate.Callback a_notPurchasedCallback, bool a_allowAd)
	{
		// Paired with UnregisterEventHandlers in CloseWindow; the shop-closed handler restarts the
		// countdown after a purchase detour.
		RegisterEventHandlers();

		// Calculate base cost
		int totalReviveCost = MonsterClient.Instance.ClientConstants.m_reviveTeamPremiumCost;

		// Populate labels
		m_messageTitle.text = m_messageTitleText.Text;
		// With a cost of 30 the label reads "x30".
		m_costLabel.text = "x" + totalReviveCost;

		// Attach callbacks to buttons
		if (m_adButton != null)
		{
			if (a_allowAd)
			{
				// The ad callback is captured here and stored only when the button is pressed, so
				// a failed ad can clear it without losing the button.
				m_adButton.onClick.Add(new EventDelegate(() => {OnAdButton(a_adWatchedCallback);}));
			}
			else
			{
				m_adButton.isEnabled = false;
			}
		}

		// Quantity is fixed at one team revive per purchase.
		m_yesButton.onClick.Add(new EventDelegate(() => {OnYesButton(totalReviveCost, 1, a_purchasedCallback);}));
		m_noButton.onClick.Add(new EventDelegate(() => {OnNoButton(totalReviveCost, a_notPurchasedCallback);}));

		// Save callback variables
		m_notPurchasedCallback = a_notPurchasedCallback;

		// Start opening tweens
		StartInitialTweens();
	}

	/// <summary>
	/// Every frame check to see if we should be closing the dialog box
	/// </summary>
	public void Update()
	{
		// Paused while the open tweens play, while an ad runs and while the purchase flow has left
		// the box; StartCountdown and OnShopClosed resume it.
		if (m_countdown)
		{
			m_timer += Time.deltaTime;

			// Check if we need to close the dialog box
			if (m_timer >= m_timeout)
			{
				if (m_notPurchasedCallback != null)
				{
					// Running out of time counts as declining, so the not-purchased callback fires
					// before the box is destroyed.
					m_notPurchasedCallback();
				}
				CloseWindow();
			}

			// Update timer text
			int time = Mathf.FloorToInt(m_timeout - m_timer);
			// Updates the label, tick and pulse only when the whole second changes, not every
			// frame.
			if (time != m_lastTime)
			{
				m_countdownLabel.text = time.ToString();

				// Only play pop sound if we're greater than 0 so we don't loop the sound 0s when closing
				if (time >= 0)
				{
					PlayTickSound();
				}

				m_lastTime = time;
				// Replays the pulse so each new second visibly bumps the label.
				UIUtils.ReenableTweens(gameObject, PULSE_TWEEN_GROUP, false, true, true, false);
			}
		}
	}

	/// <summary>
	/// Called from button, Close window
	/// </summary>
	public void CloseWindow()
	{
		// Handlers must be removed before Destroy so the shop and ad events do not call into a
		// destroyed box.
		UnregisterEventHandlers();

		// Destroy object
		Instance = null;
		Destroy(gameObject);
	}

    /// <summary>
	/// Event that gets called from the ad button
	/// </summary>
	private void OnAdButton(EventDelegate.Callback a_callback)
	{
		// Save callback to call once ad has finished running
		m_adWatchedCallback = a_callback;

		// Stop counting down while watching ad
		m_countdown = false;

		MonsterMarketingManager marketing = MonoSingleton<MonsterMarketingManager>.Instance;
		// OnAdFinished is what finally runs the ad callback and closes the box; it is removed
		// again if the ad fails or the box closes.
		marketing.AdFinishedCallback += new System.Action(OnAdFinished);

		MonoSingleton<MonsterMarketingManager>.Instance.DisplayNonRewardedVideoAd((bool a_success) => {
			if (!a_success)
			{
				// If the ad has failed somewhere, enable the buy ui again
				m_adWatchedCallback = null;
				m_countdown = true;
				MonsterMarketingManager m = MonoSingleton<MonsterMarketingManager>.Instance;
				// Removing a new delegate works because delegates to the same method on the same
				// target compare equal.
				m.AdFinishedCallback -= new System.Action(OnAdFinished);
			}
		});
	}

	/// <summary>
	/// Event that gets called from the yes button
	/// </summary>
	private void OnYesButton(int a_cost, int a_quantity, EventDelegate.Callback a_purchasedCallback)
	{
		// Zero stands in for the sector ID when no sector is loaded.
		uint sectorID = MonsterClient.Instance.GameManager.SectorData == null ? 0 : MonsterClient.Instance.GameManager.SectorData.SectorId;
		Accounting.Ledger.ItemType consumableTypeGeneric = Accounting.Ledger.ItemType.GetItemType("TeamRevive");

		// Attempt a purchase with the currency message box.
		bool result = CurrencyPurchaseMessageBox.DoPurchase(a_cost, a_quantity, PlayerDataManager.ResourceType.RESOURCE_PREMIUM,
		                                                    a_purchasedCallback, sectorID, consumableTypeGeneric,
		                                                    true, new EventDelegate.Callback(StartCountdown));

		// If the message box returned true, close down this message box.
		if (result)
		{
			// On success the purchased callback belongs to the purchase flow, so this box only
			// closes.
			CloseWindow();
		}
		// Otherwise if we have the resources to buy and there was a problem, attempt to go to shop before continuing.
		else
		{
			// Holds the timer while the purchase flow is elsewhere; OnShopClosed resets it to a
			// full timeout.
			m_countdown = false;
		}
	}

	/// <summary>
	/// Event that gets called from the no button
	/// </summary>
	private void OnNoButton(int a_cost, EventDelegate.Callback a_notPurchasedCallback)
	{
		if (a_notPurchasedCallback != null)
		{
			a_notPurchasedCallback();
		}

		CloseWindow();
	}

	/// <summary>
	/// Event that gets called when ad has completed
	/// </summary>
	private void OnAdFinished()
	{
		// Call callback
		if (m_adWatchedCallback != null)
		{
			m_adWatchedCallback();
		}

		// Reset Local Values
		m_adWatchedCallback = null;

		CloseWindow();
	}

	/// <summary>
	/// Starts any tweens from opening, and starts countdown when complete.
	/// </summary>
	private void StartInitialTweens()
	{
		// Stop countdown until tweens finish, or ad watching begins.
		m_countdown = false;

		// When tween is finished start timer countdown
		UIUtils.SetLastTweenCallback(gameObject, OPEN_TWEEN_GROUP, new EventDelegate.Callback(StartCountdown), false);

		UIUtils.ReenableTweens(gameObject, OPEN_TWEEN_GROUP, false, true, true, false);
	}

	private void StartCountdown()
	{
		m_countdown = true;
	}

	private void RegisterEventHandlers()
	{
		if (MonsterClient.Instance && MonsterClient.Instance.ClientEventManager)
		{
			MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_SHOP_CLOSED, OnShopClosed);
		}
	}

	private void UnregisterEventHandlers()
	{
		if (MonsterClient.Instance && MonsterClient.Instance.ClientEventManager)
		{
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_SHOP_CLOSED, OnShopClosed);
		}

		MonsterMarketingManager marketing = MonoSingleton<MonsterMarketingManager>.Instance;
		marketing.AdFinishedCallback -= new System.Action(OnAdFinished);
	}

	private void OnShopClosed(EventParticipant a_participant, Events a_events)
	{
		// If we stopped the timer to pop up another window, reset the timer and kick off the countdown again.
		if (!m_countdown)
		{
			// Restarts from the full timeout rather than resuming the partly spent one.
			m_timer = 0;
			StartCountdown();
		}
	}

	private void PlayTickSound()
	{
		if (m_timerTickSound != null)
		{
			AudioManager.Instance().Play(m_timerTickSound.m_soundGroup);
		}
	}

	/// <summary>
	/// Returns true if there is a Revive window displaying.
	/// </summary>
	public static bool IsOpen()
	{
		return Instance != null;
	}

	/// <summary>
	/// Opens the Revive prompt
	/// </summary>
	/// <param name="a_adWatchedCallback">The callback for when the player has finished watching their ad.</param>
	/// <param name="a_purchasedCallback">The callback for when the player finishes the purchased flow (or skips ad).</param>
	/// <param name="a_notPurchasedCallback">The callback for when the player cancels the flow without buying.</param>
	/// <param name="a_allowAd">Whether or not to allow the ad button.</param>
	public static void Open(EventDelegate.Callback a_adWatchedCallback, EventDelegate.Callback a_purchasedCallback, EventDelegate.Callback a_notPurchasedCallback, bool a_allowAd)
	{
		GameObject dialogObject = UIUtils.InstantiateFromString("UI/UI_ReviveMessageBox");

		// Every failure path still runs the not-purchased callback so the caller's flow keeps
		// going.
		if (dialogObject == null)
		{
			Platform.Logging.Logger.LogError("UI", "Failed to create game object for UI/UI_ReviveMessageBox, calling not purchased callback");
			if (a_notPurchasedCallback != null)
			{
				a_notPurchasedCallback();
			}
			return;
		}

		UIUtils.AttachToUICamera(dialogObject.transform);
		ReviveMonstersMessageBox dialogComp = dialogObject.GetComponent<ReviveMonstersMessageBox>();
		if (dialogComp == null)
		{
			Platform.Logging.Logger.LogError("UI", "ReviveMonstersMessageBox not found, calling not purchased callback");
			if (a_notPurchasedCallback != null)
			{
				a_notPurchasedCallback();
			}
			// The box was made but cannot be used, so it is removed to avoid leaving it on the UI
			// camera.
			Destroy(dialogObject);
			return;
		}
		dialogComp.Init(a_adWatchedCallback, a_purchasedCallback, a_notPurchasedCallback, a_allowAd);

		Instance = dialogComp;
	}
}
