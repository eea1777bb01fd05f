/*
 * Per-player runtime state for one creepling: unlock flag, rank, collected blueprint pieces, and
 * an owned count that lives in an Accounting currency keyed by the template's resource id.
 * Initialize must run before the other members, since it sets the template that every currency
 * lookup depends on. It either resets to the template defaults or restores the saved owned count
 * into the currency. Collecting every blueprint piece for the current rank triggers a rank-up that
 * clears the pieces and raises a static leveling event. Cloning and collecting save all creepling
 * data, and static helpers query every creepling in the player data manager's map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Orders creeplings by their template's sort order, ascending; both instances need a template, so
/// Initialize must have run on each.
/// </summary>
public class CreeplingOrderComparer : IComparer<CreeplingDataInstance>
{
    public int Compare(CreeplingDataInstance a_left, CreeplingDataInstance a_right)
    {
        return a_left.CreeplingDataTemp.m_sortOrder.CompareTo(a_right.CreeplingDataTemp.m_sortOrder);
    }
}

public class CreeplingDataInstance : CharacterDataInstance
{
    [PropertyFlags(PropertyFlags.PF_SAVE)] private string m_name;    
    [PropertyFlags(PropertyFlags.PF_SAVE)] private bool m_unlocked;    
    [PropertyFlags(PropertyFlags.PF_SAVE)] private int m_rank;
    /// <summary>
    /// Holds the owned count only around save and load: OnPreSave copies the currency balance in,
    /// and Initialize pushes it into the currency and then resets it to -1.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)] private int m_ownedAmount = -1;
    [PropertyFlags(PropertyFlags.PF_SAVE)] private List<int> m_blueprintPieces = new List<int>();
    [PropertyFlags(PropertyFlags.PF_SAVE)] private bool m_hasUnseenLevelUp = false;
    
    private List<AffectStatResult> m_currentStatModifiers = new List<AffectStatResult>();
    
    private float m_rewardPercentChance = 0f;

    /// <summary>
    /// Set at the end of Initialize; OnPreSave checks it, so saving before initialization leaves
    /// the stored owned count untouched.
    /// </summary>
    private bool m_initialized = false;

    public static readonly int DATA_VERSION = 1;
    
    public delegate void CreeplingTimerCallback        (CreeplingDataInstance creepling);
    public delegate void CreeplingBlueprintCallback    (CreeplingDataInstance creepling);

    public static event CreeplingTimerCallback OnCreeplingCloneComplete;
    public static event CreeplingTimerCallback OnCreeplingLevelingComplete;
    public static event CreeplingBlueprintCallback OnCreeplingBlueprintObtained;

    /// <summary>
    /// Reads the base Template as a creepling template, which gives null if it is another kind; the
    /// private setter also copies the character name into the saved name field.
    /// </summary>
    public CreeplingDataTemplate CreeplingDataTemp
    { 
        get 
        {
            return Template as CreeplingDataTemplate;
        }
        private set
        {
            Template = value;
            m_name = Template.m_characterName;
        }
    }
    
    public SharedCreeplingDataTemplate SharedCreeplingDataTemp { get; set; }

    public string SavedCreeplingName
    {
        get
        {
            return m_name;
        }
    }
    
    public override bool Unlocked
    {
        get
        {
            return m_unlocked; 
        }
        // Only a change from false to true flags an unseen level-up; setting true again or setting
        // false leaves the flag as it is.
        set
        {
            //if we transition from locked to unlocked, mark this as having an unseen levelup
            if (!m_unlocked && value == true)
                HasUnseenLevelUp = true;
            m_unlocked = value;
        }
    }

    public int CurrentRank
    {
        get
        {
            return m_rank;
        }
        set
        {
            m_rank = value;
        }
    }

    /// <summary>
    /// The owned count is the currency balance truncated to int; with no matching currency it
    /// reports 0.
    /// </summary>
    public int NumOwned
    {
        get
        {
            Accounting.Currency currency = Accounting.Exchange.GetCurrency(CreeplingDataTemp.ResourceId);
            return currency != null ? (int)currency.Balance : 0;
        }
    }
    
    /// <summary>
    /// Moves the currency balance to a_count by the difference, attaching the ledger reason and
    /// game detail to the transaction; when the count already matches, nothing is recorded. For
    /// example, a balance of 3 and an a_count of 5 give a delta of 2 and one Add.
    /// </summary>
    public void SetNumOwned(int a_count, Accounting.Ledger.Reason a_reason, string a_gameDetail)
    {
        Accounting.Currency currency = Accounting.Exchange.GetCurrency(CreeplingDataTemp.ResourceId);
        if(currency != null)
        {
            Accounting.PurchaseInfo purchaseInfo = new Accounting.PurchaseInfo( a_reason );
            // The purchase record's template id is a DJB hash of the currency's ID string.
            purchaseInfo.templateId = HashAlgorithms.DJBHash(currency.ID);
            purchaseInfo.gameDetails = a_gameDetail;
            decimal delta = a_count - currency.Balance;
            if( delta > 0 )
            {
                currency.Add(delta, purchaseInfo);
            }
            else if( delta < 0 )
            {
                currency.Subtract(delta, purchaseInfo);
            }
        }
    }   

    public List<int> BlueprintPieces
    {
        get
        {
            return m_blueprintPieces; 
        }
        private set
        {
            m_blueprintPieces = value;
        }
    }

    public List<AffectStatResult> CurrentStatModifiers   
    {
        get
        {
            return m_currentStatModifiers;
        }
        set
        {
            m_currentStatModifiers  = value;
        }
    }
    
    public float RewardPercentChance
    {
        get
        {
            return m_rewardPercentChance;
        }
        set
        {
            m_rewardPercentChance = value;
        }
    }

    public bool HasUnseenLevelUp
    {
        get
        {
            return m_hasUnseenLevelUp;
        }
        set
        {
            m_hasUnseenLevelUp = value;
        }
    }
    
    /// <summary>
    /// a_useDefaults chooses a fresh start, which resets the currency and takes rank and unlock
    /// from the template defaults. Otherwise the saved owned count is loaded into the currency, and
    /// rank and unlock keep whatever the fields already hold. The currency lookup here uses
    /// a_dataTemplate directly, because the template property is assigned only at the end.
    /// </summary>
    public void Initialize(CreeplingDataTemplate a_dataTemplate, SharedCreeplingDataTemplate a_sharedTemplate, bool a_useDefaults)
    {
        SharedCreeplingDataTemp = a_sharedTemplate; 
        //Run through saved data, if empty use the defaults

        Accounting.Currency currency = Accounting.Exchange.GetCurrency(a_dataTemplate.ResourceId);

        if (a_useDefaults)
        {
            if(currency != null)
            {
                currency.SetToDefault();
            }

            CurrentRank = a_dataTemplate.m_playerDataDefaults.m_rank;
            // Going through the Unlocked setter means a creepling that starts unlocked also gets
            // its unseen level-up flag set.
            Unlocked = a_dataTemplate.m_playerDataDefaults.m_unlocked;
        }
        else if(currency != null)
        {
            currency.LoadFromStorage((decimal)m_ownedAmount);
            // -1 marks the saved count as consumed until OnPreSave writes the next balance.
            m_ownedAmount = -1;
        }

        CreeplingDataTemp = a_dataTemplate;
        m_initialized = true;
    }

    /// <summary>
    /// Copies the current balance into the saved field just before save, so the owned count is
    /// stored with the other fields.
    /// </summary>
    protected void OnPreSave()
    {
        if (m_initialized)
        {
            Accounting.Currency currency = Accounting.Exchange.GetCurrency(CreeplingDataTemp.ResourceId);
            if (currency != null)
            {
                m_ownedAmount = (int)currency.Balance;
            }
        }
    }

    /// <summary>
    /// Builds a comma-separated record of data version, template id or "0", unlock flag, rank,
    /// owned count, piece count and then each piece index. For example, version 1, unlocked, rank
    /// 2, 3 owned and pieces 0 and 4 give "1,T,True,2,3,2,0,4", where T is the template id text.
    /// </summary>
    public override string ToString()
    {
        // The template is tested with Unity's implicit object check, so a missing or destroyed
        // template writes "0" as the id.
        TemplateID templateID = CreeplingDataTemp ? CreeplingDataTemp.gameObject.GetComponent<TemplateID>() : null;
        string saveString = DATA_VERSION +
        "," + ( templateID != null ? templateID.ToString() : "0" ) +
        "," + Unlocked + 
        "," + CurrentRank +
        "," + NumOwned +
        "," + BlueprintPieces.Count;
        foreach(int piece in BlueprintPieces)
        {
            saveString += "," + piece;
        }

        return saveString;
    }

    /// <summary>
    /// The rank count comes from the template's rank list; with no template the maximum is 1.
    /// </summary>
    public int GetMaxRank()
    {
        return CreeplingDataTemp != null ? CreeplingDataTemp.m_ranks.Count : 1;
    }

    public bool IsMaxRank()
    {
        return CurrentRank == GetMaxRank();
    }

    public CreeplingRankData GetCurrentRankData()
    {
        return GetRankData(CurrentRank);
    }

    /// <summary>
    /// Ranks are 1-based, so rank 1 reads list index 0; ranks past the end of the list, or no
    /// template, give null.
    /// </summary>
    public CreeplingRankData GetRankData(int rank)
    {
        if (CreeplingDataTemp != null
            && (rank - 1) < CreeplingDataTemp.m_ranks.Count)
        {
            return CreeplingDataTemp.m_ranks[rank - 1];
        }

        return null;
    }

    /// <summary>
    /// Uses the same 1-based mapping over the shared template's rank data; SharedCreeplingDataTemp
    /// must be set, which Initialize does.
    /// </summary>
    public SharedCreeplingRankData GetSharedRankData(int rank)
    {
        if (rank - 1 < SharedCreeplingDataTemp.m_rankData.Count)
        {
            return SharedCreeplingDataTemp.m_rankData[rank - 1];
        }

        return null;
    }

    public string GetRankMedalString(int a_rank)
    {
        string medal = string.Empty;
        SharedCreeplingRankData data = GetSharedRankData(a_rank);
        if (data != null)
        {
            // Wraps the medal text in the rank's colour tag and closes it with "[-]".
            medal = data.m_rankColorTag + data.m_rankMedalText.Text + "[-]";
        }

        return medal;
    }

    public NGUITexture GetRankIcon()
    {
        //doing nothing with this right now
        return null;
    }

    /// <summary>
    /// Adds one to the owned count through SetNumOwned, then raises the clone event and saves all
    /// creepling data; the event and the save happen even when no currency is found.
    /// </summary>
    public void CloneCreepling(string a_reason)
    {
        Accounting.Currency currency = Accounting.Exchange.GetCurrency(CreeplingDataTemp.ResourceId);
        if (currency != null)
        {
            int numOwned = (int)currency.Balance;
            SetNumOwned(numOwned + 1, Accounting.Ledger.Reason.Purchase, a_reason);
        }

        if (OnCreeplingCloneComplete != null)
        {
            OnCreeplingCloneComplete(this);
        }

        MonsterClient.Instance.PlayerDataManager.SaveAllCreeplingData();
    }

    /// <summary>
    /// Does nothing at max rank. Otherwise it advances the rank, empties the piece list for the
    /// next rank, forces the unlock and flags the unseen level-up before raising the leveling
    /// event.
    /// </summary>
    private void RankUpCreepling()
    {
        if (IsMaxRank())
        {
            return;
        }
        CurrentRank++;
        BlueprintPieces.Clear();
        Unlocked = true;
        HasUnseenLevelUp = true;

        if (OnCreeplingLevelingComplete != null)
        {
            OnCreeplingLevelingComplete(this);
        }
    }

    /// <summary>
    /// Counts pieces for a_rank by comparing the stored rank with a_rank minus one. A larger stored
    /// rank gives that rank's full total, an equal one gives the current list's size, and a smaller
    /// one gives 0. For example, stored rank 3 and a_rank 2 compare 3 with 1, which gives the
    /// shared total for rank 2.
    /// </summary>
    public int GetBlueprintPieces(int a_rank)
    {
        int rank = a_rank - 1;

        if (m_rank > rank)         //we have all these blueprints
            return GetSharedRankData(a_rank).TotalBlueprintPieces;
        else if (m_rank == rank)           //for the current rank
            return BlueprintPieces.Count;
        else                              //we don't have any of these blueprints
            return 0;
    }

    /// <summary>
    /// Ignores an index that is already held, so each index counts once. When the list reaches the
    /// current rank's total, the creepling ranks up, which clears the list before the blueprint
    /// event fires and the data is saved.
    /// </summary>
    public void AddBlueprintPiece(int a_pieceIndex)
    {
        if (BlueprintPieces.Contains(a_pieceIndex))
            return;

        BlueprintPieces.Add(a_pieceIndex);
        if (BlueprintPieces.Count == GetSharedRankData(CurrentRank).TotalBlueprintPieces)
        {
            RankUpCreepling();
        }

        if (OnCreeplingBlueprintObtained != null)
        {
            OnCreeplingBlueprintObtained(this);
        }
        MonsterClient.Instance.PlayerDataManager.SaveAllCreeplingData();
    }

    /// <summary>
    /// Returns false when the client or its player data manager is missing; otherwise it returns
    /// the manager's creepling unlock flag.
    /// </summary>
    public static bool CreeplingsUnlocked()
    {
        if(MonsterClient.Instance == null || MonsterClient.Instance.PlayerDataManager == null)
        {
            return false;
        }

        return MonsterClient.Instance.PlayerDataManager.CreeplingsUnlocked;
    }
    
    /// <summary>
    /// True when any creepling's tutorial scene is the level currently loaded.
    /// </summary>
    public static bool IsCreeplingTutorial()
    {
        if(MonsterClient.Instance == null || MonsterClient.Instance.PlayerDataManager == null)
        {
            return false;
        }

        foreach (CreeplingDataInstance creepling in MonsterClient.Instance.PlayerDataManager.CreeplingDataMap.Values)
        {
            if (IsCreeplingTutorial(creepling))
            {
                return true;
            }
        }

        return false;
    }
    
    public static bool IsCreeplingTutorial(CreeplingDataInstance a_creepling)
    {
        if (MonsterClient.Instance == null)
        {
            return false;
        }

        // A null tutorial scene name means the creepling has no tutorial.
        if (a_creepling.CreeplingDataTemp.m_tutorialSceneName == null)
            return false;

        return a_creepling.CreeplingDataTemp.m_tutorialSceneName == MonsterClient.Instance.LoadedLevelName;
    }

    /// <summary>
    /// Sums the blueprint pieces still needed across unlocked creeplings, walking (max rank minus
    /// current rank) ranks from the current one. The current rank adds its total minus the pieces
    /// held, and each later rank adds its full total. For example, max rank 3, current rank 1 with
    /// 2 of 5 pieces, and rank 2 needing 6 give 3 + 6 = 9.
    /// </summary>
    public static int GetRemainingPieces()
    {
        int remainingPieces = 0;
        foreach(CreeplingDataInstance creepling in MonsterClient.Instance.PlayerDataManager.CreeplingDataMap.Values)
        {
            if (!creepling.Unlocked)
            {
                continue;
            }

            for (int i=0; i < creepling.GetMaxRank() - creepling.CurrentRank; i++)
            {
                int rank = creepling.CurrentRank + i;
                if (rank != creepling.CurrentRank)
                    remainingPieces += creepling.GetSharedRankData(rank).TotalBlueprintPieces;
                else
                    remainingPieces += creepling.GetSharedRankData(rank).TotalBlueprintPieces - creepling.BlueprintPieces.Count;
            }
        }

        return remainingPieces;
    }

    /// <summary>
    /// Picks the locked-blueprint text while creeplings are locked and the no-more-pieces text
    /// otherwise; both come from the client constants.
    /// </summary>
    public static string GetBlueprintLockedText()
    {
        if (!CreeplingsUnlocked())
        {
            return MonsterClient.Instance.ClientConstants.m_lockedBlueprint.Text;
        }
        else
        {
            return MonsterClient.Instance.ClientConstants.m_noMoreBlueprintPieces.Text;
        }
    }
}
