using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

/// <summary>
/// Creates the social wrapper used for Facebook logins: signing in goes through the Facebook
/// plug-in, and the local user carries the Facebook id, name and access token to the login
/// server.
/// </summary>
public class FacebookSocialCreator : LoginClient.ISocialCreator
{
	public KIWrapSocial Create(bool a_resetId)
	{
		return new KIWrapSocial("FACEBOOK", AuthenProvider.AP_FACEBOOK, new FacebookPlatform(), a_resetId);
	}

	public AuthenProvider GetSocialProvider()
	{
		return AuthenProvider.AP_FACEBOOK;
	}

	/// <summary>
	/// The picture the plug-in gives for a user id (a blank one here), of the asked size.
	/// </summary>
	private static void LoadPicture(ref Texture2D a_picture, string a_id, int a_width, int a_height, Action<bool> a_callback)
	{
		a_picture = new Texture2D(a_width, a_height) { name = "picture_" + a_id };
		if (a_callback != null)
		{
			a_callback(true);
		}
	}

	private static bool IsPictureLoaded(Texture2D a_picture, int a_width, int a_height)
	{
		return a_picture != null && a_picture.width == a_width && a_picture.height == a_height;
	}

	/// <summary>
	/// The Facebook user; KIWrapLocalUser reads authToken from it by name. Its picture is what the
	/// plug-in gives (a blank one here), as a friend's is.
	/// </summary>
	public class FacebookUser : LocalUser, IUserProfileExt
	{
		public string authToken
		{
			get { return FB.AccessToken; }
		}

		public void ClearImage()
		{
			m_Image = null;
		}

		public void LoadImage(int a_width, int a_height, Action<bool> a_callback)
		{
			LoadPicture(ref m_Image, id, a_width, a_height, a_callback);
		}

		public bool IsImageLoaded(int a_width, int a_height)
		{
			return IsPictureLoaded(m_Image, a_width, a_height);
		}
	}

	/// <summary>
	/// A friend of the signed-in user; its picture is what the plug-in gives (a blank one here).
	/// </summary>
	public class FacebookFriend : UserProfile, IUserProfileExt
	{
		public FacebookFriend(string a_id, string a_name)
		{
			SetUserID(a_id);
			SetUserName(a_name);
			m_IsFriend = true;
		}

		public void ClearImage()
		{
			m_Image = null;
		}

		public void LoadImage(int a_width, int a_height, Action<bool> a_callback)
		{
			LoadPicture(ref m_Image, id, a_width, a_height, a_callback);
		}

		public bool IsImageLoaded(int a_width, int a_height)
		{
			return IsPictureLoaded(m_Image, a_width, a_height);
		}
	}

	/// <summary>
	/// Signs in through the Facebook plug-in, taking the user's friends from it; everything else is
	/// Anon's: no scores or achievements of its own (scores go to the game's leaderboards through
	/// KIWrapSocial).
	/// </summary>
	public class FacebookPlatform : Anon, ISocialPlatform
	{
		private readonly FacebookUser m_localUser = new FacebookUser();

		public new ILocalUser localUser
		{
			get { return m_localUser; }
		}

		void ISocialPlatform.Authenticate(ILocalUser a_user, Action<bool> a_callback)
		{
			if (!FB.IsInitialized)
			{
				FB.Init(null);
			}
			FB.Login("public_profile", delegate(bool a_success)
			{
				LocalUser user = (LocalUser)a_user;
				user.SetAuthenticated(a_success);
				user.SetUnderage(false);
				user.SetUserID(a_success ? FB.UserId : string.Empty);
				user.SetUserName(a_success ? FB.UserName : string.Empty);
				user.SetFriends(FB.Friends.Select(f => (IUserProfile)new FacebookFriend(f.Key, f.Value)).ToArray());
				if (a_callback != null)
				{
					a_callback(a_success);
				}
			});
		}
	}
}
