/*
 * Shows a popup that refills energy (healing charges) either through the shop or by watching a
 * non-rewarded video ad. When an ad finishes, OnAdFinished grants m_adEnergyRefillAmount charges
 * and starts a cooldown timer whose ID is stored in PlayerDataManager. Update then shows the time
 * left, and OnEnergyTimerExpired clears the ID so CanShowAd allows another ad. The static Instance
 * keeps at most one window open through Open, and Open must be used because it runs Init. OnClose
 * unregisters the back-button handler and destroys the window.
 */
using UnityEngine;
using Accounting;
using Platform;

public class RefillEnergyWindow : MonoBehaviour 
{
    #region Instance Variables

    public LocalizationText     m_titleText;
    public LocalizationText     m_shopText;
    public LocalizationText     m_watchVideoText;

    public UILabel              m_titleLabel;
    public UILabel              m_shopLabel;
    public UILabel              m_watchVideoLabel;

    public UILabel              m_energyCooldownLabel;

    /// <summary>
    /// True from the ad request until the ad finishes or fails; while set, CanShowAd refuses
    /// another ad and the Android back button is ignored.
    /// </summary>
    private bool                m_showingVideoAd;
    /// <summary>
    /// True while a cooldown timer is being tracked; Update does nothing while this is false.
    /// </summary>
    private bool                m_updateTimer;

    #endregion //Instance Variables

    #region Properties

    /// <summary>
    /// Set at the end of Init and cleared in OnClose; non-null is what IsOpen and Open treat as
    /// "window already open".
    /// </summary>
    public static RefillEnergyWindow Instance { get; private set; }

    #endregion //Properties

    #region Public Methods

    void Update()
    {
        if(m_updateTimer)
        {
            PlayerDataManager playerDataManager = MonsterClient.Instance.PlayerDataManager;
            // An ID of 0 means no cooldown, and a nonzero ID with no stored timer is treated the
            // same as an expired timer.
            PersistentUseTimer timer = playerDataManager.EnergyRefillCooldownTimerID == 0 ? null : playerDataManager.GetTimer(playerDataManager.EnergyRefillCooldownTimerID);
            if(timer == null || timer.IsDone())
            {
                OnEnergyTimerExpired(playerDataManager);
            }
            else
            {
                if(m_energyCooldownLabel)
                    m_energyCooldownLabel.text = timer.GetTimeLeftString();
            }
        }
    }

    #endregion //Public Methods

    #region Private Methods

    void Init()
    {
        if(m_titleLabel && m_titleText != null)
            m_titleLabel.text = m_titleText.Text;
        if(m_shopLabel && m_shopText != null)
            m_shopLabel.text = m_shopText.Text;
        if(m_watchVideoLabel && m_watchVideoText != null)
            m_watchVideoLabel.text = m_watchVideoText.Text;

        if(m_energyCooldownLabel)
            m_energyCooldownLabel.text = string.Empty;

        PlayerDataManager playerDataManager = MonsterClient.Instance.PlayerDataManager;
        // A cooldown is tracked only if the ID is nonzero and its timer still exists; a stored ID
        // with no timer is reset to 0 and saved, so CanShowAd allows the ad again.
        m_updateTimer = (playerDataManager.EnergyRefillCooldownTimerID != 0 && playerDataManager.GetTimer(playerDataManager.EnergyRefillCooldownTimerID) != null);
        if(!m_updateTimer && playerDataManager.EnergyRefillCooldownTimerID != 0)
        {
            playerDataManager.EnergyRefillCooldownTimerID = 0;
            playerDataManager.SaveStoredData();
        }

        // Paired with the UnregisterEvent call in OnClose.
        MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
        
        // Assigned last, so IsOpen stays false until the labels and cooldown state have been set
        // up.
        Instance = this;
    }

    #region Actions

    public void OnShop()
    {
        // Opens the shop on its "Energy" entry, then closes this window.
        ShopWindow.OpenShop("Energy", null);
        OnClose();
    }

    public void OnWatchVideo()
    {
        if(!CanShowAd())
        {
            return;
        }
        
        // Set before the request so a second tap, or a back press, during the ad is ignored.
        m_showingVideoAd = true;

        MonsterMarketingManager marketingManager = Platform.Utility.MonoSingleton<MonsterMarketingManager>.Instance;
        // Subscribed before the ad is displayed; both the failure path below and OnAdFinished
        // unsubscribe it.
        marketingManager.AdFinishedCallback += OnAdFinished;

        Platform.Utility.MonoSingleton<MonsterMarketingManager>.Instance.DisplayNonRewardedVideoAd((bool a_success) =>
        {
            // A failed display gives no reward and starts no cooldown, and clearing the flag lets
            // the player try again.
            if(!a_success)
            {
                m_showingVideoAd = false;
            
                MonsterMarketingManager manager = Platform.Utility.MonoSingleton<MonsterMarketingManager>.Instance;
                manager.AdFinishedCallback -= OnAdFinished;
            }
        });
    }

    public void OnClose()
    {
        // Skips unregistering when the client singleton no longer exists, for example during
        // teardown.
        if(MonoSingleton<BaseClient>.HasInstance)
        {
            if(MonsterClient.Instance.ClientEventManager != null) 
                MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
        }

        Instance = null;
        Destroy(gameObject);
    }

    #endregion //Actions

    #region Events

    public void OnAndroidBackButton(EventParticipant a_participant, Events a_event)
    {
        // The back button does nothing while a message box or a video ad is showing.
        if(MessageBox.IsOpen() || m_showingVideoAd)
            return;

        OnClose();
    }

    #region Video Ads

    private void OnAdFinished()
    {
        m_showingVideoAd = false;

        MonsterMarketingManager manager = Platform.Utility.MonoSingleton<MonsterMarketingManager>.Instance;
        manager.AdFinishedCallback -= OnAdFinished;

        PlayerDataManager playerDataManager = MonsterClient.Instance.PlayerDataManager;

        // Each ad reward gets a fresh ID; the cooldown length is the configured minutes times 60,
        // so 30 minutes gives 1800.
        playerDataManager.EnergyRefillCooldownTimerID = GameUtils.GetUniqueId();
        playerDataManager.AddTimer(MonsterClient.Instance.ClientConstants.m_energyRefillCooldownMinutes * 60, playerDataManager.EnergyRefillCooldownTimerID);

        // The charges are recorded with the AdOffer ledger reason and the "ad_energy" tag.
        playerDataManager.AddHealingCharges(MonsterClient.Instance.ClientConstants.m_adEnergyRefillAmount, Ledger.Reason.AdOffer, "ad_energy");

        // Timers and stored data are both saved so the cooldown ID and its timer can be found
        // again by Init.
        playerDataManager.SaveTimers();
        playerDataManager.SaveStoredData();

        // Starts the countdown display in Update.
        m_updateTimer = true;
    }

    private void OnEnergyTimerExpired(PlayerDataManager a_playerDataManager)
    {
        if(m_energyCooldownLabel)
            m_energyCooldownLabel.text = string.Empty;

        m_updateTimer = false;

        // Removing the timer and zeroing the ID is what lets CanShowAd return true again.
        a_playerDataManager.RemoveTimer(a_playerDataManager.EnergyRefillCooldownTimerID);
        a_playerDataManager.EnergyRefillCooldownTimerID = 0;

        a_playerDataManager.SaveTimers();
        a_playerDataManager.SaveStoredData();
    }

    #endregion //Video Ads

    #endregion //Events

    #region Helper Methods

    bool CanShowAd()
    {
        // An ad is allowed only when none is in progress and no cooldown ID is stored.
        return (!m_showingVideoAd && MonsterClient.Instance.PlayerDataManager.EnergyRefillCooldownTimerID == 0);
    }

    #endregion // Helper Methods
    
    #endregion //Private Methods

    #region Static Methods

    public static RefillEnergyWindow Open()
    {
        // Returns the existing window instead of creating a second one.
        if(IsOpen())
            return Instance;

        GameObject obj = UIUtils.InstantiateFromString("UI/UI_RefillEnergy", false);            
        UIUtils.AttachToUICamera(obj.transform);

        RefillEnergyWindow window = obj.GetComponent<RefillEnergyWindow>();
        // Init runs only here, so labels, cooldown state, back-button registration and Instance
        // all depend on opening through this method.
        window.Init();

        return window;
    }

    public static bool IsOpen()
    {
        return Instance != null;
    }

    #endregion //Static Methods
}
