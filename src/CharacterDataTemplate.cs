/*
 * Holds saved character data (a name, a localized name and bio, a character asset reference and a
 * default icon reference) and exposes read-only accessors that resolve those references.
 */
using UnityEngine;


public class CharacterDataTemplate : MonoBehaviour {

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string 			m_characterName;
	[ETLDisplayName]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public LocalizationText	m_localizedName;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public LocalizationText m_bio;

	[AssetRef.Set(AssetTypes.CHARACTER)]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AssetRef m_characterRef;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public NGUITextureRef m_defaultIconRef;

	public string LocalizedName
	{
		get
		{
			return this.m_localizedName.Text;
		}
	}

    /// <summary>
    /// Resolves the asset reference on each access and returns null when no reference is set.
    /// </summary>
    public GameObject m_characterPrefab
    {
        get
        {
            return m_characterRef != null ? m_characterRef.GetGameObject() : null;
        }
    }

    public NGUITexture m_defaultIcon
    {
        get
        {
            return m_defaultIconRef != null ? (NGUITexture)m_defaultIconRef : null;
        }
    }

}
