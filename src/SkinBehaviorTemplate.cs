/*
 * Holds a monster skin's template IDs per tier and its elemental swap materials. GetSkinTierID
 * maps a level to a tier through the shared monster data and picks that tier's ID, falling back to
 * the base ID. GetTierSwapMaterial chooses between the normal and max-level material.
 */
using UnityEngine;

public class SkinBehaviorTemplate : BehaviorTemplate
{    
    [PropertyFlags(PropertyFlags.PF_DEPRECATED)]
    public int m_skinTID;
    [PropertyFlags(PropertyFlags.PF_DEPRECATED)]
    public int m_tierTwoSkinTID;
    [PropertyFlags(PropertyFlags.PF_DEPRECATED)]
    public int m_tierThreeSkinTID;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public Material m_swapMaterial;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public Material m_swapMaterialMaxLevel;

    public override string BehaviorName() { return "SkinBehavior"; }

    // Get the skin tier corresponding to the monster level or equipment level
    // default is tier one
    public int GetSkinTierID(int level)
    {
        int skinTID = m_skinTID;
        // Only tiers 2 and 3 are checked below; any other tier returns m_skinTID.
        int tier = MonsterClient.Instance.PlayerDataManager.SharedMonsterData.GetTier(level);

        if (tier == 2)
        {
            // A zero ID means the tier has none set. For example, tier 2 with m_tierTwoSkinTID 0
            // yields m_skinTID.
            if (m_tierTwoSkinTID == 0)
                skinTID = m_skinTID;
            else
                skinTID = m_tierTwoSkinTID;
        }
        else if (tier == 3)
        {
            if (m_tierThreeSkinTID != 0)
                skinTID = m_tierThreeSkinTID;
        }
            
        return skinTID;
    }

    /// <summary>
    /// The caller decides what counts as max rank; true returns m_swapMaterialMaxLevel.
    /// </summary>
    public Material GetTierSwapMaterial(bool isMaxRank)
    {
        if (isMaxRank)
            return m_swapMaterialMaxLevel;
        else
            return m_swapMaterial;
    }
}
