/*
 * Defines the kinds of unlock payload, each a subclass of an abstract serializable base with its
 * own save-flagged fields. The template getters return the named component from the assigned
 * prefab object, or null when no object is assigned.
 */
using UnityEngine;

[System.Serializable]
public abstract class UnlockData
{
}

public class CharacterUnlockData : UnlockData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_characterTemplate = null;

    public CharacterDataTemplate GetCharacterTemplate()
    {
        if( m_characterTemplate != null )
        {
            // GetComponent also yields null when the object lacks a CharacterDataTemplate, so
            // callers get null in both cases.
            return m_characterTemplate.GetComponent<CharacterDataTemplate>();
        }

        return null;
    }
}

public class EquipmentUnlockData : UnlockData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_equipmentTemplate = null;

    public EquipmentBehaviorTemplate GetEquipmentTemplate()
    {
        if( m_equipmentTemplate != null )
        {
            return m_equipmentTemplate.GetComponent<EquipmentBehaviorTemplate>();
        }

        return null;
    }
}

public class EquipmentRankUnlockData : UnlockData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_equipmentRankMax = 0;
}

public class SectorUnlockData : UnlockData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_sectorTemplate = null;

    /// <summary>
    /// GetSectorTemplate reads only m_sectorTemplate; this asset reference is saved alongside it
    /// but is not read by any code in this class.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [AssetRef.Set(new int[] { 3, 4, 5 })]
    public AssetRef m_sectorTemplateRef = new AssetRef();

    public SectorDataTemplate GetSectorTemplate()
    {
        if( m_sectorTemplate != null )
        {
            return m_sectorTemplate.GetComponent<SectorDataTemplate>();
        }

        return null;
    }
}

public class ZoneUnlockData : UnlockData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_zoneIndex = 0;
}

public class MapPinUnlockData : UnlockData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public MapPinData m_mapPinData = new MapPinData();
}

//The presence of this unlock will unlock global features/functionality within the game.
public class CreeplingsUnlockData : UnlockData
{
}
