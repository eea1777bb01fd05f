/*
 * Runs the flow of one loaded level. On construction it looks up the level's sector data and
 * leveler equipment from the player data manager and subscribes to the ready events. When all
 * objects are ready it sets the preview camera, may play a start dialog, then either enters
 * preview mode or goes straight to PreviewModeDone, which saves creepling data, spends healing
 * charges and marks the preview finished. Started, ended and failed flags are set from outside and
 * pause or resume reinforcement waves. Death callbacks feed scoring and objective tracking, and
 * score helpers turn the sector's scoring data into fractional stars and coin payouts.
 */
using UnityEngine;

using Platform;
using Platform.Logging;

public class MonsterGameManager
{
    private bool m_bGameStarted;	
    private bool m_bGameEnded;
    /// <summary>
    /// Failure is tracked apart from ending, and IsGameInProgress needs both this flag and
    /// m_bGameEnded to be false.
    /// </summary>
    private bool m_bGameFailed;
    private bool m_bGamePreviewDone;
    /// <summary>
    /// Stamped from Time.time the first time the game goes from not started to started, so it is in
    /// seconds since the application started.
    /// </summary>
    private float m_levelStartTime;
    private SectorDataInstance m_sectorData;
    private EquipmentDataInstance m_levelerInstance;

    public MonsterGameManager()
    {
        Initialize();
    }

    public bool HasSpawnedCreeplings { get; set; }

    public GameObject DeathWall { get; set; }

    private void Initialize()
    {
        RegisterEventHandlers();
        // The value is not used; reading Instance makes sure the marker exists before the level
        // begins.
        TargetMarker targetMarker = TargetMarker.Instance; // Instantiate the TargetMarker
        // Without the client or its player data manager, the sector and leveler lookups are
        // skipped and m_sectorData stays null, which the later methods check for.
        if (MonsterClient.Instance != null && MonsterClient.Instance.PlayerDataManager != null)
        {
            string levelName = MonsterClient.Instance.LoadedLevelName;
            m_sectorData = MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance(levelName);

            // Each early return below also skips the clearing of the precached elements at the end
            // of Initialize.
            if (MonsterClient.Instance.ClientConstants == null)
            {
                Platform.Logging.Logger.LogError("MonsterGameManager", "[Initialize] ClientConstants is null");
                return;
            }

            EquipmentBehaviorTemplate levelerBehaviorTemplate = MonsterClient.Instance.ClientConstants.m_leveler;
            if (levelerBehaviorTemplate == null)
            {
                Platform.Logging.Logger.LogError("MonsterGameManager", "[Initialize] Monster Leveler from ClientConstants is null");
                return;
            }

            m_levelerInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(levelerBehaviorTemplate);

            if (m_levelerInstance == null)
            {
                Platform.Logging.Logger.LogError("MonsterGameManager", "[Initialize] EquipmentDataInstance for the Leveler is null, using equipmentBehaviorTemplate - " + levelerBehaviorTemplate);
                return;
            }
        }

        if (ElementBehavior.sm_precachedElements != null)
        {
            ElementBehavior.sm_precachedElements.Clear();
        }
    }


    /// <summary>
    /// Counterpart to the registration done in the constructor; the same handler method groups must
    /// be passed to both so each unregister matches its register.
    /// </summary>
    public void Destroy()
    {
        UnregisterEventHandlers();
    }

    private void RegisterEventHandlers()
    {
        if (MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager)
        {
            MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnAllObjectsReady);
            MonsterClient.Instance.ClientEventManager.RegisterForEvent( Events.EVENT_ON_SELECTED_MONSTERS_READY, OnSelectedMonstersReady );
        }
    }

    private void UnregisterEventHandlers()
    {
        if (MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager)
        {
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnAllObjectsReady);
            MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_SELECTED_MONSTERS_READY, OnSelectedMonstersReady );
        }
    }

    public SectorDataInstance SectorData
    {
        get { return m_sectorData; }
    }

    public bool IsGameStarted() { return m_bGameStarted; }
    public bool IsGameEnded() { return m_bGameEnded; }
    public bool IsGameFailed() { return m_bGameFailed; }
    /// <summary>
    /// True only between a start and either an end or a failure, so a failed game counts as not in
    /// progress even if it was never marked ended.
    /// </summary>
    public bool IsGameInProgress() { return m_bGameStarted && !m_bGameEnded && !m_bGameFailed;}

    public bool IsPreviewModeDone() { return m_bGamePreviewDone; }

    public float LevelStartTime
    {
        get { return m_levelStartTime; }
        private set { m_levelStartTime = value; }
    }

    public void SetGameStarted( bool started )
    {
        // Only the change from not started to started stamps the start time and logs the level
        // start, so calling this again with true does not reset LevelStartTime.
        if (started && !IsGameStarted())
        {
            LevelStartTime = Time.time;
            MonsterClient.Instance.LogLevelStart();
        }

        m_bGameStarted = started;

        // Reinforcements run while started and are paused whenever the game is set to not started.
        if ( started )
        {
            SetPauseReinforcements( false );
        }
        else
        {
            SetPauseReinforcements( true );
        }
    }

    public void SetGameEnded( bool ended )
    {
        m_bGameEnded = ended;
        // Only ending pauses reinforcements; passing false clears the flag but leaves the pause
        // state unchanged.
        if ( ended )
        {
            SetPauseReinforcements( true );
        }
    }

    public void SetGameFailed( bool failed )
    {
        m_bGameFailed = failed;
    }

    protected void SetPauseReinforcements( bool a_bPause )
    {
        ReinforcementWaveBehavior reinforcementWave = MonsterClient.Instance.ReinforcementWaveBehavior;

        if ( reinforcementWave )
        {
            reinforcementWave.Paused = a_bPause;
        }
    }

    /// <summary>
    /// Used when an object is removed without an attack event: the remover is passed straight to
    /// the objective tracker, and a destroyed or null object does nothing.
    /// </summary>
    public void OnObjectDeathBypassed( GameObject a_removedObject, GameObject a_remover )
    {
        if( a_removedObject )
        {
            if( MonsterClient.Instance.ScoringController != null )
            {
                MonsterClient.Instance.ScoringController.OnObjectDeath( a_removedObject );
            }

            if( MonsterClient.Instance.ObjectiveTracker )
                MonsterClient.Instance.ObjectiveTracker.OnActorDeath( a_removedObject, a_remover );
        }
    }

    public void OnObjectDeath(GameObject a_gameObject, EventParticipant a_attackEvent, DamageActionTypes a_modifiedDamageType)
    {
        AttackData attackData = a_attackEvent.GetDataByType<AttackData>();

        // With no AttackData there is no attacker, so neither scoring nor objectives hear about
        // the death.
        if (attackData == null )
            return;

        GameObject attacker = attackData.GetAttacker();

        // A DAT_LOSE death is left out of the score but is still reported to the objective tracker
        // below.
        if (MonsterClient.Instance.ScoringController != null && a_modifiedDamageType != DamageActionTypes.DAT_LOSE)
        {
            MonsterClient.Instance.ScoringController.OnObjectDeath(a_gameObject);
        }

        if ( MonsterClient.Instance.ObjectiveTracker )
            MonsterClient.Instance.ObjectiveTracker.OnActorDeath(a_gameObject, attacker);
    }
    
    /// <summary>
    /// The level end event goes out before creepling data is saved, so handlers see the data as it
    /// was before the save.
    /// </summary>
    public void OnLevelEnd()
    {
        if (MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager != null)
        {
            MonsterClient.Instance.ClientEventManager.NotifyEvent(Events.EVENT_ON_LEVEL_END, null);
        }

        PlayerDataManager pdm = MonsterClient.Instance.PlayerDataManager;
        if (pdm != null)
        {
            pdm.SaveAllCreeplingData();
        }
    }

    private void OnAllObjectsReady( EventParticipant a_participant, Events a_events )
    {
        // Set 3d level preview camera settings here
        if ( SectorData != null && SectorData.PreviewModeCameraSettings.m_overrideGlobalCameraSettings )
        {
            MonsterClient.Instance.FollowGameCamera.ApplyCameraSettings( SectorData.PreviewModeCameraSettings );
        } else {
            MonsterClient.Instance.FollowGameCamera.ApplyCameraSettings( MonsterClient.Instance.ClientConstants.m_previewModeCameraSettings );
        }

        MonsterClient.Instance.FollowGameCamera.SetToMonsterStartPosition( false, true );

        if (MonsterClient.Instance.DialogManager)
        {
            // StartPreviewMode is handed to the dialog manager as a callback instead of being
            // called here; it is called directly only when there is no dialog manager.
            MonsterClient.Instance.DialogManager.TriggerLevelStartDialog(StartPreviewMode);
        }
        else
        {
            StartPreviewMode();
        }
    }

    private void OnSelectedMonstersReady( EventParticipant a_participant, Events a_events )
    {
    }

    private void OnAllObjectivesComplete( EventParticipant a_participant, Events a_event )
    {

    }

    private void StartPreviewMode()
    {
        bool startPreviewMode = true;

        // If it's a boss sector, we want the monsters that will attack for the boss to be selected in preview mode anyway (mimic random when entering preview mode)
        if (m_sectorData != null && m_sectorData.IsBreakoutSector)
        {
            // Only the forced monster fills the first slot, and the other two slots are cleared.
            MonsterClient.Instance.SetSelectedMonsterTemplates(m_sectorData.SectorDataTemp.m_forcedMonsterOverride, null, null);

            // And also (JIRA 1625) if they've unlocked the sector just straight start the level
            if (m_sectorData.State == SectorState.Active)
            {
                startPreviewMode = false;
            }
        }

        if (startPreviewMode)
        {
            MonsterClient.Instance.MonsterActorView.DisplayPreviewMode();
            MonsterClient.Instance.ClientEventManager.NotifyEvent(Events.EVENT_ON_PREVIEW_MODE_START, null);
        }
        else
        {
            // Skipping the preview still runs all the preview-done work, so the healing charges
            // and the done event happen on both paths.
            PreviewModeDone();
        }
    }

    public void PreviewModeDone()
    {
        AudioManager.Instance().StartMusic(null, null);

        // A null m_sectorData also skips the position fix, though creepling data is still saved.
        if (m_sectorData != null && !m_sectorData.IsBreakoutSector) // no valid monster zones for selected monsters during boss sectors, no need to do this
        {
            FixSelectedMonstersPositions();
        }
        // Save off the creeping positions that could have changed
        MonsterClient.Instance.PlayerDataManager.SaveAllCreeplingData();

        if (MonsterClient.Instance.CreeplingManager != null)
        {
            MonsterClient.Instance.CreeplingManager.UpdateAllCreeplingSlots();
        }

        // m_bGamePreviewDone is set only at the end of this method, so handlers of this event
        // still see IsPreviewModeDone return false.
        MonsterClient.Instance.ClientEventManager.NotifyEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, null);

        // Use Healing Charges
        // Determine how many healing charges it will take to play the level
        if (null != SectorData )
        {
            HealingSlotEquipmentBehavior healer = MonsterClient.Instance.ClientConstants.m_healer.GetComponent<HealingSlotEquipmentBehavior>();
            EquipmentDataInstance healerEDI = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(healer);

            if (healerEDI.Unlocked)
            {
                // A reloaded level, or a sector already attempted or completed, counts as
                // completed for pricing, and that flag goes to GetCost together with the sector
                // number.
                bool hasCompletedLevel = MonsterClient.Instance.IsLevelReloaded || ( SectorData.State == SectorState.Attempted || SectorData.State == SectorState.Completed );
                int numCharges = SectorData.SharedDataTemp.GetCost(SectorData.SectorNumber, hasCompletedLevel);

                // Charges are spent only when the healer equipment is unlocked.
                MonsterClient.Instance.PlayerDataManager.UseHealingCharge(numCharges);
            }
        }
        else
        {
            Platform.Logging.Logger.LogError("MonsterGameManager", "PreviewModeDone - Unable to use Healing Charges because SectorData is null");
        }

        m_bGamePreviewDone = true;
    }

    /// <summary>
    /// Pausing on a monster death is passed straight to the reinforcement wave, and subclasses can
    /// override it.
    /// </summary>
    public virtual void MonsterDeathPause( bool a_pause )
    {
        SetPauseReinforcements( a_pause );
    }


    // We need to pre-filter the monsters before applying to MonsterClient
    static public void FixSelectedMonstersPositions()
    {
        // Packs up to three selected templates that are valid to select into the first slots,
        // keeping their order; empty slots stay null. For example, a selection of invalid A, null,
        // B, C becomes B, C, null. The loop stops once three are collected.
        MonsterDataTemplate[] monstersToSave = new MonsterDataTemplate[3];
        int arrayIndex = 0;

        if ( MonsterClient.Instance.SelectedMonsterTemplates != null )
        {
            for (int i = 0; i < MonsterClient.Instance.SelectedMonsterTemplates.Length && arrayIndex < monstersToSave.Length; i++)
            {
                MonsterDataTemplate monsterTemplate = MonsterClient.Instance.SelectedMonsterTemplates[i];

                if( monsterTemplate != null )
                {
                    MonsterDataInstance monsterDataInstance = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterTemplate);

                    if (monsterDataInstance.IsValidToSelect)
                    {
                        monstersToSave[arrayIndex] = monsterTemplate;
                        arrayIndex++;
                    }
                }
            }
        }

        // Save the templates
        MonsterClient.Instance.SetSelectedMonsterTemplates(monstersToSave[0], monstersToSave[1], monstersToSave[2]);
    }

    // returns star count as float where 2.5 means 2 full stars + 1 half complete
    public float GetStarsForScore( int a_score )
    {
        // Both a sector and a scoring controller are needed; a null scoring data on the sector
        // also gives 0 stars.
        if( SectorData == null || MonsterClient.Instance.ScoringController == null )
            return 0f;

        int maxScore = a_score;

        LevelScoringData scoringData = SectorData.SectorDataTemp.m_scoringData;

        float numStars = 0f;

        if( scoringData != null )
        {
            // Each band adds the fraction of the way to the next threshold. With thresholds 100,
            // 200 and 400, a score of 300 gives 2 + (300 − 200) / 200 = 2.5, and a score of 50
            // gives 50 / 100 = 0.5.
            if( maxScore >= scoringData.m_threeStarMinimumScore )
            {
                numStars = 3f;
            }
            else if( maxScore >= scoringData.m_twoStarMinimumScore )
            {
                numStars = 2f + CalculatePartialStar(maxScore, scoringData.m_twoStarMinimumScore, scoringData.m_threeStarMinimumScore);
            }
            else if( maxScore >= scoringData.m_oneStarMinimumScore )
            {
                numStars = 1f + CalculatePartialStar(maxScore, scoringData.m_oneStarMinimumScore, scoringData.m_twoStarMinimumScore);
            }
            else
            {
                numStars = CalculatePartialStar(maxScore, 0, scoringData.m_oneStarMinimumScore);
            }
        }

        return numStars;
    }

    private float CalculatePartialStar(int a_score, int a_rangeMin, int a_rangeMax)
    {
        // A zero-width range, such as two equal thresholds, gives no partial star instead of
        // dividing by zero.
        float total = a_rangeMax - a_rangeMin;
        return total != 0f ? (a_score - a_rangeMin) / total : 0f;
    }

    public int GetPayoutForStars(int a_stars, int a_prevStars, bool a_monsterMedal)
    {
        if( SectorData == null || MonsterClient.Instance.ScoringController == null )
            return 0;

        LevelScoringData scoringData = SectorData.SectorDataTemp.m_scoringData;
        if( scoringData == null )
            return 0;
        // Bonus Rewards
        int[] rewards = new int[] { scoringData.m_oneStarBonusReward, scoringData.m_twoStarBonusReward, scoringData.m_threeStarBonusReward, scoringData.m_monsterMedalBonus };

        int coinRewardBonus = 0;

        // Max so we don't crash because of -1
        for( int i=Mathf.Max(0, a_prevStars); i<a_stars; i++ )
        {
            coinRewardBonus += rewards[i];
        }

        // The medal bonus is added whenever a_monsterMedal is true and a_prevStars is at most 3,
        // so it does not depend on how many stars are new.
        if( a_monsterMedal && a_prevStars <= 3 )
        {
            coinRewardBonus += rewards[3];
        }

        return coinRewardBonus;
    }

    public bool IsMonsterMedaled()
    {
        if( SectorData == null || MonsterClient.Instance.ObjectiveTracker == null )
            return false;

        // The objective tracker has to report the medal earned, and the sector has to have its
        // monster medal unlocked.
        return MonsterClient.Instance.ObjectiveTracker.IsMonsterMedaled() && SectorData.UnlockedMonsterMedal;
    }
}
