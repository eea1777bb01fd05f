/*
 * Runs the account login and reacts to server conditions that force the client to stop. Start
 * subscribes four KIWWW events and opens the LoginClient. When login reports back, OnLoginComplete
 * either handles a failed result or records the new PID, starts analytics and marketing, and
 * launches WaitForClient, which waits for the game client, the login flag and the exchange before
 * setting up persistence and the services that follow. The invalid-token, out-of-date and ban
 * handlers each act only the first time and show a message box; the first three route its OK
 * button into ProcessShutDownEvent, which quits at the main menu or sends the client back there
 * first.
 */
using System;
using System.Collections;
using Platform.Logging;
using Platform.CrossPromo;
using Platform.Analytics;
using Platform.Mailbox;
using Platform.Utility;
using UnityEngine;

public class MonsterLoginManager : MonoSingleton<MonsterLoginManager>
{
	/// <summary>
	/// Signature of the callback that PingServer calls once the ping is done, with the ping object
	/// and the reachability status read at that moment.
	/// </summary>
	public delegate void ServerConnectionCallback( PingService a_ping, ReachabilityStatus a_status );

	private const string AUTHEN_KEY = "titans";
	private const string SUBSYSTEM = "LOGIN";
	/// <summary>
	/// Passed to PromoManager.Initialize as the last step of WaitForClient.
	/// </summary>
	private const int CROSS_PROMO_CONFIG_TID = 1497036029;

	[Header("Error Messages")]
	[SerializeField][Tooltip("Text displayed when the player attempts to login on multiple devices with the same account at the same time.")]
	private LocalizationText m_invalidUserAccountBody;
	[SerializeField][Tooltip("Title displayed when the player attempts to login on multiple devices with the same account at the same time.")]
	private LocalizationText m_invalidUserAccountTitle;
	[SerializeField][Tooltip("Text displayed when the network is unavailable during login.")]
	private LocalizationText m_multipleLoginErrorBody;
	[SerializeField][Tooltip("Title displayed when the network is unavailable during login.")]
	private LocalizationText m_multipleLoginErrorTitle;
	[SerializeField][Tooltip("Text displayed when the player's device has been banned.")]
	private LocalizationText m_playerBannedBody;
	[SerializeField][Tooltip("Title displayed when the player's device has been banned.")]
	private LocalizationText m_playerBannedTitle;
	[SerializeField][Tooltip("Text displayed on the first button when the player's device has been banned.")]
	private LocalizationText m_playerBannedButtonAText;
    [SerializeField][Tooltip("Text displayed on the second button when the player's device has been banned.")]
    private LocalizationText m_playerBannedButtonBText;
    [SerializeField][Tooltip("Message box prefab to use when the player's device has been banned.")]
    private GameObject m_playerBannedMessageBoxPrefab;
    [SerializeField][Tooltip("Title displayed on the help ticket error window when the player's device has been banned.")]
    private LocalizationText m_cannotOpenCSRTicketTitle;
    [SerializeField][Tooltip("Text displayed on the help ticket error window when the player's device has been banned.")]
    private LocalizationText m_cannotOpenCSRTicketText;
	[SerializeField][Tooltip("Text displayed when unable to contact the login server.")]
	private LocalizationText m_unableToContactServersBody;
	[SerializeField][Tooltip("Title displayed when unable to contact the login server.")]
	private LocalizationText m_unableToContactServersTitle;
	[SerializeField][Tooltip("Text displayed when the client is out of date.")]
	private LocalizationText m_clientOutOfDateBody;
	[SerializeField][Tooltip("Title displayed when the client is out of date.")]
	private LocalizationText m_clientOutOfDateTitle;
	[SerializeField][Tooltip("Text displayed when the game data is out of date.")]
	private LocalizationText m_dataOutOfDateBody;
	[SerializeField][Tooltip("Title displayed when the game data is out of date.")]
	private LocalizationText m_dataOutOfDateTitle;

    /// <summary>
    /// Set by the first device-banned event; later events return early, so the customer support
    /// handlers are attached only once. PlayerBanned exposes it.
    /// </summary>
    private bool m_banProcessed = false;
    /// <summary>
    /// Records named checkpoints under the LOGIN subsystem, one in Start and one when each login
    /// completes.
    /// </summary>
    CheckpointLogger m_elapsed = new CheckpointLogger(SUBSYSTEM);

	/// <summary>
	/// Filled in Start from the "Social" player preference; null when that string is missing or is
	/// not an AuthenProvider name.
	/// </summary>
	public AuthenProvider? SavedAuthenticator {
		get;
		set;
	}
	public bool HasLoggedIn {
		get;
		protected set;
	}
	/// <summary>
	/// InvalidTokenState, ClientOutOfDate and DataOutOfDate are each set true by their handler and
	/// never reset in this class; any of them makes ClientMustShutDown true.
	/// </summary>
	public bool InvalidTokenState {
		get;
		protected set;
	}
	public bool ClientOutOfDate {
		get;
		protected set;
	}
	public bool DataOutOfDate
    {
		get;
		protected set;
	}
	/// <summary>
	/// Set by ProcessShutDownEvent when the client is outside the main menu; while it is true,
	/// AttemptOnline returns false.
	/// </summary>
	public bool WaitingToClose
    {
		get;
		protected set;
	}
	public bool ClientMustShutDown {
		get { return this.InvalidTokenState || this.ClientOutOfDate || this.DataOutOfDate || this.WaitingToClose; }
	}
	public bool PlayerBanned {
		get { return this.m_banProcessed; }
	}
	/// <summary>
	/// Read by WaitForClient when it sets up persistence and then cleared, so a true value applies
	/// to one login only.
	/// </summary>
	public bool OverridePersistenceOnLogin {
		get;
		set;
	}

	public LocalizationText InvalidUserAccountBody {
		get { return this.m_invalidUserAccountBody; }
	}
	public LocalizationText InvalidUserAccountTitle {
		get { return this.m_invalidUserAccountTitle; }
	}
	public LocalizationText MultipleLoginErrorBody {
		get { return this.m_multipleLoginErrorBody; }
	}
	public LocalizationText MultipleLoginErrorTitle {
		get { return this.m_multipleLoginErrorTitle; }
	}
	public LocalizationText PlayerBannedBody {
		get { return this.m_playerBannedBody; }
	}
	public LocalizationText PlayerBannedTitle {
		get { return this.m_playerBannedTitle; }
	}
	public LocalizationText PlayerBannedButtonAText {
		get { return this.m_playerBannedButtonAText; }
	}
	public LocalizationText PlayerBannedButtonBText {
		get { return this.m_playerBannedButtonBText; }
	}
	public LocalizationText UnableToContactServersBody {
		get { return this.m_unableToContactServersBody; }
	}
	public LocalizationText UnableToContactServersTitle {
		get { return this.m_unableToContactServersTitle; }
	}

	/// <summary>
	/// Starts as LoginClient's PID in Start and is replaced by the PID of each completed login;
	/// PreviousPID keeps the value it replaced.
	/// </summary>
	public string CurrentPID {
		get;
		protected set;
	}
	public string PreviousPID {
		get;
		protected set;
	}

	protected override bool DestroyGameObjectOnQuit
    {
		get { return true; }
	}

	/// <summary>
	/// Logs an error and returns null when an instance already exists; otherwise instantiates the
	/// login manager prefab.
	/// </summary>
	private static MonsterLoginManager CreateSingleton()
    {
		if (MonsterLoginManager.HasInstance)
        {
			Logger.LogError( SUBSYSTEM, "Attempt to create MonsterLoginManager that already exists" );
			return null;
		}

		return AssetFactory.Instance().InstantiateComponent<MonsterLoginManager>( (AssetPath)"Game/LoginManager.prefab" );
	}

	private void Start()
	{
		m_elapsed.Checkpoint( "Initializing LoginManager" );

    	if ( MonsterClient.HasInstance )
    	{
    		MonsterClient.Instance.DisplayLoadingAnim();
    	}

		// The handlers added here are removed in OnDestroy, so both lists must stay in step.
		KIWWW.InvalidTokenEvent += this.OnInvalidToken;
		KIWWW.DeviceBannedEvent += this.OnDeviceBanned;
		KIWWW.ClientOutOfDateEvent += this.OnClientOutOfDate;
		KIWWW.DataOutOfDateEvent += this.OnDataOutOfDate;

        LoginClient login = LoginClient.Instance();

        try
        {
            this.CurrentPID = login.GetPID();

            try
            {
                // Enum.Parse throws on an empty or unknown name; the catch turns that into a null
                // provider.
                this.SavedAuthenticator = (AuthenProvider?)Enum.Parse( typeof( AuthenProvider ), PlayerPrefs.GetString( "Social", String.Empty ) );
            }
            catch ( Exception )
            {
                this.SavedAuthenticator = null;
            }

            bool persist = true;

            login.OnLogin += this.OnLoginComplete;
            // 24 * 60 * 60 is 86400, the count of seconds in a day.
            login.LoginInterval = 24 * 60 * 60;
            login.Open( AUTHEN_KEY, persist );
        }
        catch ( Exception )
        {
        }
	}

	/// <summary>
	/// The HasInstance check keeps teardown from calling LoginClient.Instance() when no login
	/// client exists.
	/// </summary>
	protected override void OnDestroy()
	{
		if ( LoginClient.HasInstance )
        {
			LoginClient.Instance().OnLogin -= this.OnLoginComplete;
		}

		KIWWW.InvalidTokenEvent -= this.OnInvalidToken;
		KIWWW.DeviceBannedEvent -= this.OnDeviceBanned;
		KIWWW.ClientOutOfDateEvent -= this.OnClientOutOfDate;
		KIWWW.DataOutOfDateEvent -= this.OnDataOutOfDate;

		base.OnDestroy();
	}

	/// <summary>
	/// Passes the flag through to Logoff and removes the loading animation that Start may have
	/// shown.
	/// </summary>
	public void Logout( bool a_useUnsubscribed )
    {
		LoginClient.Instance().Logoff( a_useUnsubscribed );

    	if ( MonsterClient.HasInstance )
    		MonsterClient.Instance.RemoveLoadingAnim();
	}

	/// <summary>
	/// The callback runs once the ping reports done; if the ping is already done on the first
	/// check, it runs within this call.
	/// </summary>
	public void PingServer( ServerConnectionCallback a_callback )
	{
		this.StartCoroutine( this.WaitForPing( a_callback ) );
	}

	/// <summary>
	/// With no game client, or with either level name at the main menu, the app quits, first
	/// opening the store when the client is out of date. Otherwise it sets WaitingToClose, raises
	/// the all-objects-ready event, allows a scene change and starts the main menu zone.
	/// </summary>
	public void ProcessShutDownEvent()
	{
		if ( !MonsterClient.HasInstance || MonsterClient.Instance.LoadedLevelName == Constants.MAIN_MENU || Application.loadedLevelName == Constants.MAIN_MENU )
        {
			if ( this.ClientOutOfDate )
            {
				string storeUrl = ClientConfig.Instance().Get<string>( "ClientUpdateURL" );

				// An empty or missing ClientUpdateURL falls back to opening the native store page.
				if ( String.IsNullOrEmpty( storeUrl ) )
                {
					NativeStore.Open( "com.SelnoDex.RiseAndDestroy", null );
				}
                else
                {
					Application.OpenURL( storeUrl );
				}
			}

			Application.Quit();
		}
        else
        {
			this.WaitingToClose = true;

			if ( MonsterClient.Instance.ClientEventManager != null )
            {
				MonsterClient.Instance.ClientEventManager.NotifyEvent( Events.EVENT_ON_ALL_OBJECTS_READY );
			}

			MonsterClient.Instance.AllowSceneChange = true;

			MonsterClient.Instance.StartZone( Constants.MAIN_MENU );
		}
	}

	/// <summary>
	/// Does nothing and returns false when the token is invalid or a shutdown is pending. Otherwise
	/// it flushes pending web persistence, then reopens login only when the player is logged out
	/// with a non-anonymous provider; in every other case, including a logged-out anonymous player,
	/// it invokes the player-data-ready callback.
	/// </summary>
	public bool AttemptOnline()
	{
		if ( this.InvalidTokenState || this.WaitingToClose )
        {
			return false;
		}

		PersistClient.Instance().FlushWeb();

		if ( !LoginClient.Instance().IsLoggedIn() && LoginClient.Instance().GetAuthenProvider() != AuthenProvider.AP_ANON )
        {
			LoginClient.Instance().Open( AUTHEN_KEY );
        }
        else
        {
            if ( MonsterClient.Instance.OnPlayerDataManagerReady != null )
            {
            	MonsterClient.Instance.OnPlayerDataManagerReady.Invoke();
            }
        }

		return true;
	}

	/// <summary>
	/// Only the first ban event attaches the support handlers and shows the ban box.
	/// </summary>
	private void OnDeviceBanned()
	{
        if ( this.m_banProcessed )
            return;

        this.m_banProcessed = true;

        KICustomerSupport.Instance.OnError += OnCustomerSupportError;
        KICustomerSupport.Instance.OnClose += OnCustomerSupportClose;

        ShowDeviceBannedMessageBox();
	}

    private void ShowDeviceBannedMessageBox()
    {
        // Button A opens a support ticket and button B quits the application.
        UIPatching_Monster.MessagePromptData.MessageLayout uiButtonLayout = UIPatching_Monster.MessagePromptData.MessageLayout.TwoButtonDescription;

        MessageBoxPatching.CreateMessageBox(m_playerBannedMessageBoxPrefab, uiButtonLayout, OpenSupportTicketWindow, Application.Quit, PlayerBannedTitle.Text, PlayerBannedBody.Text, PlayerBannedButtonAText.Text, PlayerBannedButtonBText.Text);
    }

    private void OpenSupportTicketWindow()
    {
        // A false return is handled the same way as the support error event, by showing the error
        // box.
        bool success = KICustomerSupport.Instance.CreateSupportTicket();
        if(!success)
        {
            OnCustomerSupportError();
        }
    }

    private void OnCustomerSupportClose(bool a_hasError)
    {
        // Closing support without an error shows the ban box again, so the player returns to it
        // after each ticket.
        if(!a_hasError)
        {
            ShowDeviceBannedMessageBox();
        }
    }

    private void OnCustomerSupportError()
    {
        // Pressing OK on the error box brings the ban box back.
        MessageBox msgBox = MessageBox.OpenOkMessageBox(m_cannotOpenCSRTicketTitle.Text, m_cannotOpenCSRTicketText.Text, ShowDeviceBannedMessageBox, null);
    }

	private void OnInvalidToken()
	{
		// An invalid token is reported to the player with the multiple-login title and body.
		if ( !this.InvalidTokenState ) {
			this.InvalidTokenState = true;

			this.MessageBoxForShutDown( this.MultipleLoginErrorTitle, this.MultipleLoginErrorBody );
		}
	}

	private void OnClientOutOfDate()
	{
		if ( !this.ClientOutOfDate ) {
			this.ClientOutOfDate = true;
			this.MessageBoxForShutDown(this.m_clientOutOfDateTitle, this.m_clientOutOfDateBody );
		}
	}

	private void OnDataOutOfDate()
	{
		if ( !this.DataOutOfDate ) {
			this.DataOutOfDate = true;
			this.MessageBoxForShutDown( this.m_dataOutOfDateTitle, this.m_dataOutOfDateBody );
		}
	}

	/// <summary>
	/// Raises the all-objects-ready event when a client event manager exists, opens an OK box whose
	/// button calls ProcessShutDownEvent, then pauses the game client.
	/// </summary>
	private void MessageBoxForShutDown( LocalizationText a_title, LocalizationText a_body )
	{
		if ( MonsterClient.HasInstance && MonsterClient.Instance.ClientEventManager != null ) {
			MonsterClient.Instance.ClientEventManager.NotifyEvent( Events.EVENT_ON_ALL_OBJECTS_READY );
		}

		MessageBox.OpenOkMessageBox( a_title.Text, a_body.Text, this.ProcessShutDownEvent );

		if ( MonsterClient.HasInstance )
        {
			MonsterClient.Instance.Pause();
		}
	}

	private void OnLoginComplete( AuthenProvider a_eProvider, LoginResult a_eResult, string a_sCID, string a_sPID )
	{
		Logger.LogStatus( SUBSYSTEM, string.Format( "LoginComplete: Result={1} AuthProvider={0} CID={2} PID={3}", a_eProvider, a_eResult, a_sCID, a_sPID ) );
		m_elapsed.Checkpoint( "Initializing Subsystems" );
		
		// Disabled or invalid-CID results show the account box and log out when it is dismissed.
		// Fail or internal-error results log out for AP_FACEBOOK; for any other provider they fall
		// through. Out-of-date results go to their shutdown handlers. Every result not returned
		// here is logged as an error and then handled the same as a successful login.
		if ( a_eResult != LoginResult.LR_OK )
        {
			switch ( a_eResult )
            {
                case LoginResult.LR_DISABLED:
                case LoginResult.LR_INVALID_CID:

				MessageBox.OpenOkMessageBox( this.InvalidUserAccountTitle.Text, this.InvalidUserAccountBody.Text, () =>
                {
					Logout( false );
				} );
				return;

			case LoginResult.LR_FAIL:
			case LoginResult.LR_INTERNAL_ERROR:
				if ( a_eProvider == AuthenProvider.AP_FACEBOOK ) {
					// If the previous provider string is "AP_ANON", CompareOrdinal returns 0 and
					// Logout gets false; any other value gives true.
					Logout( string.CompareOrdinal( LoginClient.Instance().GetPreviousAuthenProvider(), AuthenProvider.AP_ANON.ToString() ) != 0 );
					return;
				}
				break;

			case LoginResult.LR_CLIENT_OUT_OF_DATE:
				this.OnClientOutOfDate();
				return;
			case LoginResult.LR_DATA_OUT_OF_DATE:
				this.OnDataOutOfDate();
				return;
        }
			Logger.LogError( SUBSYSTEM, string.Format( "Failed to login: Result={0}", a_eResult ) );
		}

		// Runs only for results that did not return above, so PreviousPID holds the PID from
		// before this login.
		this.PreviousPID = this.CurrentPID;
		this.CurrentPID = a_sPID;

        Analytics.Instance().Init(a_sCID);
        MonsterMarketingManager marketingManager = MonsterMarketingManager.Instance;
        marketingManager.Init( a_sCID );
        marketingManager.PostEvent( "Login" );
		if ( a_eProvider == AuthenProvider.AP_FACEBOOK ) {
			marketingManager.PostEvent( "facebookLogin" );
		}

		this.HasLoggedIn = true;

		// HasLoggedIn is already true here, so WaitForClient's wait on that flag passes at once
		// when started from this method.
		this.StartCoroutine( this.WaitForClient() );
	}

	/// <summary>
	/// Polls once per frame, first for the game client and then for the exchange. SetupPersistence
	/// therefore runs after the exchange is initialized and before Client initialization and the
	/// ledger upload.
	/// </summary>
	private IEnumerator WaitForClient()
	{
		while ( !MonsterClient.HasInstance )
        {
			yield return null;
        }

		MonsterClient client = MonsterClient.Instance;

		// The loading animation is left out while the patching scene is loaded.
		if ( client.LoadedLevelName != "PatchingScene" )
        {
			client.DisplayLoadingAnim();
		}

		client.DoLoadingStatusUpdate( UIPatching_Monster.Status_Monster.CheckingServer );

		while ( !this.HasLoggedIn )
        {
			yield return null;
        }

		LoginClient login = LoginClient.Instance();

		client.RegisterPushNotifications();

		while ( !Accounting.Exchange.IsInitialized )
        {
			yield return null;
        }

		client.SetupPersistence( login.GetAuthenProvider(), login.GetLoginState(), this.OverridePersistenceOnLogin );
		this.OverridePersistenceOnLogin = false;

		Client.Instance().Initialize( login.GetCID(), login.GetAuthenProvider().GetWebName() );
		Accounting.Ledger.UploadLedger();

		DailyRewardClient.Instance().Initialize( login.GetCID() );
		// Automatic mail (currency adjustments, log levels) is applied as the account logs in, and the
		// leaderboard client starts so that scores kept in its backup file are sent again.
		Client.Instance().ProcessAutomaticMail( a_success => Logger.LogStatus( SUBSYSTEM, "Automatic mail processed: " + a_success ) );
		Platform.Leaderboards.LeaderboardManager.Instance();

        // Cross promotion is initialized last, using the fixed config id.
        PromoManager promoMngr = PromoManager.Instance;
        promoMngr.Initialize( CROSS_PROMO_CONFIG_TID );
	}

	/// <summary>
	/// Polls the ping once per frame until it is done, logs the result with the reachability
	/// status, and calls the callback only when one was given.
	/// </summary>
	private IEnumerator WaitForPing( ServerConnectionCallback OnPing )
	{
		Logger.LogStatus( SUBSYSTEM, "TestServerConnection" );

		PingService ping = new PingService();
		ping.Ping();

		while ( !ping.IsDone )
		{
			yield return null;
        }

		Logger.LogStatus( SUBSYSTEM, ping + " ; Reachability - " + Reachability.CurrentStatus );

		if ( OnPing != null )
			OnPing( ping, Reachability.CurrentStatus );
	}
}
