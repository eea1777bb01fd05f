/*
 * Specializes the patching screen. It drives NGUI progress bars and labels from the base patcher's
 * callbacks, shows rotating localized tips, uses its own privacy-policy and message-box prefabs,
 * and plays an intro cinematic. Start clears the labels, begins showing the client version once
 * ClientConfig is ready, then runs the base patching coroutine. After patching, OnGameInitialize
 * checks that the target scene's bundles are present. When coming from the splash screen, it also
 * stalls on data and store initialization through m_stallList. OnGameStart then picks the scene,
 * and FixResolutionBeforeLoad loads it.
 */
using Platform.Logging;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

// This derived MonoBehavior handles updating NGUI status
// text and progress bar synced to the AssetFactory update
// event stream.
public class UIPatching_Monster : UIPatching
{
  public GameObject m_messageBoxPrefab;
  public GameObject m_privacyPolicyPrefab;

  public List<MessagePromptData> m_messageDataList = new List<MessagePromptData>();

  public UISlider m_totalProgressBar;
  public UISlider m_fileProgressBar;

  public UILabel m_labelError;
  public UILabel m_labelFileDownload;
  public UILabel m_labelStatus;
  public UILabel m_labelLoopingText;
  public UILabel m_labelGameVersion;

  public GameObject m_root;

  public LocalizationText m_statusTextLoggingIn;
  public LocalizationText m_statusTextServerCheck;

  public bool m_displayFileDownload = false;
  public bool m_displayErrorText = false;

  public bool m_displayLoopingText = true;
  public float m_loopingTextTimeDelaySeconds = 5.0f;

  public float m_storeTimeout = 30.0f;

  /// <summary>
  /// Screens denser than this are scaled down in FixResolutionBeforeLoad.
  /// </summary>
  private const int TARGET_DPI = 400;

  public List<LocalizationText> m_loopingTextList = new List<LocalizationText>();

  private bool m_loopingTextStarted = false;
  /// <summary>
  /// Starts at 0, so the first GetNextDisplayText call treats index 0 as already shown.
  /// </summary>
  private int m_currentLoopingTextIndex = 0;

  /// <summary>
  /// Set by OnPatchUpdate on any patch event, errors included. OnGameStart uses it to choose the
  /// main menu over the saved scene.
  /// </summary>
  private bool m_patchDownloaded = false;

  private bool m_cinematicStarted = false;
  private Cinematic m_cinematic;

  #region Monobehavior Methods

  protected override IEnumerator Start()
  {
    Logger.LogStatus(SUB_SYSTEM, MonsterClient.GetMemoryDump());

    //print any warnings that debug window elements are not null
    //these will be turned off for release
    if ( m_displayErrorText || m_displayFileDownload )
    {
      Logger.LogWarning(SUB_SYSTEM, "Displaying debug error text or file name UI. " +
        "These flags should be turned off for release");
    }

    //clear any initial text
    if ( m_labelError )
    {
      m_labelError.text = string.Empty;
    }

    if ( m_labelFileDownload )
    {
      m_labelFileDownload.text = string.Empty;
    }

    if ( m_labelLoopingText )
    {
      m_labelLoopingText.text = string.Empty;
    }

    UpdateStatus( string.Empty );

    // Runs alongside patching instead of being awaited, so the version label can fill in at any
    // point.
    StartCoroutine( SetClientVersionCoroutine() );

    // proceed with synchronous patching and validation
    yield return StartCoroutine( base.Start() );

    if ( !m_fromSplashScreen )
    {
      // From the splash screen the tips start instead from OnPrePatchOfLocalizationComplete, and
      // StartLoopingText's flag stops a second call from starting a second loop.
      StartLoopingText();
    }
  }

  protected override void ShowPrivacyPolicy()
  {
    PrivacyPolicyWindow w = PrivacyPolicyWindow.CreateWindow( m_privacyPolicyPrefab );
    if ( w == null )
    {
      //If monster prefab is out of date/missing, use fallback system
      base.ShowPrivacyPolicy();
    }
    else
    {
      w.OnClose += HidePrivacyPolicy;
    }
  }

  private void HidePrivacyPolicy()
  {
    // Closing the window is taken as opting in.
    PrivacyPolicyOptedIn = true;
  }

  protected override IEnumerator WaitForLogin()
  {
    MonsterLoginManager.Instance.VerifyCreate();
    MonsterMarketingManager.Instance.VerifyCreate();

    // Blocks while the player has not logged in, and also for as long as the player is flagged
    // banned.
    while ( !MonsterLoginManager.Instance.HasLoggedIn ||
            MonsterLoginManager.Instance.PlayerBanned )
    {
      yield return null;
    }

    // The base coroutine is stepped by hand and each value it yields is passed on, so its waits
    // happen inside this coroutine.
    IEnumerator result = base.WaitForLogin();
    while ( result.MoveNext() )
    {
      yield return result.Current;
    }
  }

  protected override void AddUnlockCodes_MainGame()
  {
    base.AddUnlockCodes_MainGame();

    AddUnlockCodes_PlayerData( MonsterClient.GetUnlockCodes() );
  }

  protected override void ClearProgressOverlay()
  {
    base.ClearProgressOverlay();
    // Tells listeners, such as UIPopupController, that loading has finished. The event is skipped
    // when the client has no event manager yet.
    if ( MonsterClient.Instance.ClientEventManager != null )
    {
      MonsterClient.Instance.ClientEventManager.NotifyEvent( Events.EVENT_ON_ALL_OBJECTS_READY, null );
    }
  }

  protected override void OnValuesUpdated()
  {
    if ( m_totalProgressBar )
    {
      m_totalProgressBar.value = TotalProgressPercent;
    }
    if ( m_fileProgressBar )
    {
      m_fileProgressBar.value = FileProgress;
    }

    if ( m_labelFileDownload && m_displayFileDownload )
    {
      m_labelFileDownload.text = PatchingFile;
    }
  }
  #endregion Monobehavior Methods

  #region Overridden Methods

  protected override void LoadScene( string a_sceneName )
  {
    Logger.LogStatus( SUB_SYSTEM, "LoadScene - " + a_sceneName + " MonsterClient.HasInstance - " + MonsterClient.HasInstance );

    // From the splash screen, the main menu is loaded through SceneLoader, and every other scene
    // goes through StartZone when a client exists. Without a client instance, SceneLoader is
    // always used.
    if ( MonsterClient.HasInstance && ( !m_fromSplashScreen || a_sceneName != Constants.MAIN_MENU ) )
    {
      MonsterClient.Instance.StartZone( a_sceneName );
    }
    else
    {
      MonoSingleton<SceneLoader>.Instance.LoadScene( a_sceneName, true );
    }
  }

  protected override void OnPrePatchOfLocalizationComplete()
  {
    base.OnPrePatchOfLocalizationComplete();

    StartLoopingText();
  }

  protected override void OnPatchUpdate( AssetFactory_Patcher sender, AssetFactory_Patcher.PatchEventArgs args )
  {
    base.OnPatchUpdate( sender, args );

    AssetDownloader.DownloadEvent evt = args.Event;

    switch ( evt )
    {
      case AssetDownloader.DownloadEvent.Error:
        if ( m_labelError && m_displayErrorText )
        {
          m_labelError.text = "ERROR - " + args.ErrorMessage;
        }

        // The status line shows the error text even when debug error display is off.
        UpdateStatus( m_statusTextError.Text );
        break;
    }

    m_patchDownloaded = true;
  }

  protected override void DisplayMessagePrompt( MessagePromptType a_promptType )
  {
    // Without matching data the prompt still appears: the title is the type's integer value, the
    // body is its enum name, both responses are empty and the layout is OneButtonDescription. With
    // data, the title is that integer followed by ": " and the localized title.
    string title = ( (int)a_promptType ).ToString();
    string body = a_promptType.ToString();
    string resp1 = string.Empty;
    string resp2 = string.Empty;

    MessagePromptData data = GetMessageData( a_promptType );
    if ( data != null )
    {
      title += ": " + data.m_messageTitle.Text;
      body = data.m_messageBody.Text;
      resp1 = data.m_response1Text.Text;
      resp2 = data.m_response2Text.Text;
    }

    MessagePromptData.MessageLayout layout = data != null ? data.m_messageLayout : MessagePromptData.MessageLayout.OneButtonDescription;

    MessageBoxPatching.CreateMessageBox( m_messageBoxPrefab, layout, OnMessagePromptConfirm, OnMessagePromptDeny, title, body, resp1, resp2 );
  }

  protected MessagePromptData GetMessageData( MessagePromptType a_promptType )
  {
    if ( m_messageDataList != null )
    {
      // Returns the first entry whose type matches, so later duplicates are ignored and null
      // entries are skipped.
      foreach ( var data in m_messageDataList )
      {
        if ( data != null && data.m_messageType == a_promptType )
        {
          return data;
        }
      }
    }

    Logger.LogError( SUB_SYSTEM, "Unable to get MessageData from MessagePromptType - " + a_promptType );
    return null;
  }

  protected override void OnPatchingRestart()
  {
    if ( m_labelError )
    {
      m_labelError.text = string.Empty;
    }
  }

  protected override bool AllowDownloadDuringCinematic
  {
    get
    {
      return false;
    }
  }

  protected override void EnableProgressUI( bool a_enabled )
  {
    base.EnableProgressUI( a_enabled );

    NGUITools.SetActive( m_totalProgressBar.gameObject, a_enabled );
    NGUITools.SetActive( m_fileProgressBar.gameObject, a_enabled );
  }

  protected void StartLoopingText()
  {
    Logger.LogStatus( SUB_SYSTEM, "Localization PrePatch Complete - Looping Text = " + m_displayLoopingText );

    // The flag makes this idempotent: the first call starts the coroutine and later calls only
    // log.
    if ( m_displayLoopingText && !m_loopingTextStarted )
    {
      m_loopingTextStarted = true;
      StartCoroutine( DisplayLoopingText() );
    }
  }

  protected IEnumerator DisplayLoopingText()
  {
    while ( true )
    {
      // While localization is loading, the current text is left in place for another full delay.
      if ( !LocalizationLoadingInProgress )
      {
        string displayText = GetNextDisplayText();
        if ( m_labelLoopingText != null )
        {
          m_labelLoopingText.text = displayText;
        }
      }
      else
      {
        Logger.LogStatus( SUB_SYSTEM, "Looping text during localization load skipped." );
      }

      yield return new WaitForSeconds( m_loopingTextTimeDelaySeconds );
    }
  }

  protected string GetNextDisplayText()
  {
    if ( m_loopingTextList == null || m_loopingTextList.Count <= 0 )
    {
      return string.Empty;
    }

    // generate something random
    int random = UnityEngine.Random.Range( 0, m_loopingTextList.Count );

    // increment the random number if it was the last index we retrived
    // this prevents showing the same text twice in a row
    if ( random == m_currentLoopingTextIndex )
    {
      random++;
    }

    // If we incremented past the end of the array, return the index to the start
    if ( random >= m_loopingTextList.Count )
    {
      random = 0;
    }

    // Example with three texts and a last index of 2: a roll of 2 becomes 3, which wraps to 0,
    // while a roll of 1 is used as is. With a single text the wrap brings it back to 0, so that
    // text repeats.
    m_currentLoopingTextIndex = random;

    return m_loopingTextList[ m_currentLoopingTextIndex ].Text;
  }

  protected override void UpdateStatus( string a_status )
  {
    if ( m_labelStatus )
    {
      m_labelStatus.text = a_status;
    }
  }

  protected IEnumerator SetClientVersionCoroutine()
  {
    // Don't display the client version until Client database is initialized
    while ( !ClientConfig.Instance().IsInitialized )
    {
      // Polls once per frame, and the label is set only after ClientConfig reports initialized.
      yield return null;
    }

    if ( m_labelGameVersion )
    {
      m_labelGameVersion.text = MonsterClientUtility.GetGameVersionText();
    }
  }

  private IEnumerator DataInitCoroutine()
  {
    // Both handlers are subscribed before the first yield, so events raised during the following
    // frames reach them.
    MonsterClient.Instance.VerifyCreate();

    MonsterClient.Instance.OnPlayerDataManagerReady += OnPlayerDataManagerReady;
    MonsterClient.Instance.UpdateLoadingStatus += DataInitLoadingStatus;

    yield return null;

    DebugManager.Instance.VerifyCreate();

    yield return null;

    // We need the store to be initialized
    DateTime start = DateTime.Now;
    // TimeSpan.TotalSeconds is the whole elapsed time, so a timeout of any length can trigger.
    while ( !Store.Manager.IsOpen )
    {
      if ( (DateTime.Now - start).TotalSeconds > m_storeTimeout )
      {
        Logger.LogWarning( SUB_SYSTEM, "Store initialization appears stalled, moving on" );
        break;
      }

      yield return null;

    }

    // Removes one of the two stall entries added in OnGameInitialize, whether the store opened or
    // the wait timed out. OnPlayerDataManagerReady removes the other.
    m_stallList.Remove( Stall.AsyncCode );
  }

  private void OnPlayerDataManagerReady()
  {
    // Unsubscribes both handlers, so status updates stop reaching DataInitLoadingStatus once
    // player data is ready.
    MonsterClient.Instance.OnPlayerDataManagerReady -= OnPlayerDataManagerReady;
    MonsterClient.Instance.UpdateLoadingStatus -= DataInitLoadingStatus;
    m_stallList.Remove( Stall.AsyncCode );
  }

  public enum Status_Monster
  {
    Starting,
    Loading,
    LoggingIn,
    CheckingServer,
  }

  private void DataInitLoadingStatus( Status_Monster a_status )
  {
    LocalizationText statusText = null;
    switch ( a_status )
    {
      case Status_Monster.Starting:
        statusText = m_statusTextStarting;
        break;
      case Status_Monster.Loading:
        statusText = m_statusTextLoading;
        break;
      case Status_Monster.LoggingIn:
        statusText = m_statusTextLoggingIn;
        break;
      case Status_Monster.CheckingServer:
        statusText = m_statusTextServerCheck;
        break;
    }

    if ( statusText != null )
    {
      UpdateStatus( statusText.Text );
    }

    // Every status update also hides the progress bars, including statuses that have no text
    // mapped.
    EnableProgressUI( false );
  }

  protected override void OnCinematicStart()
  {
    Logger.LogStatus( SUB_SYSTEM, "OnCinematicStart" );

    if ( !m_cinematicStarted )
    {
      m_cinematicStarted = true;
      // The flag ensures only one cinematic is created even if start is signalled again. Update
      // watches m_cinematic to detect its end.
      m_cinematic = Cinematic.CreateCinematic( "UI/UI_Cutscene_Intro01.prefab" );
    }
  }

  protected override void OnBeginWaitingForCinematic()
  {
    Logger.LogStatus( SUB_SYSTEM, "OnBeginWaitingForCinematic acknowledged" );
  }

  protected override void Update()
  {
    base.Update();

    // The end is found by polling: once the created cinematic reads as null, the flag is cleared
    // and OnCinematicEnd runs once for that cinematic.
    if ( m_cinematicStarted && m_cinematic == null )
    {
      Logger.LogStatus( SUB_SYSTEM, "OnCinematicEnd accepted" );
      m_cinematicStarted = false;
      OnCinematicEnd();
    }
  }

  protected override void OnGameInitialize()
  {
    base.OnGameInitialize();

    // From the splash screen the main menu's bundles are checked; otherwise the destination
    // scene's bundles are checked.
    string sceneName = m_fromSplashScreen ? m_mainMenuScene : DestinationSceneName;

    if ( AssetFactory_Patcher.UseBundles )
    {
      string bundle = AssetFactory_Patcher.Instance().Bundles.GetBundleNameForScene( sceneName );
      if ( string.IsNullOrEmpty( bundle ) )
      {
        Logger.LogError( SUB_SYSTEM, "Unable to get bundle name for scene - " + sceneName );
        return;
      }

      bool first = AssetFactory_Patcher.Instance().Bundles.VerifyRequiredBundles( bundle, false );

      Logger.LogStatus( SUB_SYSTEM, "Patching Complete - Bundles Ready for scene [" + sceneName + "] = " + first );

      // A failed check records the error and opens the verify-failure prompt. Returning here also
      // skips data initialization.
      if ( !first )
      {
        m_patchingError = true;
        m_errorString = "Bundles for scene " + sceneName + " not ready. Cannot load scene. Player must restart or quit patching.";
        m_errorCode = AssetDownloader.ResultCode.Unknown;

        Logger.LogError( SUB_SYSTEM, m_errorString );
        OpenMessagePrompt( MessagePromptType.FAILED_TO_VERIFY, Stage.Check_Content );
        return;
      }
    }

    if ( m_fromSplashScreen )
    {
      // m_dataInitialized stops the stalls and DataInitCoroutine from being added again if this
      // runs more than once.
      if ( !m_dataInitialized )
      {
        Logger.LogStatus( SUB_SYSTEM, "StartDataInit - Initializing Data" );
        UpdateStatus( m_statusTextInitializing.Text );

        // we must stall until the store is ready
        // a race condition can take place between when this occurs and SetScore
        // in GameFlow where it will call GetOffer returning incorrect data.
        m_stallList.Add( Stall.AsyncCode );

        // we must also stall on player data manager's construction to spawn decorations for our current cave when we enter the game!
        m_stallList.Add( Stall.AsyncCode );

        StartCoroutine( DataInitCoroutine() );
        m_dataInitialized = true;
      }
    }
  }

  protected override void OnGameStart()
  {
    string sceneToLoad;
    if ( m_fromSplashScreen )
    {
      if ( m_patchDownloaded )
      {
        sceneToLoad = m_mainMenuScene;
      }
      else
      {
        // Without any patch event, the scene saved under SAVED_SCENE_KEY is resumed, defaulting to
        // the main menu. The key is deleted in both branches, so it is used at most once.
        sceneToLoad = PlayerPrefs.GetString( Constants.SAVED_SCENE_KEY, m_mainMenuScene );
      }
      PlayerPrefs.DeleteKey( Constants.SAVED_SCENE_KEY );
    }
    else
    {
      // Outside the splash flow, a patching error sends the player to the cancellation scene.
      sceneToLoad = m_patchingError ? CancellationSceneName : DestinationSceneName;
    }

    StartCoroutine( FixResolutionBeforeLoad( sceneToLoad ) );
  }

  protected IEnumerator FixResolutionBeforeLoad( string a_sceneToLoad )
  {
    if ( Screen.dpi > TARGET_DPI )
    {
      m_root.SetActive( false );
      yield return new WaitForSeconds( 0.1f ); //Ensure that the UI is actually hidden before splash fades out
      // Example: a 480 dpi screen at 1440x2560 gives a factor of 1.2 and a new full-screen
      // resolution of 1200x2133, after which CurrentDPI is recorded as 400.
      float reductionFactor = Screen.dpi / TARGET_DPI;
      Screen.SetResolution( Mathf.RoundToInt( Screen.width / reductionFactor ), Mathf.RoundToInt( Screen.height / reductionFactor ), true );
      MonsterClient.Instance.CurrentDPI = (float)TARGET_DPI;
    }

    Logger.LogStatus( SUB_SYSTEM, "Loading Next Scene - " + a_sceneToLoad + " ; patching error - " + m_patchingError );
    LoadScene( a_sceneToLoad );
  }
  #endregion Overridden Methods

  #region Utility Classes

  /// <summary>
  /// Inspector-edited text and layout for one MessagePromptType, looked up by GetMessageData.
  /// </summary>
  [System.Serializable]
  public class MessagePromptData
  {
    public enum MessageLayout
    {
      OneButtonIcon,
      OneButtonDescription,
      TwoButtonDescription,
    }

    public MessagePromptType m_messageType;

    public LocalizationText m_messageTitle;
    public LocalizationText m_messageBody;

    public MessageLayout m_messageLayout;

    public LocalizationText m_response1Text;
    public LocalizationText m_response2Text;
  }
  #endregion Utility Classes
}
