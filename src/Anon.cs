/*
 * Implements Unity's ISocialPlatform with no backend. Authenticate marks the given user as signed
 * in at once. Every load or report call answers a non-null callback immediately with null or
 * false, and the UI calls do nothing. The local user is created lazily and held in a static field,
 * so all instances hand out one shared LocalUser. Nothing is deferred, so each callback has run
 * before its call returns.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

//----------------------------------------------------------
// Anonymous Unity SocialPlatform: authenticates at once and
// offers no friends, scores or achievements.
//----------------------------------------------------------
public class Anon : ISocialPlatform 
{
	/// <summary>
	/// Static, so every Anon instance shares it; only the localUser getter fills it in.
	/// </summary>
	static UnityEngine.SocialPlatforms.Impl.LocalUser m_LocalUser;
	Texture2D m_DefaultTexture;

	//-----------------------------------------------------------------------------------------------------------------------------------
	void ISocialPlatform.Authenticate(ILocalUser user, System.Action<bool> callback)
	{
		// The cast needs the Impl LocalUser type, which localUser hands out; any other ILocalUser
		// implementation throws InvalidCastException here, before any state is set.
		LocalUser castUser = (LocalUser)user;
		castUser.SetAuthenticated( true );		
		castUser.SetUnderage( false );
		// Every anonymous user gets the same fixed id and an empty name, so ids from this platform
		// cannot tell two players apart.
		castUser.SetUserID("0");
		castUser.SetUserName(string.Empty);
		
		// Success is reported synchronously, and a null callback is allowed.
		if ( callback != null )
		{
			callback(true);
		}
	}

	//-----------------------------------------------------------------------------------------------------------------------------------
	public ILocalUser localUser
	{
		get 
		{
			// Created on first read; the getter never calls Authenticate, so the user must still
			// be authenticated separately.
			if ( m_LocalUser == null )
			{
				m_LocalUser = new LocalUser();
			}
	        return (ILocalUser)m_LocalUser;
	    }
	}
	
	//-----------------------------------------------------------------------------------------------------------------------------------
    public IAchievement CreateAchievement()
    {
        // Callers must handle a null achievement, and CreateLeaderboard below returns null in the
        // same way.
        return null;
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public ILeaderboard CreateLeaderboard()
    {
        return null;
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public bool GetLoading(ILeaderboard board)
    {
        // Always false, so code waiting for a leaderboard to finish loading stops at once.
        return false;
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public void LoadAchievementDescriptions(System.Action<IAchievementDescription[]> callback)
    {
        if ( callback != null )
        {
            // Null is passed, not an empty array, and the other array loads below do the same, so
            // a callback must check for null before reading Length.
            callback(null);
        }
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public void LoadAchievements(System.Action<IAchievement[]> callback)
    {
        if ( callback != null )
        {
            callback(null);
        }
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public void LoadFriends(ILocalUser user,System.Action<bool> callback)
    {
        if ( callback != null )
        {
            // False tells the caller the request failed; ReportProgress and ReportScore answer the
            // same way, so nothing is recorded.
            callback(false);
        }
    }
	
	//-----------------------------------------------------------------------------------------------------------------------------------
    public void LoadScores(ILeaderboard board, System.Action<bool> callback)
    {
        if ( callback != null )
        {
            callback(false);
        }
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public void LoadScores( string leaderboardID, System.Action<IScore[]> callback )
    {
        if ( callback != null )
        {
            callback(null);
        }
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public void LoadUsers(string[] userIDs, System.Action<IUserProfile[]> callback)
    {
        if ( callback != null )
        {
            callback(null);
        }
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public void ReportProgress( string achievementID, double progress, System.Action<bool> callback)
    {
        if ( callback != null )
        {
            callback(false);
        }
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public void ReportScore( long score, string board, System.Action<bool> callback )
    {
        if ( callback != null )
        {
            callback(false);
        }
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public void ShowAchievementsUI()
    {
    }

	//-----------------------------------------------------------------------------------------------------------------------------------
    public void ShowLeaderboardUI()
    {
    }
}
