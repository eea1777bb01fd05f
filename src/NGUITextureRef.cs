using System;
using UnityEngine;

/// <summary>
/// A sprite whose atlas is loaded on use: m_atlasRef names the atlas prefab (its UIAtlas), m_spriteName
/// the sprite. Reads as an NGUITexture.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_DEFAULT)]
public class NGUITextureRef
{
	public AssetRef	m_atlasRef = new AssetRef();
	public string	m_spriteName;

	public static implicit operator NGUITexture(NGUITextureRef a_ref)
	{
		if (a_ref == null) { return null; }
		UIAtlas pAtlas = a_ref.m_atlasRef != null ? a_ref.m_atlasRef.GetComponent<UIAtlas>() : null;
		return new NGUITexture(pAtlas, a_ref.m_spriteName);
	}
}
