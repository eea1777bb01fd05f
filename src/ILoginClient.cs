/*
 * Contract for a login client: it opens with an authentication key, logs in through a chosen
 * AuthenProvider, reports the login state, CID and PID, registers push tokens and requests server
 * time, which arrives through an OnServerTime callback.
 */
using System;

/// <summary>
/// Callback shape carrying the provider, the LoginResult and the CID and PID strings.
/// </summary>
public delegate void OnLoginHandler(AuthenProvider a_eProvider, LoginResult a_eResult, string a_sCID, string a_sPID);
public delegate void OnTransactionToken(string a_sToken);
public delegate void OnServerTime(DateTime a_dateTime);

public interface ILoginClient
{
    bool Open(string a_sAuthenKey, bool a_bAutoLogin = true);
    bool Close();
    
    bool CanLogin(AuthenProvider a_eProvider);
    void Login(AuthenProvider a_eAuthenProvider,  bool a_bForceLogin = false, bool a_bResetId = false);
    bool IsLoggedIn();
    void Logoff(bool a_useUnsubscribed, bool a_resetId, bool a_usePreviousIDs);

    AuthenProvider GetAuthenProvider();
    LoginResult GetLoginState();
    string GetCID();
    string GetPID();

    void RegisterPushToken(string a_sPushToken, bool a_unregister);

    DateTime GetLastServerTime();
    void RequestServerTime(OnServerTime a_dOnServerTime);
};
