using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ComboDataTableEntry
{
    [PropertyFlags (PropertyFlags.PF_SAVE)] public float m_comboMeterAmountToLevel;
    [PropertyFlags (PropertyFlags.PF_SAVE)] public NGUITexture m_comboLevelIcon;
    [PropertyFlags (PropertyFlags.PF_SAVE)] public float m_scoreMultiplier = 1.0f;
    
    /// <summary>
    /// An entry whose meter amount is zero marks the top combo level, since there is nothing
    /// further to fill.
    /// </summary>
    public bool IsMaxLevel
    {
        get
        {
            return m_comboMeterAmountToLevel == 0;
        }
    }
}

[System.Serializable]
public class ComboDataTable : MonoBehaviour
{
    [PropertyFlags(PropertyFlags.PF_SAVE)] public List<ComboDataTableEntry> m_comboLevels = new List<ComboDataTableEntry>();

    // Returns the entry for the given combo level, or null if that combo level does not exist.
    public ComboDataTableEntry GetComboDataTableEntry(int a_comboLevel)
    {
        a_comboLevel--;     //Decrement combo level because our combo levels start at 1.

        ComboDataTableEntry comboData = null;

        if (m_comboLevels != null && a_comboLevel >= 0 && a_comboLevel < m_comboLevels.Count)
        {
            comboData = m_comboLevels[a_comboLevel];
        }

        return comboData;
    }

    /// <summary>
    /// Throws if m_comboLevels is null, unlike the lookup above.
    /// </summary>
    public int ComboLevels
    {
        get
        {
            return m_comboLevels.Count;
        }
    }
}
