/*
 * Tracks one player's progress on a single map sector and ties it to the sector's design-time
 * template. UpdateDataInstance is the entry point after play: it keeps the best stars and score
 * and reports a new high score. On the first completion it marks the sector completed, starts a
 * currency generation timer when stars were earned, and runs the template's unlocks. The timer is
 * held by ID in the player data manager, so HarvestSector pays out by star count and restarts it,
 * while GetGenerationTimer fetches it lazily. Persistence and lookups go through
 * MonsterClient.Instance.PlayerDataManager.
 */
using UnityEngine;
using Platform;
using Platform.Utility;
using Platform.Logging;

public class SectorDataInstance
{
	/// <summary>
	/// Fields marked PF_SAVE hold the persisted progress; the template reference and the cached
	/// timer carry no such flag.
	/// </summary>
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	private string m_sceneName;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	private SectorState m_sectorState;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	private bool m_starsChanged = false;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	private bool m_firstComplete;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	private bool m_playedDialog;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	private int m_starCount;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	private int m_highScore;
	
	/// <summary>
	/// Starts true, so a sector with no score has nothing pending; it is set false before a new
	/// high score is reported, and the report callback stores the outcome.
	/// </summary>
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	private bool m_scoreReported = true;
	
	/// <summary>
	/// Zero means no currency timer exists; any other value is the ID passed to AddTimer, GetTimer
	/// and RemoveTimer.
	/// </summary>
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	private int m_currencyGenerationTimerID = 0;
	
	private SectorDataTemplate m_sectorDataTemplate = null;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="SectorDataInstance"/> class.
	/// </summary>
	/// <param name="a_dataTemplate">Template that mimics what will live in the game world</param>
	public SectorDataInstance(SectorDataTemplate a_dataTemplate, SectorState a_state, int a_starCount, bool a_starsChanged, bool a_firstComplete, bool a_playedDialog)
	{
		SectorDataTemp = a_dataTemplate;
		State = a_state;
		StarCount = a_starCount;
		StarsChanged = a_starsChanged;
		FirstComplete = a_firstComplete;
		PlayedDialog = a_playedDialog;
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="SectorDataInstance"/> class.
	/// </summary>
	public SectorDataInstance()
	{
				
	}
	
	/// <summary>
	/// Cache of the timer for m_currencyGenerationTimerID; it can be null while the ID is set, in
	/// which case GetGenerationTimer fetches it.
	/// </summary>
	private PersistentUseTimer CurrencyGenerationTimer
	{
		get; set;
	}
	
	public SectorDataTemplate SectorDataTemp
	{
		get
		{
			return m_sectorDataTemplate;
		}
		// Also copies the template's scene name, so value must not be null, and assigning it
		// overwrites any earlier SceneName.
		set
		{
			m_sectorDataTemplate = value;
			m_sceneName = m_sectorDataTemplate.m_sceneName;
		}
	}
	
	public SharedSectorDataTemplate SharedDataTemp
	{
		get; set;
	}

	public string SceneName
	{
		get
		{
			return m_sceneName;
		}
		set 
		{
			m_sceneName = value;
		}
	}
	
	public SectorState State
	{
		get
		{
			return m_sectorState;
		}
		set
		{
			m_sectorState = value;
		}
	}
	
	public int StarCount
	{
		get
		{
			return m_starCount;
		}
		set
		{
			m_starCount = value;
		}
	}
	
	public int HighScore
	{
		get
		{
			return m_highScore;
		}
		set
		{
			m_highScore = value;
		}
	}
	
	public bool ScoreReported
	{
		get
		{
			return m_scoreReported;
		}
		set
		{
			m_scoreReported = value;
		}
	}
	
	public bool StarsChanged
	{
		get
		{
			return m_starsChanged;
		}
		set
		{
			m_starsChanged = value;
		}
	}
	
	public int SectorNumber
	{
		get;
		set;
	}
	
	public int ZoneNumber
	{
		get 
		{
			// Sectors group 30 to a zone, numbered from 1: sector 30 gives 30/30 = 1 with no
			// remainder, so zone 1, while sector 31 gives 1 plus 1 for the remainder, zone 2;
			// sector 0 gives zone 0.
			int zoneNumber = SectorNumber/30;
			if(SectorNumber%30 > 0)
			{
				zoneNumber = zoneNumber + 1;
			}
			return zoneNumber;
		}
	}
	
	public bool UnlockedMonsterMedal
	{
		get 
		{
			// Needs the template to be set; three stars unlock the medal only when the template
			// offers one, while MonsterMedaled below needs exactly four stars.
			return StarCount >= 3 && SectorDataTemp.m_hasMonsterMedal;
		}
	}
	
	public bool MonsterMedaled
	{
		get
		{
			return StarCount == 4;
		}
	}

	public bool FirstComplete
	{
		get
		{
			return this.m_firstComplete;
		}
		set
		{
			this.m_firstComplete = value;
		}
	}
	
	public bool PlayedDialog
	{
		get
		{
			return m_playedDialog;
		}
		set
		{
			m_playedDialog = value;
		}
	}
	
	public bool CanPlayCompleteDialog
	{
		get
		{
			// Only a completed sector whose template has a completion dialog qualifies; false when
			// no template is set.
			return State == SectorState.Completed && SectorDataTemp != null && SectorDataTemp.m_dialogOnComplete != null;
		}
	}
	
	public bool IsBreakoutSector
	{
		get
		{
			return SectorDataTemp.m_forcedMonsterOverride != null;
		}
	}

	public FollowCamera.CameraSettings PreviewModeCameraSettings
	{
		get
		{
			return SectorDataTemp.m_previewModeCameraSettings;
		}
	}

	
	public uint SectorId
	{
		get
		{
			// Uses Unity's object truth test, so a destroyed template also counts as missing;
			// returns 0 when there is no template or no TemplateID component, otherwise the ID
			// converted through its explicit cast to uint.
			if (SectorDataTemp)
			{
				TemplateID templateID = SectorDataTemp.GetComponent<TemplateID>();
				if(templateID)
				{
					return (uint)templateID;
				}
			}
			return 0;
		}
	}
	
	/// <summary>
	/// Update this instance with the data passed. 
	/// When the sector is completed for the first time, its unlocks run and,
	/// if stars were earned, a new harvestable period is started
	/// </summary>
	/// <param name="a_starsAwarded">New updated star count</param>
	/// <param name="a_score">The score earned by the player on this sector</param>
	public void UpdateDataInstance(int a_starsAwarded, int a_score = 0)
	{
		// Stars and score only rise: an equal or lower result leaves them untouched, and
		// StarsChanged is set here but not cleared.
		if(a_starsAwarded > StarCount)
		{
			StarCount = a_starsAwarded;
			StarsChanged = true;
		}
		if(a_score > m_highScore)
		{
			// A new high score is marked unreported first, so if the report fails or never runs
			// m_scoreReported stays false.
			HighScore = a_score;
			m_scoreReported = false;
			ReportScore();
		}
		
		// Any result of 0 or more counts as a completion, and the State check makes the
		// first-completion work run once; StarCount is already updated, so the timer check in
		// OnSectorFirstComplete sees the new stars.
		if(a_starsAwarded > -1 && State != SectorState.Completed)
		{
			OnSectorFirstComplete();
		}
	}
	
	/// <summary>
	/// Runs all of the unlocks for this sector. This includes unlock other sectors, characters, or equipment. 
	/// Only run these when completing a sector for the first time.
	/// The running of these unlocks requires previously cached SectorDataTemplate
	/// </summary>
	/// <returns><c>true</c>, if anything was unlocked, <c>false</c> otherwise.</returns>
	/// <param name="a_saveImmediate">If set to <c>true</c> then all data is saved. This should be true unless otherwise noted</param>
	public bool RunUnlocks(bool a_saveImmediate = true)
	{
		// success is never changed, so the character comparison below is a plain test for "not yet
		// unlocked".
		bool success = true;
		bool anythingUnlocked = false;
		
		// Returns false without changing anything when the client or player data manager is
		// missing or no template is set.
		if(!MonoSingleton<BaseClient>.HasInstance || MonsterClient.Instance.PlayerDataManager == null)
		{
			Logger.LogError("SectorDataInstance", "RunUnlocks called, but PlayerDataManager is invalid, returning");
			return false;
		}
		
		if(SectorDataTemp == null) 
		{
			Logger.LogError("SectorDataInstance", "RunUnlocks called, but SectorDataTemp is invalid, returning");
			return false;
		}
		
		// Each unlock kind gets its own pass, and each pass sets anythingUnlocked only when
		// something actually changed, so a repeated call returns false once everything is granted.
		foreach(SectorUnlockData sectorUnlockData in SectorDataTemp.GetUnlockDataByType<SectorUnlockData>())
		{
			SectorDataTemplate unlockedSector = sectorUnlockData == null ? null : sectorUnlockData.GetSectorTemplate();
			
			if(unlockedSector == null)
				continue;
			
			// A sector listing itself is skipped so completing it cannot change its own state.
			if(unlockedSector == SectorDataTemp) 
			{
				continue;
			}
			
			SectorDataInstance unlockedInstance = MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance(unlockedSector);
			
			if(unlockedInstance != null)
			{
				// Only disabled sectors move to Unlocked; unlocked or completed sectors keep their
				// state. With a_saveImmediate, all sector data is saved after each newly unlocked
				// sector.
				if(unlockedInstance.State == SectorState.Disabled)
				{
					anythingUnlocked = true;
					unlockedInstance.State = SectorState.Unlocked;
					if(a_saveImmediate)
					{
						MonsterClient.Instance.PlayerDataManager.SaveAllSectorData();
					}
				}
			}
		}
		
		foreach(CharacterUnlockData characterUnlockData in SectorDataTemp.GetUnlockDataByType<CharacterUnlockData>())
		{
			CharacterDataTemplate unlockedCharacter = characterUnlockData == null ? null : characterUnlockData.GetCharacterTemplate();
			
			if(unlockedCharacter == null)
				continue;
			
			CharacterDataInstance unlockedInstance = MonsterClient.Instance.PlayerDataManager.GetCharacterDataInstance(unlockedCharacter);
			
			if(unlockedInstance == null)
				continue;
			
			// Because success is always true, this is true exactly when the character was still
			// locked.
			bool newlyUnlocked = unlockedInstance.Unlocked != success;
			unlockedInstance.Unlocked = true;
			
			if(unlockedInstance is MonsterDataInstance)
			{
				MonsterDataInstance monsterInstance = (MonsterDataInstance) unlockedInstance;
				
				if(monsterInstance != null){
					// A monster that was already unlocked still counts as new if it had not been
					// purchased; either way it ends up unlocked and purchased.
					if(!newlyUnlocked)
						newlyUnlocked = !monsterInstance.Purchased;
					
					monsterInstance.Purchased = true;
				}
			}
			
			if(newlyUnlocked)
			{
				anythingUnlocked = true;
				if(a_saveImmediate)
				{
					MonsterClient.Instance.PlayerDataManager.SaveCharacterData(unlockedInstance);
				}
			}
		}
		
		foreach(EquipmentUnlockData equipmentUnlockData in SectorDataTemp.GetUnlockDataByType<EquipmentUnlockData>())
		{
			EquipmentBehaviorTemplate unlockedEquipment = equipmentUnlockData == null ? null : equipmentUnlockData.GetEquipmentTemplate();
			
			if(unlockedEquipment == null)
				continue;
			
			EquipmentDataInstance equipmentInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(unlockedEquipment);
			
			if(equipmentInstance == null)
				continue;
			
			// Equipment is saved only when it flips from locked to unlocked.
			if(!equipmentInstance.Unlocked)
			{
				equipmentInstance.Unlocked = true;
				anythingUnlocked = true;
				if(a_saveImmediate)
				{
					MonsterClient.Instance.PlayerDataManager.SaveAllEquipmentData();
				}
			}
		}
		
		foreach(EquipmentRankUnlockData equipmentRankUnlockData in SectorDataTemp.GetUnlockDataByType<EquipmentRankUnlockData>())
		{
			if(equipmentRankUnlockData == null)
				continue;
			
			bool changedRanks = false;
			
			// Raises MaxRank of every instance in EquipmentDataMap that is below the unlock's cap;
			// a cap of 3 lifts ranks 1 and 2 to 3 and leaves 3 or 5 alone, so ranks are never
			// lowered. All equipment data is saved once per rank unlock that changed something.
			foreach(EquipmentDataInstance equipmentDataInstance in MonsterClient.Instance.PlayerDataManager.EquipmentDataMap.Values)
			{
				if(equipmentDataInstance == null || equipmentDataInstance.MaxRank >= equipmentRankUnlockData.m_equipmentRankMax)
					continue;
				
				anythingUnlocked = changedRanks = true;
				equipmentDataInstance.MaxRank = equipmentRankUnlockData.m_equipmentRankMax;
			}
			
			if(changedRanks)
			{
				if(a_saveImmediate)
				{
					MonsterClient.Instance.PlayerDataManager.SaveAllEquipmentData();
				}
			}
		}
		
		foreach(CreeplingsUnlockData creepyunlocksdata in SectorDataTemp.GetUnlockDataByType<CreeplingsUnlockData>())
		{
			if(creepyunlocksdata == null)
				continue;
			
			if(!MonsterClient.Instance.PlayerDataManager.CreeplingsUnlocked)
			{
				anythingUnlocked = true;
				MonsterClient.Instance.PlayerDataManager.CreeplingsUnlocked = true;
				if(a_saveImmediate)
				{
					MonsterClient.Instance.PlayerDataManager.SaveStoredData();
				}
			}
			// Only the first non-null creepling entry is considered; the loop stops after it
			// whether or not anything changed.
			break;
		}

        foreach (ZoneUnlockData zoneUnlockData in SectorDataTemp.GetUnlockDataByType<ZoneUnlockData>())
        {
            if (zoneUnlockData != null)
            {
                PayGateDataInstance payGateInstance = MonsterClient.Instance.PlayerDataManager.GetPayGateDataInstance(zoneUnlockData.m_zoneIndex);

                if (payGateInstance == null)
                {
                    Logger.LogError("SectorDataInstance", "ZoneUnlockData - Unable to GetPayGateInstance using zone number - " + zoneUnlockData.m_zoneIndex);
                    
                    //We were unable to retrieve the appropriate PayGateInstance for this unlock, so the zone index
                    //associated with this unlock is stored so that it can be unlocked later.
                    MonsterClient.SetPlayerPrefUnlockCode(zoneUnlockData.m_zoneIndex);
                }
                else if (payGateInstance.GateState == PayGateDataInstance.PayGateState.Disabled)
                {
                    // A Disabled pay gate becomes purchasable rather than open; gates in any other
                    // state are left alone.
                    anythingUnlocked = true;
                    payGateInstance.SetToPurchasable();

                    if(a_saveImmediate)
                    {
                        MonsterClient.Instance.PlayerDataManager.SaveAllPayGateData();
                    }
                }
            }
        }

		return anythingUnlocked;
	}
	
	public void ReportScore()
	{
		// Reporting happens only when the active social platform is a KIWrapSocial; otherwise
		// nothing is sent and m_scoreReported keeps its value. The leaderboard key is the template
		// object's name.
		KIWrapSocial socialImp = Social.Active as KIWrapSocial;
		
		if(socialImp != null)
		{
			// The score is captured so the callback can tell whether it still matches HighScore
			// when the report finishes.
			int score = HighScore;
			socialImp.ReportScore(score, SectorDataTemp.name, (b) => OnSectorScoreReported(b, score));
		}
	}
	
	private void OnSectorScoreReported(bool a_success, int a_score)
	{
		// A callback for an older score is ignored once a higher score has replaced it, so a late
		// success cannot mark the newer score as reported.
		if(HighScore == a_score)
		{
			m_scoreReported = a_success;
			MonsterClient.Instance.PlayerDataManager.SaveAllSectorData();
		}
	}
	
	private void OnSectorFirstComplete()
	{
		//This is called when the player completes a sector for the first time
		if(MonsterClient.Instance == null || MonsterClient.Instance.PlayerDataManager == null)
		{
			return;
		}

		// Setting State to Completed is what keeps UpdateDataInstance from calling here again;
		// PlayedDialog is reset to false for this completion.
		FirstComplete = true;
		PlayedDialog = false;
		State = SectorState.Completed;
		// Map progress is marked unreported before it is reported, the same pattern used for a new
		// high score.
		MonsterClient.Instance.PlayerDataManager.MapProgressReported = false;
		MonsterClient.Instance.PlayerDataManager.ReportMapProgress();
		
		if(SectorDataTemp.m_fiksuLevelCompleteEvent)
		{
			MonsterMarketingManager.Instance.PostEvent("levelComplete", this.SectorNumber);
		}

		// A sector completed with zero stars gets no generation timer; passing false makes this
		// call save timers and sector data.
		if(StarCount > 0)
		{
			StartNewGenerationTimer(false);
		}

		// Unlocks run last, after the sector is already Completed, and save immediately by
		// default.
		RunUnlocks();
	}
	
	public void StartNewGenerationTimer(bool a_isHarvestAll = false)
	{
		// Removes the previous timer first, so each restart replaces it rather than adding a
		// second one.
		if(m_currencyGenerationTimerID != 0)
		{
			MonsterClient.Instance.PlayerDataManager.RemoveTimer(m_currencyGenerationTimerID);
		}
		
		SectorCurrencyGenerationData generationData = SharedDataTemp.GetCurrencyGenerationData(this);
		if(generationData == null)
		{
			Logger.LogError("SectorDataInstance", "Unable to StartNewGenerationTimer because currency data is null; Sector - " + this);
			return;
		}
		// Each timer gets a fresh ID, and its length is the generation period from the shared
		// sector data.
		m_currencyGenerationTimerID = GameUtils.GetUniqueId();
		
		CurrencyGenerationTimer = MonsterClient.Instance.PlayerDataManager.AddTimer(generationData.m_generationTimeInSeconds, m_currencyGenerationTimerID);

		// Saving is skipped when a_isHarvestAll is true.
		if(!a_isHarvestAll)
		{
			MonsterClient.Instance.PlayerDataManager.SaveTimers();
			MonsterClient.Instance.PlayerDataManager.SaveAllSectorData();
		}
	}
	
	public PersistentUseTimer GetGenerationTimer()
	{
		// No ID means no timer, and the cache is cleared to match.
		if(m_currencyGenerationTimerID == 0)
		{
			CurrencyGenerationTimer = null;
			return null;
		}
		
		// The cached timer is not saved, so after a load it is fetched by ID on first use; null is
		// returned without caching when the client or player data manager is missing.
		if(CurrencyGenerationTimer == null)
		{
			if(!MonoSingleton<BaseClient>.HasInstance || MonsterClient.Instance.PlayerDataManager == null)
			{
				return null;
			}
			CurrencyGenerationTimer = MonsterClient.Instance.PlayerDataManager.GetTimer(m_currencyGenerationTimerID);
		}
	
		return CurrencyGenerationTimer;
	}
	
	public int HarvestSector(bool a_isHarvestAll = false)
	{
		// Needs both the shared and the sector template, and generation data must exist for this
		// sector.
		SectorCurrencyGenerationData generationData = SharedDataTemp.GetCurrencyGenerationData(this);
		
		TemplateID templateID = SectorDataTemp.GetComponent<TemplateID>();
		uint id = templateID == null ? 0 : (uint)templateID;
		
		// The payout follows the current star count; 2 stars pays m_payoutStars2, and a count
		// outside 0 to 4 pays 0.
		int amount = generationData.GetCurrencyPayout(StarCount);
		
		// With a_isHarvestAll the amount is only returned, not added to resources or saved here;
		// the timer restarts in both cases.
		if(!a_isHarvestAll){
			MonsterClient.Instance.PlayerDataManager.AddResource(generationData.GetResourceType(),
			                                                     amount, 
			                                                     id, 
			                                                     "Harvesting Sector", 
			                                                     string.Empty, 
			                                                     string.Empty);
			
			MonsterClient.Instance.PlayerDataManager.SaveStoredData();
		}
		
		StartNewGenerationTimer(a_isHarvestAll);
		return amount;
	}
	
	public bool IsReadyToHarverst()
	{
		PersistentUseTimer timer = GetGenerationTimer();
		// False when no timer exists; otherwise ready once the timer reports it is done.
		return timer != null && timer.IsDone();
	}
	
	public override string ToString ()
	{
		return SectorDataTemp + "] : State[" + State + "] : StarCount[" + StarCount + "]: StarsChanged[" + StarsChanged + "]: FirstComplete[" + FirstComplete + "] : PlayedDialog[" + PlayedDialog + "]";
	}
}
