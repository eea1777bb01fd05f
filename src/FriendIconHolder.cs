using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Holds information about a friend's icon to be
/// used with the async UI stuff, so we know when
/// we can reference something (e.g. clicked on
/// and be sure that it will be there to access because
/// a callback was registered 
/// </summary>
public class FriendIconHolder : MonoBehaviour 
{
	/// <summary>
	/// The friend's profile ID
	/// </summary>
	private string m_friendID;

	/// <summary>
	/// The texture to apply the icon to
	/// </summary>
	private UITexture m_texture;

    /// <summary>
    /// Load the specified icon for a given user.
    /// </summary>
    /// <param name="a_friend">Profile for the user whose icon we want.</param>
	public void LoadIcon(IUserProfile a_friend)
	{
		if (m_texture == null)
		{
			m_texture = gameObject.GetComponentInChildren<UITexture>();
		}
		
		if (
			m_texture != null &&
			a_friend != null
		)
		{
			// The id is recorded so that a slower callback for an earlier friend cannot overwrite
			// the newer icon.
			m_friendID = a_friend.id;
			// Clearing the texture keeps the previous friend's image from showing while the new
			// one loads.
			m_texture.mainTexture = null;
			IUserProfileExt a_friendE = KIWrapSocial.CastInterface<IUserProfile, IUserProfileExt>(a_friend);

			a_friendE.LoadImage(
				m_texture.width,
				m_texture.height,
				s => { OnFriendIconLoaded(s, this, a_friend); }
			);
		}
	}

    /// <summary>
    /// Function to execute when a friend icon has been loaded.
    /// </summary>
    /// <param name="a_success">bool indicating whether icon load succeeded.</param>
    /// <param name="a_holder">Icon holder being operated on, so we can verify identity.</param>
    /// <param name="a_friend">User profile whose icon we're trying to load.</param>
	static private void OnFriendIconLoaded(
		bool a_success,
		FriendIconHolder a_holder,
		IUserProfile a_friend
	)
	{
		if (
			a_success &&
			a_holder != null &&
			a_friend != null &&
			a_friend.id == a_holder.m_friendID &&
			a_holder.m_texture != null
		)
		{
			a_holder.m_texture.mainTexture = a_friend.image;
		}
	}
}
