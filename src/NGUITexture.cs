using System;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// A sprite of an atlas, as templates keep it, and the helpers that show it on a UISprite.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_DEFAULT)]
public class NGUITexture
{
	public UIAtlas	atlas;
	public string	spriteName;

	public NGUITexture()
	{
	}

	public NGUITexture(UIAtlas a_atlas, string a_spriteName)
	{
		atlas = a_atlas;
		spriteName = a_spriteName;
	}

	/// <summary>
	/// Shows the texture on the sprite (a null texture leaves the sprite as it is).
	/// </summary>
	public static void SetSprite(UISprite a_sprite, NGUITexture a_texture)
	{
		if (a_sprite == null || a_texture == null) { return; }
		if (a_texture.atlas != null) { a_sprite.atlas = a_texture.atlas; }
		a_sprite.spriteName = a_texture.spriteName;
	}

	/// <summary>
	/// Shows the texture on the UISprite of the object.
	/// </summary>
	public static void SetSprite(GameObject a_object, NGUITexture a_texture)
	{
		if (a_object == null) { return; }
		SetSprite(a_object.GetComponent<UISprite>(), a_texture);
	}

	/// <summary>
	/// Shows the texture on the UISprite named a_spriteName under the object.
	/// </summary>
	public static void SetSprite(GameObject a_parent, string a_spriteName, NGUITexture a_texture)
	{
		UISprite pSprite = FindSprite(a_parent, a_spriteName);
		if (pSprite != null) { SetSprite(pSprite, a_texture); }
	}

	/// <summary>
	/// The atlas and sprite name the UISprite named a_spriteName under the object shows.
	/// </summary>
	public static NGUITexture FromSprite(GameObject a_parent, string a_spriteName)
	{
		UISprite pSprite = FindSprite(a_parent, a_spriteName);
		return pSprite != null ? new NGUITexture(pSprite.atlas, pSprite.spriteName) : null;
	}

	private static UISprite FindSprite(GameObject a_parent, string a_spriteName)
	{
		if (a_parent == null) { return null; }
		foreach (UISprite pSprite in a_parent.GetComponentsInChildren<UISprite>(true))
		{
			if (pSprite.name == a_spriteName) { return pSprite; }
		}
		Logger.LogError("NGUITexture", "No sprite " + a_spriteName + " under " + a_parent.name);
		return null;
	}
}
