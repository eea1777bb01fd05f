using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Platform.Leaderboards;

/// <summary>
/// The social platform the game makes active (Social.Active) for a login: it wraps the provider's
/// own platform (Anon for anonymous play) with the provider it stands for, hands out its local
/// user as a KIWrapLocalUser, and sends scores to and reads them from the game's leaderboard
/// service rather than the provider's.
/// </summary>
public class KIWrapSocial : ISocialPlatform
{
	private readonly ISocialPlatform m_internal;
	private readonly KIWrapLocalUser m_localUser;

	/// <summary>
	/// a_resetId is the creator's note that this login starts a new account; the login client
	/// asks the server for it.
	/// </summary>
	public KIWrapSocial(string a_name, AuthenProvider a_provider, ISocialPlatform a_platform, bool a_resetId)
	{
		Name = a_name;
		Provider = a_provider;
		m_internal = a_platform;
		m_localUser = new KIWrapLocalUser(a_platform.localUser);
	}

	public string Name { get; private set; }
	public AuthenProvider Provider { get; private set; }

	/// <summary>
	/// a_object as TTo when it implements it, else null.
	/// </summary>
	public static TTo CastInterface<TFrom, TTo>(TFrom a_object) where TTo : class
	{
		return a_object as TTo;
	}

	public ILocalUser localUser
	{
		get { return m_localUser; }
	}

	/// <summary>
	/// Signs the local user in with the wrapped platform.
	/// </summary>
	public void Authenticate(Action<bool> a_callback)
	{
		((ISocialPlatform)this).Authenticate(m_localUser, a_callback);
	}

	void ISocialPlatform.Authenticate(ILocalUser a_user, Action<bool> a_callback)
	{
		KIWrapLocalUser wrapped = a_user as KIWrapLocalUser;
		ILocalUser user = (wrapped != null) ? wrapped.Internal : a_user;
		m_internal.Authenticate(user, delegate(bool a_success)
		{
			m_localUser.SetAuthenticated(a_success);
			if (a_callback != null)
			{
				a_callback(a_success);
			}
		});
	}

	void ISocialPlatform.LoadFriends(ILocalUser a_user, Action<bool> a_callback)
	{
		KIWrapLocalUser wrapped = a_user as KIWrapLocalUser;
		m_internal.LoadFriends((wrapped != null) ? wrapped.Internal : a_user, a_callback);
	}

	/// <summary>
	/// Drops the cached pictures of the local user and of its friends.
	/// </summary>
	public void ClearImages()
	{
		m_localUser.ClearImage();
		IUserProfile[] friends = m_localUser.friends;
		if (friends != null)
		{
			foreach (IUserProfile friend in friends)
			{
				IUserProfileExt ext = CastInterface<IUserProfile, IUserProfileExt>(friend);
				if (ext != null)
				{
					ext.ClearImage();
				}
			}
		}
	}

	public void ReportScore(long a_score, string a_board, Action<bool> a_callback)
	{
		LeaderboardManager.Instance().ReportScore(a_score, a_board, a_callback);
	}

	public void LoadScores(string a_board, Action<IScore[]> a_callback)
	{
		LeaderboardManager.Instance().LoadScores(a_board, a_callback);
	}

	public void LoadUsers(string[] a_userIds, Action<IUserProfile[]> a_callback)
	{
		m_internal.LoadUsers(a_userIds, a_callback);
	}

	public void ReportProgress(string a_achievementId, double a_progress, Action<bool> a_callback)
	{
		m_internal.ReportProgress(a_achievementId, a_progress, a_callback);
	}

	public void LoadAchievementDescriptions(Action<IAchievementDescription[]> a_callback)
	{
		m_internal.LoadAchievementDescriptions(a_callback);
	}

	public void LoadAchievements(Action<IAchievement[]> a_callback)
	{
		m_internal.LoadAchievements(a_callback);
	}

	public IAchievement CreateAchievement()
	{
		return m_internal.CreateAchievement();
	}

	public ILeaderboard CreateLeaderboard()
	{
		return m_internal.CreateLeaderboard();
	}

	public void LoadScores(ILeaderboard a_board, Action<bool> a_callback)
	{
		m_internal.LoadScores(a_board, a_callback);
	}

	public bool GetLoading(ILeaderboard a_board)
	{
		return m_internal.GetLoading(a_board);
	}

	public void ShowAchievementsUI()
	{
		m_internal.ShowAchievementsUI();
	}

	public void ShowLeaderboardUI()
	{
		m_internal.ShowLeaderboardUI();
	}
}
