/*
 * Shows a login window that allows only one open instance. OpenLoginWindow returns the existing
 * window while sm_instance is set; otherwise it instantiates the prefab, runs Init and records the
 * window. Init subscribes to LoginClient.OnLogin and the Android back-button event, and OnDestroy
 * removes both and clears sm_instance. The login button either sends a login request or opens a
 * yes/no new-game prompt, depending on m_currentStatus. OnLogin feeds each result back into that
 * state before UpdateStatus redraws the labels, sprite and user picture. Localized error texts are
 * copied into static fields, so GetErrorMessage works even when no window is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Platform;

/// <summary>
/// Pairs a login result with the localized message shown for it; GetErrorMessage looks entries up
/// by result.
/// </summary>
[Serializable]
public class LoginErrorData
{
    public LoginResult m_loginResult;
    public LocalizationText m_errorMessage;
}

public class LoginWindow : MonoBehaviour
{
    public UILabel m_labelTitle;
    public UILabel m_labelDescription;
    public UILabel m_labelLoginButton;
    public UISprite m_spriteContents;
    public UITexture m_textureUserImage;
    public LocalizationText m_loginWindowTitle;
    public LocalizationText m_loginFreeCurrency;
    public LocalizationText m_loginReminder;
    public LocalizationText m_loginButtonText;
    public LocalizationText m_logoutButtonText;
    public LocalizationText m_facebookGemsNotificationBody;
    public LocalizationText m_facebookGemsMessageTitle;
    public LocalizationText m_facebookGemsMessageBody;
    public int m_facebookGemCount;

    // Error message stuff
    public LocalizationText m_loginErrorTitle;
    /// <summary>
    /// Searched in order; the first entry whose result matches wins, and the first LR_UNKNOWN_ERROR
    /// entry serves as the fallback.
    /// </summary>
    public List<LoginErrorData> m_loginErrorData = new List<LoginErrorData>();

    /// <summary>
    /// The open window, or null. It is set in CreateLoginWindow and cleared in CloseWindow and
    /// OnDestroy, so OpenLoginWindow never makes a second window while one exists.
    /// </summary>
    private static LoginWindow sm_instance;
    private AuthenProvider m_authenProvider = AuthenProvider.AP_FACEBOOK;
    /// <summary>
    /// Set when a login request is sent and cleared in OnLogin, so extra clicks while waiting for
    /// the result are ignored.
    /// </summary>
    private bool m_userLoginSubmitted;
    private AccountLoginStatus m_currentStatus;
    /// <summary>
    /// Together with m_previousCID, remembers an anonymous session and its CID at the moment the
    /// login began, so OnLogin can tell whether the same account came back.
    /// </summary>
    private bool m_wasAnon;
    private string m_previousCID;
    private bool m_isReminder;

    // Static Error Message stuff that can be used from outside
    private static List<LoginErrorData> m_staticLoginErrorData;
    private static LocalizationText m_staticLoginErrorTitle;

    public static LoginWindow OpenLoginWindow(AuthenProvider a_authProvider, bool a_isReminder = false)
    {
        if (sm_instance != null)
        {
            return sm_instance;
        }

        PersistClient.Instance().FlushWeb();

        LoginWindow window = CreateLoginWindow(a_authProvider, a_isReminder);

        if (window == null)
        {
            return null;
        }

        return window;
    }

    /// <summary>
    /// Instantiates the prefab under the UI camera, initialises it and publishes it as sm_instance;
    /// returns null if a window already exists.
    /// </summary>
    private static LoginWindow CreateLoginWindow(AuthenProvider a_authProvider, bool a_isReminder)
    {
        if (sm_instance != null)
        {
            return null;
        }

        GameObject prefab = UIUtils.InstantiateFromString("UI/UI_LoginWindow", false);
        UIUtils.AttachToUICamera(prefab.transform);
        LoginWindow window = prefab.GetComponent<LoginWindow>();
        window.Init(a_authProvider, a_isReminder);

        // Cache off the error stuff for use outside of this class
        m_staticLoginErrorData = window.m_loginErrorData;
        m_staticLoginErrorTitle = window.m_loginErrorTitle;

        sm_instance = window;

        return window;
    }

    // Grabs the error messages no matter where this login window is being opened
    public static Pair<string, string> GetErrorMessage(LoginResult a_loginResult)
    {
        // First holds the shared error title and Second the message for a_loginResult. An unlisted
        // result falls back to the LR_UNKNOWN_ERROR message, and Second is null if that entry is
        // missing too.
        Pair<string, string> errorData = new Pair<string,string>();

        // Instantiate and cache info if there's no data from a login window yet (open token/reinstall errors for example)
        if (m_staticLoginErrorData == null || m_staticLoginErrorTitle == null)
        {
            // Creates an inactive copy of the prefab only to read its serialized error table and
            // title; it is not attached to the UI camera.
            GameObject prefab = UIUtils.InstantiateFromString("UI/UI_LoginWindow", false);
            LoginWindow m_loginWindow = prefab.GetComponent<LoginWindow>();
            m_loginWindow.gameObject.SetActive(false);

            m_staticLoginErrorData = m_loginWindow.m_loginErrorData;
            m_staticLoginErrorTitle = m_loginWindow.m_loginErrorTitle;
        }

        errorData.First = m_staticLoginErrorTitle.Text;
        LocalizationText msg = null;
        LocalizationText unknownMsg = null;

        // Example: with entries UNKNOWN then NETWORK_UNAVAILABLE and a NETWORK_UNAVAILABLE result,
        // unknownMsg comes from the first entry, msg from the second, and the loop stops there.
        foreach (LoginErrorData data in m_staticLoginErrorData)
        {
            // Use an Unknown error message if we don't have the one we're looking for
            if (unknownMsg == null && data.m_loginResult == LoginResult.LR_UNKNOWN_ERROR)
            {
                unknownMsg = data.m_errorMessage;
            }

            if (data.m_loginResult == a_loginResult)
            {
                msg = data.m_errorMessage;

                // We found the right message, stop now
                break;
            }
        }

        // Didn't find the shown message, use the unknown msg
        if (msg == null)
        {
            msg = unknownMsg;
        }

        errorData.Second = msg == null ? null : msg.Text;

        return errorData;
    }

    // Query to see if the login window is open
    public static bool IsOpen()
    {
        return sm_instance != null;
    }

    /// <summary>
    /// Takes the starting state from LoginClient for this provider before the first draw. Both
    /// subscriptions made here are removed in OnDestroy.
    /// </summary>
    private void Init(AuthenProvider a_authProvider, bool a_isReminder)
    {
        m_authenProvider = a_authProvider;
        m_isReminder = a_isReminder;

        LoginClient.Instance().OnLogin += OnLogin;

        if (LoginClient.Instance().IsLoggedIn(m_authenProvider))
        {
            m_currentStatus = AccountLoginStatus.LoggedIn;
        }
        else
        {
            m_currentStatus = AccountLoginStatus.LoggedOut;
        }

        MonsterClient.Instance.ClientEventManager.RegisterForEvent( Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton );

        UpdateStatus();
    }

    /// <summary>
    /// Clears sm_instance so that the next OpenLoginWindow call creates a fresh window.
    /// </summary>
    private void OnDestroy()
    {
        sm_instance = null;

        LoginClient.Instance().OnLogin -= OnLogin;

        if (MonoSingleton<BaseClient>.HasInstance && MonsterClient.Instance.ClientEventManager != null)
        {
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
        }
    }

    /// <summary>
    /// Clears sm_instance at once, because Destroy only takes effect at the end of the frame and
    /// IsOpen should report false immediately.
    /// </summary>
    private void CloseWindow()
    {
        sm_instance = null;
        Destroy(gameObject);
    }

    public void SetLoginStatus(string a_status)
    {
        UIUtils.SetLabelText(gameObject, "label_login_status", a_status);
    }

    /// <summary>
    /// Redraws the view from m_currentStatus. Logged out shows the login text, a free-currency or
    /// reminder description and the premium currency icon. Logged in shows the logout text, the
    /// user name and the user picture. LoggingIn leaves everything as it is, and the title is set
    /// in every case.
    /// </summary>
    private void UpdateStatus()
    {
        switch (m_currentStatus)
        {
            case AccountLoginStatus.LoggedOut:

                if (m_labelLoginButton != null && m_loginButtonText != null)
                {
                    m_labelLoginButton.text = m_loginButtonText.Text;
                }

                if (m_labelDescription != null && m_loginFreeCurrency != null)
                {
                    // m_isReminder chooses the reminder text over the free-currency text.
                    m_labelDescription.text = m_isReminder ? m_loginReminder.Text : m_loginFreeCurrency.Text;
                }

                if (m_spriteContents != null)
                {
                    m_spriteContents.enabled = true;
                    NGUITexture.SetSprite(m_spriteContents, MonsterClientUtility.GetCurrencyIcon(PlayerDataManager.ResourceType.RESOURCE_PREMIUM));
                }

                if (m_textureUserImage != null)
                {
                    m_textureUserImage.enabled = false;
                }

                break;
            case AccountLoginStatus.LoggingIn:

                // Do nothing
                break;
            case AccountLoginStatus.LoggedIn:

                if (m_labelLoginButton != null && m_loginButtonText != null)
                {
                    m_labelLoginButton.text = m_logoutButtonText.Text;
                }

                string userName = LoginClient.Instance().GetUserName();
                // When the user name is not known yet, the label is blanked and WaitForUserName
                // fills it in later.
                if (string.IsNullOrEmpty(userName) && m_labelDescription != null)
                {
                    m_labelDescription.text = string.Empty;
                    StartCoroutine(WaitForUserName());
                }
                else if (m_labelDescription != null)
                {
                    m_labelDescription.text = userName;
                }

                if (m_spriteContents != null)
                {
                    m_spriteContents.enabled = false;
                }

                if (m_textureUserImage != null)
                {
                    m_textureUserImage.enabled = true;
                }

                // The picture comes from Social.localUser only when that is a KIWrapLocalUser;
                // otherwise the texture is left untouched.
                KIWrapLocalUser localUser = UnityEngine.Social.localUser as KIWrapLocalUser;

                if (localUser != null && m_textureUserImage != null)
                {
                    // Asks for a 100 by 100 image. If it is not loaded yet, the texture is cleared
                    // and LoadUserImage_CB sets it once the load succeeds.
                    if (localUser.IsImageLoaded(100, 100))
                    {
                        m_textureUserImage.mainTexture = localUser.image;
                    }
                    else
                    {
                        m_textureUserImage.mainTexture = null;
                        localUser.LoadImage(100, 100, LoadUserImage_CB);
                    }
                }
                break;
            default: break;
        }

        if (m_labelTitle != null)
        {
            m_labelTitle.text = m_loginWindowTitle.Text;
        }
    }

    /// <summary>
    /// Registered in Init. The back button closes the window, unless a message box is open, so a
    /// pending yes/no prompt is not left without its window.
    /// </summary>
    public void OnAndroidBackButton( EventParticipant a_participant, Events a_event )
    {
        // Are we already showing the yes/no message box?
        if(MessageBox.IsOpen()) 
        {
            return;
        }
        CloseWindow();
    }

    /// <summary>
    /// Ignored while a login request is outstanding. When logged out, this sends a login for this
    /// window's provider and moves to LoggingIn. When logged in, it opens the new-game yes/no box.
    /// Either way the click sound plays and the status is redrawn.
    /// </summary>
    public void OnLoginButton()
    {
        if (m_userLoginSubmitted)
        {
            return;
        }

        switch (m_currentStatus)
        {
            case AccountLoginStatus.LoggedOut:
                m_userLoginSubmitted = true;
                // The anonymous CID is saved before Login so OnLogin can compare it with the CID
                // that comes back.
                if (LoginClient.Instance().GetAuthenProvider() == AuthenProvider.AP_ANON)
                {
                    m_wasAnon = true;
                    m_previousCID = LoginClient.Instance().GetCID();
                }
				// Records whether the current provider is AP_UNSUBSCRIBED before the login
				// replaces that provider.
				MonsterClient.Instance.PersistenceManager.WasUnsubscribed = ( LoginClient.Instance().GetAuthenProvider() == AuthenProvider.AP_UNSUBSCRIBED );
                LoginClient.Instance().Login(m_authenProvider, false, false);
                m_currentStatus = AccountLoginStatus.LoggingIn;
                break;
            case AccountLoginStatus.LoggedIn:

                // Open the yes/no message box
                MessageBox.OpenYesNoMessageBox( MonsterClient.Instance.ClientConstants.m_persistNewGameTitle.Text, 
                    MonsterClient.Instance.ClientConstants.m_persistNewGameBody.Text,
                    true, 
                    new EventDelegate.Callback( NewGameYesCallback ),
                    new EventDelegate.Callback( NewGameNoCallback ) );

                m_currentStatus = AccountLoginStatus.LoggedOut;
                break;
            default:break;
        }

        AudioManager.Instance().Play("UI_OptionsMenu_ButtonClick");

        UpdateStatus();
    }

    // Proceed with the New Game start
    public void NewGameYesCallback()
    {
        // Both answers log off and differ in the flags passed to Logoff; only Yes first sets
        // OverridePersistenceOnLogin on the login manager.
        Platform.Utility.MonoSingleton<MonsterLoginManager>.Instance.OverridePersistenceOnLogin = true;
        LoginClient.Instance().Logoff(false, true, false);
    }

    // Revert back to continuing the saved game
    public void NewGameNoCallback()
    {
        //force persistence to load the keys that pushed a new game
        LoginClient.Instance().Logoff(true, false, false);
    }

    public void OnCancelButton()
    {
        CloseWindow();
    }

    /// <summary>
    /// Runs for every login event while the window exists. Only LR_OK for a provider other than
    /// AP_ANON or AP_UNSUBSCRIBED counts as logged in; any other result returns to LoggedOut and
    /// re-enables the button.
    /// </summary>
    private void OnLogin(AuthenProvider a_eProvider, LoginResult a_eResult, string a_sCID, string a_sPID)
    {
        m_userLoginSubmitted = false;

        if (a_eResult == LoginResult.LR_OK && a_eProvider != AuthenProvider.AP_ANON && a_eProvider != AuthenProvider.AP_UNSUBSCRIBED)
        {
            m_currentStatus = AccountLoginStatus.LoggedIn;
        }
        else
        {
            m_currentStatus = AccountLoginStatus.LoggedOut;
        }

        // Show an error message when the network is unavailable or the login hit an internal error
        if (a_eResult == LoginResult.LR_NETWORK_UNAVAILABLE || 
            (a_eResult == LoginResult.LR_INTERNAL_ERROR && 
            (a_eProvider == AuthenProvider.AP_FACEBOOK || a_eProvider == AuthenProvider.AP_ANON)))
        {
            // Network-unavailable errors always show a dialog; internal errors show one only for
            // Facebook or anonymous logins.
            Pair<string, string> errorMessage = GetErrorMessage(a_eResult);
            MessageBox.OpenOkMessageBox(errorMessage.First, errorMessage.Second);
        }

        // Example: an anonymous player with CID X logs into Facebook and gets LR_OK with CID X. A
        // local mailbox message carrying m_facebookGemCount is created and a notification is
        // shown. A different CID gets neither.
        if (m_wasAnon && a_eProvider == AuthenProvider.AP_FACEBOOK && a_eResult == LoginResult.LR_OK && a_sCID == m_previousCID)
        {
            int getGems = m_facebookGemCount;
            MailboxWindow.CreateLocalMessage(m_facebookGemsMessageTitle.Text, m_facebookGemsMessageBody.Text, 0, getGems);
            MessageBox.OpenOkMessageBox(m_facebookGemsMessageTitle.Text, m_facebookGemsNotificationBody.Text);
        }

        // Recomputed from this event, so the reward check applies only to a login that directly
        // follows an anonymous session.
        m_wasAnon = a_eProvider == AuthenProvider.AP_ANON;

        UpdateStatus();
    }


    /// <summary>
    /// LoadImage callback. It reads the image from Social.localUser again and does nothing on
    /// failure or when no texture is assigned.
    /// </summary>
    private void LoadUserImage_CB(bool success)
    {
        if (success && m_textureUserImage != null)
        {
            KIWrapLocalUser localUser = UnityEngine.Social.localUser as KIWrapLocalUser;

            if (localUser != null)
            {
                m_textureUserImage.mainTexture = localUser.image;
            }
        }
    }

    /// <summary>
    /// Polls LoginClient every 0.1 seconds until a non-empty user name arrives, then writes it to
    /// the label. As a coroutine on this MonoBehaviour, it stops when the window is destroyed.
    /// </summary>
    private IEnumerator WaitForUserName()
    {
        if (m_labelDescription == null)
        {
            yield break;
        }

        string userName = LoginClient.Instance().GetUserName();

        while (string.IsNullOrEmpty(userName))
        {
            yield return new WaitForSeconds(0.1f);

            userName = LoginClient.Instance().GetUserName();
        }

        m_labelDescription.text = userName;
    }
}
