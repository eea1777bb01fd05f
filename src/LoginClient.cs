using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The client side of the login service ("LoginURL" in ClientConfig). A login first signs the
/// player in with the provider's social platform (made by the ISocialCreator for that provider,
/// and made Social.Active), then asks the login server for the account: the reply gives the
/// account id (CID), the player id (PID) and the session token that KIWWW sends with each
/// transaction. An identity the server does not know yet is linked to the account being played,
/// so signing in to a social provider keeps the anonymous progress. The device id that keys
/// anonymous accounts is kept in PlayerPrefs.
/// </summary>
public class LoginClient : ILoginClient
{
	/// <summary>
	/// Makes the social platform for one provider. Every class implementing it is found when the
	/// client is made, so a provider is available as soon as its creator exists.
	/// </summary>
	public interface ISocialCreator
	{
		KIWrapSocial Create(bool a_resetId);
		AuthenProvider GetSocialProvider();
	}

	private const string SUBSYSTEM = "LOGIN";
	private const string PREF_PROVIDER = "Social";
	private const string PREF_DEVICE_ID = "DeviceID";

	private readonly Dictionary<AuthenProvider, ISocialCreator> m_creators = new Dictionary<AuthenProvider, ISocialCreator>();

	private string m_authenKey = string.Empty;
	private AuthenProvider m_provider = AuthenProvider.AP_ANON;
	private string m_previousProvider = string.Empty;
	private LoginResult m_state = LoginResult.LR_NETWORK_UNAVAILABLE;
	private string m_cid = string.Empty;
	private string m_pid = string.Empty;
	private string m_previousCID = string.Empty;
	private string m_token = string.Empty;
	private KIWrapSocial m_social;
	private float m_loginTime;
	private DateTime m_serverTime = DateTime.UtcNow;
	private float m_serverTimeAt;
	private int m_loginSerial;
	private string m_pushToken = string.Empty;

	public event OnLoginHandler OnLogin;

	/// <summary>
	/// Seconds a login lasts before IsLoggedIn turns false and the next AttemptOnline logs in
	/// again; zero or less never expires.
	/// </summary>
	public int LoginInterval { get; set; }

	public static LoginClient Instance()
	{
		return Singleton<LoginClient>.Instance();
	}

	public static bool HasInstance
	{
		get { return Singleton<LoginClient>.HasInstance; }
	}

	public LoginClient()
	{
		foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (System.Reflection.ReflectionTypeLoadException e)
			{
				types = Array.FindAll(e.Types, t => t != null);
			}
			foreach (Type type in types)
			{
				if (typeof(ISocialCreator).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null)
				{
					ISocialCreator creator = (ISocialCreator)Activator.CreateInstance(type);
					m_creators[creator.GetSocialProvider()] = creator;
				}
			}
		}
	}

	//=========================================================================================================================
	// Session
	//=========================================================================================================================
	public bool Open(string a_sAuthenKey, bool a_bAutoLogin = true)
	{
		m_authenKey = a_sAuthenKey ?? string.Empty;
		if (a_bAutoLogin)
		{
			AuthenProvider provider = AuthenProvider.AP_ANON;
			try
			{
				provider = (AuthenProvider)Enum.Parse(typeof(AuthenProvider), PlayerPrefs.GetString(PREF_PROVIDER, AuthenProvider.AP_ANON.ToString()));
			}
			catch (ArgumentException)
			{
			}
			Login(CanLogin(provider) ? provider : AuthenProvider.AP_ANON);
		}
		return true;
	}

	/// <summary>
	/// Ends the session: the server drops its token.
	/// </summary>
	public bool Close()
	{
		m_loginSerial++;
		if (m_state == LoginResult.LR_OK && !string.IsNullOrEmpty(m_cid))
		{
			WWWForm form = new WWWForm();
			form.AddField("cid", m_cid);
			KIWWW.RequestContentsWithTransaction(ClientConfig.Instance().Get<string>("LoginURL") + "logoff", m_cid, form);
		}
		m_state = LoginResult.LR_NETWORK_UNAVAILABLE;
		m_token = string.Empty;
		return true;
	}

	public bool CanLogin(AuthenProvider a_eProvider)
	{
		return m_creators.ContainsKey(a_eProvider);
	}

	public void Login(AuthenProvider a_eAuthenProvider, bool a_bForceLogin = false, bool a_bResetId = false)
	{
		if (!a_bForceLogin && a_eAuthenProvider == m_provider && IsLoggedIn())
		{
			Logger.LogStatus(SUBSYSTEM, "Already logged in with " + a_eAuthenProvider);
			FireLogin(a_eAuthenProvider, LoginResult.LR_OK);
			return;
		}

		ISocialCreator creator;
		if (!m_creators.TryGetValue(a_eAuthenProvider, out creator))
		{
			Logger.LogError(SUBSYSTEM, "No social platform for " + a_eAuthenProvider);
			FireLogin(a_eAuthenProvider, LoginResult.LR_INTERNAL_ERROR);
			return;
		}

		int serial = ++m_loginSerial;
		m_state = LoginResult.LR_CONNECTING;
		if (a_eAuthenProvider != m_provider)
		{
			m_previousProvider = m_provider.ToString();
		}

		KIWrapSocial social = creator.Create(a_bResetId);
		social.Authenticate(delegate(bool a_success)
		{
			if (serial != m_loginSerial)
			{
				return;
			}
			if (!a_success)
			{
				Logger.LogWarning(SUBSYSTEM, a_eAuthenProvider + " sign-in failed");
				m_state = LoginResult.LR_FAIL;
				FireLogin(a_eAuthenProvider, LoginResult.LR_FAIL);
				return;
			}
			RequestAccount(serial, a_eAuthenProvider, social, a_bResetId);
		});
	}

	/// <summary>
	/// Asks the login server for the account behind the signed-in user.
	/// </summary>
	private void RequestAccount(int a_serial, AuthenProvider a_provider, KIWrapSocial a_social, bool a_resetId)
	{
		KIWrapLocalUser user = (KIWrapLocalUser)a_social.localUser;
		ClientConfig config = ClientConfig.Instance();
		WWWForm form = new WWWForm();
		form.AddField("authenKey", m_authenKey);
		form.AddField("provider", a_provider.GetWebName());
		form.AddField("socialId", user.id ?? string.Empty);
		form.AddField("userName", user.userName ?? string.Empty);
		form.AddField("authToken", user.authToken ?? string.Empty);
		if (!string.IsNullOrEmpty(m_cid))
		{
			form.AddField("cid", m_cid);
		}
		form.AddField("resetId", a_resetId ? "true" : "false");
		form.AddField("appId", config.Get<string>("AppID") ?? string.Empty);
		form.AddField("pushToken", m_pushToken);
		user.PopulateFormData(form);

		KIWWW.Request request = KIWWW.RequestContents(config.Get<string>("LoginURL") + "login", form);
		request.OnDone = delegate(KIWWW.Request a_request)
		{
			if (a_serial == m_loginSerial)
			{
				OnAccountReply(a_request, a_provider, a_social);
			}
		};
		if (request.isDone)
		{
			request.OnDone(request);
		}
	}

	private void OnAccountReply(KIWWW.Request a_request, AuthenProvider a_provider, KIWrapSocial a_social)
	{
		LoginResult result = ReadLoginResult(a_request);
		JObject account = (a_request.json != null) ? a_request.json["result"] as JObject : null;
		if (result == LoginResult.LR_OK && (account == null || string.IsNullOrEmpty(account.Value<string>("cid"))))
		{
			result = LoginResult.LR_INTERNAL_ERROR;
		}
		if (result != LoginResult.LR_OK)
		{
			Logger.LogWarning(SUBSYSTEM, "Login with " + a_provider + " failed: " + result + " " + a_request);
			m_state = result;
			FireLogin(a_provider, result);
			return;
		}

		string cid = account.Value<string>("cid");
		if (cid != m_cid)
		{
			m_previousCID = m_cid;
		}
		m_provider = a_provider;
		m_cid = cid;
		m_pid = account.Value<string>("pid") ?? string.Empty;
		m_token = account.Value<string>("token") ?? string.Empty;
		ReadServerTime(a_request);
		m_social = a_social;
		m_state = LoginResult.LR_OK;
		m_loginTime = Time.realtimeSinceStartup;
		KIWrapLocalUser user = (KIWrapLocalUser)a_social.localUser;
		user.FirstLogin = account.Value<bool?>("isNew") ?? false;
		if (user.FirstLogin)
		{
			user.LogFirstLogin();
		}
		Social.Active = a_social;

		PlayerPrefs.SetString(PREF_PROVIDER, a_provider.ToString());
		PlayerPrefs.Save();
		FireLogin(a_provider, LoginResult.LR_OK);
	}

	/// <summary>
	/// The login reply's envelope status: 0 is success; a banned device, an out-of-date client or
	/// data map to their results (KIWWW has raised its event for them too); anything else fails.
	/// </summary>
	private static LoginResult ReadLoginResult(KIWWW.Request a_request)
	{
		switch (a_request.Status)
		{
			case KIWWW.Status.Success: break;
			case KIWWW.Status.DeviceBanned: return LoginResult.LR_BANNED;
			case KIWWW.Status.ClientOutOfDate: return LoginResult.LR_CLIENT_OUT_OF_DATE;
			case KIWWW.Status.DataOutOfDate: return LoginResult.LR_DATA_OUT_OF_DATE;
			case KIWWW.Status.InvalidToken: return LoginResult.LR_INVALID_CID;
			default: return LoginResult.LR_NETWORK_UNAVAILABLE;
		}
		JObject reply = a_request.json;
		if (reply == null)
		{
			return LoginResult.LR_INTERNAL_ERROR;
		}
		return (reply.Value<int?>("status") == 0) ? LoginResult.LR_OK : LoginResult.LR_FAIL;
	}

	private void FireLogin(AuthenProvider a_provider, LoginResult a_result)
	{
		if (OnLogin != null)
		{
			OnLogin(a_provider, a_result, m_cid, m_pid);
		}
	}

	/// <summary>
	/// Ends the current login and logs in again as anonymous (or unsubscribed): a_resetId starts a
	/// new account on this device, a_usePreviousIDs goes back to the account used before.
	/// </summary>
	public void Logoff(bool a_useUnsubscribed, bool a_resetId, bool a_usePreviousIDs)
	{
		Logger.LogStatus(SUBSYSTEM, string.Format("Logoff unsubscribed={0} resetId={1} previous={2}", a_useUnsubscribed, a_resetId, a_usePreviousIDs));
		if (a_usePreviousIDs && !string.IsNullOrEmpty(m_previousCID))
		{
			string cid = m_cid;
			m_cid = m_previousCID;
			m_previousCID = cid;
		}
		// The server is not told: the next login hands the account a new token anyway, and a
		// logoff arriving after it would drop that new token.
		m_state = LoginResult.LR_NETWORK_UNAVAILABLE;
		m_token = string.Empty;
		Login(a_useUnsubscribed ? AuthenProvider.AP_UNSUBSCRIBED : AuthenProvider.AP_ANON, true, a_resetId);
	}

	public void Logoff(bool a_useUnsubscribed)
	{
		Logoff(a_useUnsubscribed, false, false);
	}

	//=========================================================================================================================
	// State
	//=========================================================================================================================
	public bool IsLoggedIn()
	{
		if (m_state != LoginResult.LR_OK)
		{
			return false;
		}
		return LoginInterval <= 0 || Time.realtimeSinceStartup - m_loginTime < LoginInterval;
	}

	public bool IsLoggedIn(AuthenProvider a_eProvider)
	{
		return m_provider == a_eProvider && IsLoggedIn();
	}

	public AuthenProvider GetAuthenProvider()
	{
		return m_provider;
	}

	/// <summary>
	/// The name (AuthenProvider.ToString()) of the provider in use when a login with another
	/// provider was last started.
	/// </summary>
	public string GetPreviousAuthenProvider()
	{
		return m_previousProvider;
	}

	public LoginResult GetLoginState()
	{
		return m_state;
	}

	public string GetCID()
	{
		return m_cid;
	}

	public string GetPID()
	{
		return m_pid;
	}

	public string GetUserName()
	{
		return (m_social != null) ? m_social.localUser.userName : string.Empty;
	}

	/// <summary>
	/// The session token for a_cid, or empty for any other account.
	/// </summary>
	public string GetSessionToken(string a_cid)
	{
		return (a_cid == m_cid) ? m_token : string.Empty;
	}

	/// <summary>
	/// This device's id (the OS's, or made up when it has none), kept from first use.
	/// </summary>
	public static string DeviceId
	{
		get { return GetDeviceId(); }
	}

	private static string GetDeviceId()
	{
		string id = PlayerPrefs.GetString(PREF_DEVICE_ID, string.Empty);
		if (string.IsNullOrEmpty(id))
		{
			id = OS.GetDeviceId();
			if (string.IsNullOrEmpty(id))
			{
				id = Guid.NewGuid().ToString("N");
			}
			PlayerPrefs.SetString(PREF_DEVICE_ID, id);
			PlayerPrefs.Save();
		}
		return id;
	}

	//=========================================================================================================================
	// Push token and server time
	//=========================================================================================================================
	/// <summary>
	/// Keeps the device's push token (or drops it); the login server gets it with each login.
	/// </summary>
	public void RegisterPushToken(string a_sPushToken, bool a_unregister)
	{
		m_pushToken = a_unregister ? string.Empty : (a_sPushToken ?? string.Empty);
	}

	public DateTime GetLastServerTime()
	{
		return m_serverTime.AddSeconds(Time.realtimeSinceStartup - m_serverTimeAt);
	}

	/// <summary>
	/// Every server reply carries the server's time; the ping is the cheapest.
	/// </summary>
	public void RequestServerTime(OnServerTime a_dOnServerTime)
	{
		KIWWW.Request request = KIWWW.RequestContents(ClientConfig.Instance().Get<string>("PingURL"));
		request.OnDone = delegate(KIWWW.Request a_request)
		{
			ReadServerTime(a_request);
			if (a_dOnServerTime != null)
			{
				a_dOnServerTime(GetLastServerTime());
			}
		};
		if (request.isDone)
		{
			request.OnDone(request);
		}
	}

	private void ReadServerTime(KIWWW.Request a_request)
	{
		long serverMs = (a_request.json != null) ? (a_request.json.Value<long?>("serverTime") ?? 0) : 0;
		if (serverMs > 0)
		{
			m_serverTime = DateTimeOffset.FromUnixTimeMilliseconds(serverMs).UtcDateTime;
			m_serverTimeAt = Time.realtimeSinceStartup;
		}
	}
}
