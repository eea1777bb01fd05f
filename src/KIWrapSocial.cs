/*
 * Wraps Unity social user objects so callers can reach optional extras without knowing the
 * concrete type. KIWrapUser forwards the standard profile properties and sends image work to an
 * IUserProfileExt view of the same object, with a fallback when that view is null. KIWrapLocalUser
 * builds on it for the signed-in user. It adds its own authenticated flag and status, and reaches
 * password, authToken, PopulateFormData and LogFirstLogin by reflection on the wrapped object's
 * runtime type. It does nothing or returns null when such a member is absent.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;
using System.Reflection;


//-----------------------------------------------------------------------------------------------------------------------------------
public class KIWrapLocalUser : KIWrapUser, ILocalUser, UnityEngine.SocialPlatforms.IUserProfile
{
	/// <summary>
	/// The same object the base class wraps, kept here so the hiding members below can use it as an
	/// ILocalUser.
	/// </summary>
	private ILocalUser m_internalUser;
	/// <summary>
	/// May be null; the image methods below then fall back instead of forwarding.
	/// </summary>
	private IUserProfileExt m_userProfileExt;
	/// <summary>
	/// Starts false, so authenticated reads false until SetAuthenticated(true), even when the
	/// wrapped user is authenticated.
	/// </summary>
	private bool m_authenticated = false;
	
	public KIWrapLocalUser( UnityEngine.SocialPlatforms.ILocalUser a_localUser ) : base(a_localUser)
	{
		m_internalUser = a_localUser;
		// Resolved separately from the base class's private copy of the same view.
		m_userProfileExt = KIWrapSocial.CastInterface<UnityEngine.SocialPlatforms.ILocalUser,IUserProfileExt>( m_internalUser );
		// Every new wrapper starts at LR_OK; nothing in this class changes it afterwards.
		Status = LoginResult.LR_OK;
	}
	
	public void PopulateFormData( WWWForm a_formData )
	{
		// Looked up by name among the public methods of the wrapped object's runtime type; if
		// there is none, the call does nothing.
		MethodInfo mii = Internal.GetType().GetMethod("PopulateFormData");
		if ( mii != null )
		{
			object[] parameters = new object[1];
			parameters[0] = a_formData;
			mii.Invoke(Internal, parameters);
		}
	}

	public bool FirstLogin { get; set; }
	public string password 
	{
		get
		{
			PropertyInfo pii = Internal.GetType().GetProperty("password");
			if ( pii != null )
			{
				// The as cast turns a non-string value into null, the same result as a missing
				// property.
				return pii.GetValue(Internal,null) as string;
			}
			return null;
		}
	}
	public string authToken
	{
		get
		{
			PropertyInfo pii = Internal.GetType().GetProperty("authToken");
			if ( pii != null )
			{
				return pii.GetValue(Internal,null) as string;
			}
			return null;
		}
	}
	public void LogFirstLogin()
	{
		MethodInfo mii = Internal.GetType().GetMethod("LogFirstLogin");
		if ( mii != null )
		{
			mii.Invoke(Internal, null);
		}
	}
	public void SetAuthenticated( bool a_authenticated ) { m_authenticated = a_authenticated; }
	
	public LoginResult Status { get; set; }
	public UnityEngine.SocialPlatforms.ILocalUser Internal { get { return m_internalUser; } }


	// ILocalUser
	new public UnityEngine.SocialPlatforms.IUserProfile[] friends { get{ return Internal.friends; } }
	/// <summary>
	/// Both must hold: the wrapped user's own state and this wrapper's flag.
	/// </summary>
	new public bool authenticated { get{ return Internal.authenticated && m_authenticated; } }
	new public bool underage { get { return Internal.underage; } }
	new public void Authenticate( System.Action<bool> callback ) { Internal.Authenticate( callback ); }
	new public void LoadFriends( System.Action<bool> callback ) { Internal.LoadFriends( callback ); }
	
	new public void ClearImage()
	{
		if ( m_userProfileExt != null )
		{
			m_userProfileExt.ClearImage();
		}
	}
	
	new public void LoadImage( int a_width=64, int a_height=64, System.Action<bool> a_callback=null )
	{
		if ( m_userProfileExt != null )
		{
			m_userProfileExt.LoadImage( a_width, a_height, a_callback );
		}
		else if ( a_callback != null )
		{
			a_callback( false );
		}
	}

	new public bool IsImageLoaded( int a_width, int a_height )
	{
		if ( m_userProfileExt != null )
		{
			return m_userProfileExt.IsImageLoaded( a_width, a_height );
		}
		// Without an extension view, any non-null image counts as loaded, whatever size was asked
		// for.
		return ((IUserProfile)m_internalUser).image != null;
	}

	//=========================================================================================================================
	//=========================================================================================================================
	//=========================================================================================================================
	new public string id
	{
		get{ return ((IUserProfile) Internal).id; }
	}
	
	new public string userName
	{
		get{ return ((IUserProfile) Internal).userName; }
	}
	
	new public bool isFriend
	{
		get{ return ((IUserProfile) Internal).isFriend; }
	}
	
	new public UserState state
	{
		get{ return ((IUserProfile) Internal).state; }
	}
	
	new public Texture2D image
	{
		get{ return ((IUserProfile) Internal).image; }
	}
};

/// <summary>
/// Wraps a Unity user profile and forwards image handling to its IUserProfileExt, when it has one.
/// </summary>
public class KIWrapUser : UnityEngine.SocialPlatforms.IUserProfile, IUserProfileExt
{
	private UnityEngine.SocialPlatforms.IUserProfile m_internal;
	private IUserProfileExt m_internalExt;

	//=========================================================================================================================
	//=========================================================================================================================
	//=========================================================================================================================
	public KIWrapUser( UnityEngine.SocialPlatforms.IUserProfile a_user )
	{
		m_internal = a_user;
		// Computed once here; a null result makes the image methods use their fallbacks.
		m_internalExt = KIWrapSocial.CastInterface<UnityEngine.SocialPlatforms.IUserProfile,IUserProfileExt>( m_internal );
	}

	//=========================================================================================================================
	//=========================================================================================================================
	//=========================================================================================================================
	public string id
	{
		get{ return m_internal.id; }
	}
	
	public Texture2D image
	{
		get{ return m_internal.image; }
	}
	
	public bool isFriend
	{
		get{ return m_internal.isFriend; }
	}
	
	public UserState state
	{
		get{ return m_internal.state; }
	}
	
	public string userName
	{
		get{ return m_internal.userName; }
	}
	
	//=========================================================================================================================
	//=========================================================================================================================
	//=========================================================================================================================
	public void ClearImage()
	{
		if ( m_internalExt != null )
		{
			m_internalExt.ClearImage();
		}
	}
	
	//=========================================================================================================================
	//=========================================================================================================================
	//=========================================================================================================================
	public void LoadImage( int a_width = 64, int a_height = 64, System.Action<bool> a_callback = null )
	{
		if ( m_internalExt != null )
		{
			m_internalExt.LoadImage( a_width, a_height, a_callback );
		}
		else if ( a_callback != null )
		{
			// The callback still runs, with false, so a waiting caller always gets an answer.
			a_callback( false );
		}
	}
	
	//=========================================================================================================================
	//=========================================================================================================================
	//=========================================================================================================================
	public bool IsImageLoaded( int a_width, int a_height )
	{
		if ( m_internalExt != null )
		{
			return m_internalExt.IsImageLoaded( a_width, a_height );
		}
		return m_internal.image != null;
	}
};
