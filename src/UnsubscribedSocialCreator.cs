/*
 * Supplies LoginClient with the social layer for unsubscribed play. Each Create call wraps a fresh
 * Anon platform in a KIWrapSocial tagged with the unsubscribed provider, and GetSocialProvider
 * reports that same provider.
 */
using UnityEngine;

/// <summary>
/// Creates the social wrapper used for unsubscribed logins.
/// </summary>
public class UnsubscribedSocialCreator : LoginClient.ISocialCreator
{
	//=========================================================================================================================
	//=========================================================================================================================
	//=========================================================================================================================
	public UnsubscribedSocialCreator()
	{
	}

	//=========================================================================================================================
	//=========================================================================================================================
	//=========================================================================================================================
	public KIWrapSocial Create( bool a_resetId )
	{
		// a_resetId is passed through unchanged; each call makes a new Anon, yet all of them share
		// Anon's static local user.
		KIWrapSocial socialManager = new KIWrapSocial( "UNSUBSCRIBED", AuthenProvider.AP_UNSUBSCRIBED, new Anon(), a_resetId );
		return socialManager;
	}
	
	//=========================================================================================================================
	//=========================================================================================================================
	//=========================================================================================================================
	public AuthenProvider GetSocialProvider()
	{
		// Must match the provider given to KIWrapSocial in Create.
		return AuthenProvider.AP_UNSUBSCRIBED;
	}
};
