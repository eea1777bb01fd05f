/*
 * A popup that offers an offer wall and a video ad, where a finished ad awards healing charges and
 * starts a persisted energy-refill cooldown. Open instantiates the window and calls Init, which
 * fills the labels, clears a stale timer ID, registers the Android back handler and sets the
 * static Instance. When an ad finishes, OnAdFinished stores a new timer ID and turns on
 * m_updateTimer. Update then shows the time left each frame until the timer is gone or done, when
 * OnEnergyTimerExpired removes the timer and resets the ID to zero. A timer ID of zero means no
 * cooldown, and CanShowAd allows an ad only then.
 */
using UnityEngine;

public class FreeGemsWindow : MonoBehaviour 
{	
	public LocalizationText m_titleText;
	public LocalizationText m_freeText;
	public LocalizationText m_offerWallText;
	public LocalizationText m_watchVideoText;

	public UILabel m_titleLabel;
	public UILabel m_freeLabel;
	public UILabel m_offerWallLabel;
	public UILabel m_watchVideoLabel;
	public UILabel m_energyCooldownLabel;

	public static FreeGemsWindow Instance { get; private set; }
	
	private bool m_showingVideoAd;
	
	private bool m_updateTimer;

	private void Update()
	{
		if (m_updateTimer)
		{
			// check the energy timer (this won't always be on, so we don't want to store it)
			PlayerDataManager playerDataManager = MonsterClient.Instance.PlayerDataManager;
			// A missing timer and a finished timer both end the cooldown the same way.
			PersistentUseTimer offerTimer = playerDataManager.EnergyRefillCooldownTimerID == 0 ? null : playerDataManager.GetTimer(playerDataManager.EnergyRefillCooldownTimerID);
			if (offerTimer == null || offerTimer.IsDone())
			{
				// reset the video ad offer
				OnEnergyTimerExpired(playerDataManager);
			}
			// set the text from the value
			else if (m_energyCooldownLabel)
			{
				m_energyCooldownLabel.text = offerTimer.GetTimeLeftString();
			}
		}
	}
	
	#region Init
	public void Init()
	{
		if (m_titleLabel) 
		{ 
			m_titleLabel.text = m_titleText.Text; 
		}
		if (m_freeLabel) 
		{ 
			m_freeLabel.text = m_freeText.Text; 
		}
		if (m_offerWallLabel) 
		{ 
			m_offerWallLabel.text = m_offerWallText.Text; 
		}
		if (m_watchVideoLabel) 
		{ 
			m_watchVideoLabel.text = m_watchVideoText.Text; 
		}
		if (m_energyCooldownLabel)
		{
			m_energyCooldownLabel.text = string.Empty;
		}

		PlayerDataManager playerDataManager = MonsterClient.Instance.PlayerDataManager;
		// The countdown runs only when the stored ID still maps to a live timer. An ID whose timer
		// is gone is reset to zero and saved, so that CanShowAd, which needs a zero ID, accepts
		// ads again.
		m_updateTimer = playerDataManager.EnergyRefillCooldownTimerID != 0 && playerDataManager.GetTimer(playerDataManager.EnergyRefillCooldownTimerID) != null;
		if (!m_updateTimer && playerDataManager.EnergyRefillCooldownTimerID != 0)
		{
			playerDataManager.EnergyRefillCooldownTimerID = 0;
			playerDataManager.SaveStoredData();
		}

		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		Instance = this;
	}
	#endregion
	
	#region Callbacks
	public void OnOfferWall()
	{
		Platform.Utility.MonoSingleton<MonsterMarketingManager>.Instance.DisplayOfferWall(null);
	}
	
	public void OnWatchVideo()
	{
		if (!CanShowAd())
		{
			return;
		}

		m_showingVideoAd = true;
		// The finish handler is attached before the ad is shown. On a failed display the callback
		// detaches it and clears the flag, so the back button and another watch attempt work
		// again.
		Platform.Utility.MonoSingleton<MonsterMarketingManager>.Instance.AdFinishedCallback += OnAdFinished;
		Platform.Utility.MonoSingleton<MonsterMarketingManager>.Instance.DisplayNonRewardedVideoAd((bool a_success) =>
		{
			if (!a_success)
			{
				m_showingVideoAd = false;
				Platform.Utility.MonoSingleton<MonsterMarketingManager>.Instance.AdFinishedCallback -= OnAdFinished;
			}
		});
	}
	
	public void OnClose()
	{
		if (MonsterClient.HasInstance && MonsterClient.Instance.ClientEventManager != null)
		{
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		}
		Instance = null;
		Destroy(gameObject);
	}
	#endregion
	
	#region Events
	public void OnAndroidBackButton(EventParticipant a_participant, Events a_event)
	{
		// While a message box or an ad is up, the back button is ignored, so it cannot close this
		// window underneath them.
		if (MessageBox.IsOpen() || m_showingVideoAd)
		{
			return;
		}
		OnClose();
	}
	
	private void OnAdFinished()
	{
		m_showingVideoAd = false;
		Platform.Utility.MonoSingleton<MonsterMarketingManager>.Instance.AdFinishedCallback -= OnAdFinished;
		
		PlayerDataManager playerDataManager = MonsterClient.Instance.PlayerDataManager;
		
		// setup the timer
		playerDataManager.EnergyRefillCooldownTimerID = GameUtils.GetUniqueId();
		// The minute constant is multiplied by 60. For example, 30 becomes 1800.
		playerDataManager.AddTimer((MonsterClient.Instance.ClientConstants.m_energyRefillCooldownMinutes * 60), playerDataManager.EnergyRefillCooldownTimerID);
		
		// award a healing charge
		playerDataManager.AddHealingCharges(MonsterClient.Instance.ClientConstants.m_adEnergyRefillAmount, Accounting.Ledger.Reason.AdOffer, "ad_energy");
		
		// save it all
		playerDataManager.SaveTimers();
		playerDataManager.SaveStoredData();
		
		// Setting the flag makes Update start showing the countdown from the next frame.
		m_updateTimer = true;
	}
	
	private void OnEnergyTimerExpired(PlayerDataManager a_playerDataManager)
	{
		if (m_energyCooldownLabel)
		{
			// clear it out
			m_energyCooldownLabel.text = string.Empty;
		}
		
		// turn off the update bit
		m_updateTimer = false;
		
		// remove the timer now
		a_playerDataManager.RemoveTimer(a_playerDataManager.EnergyRefillCooldownTimerID);
		
		// reset the key
		a_playerDataManager.EnergyRefillCooldownTimerID = 0;
		
		// flush this out to the cloud
		a_playerDataManager.SaveTimers();
		a_playerDataManager.SaveStoredData();
	}
	
	private bool CanShowAd()
	{
		// A second ad needs both no ad in progress and no running cooldown.
		return !m_showingVideoAd && MonsterClient.Instance.PlayerDataManager.EnergyRefillCooldownTimerID == 0;
	}
	#endregion
	
	#region Static
	public static FreeGemsWindow Open()
	{
		GameObject root = UIUtils.InstantiateFromString("UI/UI_FreeGemsPopup", false);
		UIUtils.AttachToUICamera(root.transform);
		
		FreeGemsWindow window = root.GetComponent<FreeGemsWindow>();
		window.Init();
		return window;
	}
	
	public static bool IsOpen()
	{
		// Instance is set in Init and cleared in OnClose, so this reports whether a window is
		// currently initialised and not yet closed.
		return Instance != null;
	}
	#endregion
}
