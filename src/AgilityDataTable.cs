/*
 * Holds a designer-authored table that maps agility values to an attack animation scale, plus two
 * critical-hit tuning values. The entry list is sorted by agility value before save, after load
 * and in Initialize, which Start calls. Lookups then scan the list for an exact agility match.
 * Callers read the critical values through plain getters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class AgilityDataTableEntry
{
    [PropertyFlags (PropertyFlags.PF_SAVE)] public int m_agilityValue;
    [PropertyFlags (PropertyFlags.PF_SAVE)] public float m_attackAnimationScale;       //Scale percentage of the attack animation
}

/// <summary>
/// Orders entries by agility value ascending, so an entry with agility 3 sorts before one with 7;
/// SortEntries uses it.
/// </summary>
public class AgilityDataTableEntryComparer : IComparer<AgilityDataTableEntry>
{
    public int Compare(AgilityDataTableEntry a_left, AgilityDataTableEntry a_right)
    {
        return ((int)a_left.m_agilityValue).CompareTo( (int)a_right.m_agilityValue);
    }
}

[System.Serializable]
public class AgilityDataTable : MonoBehaviour
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<AgilityDataTableEntry> m_agilityEntries = new List<AgilityDataTableEntry>();
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_agilityCriticalPercScale = 2f;        //Value to scale the agility percentage
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_agilityCriticalDamageMultiplier = 2f;        //Value to increase damage dealt when crit
    
    /// <summary>
    /// Sorting before save stores the list in agility order whatever order the entries were added
    /// in.
    /// </summary>
    public void OnPreSave()
    {
        SortEntries();
    }

    public void OnPostLoad()
    {
        SortEntries();
    }

    public bool Initialize()
    {
        SortEntries();

        return true;  	
    }

    // Use this for initialization
    public void Start () 
    {
        Initialize();
    }

    /// <summary>
    /// A linear scan that returns the first entry whose agility value equals the argument exactly.
    /// There is no interpolation: asking for 5 when the table holds 4 and 6 returns null, as does a
    /// null or empty list.
    /// </summary>
    public AgilityDataTableEntry GetAgilityDataTableEntry(int a_agilityValue)
    {
        if (m_agilityEntries != null && m_agilityEntries.Count > 0)
        {
            foreach (AgilityDataTableEntry entry in m_agilityEntries)
            {
                if (entry.m_agilityValue == a_agilityValue)
                {
                    return entry;
                }
            }
        }
        return null;
    }

    public float GetAgilityCriticalPercScale()
    {
        return m_agilityCriticalPercScale;
    }

    public float GetAgilityCriticalDamageMultiplier()
    {
        return m_agilityCriticalDamageMultiplier;
    }

    /// <summary>
    /// Sorts in place, and List.Sort is not stable, so entries that share an agility value may swap
    /// order; the lookup then returns whichever comes first.
    /// </summary>
    private void SortEntries()
    {
        m_agilityEntries.Sort(new AgilityDataTableEntryComparer());
    }
}
