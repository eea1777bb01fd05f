// Stand-in for the Facebook plug-in (static class FB): a plain sign-in. Whether a user is signed in,
// and who, comes from StandInSettings (facebook.loggedIn, facebook.userId, facebook.userName,
// facebook.accessToken, facebook.friends: "id:name,id:name", the signed-in user's friends): Login succeeds
// only when a facebook.userId is set (an account on the device), Logout signs out. Nothing is sent anywhere.
using System;
using System.Collections.Generic;
using StandIns;

public static class FB
{
	private static readonly object sm_lock = new object();
	// null until Login/Logout is called: the state then comes from the facebook.loggedIn setting.
	private static bool? sm_loggedIn;

	public static bool IsInitialized { get; private set; }

	public static bool IsLoggedIn
	{
		get
		{
			lock (sm_lock)
			{
				if (sm_loggedIn.HasValue)
				{
					return sm_loggedIn.Value && HasAccount;
				}
				return StandInSettings.GetBool(StandInSettings.FACEBOOK_LOGGED_IN) && HasAccount;
			}
		}
	}

	public static string UserId
	{
		get { return IsLoggedIn ? StandInSettings.Get(StandInSettings.FACEBOOK_USER_ID) : null; }
	}

	public static string UserName
	{
		get { return IsLoggedIn ? StandInSettings.Get(StandInSettings.FACEBOOK_USER_NAME, string.Empty) : null; }
	}

	public static string AccessToken
	{
		get { return IsLoggedIn ? StandInSettings.Get(StandInSettings.FACEBOOK_ACCESS_TOKEN, string.Empty) : null; }
	}

	/// <summary>The signed-in user's friends as (id, name) pairs; none when signed out.</summary>
	public static List<KeyValuePair<string, string>> Friends
	{
		get
		{
			List<KeyValuePair<string, string>> friends = new List<KeyValuePair<string, string>>();
			foreach (string friend in (IsLoggedIn ? StandInSettings.Get(StandInSettings.FACEBOOK_FRIENDS, string.Empty) : string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				string[] parts = friend.Split(':', 2);
				friends.Add(new KeyValuePair<string, string>(parts[0], parts.Length > 1 ? parts[1] : string.Empty));
			}
			return friends;
		}
	}

	private static bool HasAccount
	{
		get { return !string.IsNullOrEmpty(StandInSettings.Get(StandInSettings.FACEBOOK_USER_ID)); }
	}

	public static void Init(Action a_onInitComplete)
	{
		IsInitialized = true;
		if (a_onInitComplete != null)
		{
			a_onInitComplete();
		}
	}

	/// <summary>
	/// Signs in with the configured account; the callback gets true when a user is signed in afterwards.
	/// </summary>
	public static void Login(string a_scope, Action<bool> a_callback)
	{
		bool success = HasAccount;
		lock (sm_lock)
		{
			if (success)
			{
				sm_loggedIn = true;
			}
		}
		if (a_callback != null)
		{
			a_callback(success);
		}
	}

	public static void Logout()
	{
		lock (sm_lock)
		{
			sm_loggedIn = false;
		}
	}

	/// <summary>
	/// Forgets Login/Logout so that the state comes from the settings again (between tests).
	/// </summary>
	public static void Reset()
	{
		lock (sm_lock)
		{
			sm_loggedIn = null;
			IsInitialized = false;
		}
	}
}
