/*
 * Runs the main menu screen. Start makes sure the client and debug manager exist, creates a core
 * object for this game object so localized text can be used, and fills the logo, play-button
 * label, version label and save-data group. Player-data-loaded events and login results both
 * refresh the localized logo and texts. If the client's event manager is not ready yet, a
 * coroutine waits for it before registering. The play button deactivates the screen and starts
 * either the first launch scene or the cave zone, and OnDestroy removes the handlers added in
 * Start.
 */
using UnityEngine;

using System.Collections;


using Platform;

public class MainMenuScreen : MonoBehaviour
{
	[AssetRef.SetAttribute(new int[] {3, 4, 5})]
	public AssetRef m_firstLaunchSceneRef;

	public GlobalSoundGroup m_PlayButtonSound;
	
	public UITexture m_logoUITexture;
	public string m_logoTextureAssetPath = "Textures/Logos/logo_rd.png";
	
	// UI components
	public UILabel m_labelPlayButton;
	public LocalizationText m_playButtonText;
	public UnityEngine.Transform m_saveDataGroup;
	public LocalizationText m_saveDataText;
	public UILabel m_labelSaveData;
	public UILabel m_labelGameVersion;

	public SectorDataTemplate m_firstLaunchScene
	{
		get {
			// Null when no reference is set or the referenced object has no SectorDataTemplate;
			// OnPlayButton then always goes to the cave.
			return m_firstLaunchSceneRef != null ? m_firstLaunchSceneRef.GetComponent<SectorDataTemplate>() : null;
		}
	}
	
	private void Start()
	{
		MonsterClient.Instance.VerifyCreate();

		// Initialize DebugManager eagerly.
		MonoSingleton<DebugManager>.Instance.VerifyCreate();

		CoreObjectTemplate template = this.gameObject.GetComponent<CoreObjectTemplate>();
		
		if( null == template )
		{
			Platform.Logging.Logger.LogError("MainMenuScreen", string.Format("No CoreObjectTemplate found on {0} cannot use localized text in the MainMenu scene", this.gameObject));
			// Returning here also skips the event registration, labels and login hook below, so
			// nothing on this screen is refreshed later.
			return;
		}
		else
		{
			CoreObjectFactory.cofSingleton.CreateCoreObject( this.gameObject );
			CoreObject.QueueCoreObjectReady( this.gameObject, new CoreObject.GameObjectReadyDelegate( this.OnCoreObjectReady ) );
			
			SetLogoTexture();
		}

		// Right after VerifyCreate the event manager may still be null, so registration is
		// deferred to WaitForClient instead of failing.
		if( MonsterClient.Instance.ClientEventManager == null )
		{
			StartCoroutine( WaitForClient() );
		}
		else
		{
			MonsterClient.Instance.ClientEventManager.RegisterForEvent( Events.EVENT_ON_PLAYER_DATA_LOADED, OnPlayerDataLoaded );
		}

		if( m_labelPlayButton != null )
			m_labelPlayButton.text = m_playButtonText.Text;

		if( m_labelGameVersion )
		{
			m_labelGameVersion.text = MonsterClientUtility.GetGameVersionText();
		}

		// Each login result re-evaluates whether the save-data group is shown, because that
		// depends on the current authentication provider.
		LoginClient.Instance().OnLogin += OnLoginComplete;
		UpdateSaveDataText();
	}

	private void OnLoginComplete( AuthenProvider provider, LoginResult result, string cid, string pid )
	{
		UpdateSaveDataText();
	}

	private void OnDestroy()
	{
		if ( MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager != null )
		{
			MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_PLAYER_DATA_LOADED, OnPlayerDataLoaded );
		}
		
		if ( LoginClient.HasInstance )
		{
			LoginClient.Instance().OnLogin -= OnLoginComplete;
		}
	}	
	
	/// <summary>
	/// The user indicated that they wish to play!
	/// </summary>
	public void OnPlayButton()
	{
		// ensure we have a client
		if (MonsterClient.Instance == null)
		{
			Platform.Logging.Logger.LogError("MainMenu", "[MainMenuScreen] - PlayButton - MonsterClient is null.");
			return;
		}

		// ensure we have PlayerDataManager
		if (MonsterClient.Instance.PlayerDataManager == null)
		{
			Platform.Logging.Logger.LogError("MainMenu", "[MainMenuScreen] - PlayButton - PlayerDataManager is null.");
			return;
		}

		//Handle I1Notifications - We need to cancel down before scheduling up again
		//We know the user has clicked on the main menu explicitly 
		MonsterClient.Instance.CancelInactivityNotifications();
		MonsterClient.Instance.ScheduleInactivityNotifications();

		// The screen is hidden and NGUI's current tweener, current button and draw calls are
		// cleared before the zone switch.
		gameObject.SetActive(false);
		UITweener.current = null;
		UIButton.current = null;
		UIDrawCall.ReleaseAll();

		if (m_PlayButtonSound != null)
		{
			AudioManager.Instance().Play(m_PlayButtonSound.m_soundGroup, 0, 1f, null);
		}
		
		// load the cave
		if (m_firstLaunchScene == null || MonsterClient.Instance.PlayerDataManager.IsLevelCompleted(m_firstLaunchScene.m_sceneName) == true)
		{
			MonsterClient.Instance.StartZone(Constants.CAVE);
		}
		else
		{
			MonsterClient.Instance.StartZone(m_firstLaunchScene.m_sceneName);
		}
	}
	
	/// <summary>
	/// The user intents to adjust the game options.
	/// </summary>
	public void OnOptionsButton()
	{
		//The home button is hidden on this screen
		MainMenuOptionsWindow.Open(false);
	}

	protected void OnCoreObjectReady( GameObject a_parent )
	{
		// Runs only after the core object queued in Start is ready.
		MonsterClient.Instance.DoWelcomeBackMessage();
		PersistClient.Instance().FlushWeb();
	}
	
	/// <summary>
	/// Method used to set the logo texture on the UI.
	/// </summary>
	protected void SetLogoTexture()
	{
		// The asset path comes from a field, so a localized asset system can return a different
		// logo per locale; on null the current texture stays and an error is logged.
		Texture2D localizedLogo = AssetFactory.Instance().LoadAsset<Texture2D>( (AssetPath) m_logoTextureAssetPath );
		if( localizedLogo == null )
		{
			Platform.Logging.Logger.LogError("MainMenuScreen", "Unable to get localized logo for Locale[" + Singleton<KILocale>.Instance().Name + "] ; Texture Path - " + m_logoTextureAssetPath);
			return;
		}
		
		// update the UI
		m_logoUITexture.mainTexture = localizedLogo;
	}
	
	/// <summary>
	/// Called whenever Player Data is loaded from the cloud.
	/// </summary>
	protected void OnPlayerDataLoaded(EventParticipant a_participant, Events a_event)
	{
		SetLogoTexture();
		if( m_labelPlayButton != null )
			m_labelPlayButton.text = m_playButtonText.Text;
		UpdateSaveDataText();
	}
	
	protected void UpdateSaveDataText()
	{
		if( m_labelSaveData != null )
		{
			// Counts as logged in only when a LoginClient exists and its provider is neither
			// Facebook nor unsubscribed; the label text is set either way.
			bool logged_in = (LoginClient.HasInstance && LoginClient.Instance().GetAuthenProvider() != AuthenProvider.AP_FACEBOOK && LoginClient.Instance().GetAuthenProvider() != AuthenProvider.AP_UNSUBSCRIBED);
			if( m_saveDataGroup != null ) m_saveDataGroup.gameObject.SetActive(logged_in);
			m_labelSaveData.text = m_saveDataText.Text;
		}
	}

	private IEnumerator WaitForClient()
	{
		// Polls once per frame with no timeout, so registration never happens if the event manager
		// never appears.
		while( MonsterClient.Instance.ClientEventManager == null )
		{
			yield return null;
		}

		MonsterClient.Instance.ClientEventManager.RegisterForEvent( Events.EVENT_ON_PLAYER_DATA_LOADED, OnPlayerDataLoaded );
	}
}
