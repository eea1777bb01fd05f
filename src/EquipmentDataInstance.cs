/*
 * Per-player state for one equipment item: name, unlock flag, rank, max rank and two
 * unseen-upgrade flags. The template constructor fills these from an equipment data template, and
 * the parameterless one leaves the field defaults. Rank limits come from the behaviour template's
 * rank list. Upgrade advances one rank, runs that rank's upgrade hook, logs an analytics event,
 * raises the instance event and saves all equipment data. ToString gives a comma-separated save
 * record.
 */
using UnityEngine;
using Platform;
using Platform.Analytics;

public class EquipmentDataInstance
{
    [PropertyFlags(PropertyFlags.PF_SAVE)] private string m_name;                   // Name of the equipment
    [PropertyFlags(PropertyFlags.PF_SAVE)] private bool m_unlocked;
    [PropertyFlags(PropertyFlags.PF_SAVE)] private int m_rank = 1;
    [PropertyFlags(PropertyFlags.PF_SAVE)] private int m_maxRank = 10;
    [PropertyFlags(PropertyFlags.PF_SAVE)] private bool m_hasUnseenUIGenericUpgrade = false;
    [PropertyFlags(PropertyFlags.PF_SAVE)] private bool m_hasUnseenUpgradeCaveEffect = false;

    public static readonly int DATA_VERSION = 1;
    private static readonly string SUBSYSTEM = "EquipmentDataInstance";

    public delegate void EquipmentUpgradeCompleteCallback();
    public event EquipmentUpgradeCompleteCallback OnEquipmentUpgradeComplete;

    public EquipmentDataInstance(EquipmentDataTemplate a_dataTemplate)
    {
        m_name = a_dataTemplate.m_name;
        m_rank = a_dataTemplate.m_defaultRank;
        m_unlocked = a_dataTemplate.m_defaultUnlocked;
        m_maxRank = a_dataTemplate.m_defaultMaxRank;
        // The behaviour template is the data template's prefab; IsMaxRank and the rank data
        // lookups depend on it.
        EquipmentTemplate = a_dataTemplate.m_equipmentPrefab;
    }

    public EquipmentDataInstance()
    {
    }

    public EquipmentBehaviorTemplate EquipmentTemplate { get; set; }

    public string EquipmentName
    {
        get
        {
            return m_name;
        }
    }

    public bool Unlocked
    {
        get
        {
            return m_unlocked;
        }
        set
        {
            m_unlocked = value;
        }
    }

    public int CurrentRank
    {
        get
        {
            return m_rank;
        }
        // Raising the rank is refused and logged once the item is at max rank; lowering it, or
        // setting the same value, always goes through.
        set
        {
            if (value > m_rank && IsMaxRank())
            {
                Platform.Logging.Logger.LogError(SUBSYSTEM, "Equipment item " + m_name + " is attempting to level up past it's defined max rank!");
                return;
            }
            m_rank = value;
        }
    }

    public int MaxRank
    {
        get
        {
            return m_maxRank;
        }
        set
        {
            m_maxRank = value;
        }
    }
    
    public bool HasUnseenUIGenericUpgrade
    {
        get
        {
            return m_hasUnseenUIGenericUpgrade;
        }
        set
        {
            m_hasUnseenUIGenericUpgrade = value;
        }
    }
    
    public bool HasUnseenUpgradeCaveEffect
    {
        get
        {
            return m_hasUnseenUpgradeCaveEffect;
        }
        set
        {
            m_hasUnseenUpgradeCaveEffect = value;
        }
    }
    
    /// <summary>
    /// The record is data version, template id or "0", unlock flag and rank, for example
    /// "1,T,False,4" where T is the template id text.
    /// </summary>
    public override string ToString()
    {
        TemplateID templateID = EquipmentTemplate ? EquipmentTemplate.gameObject.GetComponent<TemplateID>() : null;
        string saveString = DATA_VERSION +
        "," + ( templateID != null ? templateID.ToString() : "0" ) +
        "," + Unlocked + 
        "," + CurrentRank;
        return saveString;
    }

    /// <summary>
    /// Max is reached when the rank equals the template's rank count, or at once when there is no
    /// template; the stored max rank field is not read here.
    /// </summary>
    public bool IsMaxRank()
    {
        return EquipmentTemplate == null || EquipmentTemplate.m_ranks.Count == CurrentRank;
    }

    public EquipmentRankData GetCurrentRankData()
    {
        return GetRankData(CurrentRank);
    }

    /// <summary>
    /// Rank is 1-based, so rank 1 reads index 0; ranks below 1 or past the list, or no template,
    /// give null.
    /// </summary>
    public EquipmentRankData GetRankData(int rank)
    {
        if (EquipmentTemplate != null
            && (rank - 1) >= 0
            && (rank - 1) < EquipmentTemplate.m_ranks.Count)
        {
            return EquipmentTemplate.m_ranks[rank - 1];
        }

        return null;
    }

    /// <summary>
    /// Logs only when the template carries a TemplateID component, sending the id cast to uint
    /// together with the current rank.
    /// </summary>
    private void LogUpgrade(string a_eventType)
    {
        if (EquipmentTemplate != null)
        {
            TemplateID templateID = EquipmentTemplate.gameObject.GetComponent<TemplateID>();
            if (templateID != null)
            {
                Singleton<Analytics>.Instance().LogEvent(a_eventType, new System.Object[]{(uint)templateID, CurrentRank});
            }
        }
    }

    /// <summary>
    /// The rank is incremented before the rank data is read, so the hook that runs belongs to the
    /// newly reached rank: going from 2 to 3 runs rank 3's hook, at list index 2.
    /// </summary>
    public void Upgrade()
    {
        if (!IsMaxRank())
        {
            CurrentRank++;
            HasUnseenUpgradeCaveEffect = true;

            //since we incremented, current rank is now moving the player to the next rank
            GetCurrentRankData().m_equipmentUpgrade.OnRankObtained(this);
            LogUpgrade("EQPLEVELUPCOMPLETE");
            
            if (OnEquipmentUpgradeComplete != null)
            {
                OnEquipmentUpgradeComplete();
            }

            MonsterClient.Instance.PlayerDataManager.SaveAllEquipmentData();
        }
    }
}
