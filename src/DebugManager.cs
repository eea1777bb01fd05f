/*
 * Loads an optional CSR command file from streaming assets at startup and turns on CSR mode only
 * when at least one command registers. Init starts the LoadCSR coroutine, which reads or downloads
 * the bytes, decodes them if encrypted and passes them to Load. Load parses them into a
 * CSRCommandList, and RegisterCommandList hands each entry to MonsterCSRCommands. Once CSREnabled
 * is set, OnCSREnabled applies the debug settings prefab and restores the dialog flags from
 * PlayerPrefs. From then on, Update watches for a two-finger hold that toggles the CSR menu.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Platform.Logging;
using Platform.Security;

using UnityEngine;

[AddComponentMenu( "Miscellaneous/DebugManager" )]
public class DebugManager : MonoSingleton<DebugManager>
{
    public const string CSR_CONFIG_FILE_NAME = "CSRCommands.xml";

    public DebugManagerSettings DebugSettings { get; set; }
    public bool CSREnabled { get; set; }

    private GameObject m_csrObject = null;

    /// <summary>
    /// These five fields track the two-finger hold and are used only by Update: the hold's start
    /// time and position, whether the fingers moved, and whether the menu has already toggled
    /// during this hold.
    /// </summary>
    private bool m_isDoubleTouching;
    private float m_tapStartTime;
    private bool m_longTap;
    private bool m_posShifted;
    private Vector3 m_startPos;

    private bool m_alwaysSkipDialogs;

    /// <summary>
    /// PlayerPrefs key under which the flag is stored as bool.ToString text ("True"/"False"), which
    /// bool.Parse in OnCSREnabled reads back.
    /// </summary>
    private static readonly string skip_dialog_string = "Debug_SkipDialog";

    public bool AlwaysSkipDialogs
    {
        get { return m_alwaysSkipDialogs; }
        set
        {
            m_alwaysSkipDialogs = value;
            // The flag is saved to PlayerPrefs at once, so it survives restarts even though it is
            // reloaded only when CSR is enabled.
            PlayerPrefs.SetString( skip_dialog_string, m_alwaysSkipDialogs.ToString() );
        }
    }

    private bool m_alwaysRepeatDialogs;

    private static readonly string repeat_dialog_string = "Debug_AlwaysRepeatDialog";

    public bool AlwaysRepeatDialogs
    {
        get { return m_alwaysRepeatDialogs; }
        set
        {
            m_alwaysRepeatDialogs = value;
            PlayerPrefs.SetString( repeat_dialog_string, m_alwaysRepeatDialogs.ToString() );
        }
    }

    /// <summary>
    /// Unlike the dialog flags, this flag lives only in memory and is never written to PlayerPrefs.
    /// </summary>
    private bool m_skipTutorials = false;

    public bool SkipTutorials
    {
        get { return m_skipTutorials; }
        set { m_skipTutorials = value; }
    }

    private bool m_logDamage = false;

    public bool LogDamage
    {
        get { return m_logDamage; }
        set { m_logDamage = value; }
    }

    protected override void Init()
    {
        base.Init();

        // LoadCSR runs as a coroutine because the web branch has to wait across frames for its
        // request to finish.
        StartCoroutine( LoadCSR() );
    }

    private IEnumerator LoadCSR()
    {
        //Determine whether the xml file path uses a web request or the regular path
        string csrFilePath = Application.streamingAssetsPath + '/' + CSR_CONFIG_FILE_NAME;
        byte[] fileText = null;
        // A path that carries a URL scheme cannot be opened through System.IO, so it is fetched
        // with WWW instead.
        if ( csrFilePath.Contains( "://" ) )
        {
            WWW webRequest = new WWW( csrFilePath );
            // Polls once per frame until the download has finished.
            while ( !webRequest.isDone )
            {
                yield return null;
            }

            // If the download reports an error, fileText stays null, which is handled the same way
            // as a missing file.
            if ( string.IsNullOrEmpty( webRequest.error ) )
            {
                fileText = webRequest.bytes;
            }
        }
        else
        {
            try
            {
                // A missing file is not treated as an error: fileText stays null and CSR stays
                // disabled.
                if ( File.Exists( csrFilePath ) )
                {
                    fileText = File.ReadAllBytes( csrFilePath );
                }
            }
            catch ( System.Exception ex )
            {
                Logger.LogError( "DebugManager", "Cannot successfully read file at path[" + csrFilePath + "] Exception - " + ex.Message );
            }
        }

        if ( fileText != null )
        {
            // An encrypted file is decoded before parsing, while plain bytes go to Load unchanged.
            if ( SecureFile.IsEncrypted( fileText ) )
            {
                fileText = SecureFile.Decode( fileText );
            }

            Load( fileText );
        }

        // MonsterCSRCommands is queried only when CSR is enabled; otherwise the logged count is 0.
        int commandCount = CSREnabled ? Singleton<MonsterCSRCommands>.Instance().CommandCount : 0;
        Logger.LogStatus( "DebugManager", "CSRConfig finished - CSRFileExists[" + ((fileText == null) ? "No" : "Yes") + "] CSREnabled[" + CSREnabled + "] CommandCount[" + commandCount + "]" );
    }

    protected void Load( byte[] a_xml )
    {
        CSRCommandList commandListObject = null;
        try
        {
            SerializerXML commandListData = new SerializerXML();
            // A parse or load exception is logged and leaves commandListObject null, and
            // RegisterCommandList then rejects it.
            commandListData.ParseXML( a_xml );

            // The 'as' cast yields null when the root object is not a CSRCommandList, which has
            // the same outcome as a parse failure.
            commandListObject = commandListData.Load( PropertyFlags.PF_SAVE ) as CSRCommandList;
        }
        catch ( System.Exception ex )
        {
            Logger.LogError( "DebugManager", "SerializerXML Exception reading File[" + CSR_CONFIG_FILE_NAME + "] - " + ex.Message );
        }

        // CSR turns on only if at least one command registered, so a file whose entries all fail
        // leaves it off.
        if ( RegisterCommandList( commandListObject ) )
        {
            CSREnabled = true;
            OnCSREnabled();
        }
    }

    protected bool RegisterCommandList( CSRCommandList a_commandList )
    {
        // Returns false for a null list, a null inner list or an empty list, before
        // MonsterCSRCommands is touched.
        if ( a_commandList == null || a_commandList.m_csrCommands == null || a_commandList.m_csrCommands.Count <= 0 )
        {
            return false;
        }

        bool anySuccess = false;
        // Every entry is attempted even after one succeeds, and null entries are skipped. For
        // example, with three entries where only the second registers, all three are tried and the
        // method returns true.
        foreach ( CSRCommandEntry commandEntry in a_commandList.m_csrCommands )
        {
            if ( commandEntry == null )
                continue;

            if ( Singleton<MonsterCSRCommands>.Instance().RegisterCommand( commandEntry ) )
                anySuccess = true;
        }

        return anySuccess;
    }

    private void OnCSREnabled()
    {
        // If the prefab or its DebugManagerSettings component is missing, the method returns
        // early. CSREnabled is already true at that point, but DebugSettings stays null and the
        // dialog flags keep their in-memory values.
        GameObject debugSettingsObject = AssetFactory.Instance().LoadAsset( "Game/DebugSettings.prefab" ) as GameObject;
        if ( debugSettingsObject == null )
        {
            return;
        }

        DebugSettings = debugSettingsObject.GetComponent<DebugManagerSettings>();
        if ( DebugSettings == null )
        {
            return;
        }

        CSRInputController.ApplySettings( DebugSettings );

        // The fields are assigned directly rather than through the setters, so nothing is written
        // back to PlayerPrefs.
        m_alwaysSkipDialogs = bool.Parse( PlayerPrefs.GetString( skip_dialog_string, "False" ) );
        m_alwaysRepeatDialogs = bool.Parse( PlayerPrefs.GetString( repeat_dialog_string, "False" ) );
    }

    private void Update()
    {
        if ( CSREnabled == false )
            return;

        // Only exactly two touches count; a third finger, or lifting one, resets the gesture state
        // on the next frame.
        if ( Input.touchCount == 2 )
        {
            if ( !m_isDoubleTouching )
            {
                m_isDoubleTouching = true;
                m_tapStartTime = Time.time;
                m_longTap = false;
                m_posShifted = false;
                m_startPos = Input.mousePosition;
            } else
            {
                // Moving more than 5 units from the start position cancels the hold for the rest
                // of this touch, and Vector2.Distance ignores z.
                if ( Vector2.Distance( Input.mousePosition, m_startPos ) > 5.0f )
                {
                    m_posShifted = true;
                }

                // For example, if the touch starts at t=10.0 and does not move, the first frame
                // after t=11.0 toggles the menu once, and m_longTap blocks further toggles until
                // the fingers lift.
                if ( !m_longTap && !m_posShifted )
                {
                    if ( Time.time - m_tapStartTime > 1.0f )
                    {
                        m_longTap = true;
                        ToggleCSRCommandMenu();
                    }
                }
            }
        } else
        {
            m_isDoubleTouching = false;
        }
    }

    public void ToggleCSRCommandMenu()
    {
        if ( CSREnabled == false )
        {
            return;
        }

        // The first call creates and wires up the menu and the next call destroys it, so this one
        // method serves opening, closing and the close button.
        if ( m_csrObject == null )
        {
            m_csrObject = UIUtils.InstantiateFromString( "UI/CSR_Menu.prefab", false );
            if ( m_csrObject == null )
            {
                // If instantiation fails, m_csrObject stays null, so a later call simply tries
                // again.
                return;
            }

            UIUtils.AttachToUICamera( m_csrObject.transform );

            UIButton closeButton = m_csrObject.GetComponentWithName<UIButton>( "button_close", false );
            if ( closeButton == null )
            {
                // Without a close button the menu still exists and stays attached, and the next
                // toggle will destroy it.
                return;
            }

            // The close button routes back through ToggleCSRCommandMenu, which takes the destroy
            // branch because m_csrObject is set.
            EventDelegate.Set( closeButton.onClick, OnCSRMenuClosed );
        } else
        {
            Destroy( m_csrObject );
            m_csrObject = null;
        }
    }

    // method needed to get delegate for OnClick
    public bool ToggleDebugLogging()
    {
        // Returns whatever CSRInputController reports, since this class keeps no logging state of
        // its own.
        return CSRInputController.ToggleDebugLogging();
    }

    private void OnCSRMenuClosed()
    {
        ToggleCSRCommandMenu();
    }
}
