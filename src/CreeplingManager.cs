/*
 * Drives the creepling bar: a row of slot buttons that each spawn one kind of owned creepling near
 * the player's monster, plus a fixed row of pips that caps how many spawned creeplings are tracked
 * at once. Initialize must run first; it builds one pip record per pip sprite, binds the player's
 * sorted creepling data to slots in order and hooks each button's press to OnCreeplingButton. A
 * successful press consumes one owned creepling, spawns it through the spawn manager, applies its
 * stat modifiers, listens for its death, claims a pip and starts a single cooldown that every slot
 * waits on. Update counts that cooldown down for the radial fill and periodically pulls far-off or
 * unreachable creeplings back to the monster. A separate map records which enemy each creepling is
 * covering, so IsEnemyTargeted can report whether an enemy lies inside some creepling's covered
 * area; entries are dropped two seconds after a clear or a death.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Platform.Logging;
using UnityEngine;

public class CreeplingManager : MonoBehaviour
{
    /// <summary>
    /// Its upgrades are applied to this game object at the player's rank for it, during Initialize.
    /// </summary>
    public UpgradeEquipmentBehaviorTemplate m_teleporterEquipment;

    /// <summary>
    /// Seconds of cooldown set after each successful spawn; also the divisor that turns remaining
    /// cooldown into the radial fill amount.
    /// </summary>
    public float m_creeplingCooldownTime = 1.0f;
    public float m_creeplingDamageModifier = 1.0f;
    public float m_creeplingHealthModifier = 1.0f;

    /// <summary>
    /// Inner and outer radius of the band around the monster that GetSpawnPositionInArea picks
    /// spawn points from.
    /// </summary>
    public float m_minCreeplingRadius = 10.0f;
    public float m_maxCreeplingRadius = 30.0f;
    /// <summary>
    /// A creepling whose target is a monster-type actor is teleported once its remaining path
    /// distance exceeds this.
    /// </summary>
    public float m_teleportMaxPathDistance = 100.0f;
    /// <summary>
    /// Minimum seconds of level time between two teleport sweeps in Update.
    /// </summary>
    public float m_teleportUpdateTime = 1.0f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<CreeplingSlot> m_creeplingSlots = new List<CreeplingSlot>();	
	/// <summary>
	/// The count of these sprites sets MaxCreeplings and the number of pip records Initialize
	/// creates.
	/// </summary>
	public List<UISprite> m_creeplingPips = new List<UISprite>();

    /// <summary>
    /// One record per pip; a record whose slot is null is free and is the first choice in
    /// AddCreeplingToPips.
    /// </summary>
    private List<CreeplingPipData> m_creeplingPipDataList = new List<CreeplingPipData>();
    /// <summary>
    /// Keyed by creepling GameObject, so each creepling covers at most one enemy at a time.
    /// </summary>
    private Dictionary<GameObject, CreeplingCoverage>	m_creeplingTargets = new Dictionary<GameObject, CreeplingCoverage>();
    /// <summary>
    /// Creeplings registered again while a delayed coverage removal was pending; the coroutine
    /// consumes the mark and skips the removal once.
    /// </summary>
    private List<GameObject> m_reusedCreepling = new List<GameObject>();

    private float m_lastTeleportUpdate = 0.0f;
    private bool m_refillCleanedUp = false;

    /// <summary>
    /// One pip's occupant: the slot that spawned it, the spawned creepling, the pip sprite and the
    /// Time.time of the spawn.
    /// </summary>
    public class CreeplingPipData
    {
        public DataCacheBehavior m_spawnedCreepling = null;
        public CreeplingSlot m_creeplingSlot = null;
        public UISprite m_pipSprite = null;
        public float m_spawnTime = 0.0f;

        public override string ToString()
        {
            // Prints -1 for health when the pip has no creepling or no actor data, marking a free
            // pip in the log.
            float creeplingHealth = (m_spawnedCreepling != null && m_spawnedCreepling.ActorData != null) ? m_spawnedCreepling.ActorData.GetHealthRatio() : -1.0f;
            return string.Format("CreeplingPipData - SpawnedCreepling[{0}] : CreeplingHealth[{1}] : CreeplingSlot [{2}] : PipSprite [{3}] : SpawnTime [{4}]",
                m_spawnedCreepling, creeplingHealth, m_creeplingSlot, m_pipSprite, m_spawnTime);
        }
    }

    /// <summary>
    /// Sorts ascending by health ratio and then by spawn time, so the first item is the most
    /// damaged and, on a tie, the oldest; both arguments need a spawned creepling with actor data.
    /// Example: ratios 0.4 and 0.9 put 0.4 first; two at 1.0 spawned at 3s and 7s put 3s first.
    /// </summary>
    public class CreeplingPipDataComparer : IComparer<CreeplingPipData>
    {
        public int Compare(CreeplingPipData a_left, CreeplingPipData a_right)
        {
            int compareVal = a_left.m_spawnedCreepling.ActorData.GetHealthRatio().CompareTo(a_right.m_spawnedCreepling.ActorData.GetHealthRatio());
            if (compareVal == 0)
            {
                compareVal = a_left.m_spawnTime.CompareTo(a_right.m_spawnTime);
            }
            return compareVal;
        }
    }

    /// <summary>
    /// What one creepling is guarding: the enemy's transform, the radius around it and the enemy's
    /// actor type.
    /// </summary>
    private class CreeplingCoverage
    {
        public CreeplingCoverage(Transform a_targetTrans, float a_radius, ActorType a_enemyType)
        {
            TargetTrans = a_targetTrans;
            Radius = a_radius;
            EnemyType = a_enemyType;
        }

        public Transform TargetTrans { get; set; }
        public float Radius { get; set; }
        public ActorType EnemyType { get; set; }
    }

    /// <summary>
    /// Seconds left before any slot can spawn again; set on spawn, counted down in Update and
    /// clamped to zero.
    /// </summary>
    public float Cooldown { get; set; }

    public bool OnCooldown { get { return Cooldown > 0; } }
    public int MaxCreeplings { get { return (m_creeplingPips == null) ? 0 : m_creeplingPips.Count; } }

    #region Buttons

    /// <summary>
    /// Tween group identifiers passed to UIUtils for the button and slot animations.
    /// </summary>
    private static readonly int TG_CREEPLING_PRESSED = 2;

    private static readonly int TG_CREEPLING_PURCHASE = 6;
    private static readonly int TG_CREEPLING_SPAWN_FAIL = 7;
    private static readonly int TG_CREEPLING_UNLOCK = 20;
    private static readonly int TG_CREEPLING_REFILL = 21;

    private static readonly int TG_COOLDOWN_FINISHED = 50;
    #endregion
    public void Initialize()
    {
        // Without a client or player data nothing is built, so later calls find no pip records and
        // no bound slots.
        if (MonsterClient.Instance == null || MonsterClient.Instance.PlayerDataManager == null)
            return;

        var inTutorial = CreeplingDataInstance.IsCreeplingTutorial();

        // Outside the tutorial, a player without unlocked creeplings gets the whole bar hidden and
        // no event registration.
        if (!CreeplingDataInstance.CreeplingsUnlocked() && !inTutorial)
        {
            gameObject.SetActive(false);
            return;
        }

        // Equipment upgrades are applied before pips and slots are built; each call adds pip
        // records and button handlers again, so this runs once per instance.
        UpdateSwapCooldownFromTeleporter();
        UpdateCreeplingRewards();

        for (int i=0; i < m_creeplingPips.Count; i++)
        {
            CreeplingPipData pipData = new CreeplingPipData();
            pipData.m_pipSprite = m_creeplingPips[i];
            pipData.m_pipSprite.enabled = false;
            m_creeplingPipDataList.Add(pipData);
        }

        List<CreeplingDataInstance> orderedCreeplings = new List<CreeplingDataInstance>();
        orderedCreeplings.AddRange(MonsterClient.Instance.PlayerDataManager.CreeplingDataMap.Values);
        // The comparer fixes which creepling kind lands in which slot: the i-th sorted entry goes
        // to slot i.
        orderedCreeplings.Sort(new CreeplingOrderComparer());

        //	Set the icon then set the button event - Order matters
        for (int i = 0; i < m_creeplingSlots.Count; ++i)
        {
            CreeplingSlot slot = m_creeplingSlots[i];
            if (i < orderedCreeplings.Count)
            {
                CreeplingDataInstance cdi = orderedCreeplings[i];
                InitializeCreeplingSlot(slot, cdi);
            }
            else
            {
                // Such slots keep a null CreeplingInstance, which Update, the button handler and
                // the preview bookkeeping all skip.
                SetCreeplingSlotLocked(slot, true);
            }
        }
        // Paired with the unregister in OnDestroy.
        MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone);
    }

    public void OnDestroy()
    {
        if (MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager != null)
        {
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone);
        }
    }

    private void InitializeCreeplingSlot(CreeplingSlot a_creeplingSlot, CreeplingDataInstance a_creeplingInst)
    {
        // Check to see if it is in the Tutorial, only the stock creeplings
        // will be made available early.
        var tutorialOverrideLocked = CreeplingDataInstance.IsCreeplingTutorial(a_creeplingInst);
        // IsLocked must be set here, before the UpdateCreeplingCount call at the end, because that
        // call uses it to decide whether the purchase object shows.
        SetCreeplingSlotLocked(a_creeplingSlot, tutorialOverrideLocked || !a_creeplingInst.Unlocked);

        a_creeplingSlot.CreeplingInstance = a_creeplingInst;

        NGUITexture.SetSprite(a_creeplingSlot.m_creeplingIcon, a_creeplingSlot.CreeplingInstance.CreeplingDataTemp.m_defaultIcon);

        var purchaseLabel = a_creeplingSlot.m_purchaseObject.GetComponentWithName<UILabel>("label_currency");
        if (purchaseLabel == null)
        {
            Logger.LogError("CreeplingManager", "[CreeplingManager] - Unable to find UILabel label_currency on " + a_creeplingSlot.m_purchaseObject);
        }
        else
        {
            // The purchase label shows the premium revive cost of the creepling's current rank.
            purchaseLabel.text = a_creeplingInst.GetCurrentRankData().m_premiumReviveCost.ToString();
        }

        UIEventListener listener = UIEventListener.Get(a_creeplingSlot.m_creeplingButton);
        // The handler is added with +=, so binding the same slot twice would fire
        // OnCreeplingButton twice per press.
        listener.onPress += OnCreeplingButton;

        // The flash is parented under m_refreshFlashParent, keeping its local transform; Update
        // replays tweens on that parent when the cooldown ends.
        GameObject tempObj = UIUtils.InstantiateFromString("UI/UI_RefreshFlash");
        if (tempObj != null)
        {
            UIUtils.SetParentKeepLocalTransform(tempObj.transform, a_creeplingSlot.m_refreshFlashParent.transform);
        }

        UpdateCreeplingCount(a_creeplingSlot);
    }

    /// <summary>
    /// Locking also samples the unlock tween group at time zero to put the button in its pre-unlock
    /// pose; unlocking here plays nothing, while PlayCreeplingUnlock plays that tween forward.
    /// </summary>
    private void SetCreeplingSlotLocked(CreeplingSlot a_creeplingSlot, bool a_locked)
    {
        UISprite coverLockSprite = a_creeplingSlot.m_creeplingButton.GetComponentWithName<UISprite>("sprite_coverlock");
        if (coverLockSprite != null)
        {
            coverLockSprite.enabled = a_locked;
        }
        a_creeplingSlot.IsLocked = a_locked;

        if (a_locked)
        {
            UIUtils.SampleTweens(a_creeplingSlot.m_creeplingButton, TG_CREEPLING_UNLOCK, 0.0f);
        }
    }

    /// <summary>
    /// The label shows the owned count, or "0" with no instance; the purchase object is shown only
    /// for an unlocked slot owning none, and hidden for locked slots whatever the count.
    /// </summary>
    private void UpdateCreeplingCount(CreeplingSlot a_creeplingSlot)
    {
        a_creeplingSlot.m_creeplingCountLabel.text = (a_creeplingSlot.CreeplingInstance == null) ? "0" : a_creeplingSlot.CreeplingInstance.NumOwned.ToString();

        if (!a_creeplingSlot.IsLocked)
        {
            if (a_creeplingSlot.CreeplingInstance == null || a_creeplingSlot.CreeplingInstance.NumOwned == 0)
            {
                a_creeplingSlot.m_purchaseObject.SetActive(true);
                UIUtils.ReenableTweens(a_creeplingSlot.m_purchaseObject, TG_CREEPLING_PURCHASE);
            }
            else
            {
                a_creeplingSlot.m_purchaseObject.SetActive(false);
            }
        }
        else
        {
            a_creeplingSlot.m_purchaseObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (Cooldown > 0.0f)
        {
            // Cooldown and the teleport sweep below are independent; the sweep runs even while no
            // cooldown is active.
            Cooldown -= Time.deltaTime;

            bool cooldownFinished = false;
            if (Cooldown <= 0.0f)
            {
                Cooldown = 0.0f;
                cooldownFinished = true;
            }

            // update UI radial animators to show cooldown
            float fillLeft = (Cooldown) / m_creeplingCooldownTime;

            foreach (CreeplingSlot creeplingSlot in m_creeplingSlots)
            {
                // Unusable slots are skipped, so their radial sprite is left as it was.
                if (creeplingSlot.IsLocked || creeplingSlot.CreeplingInstance == null || creeplingSlot.CreeplingInstance.NumOwned == 0)
                {
                    continue;
                }
                if (creeplingSlot.m_creeplingCooldownSprite != null)
                {
                    creeplingSlot.m_creeplingCooldownSprite.fillAmount = fillLeft;
                }

                // This fires on one frame only, since Cooldown is already zero on the next and the
                // outer check fails.
                if (cooldownFinished)
                {
                    UIUtils.ReenableTweens(creeplingSlot.m_refreshFlashParent, TG_COOLDOWN_FINISHED, false, true);                    
                }
            }
        }

        // Level time is used, so the sweep clock restarts with each level load.
        if (Time.timeSinceLevelLoad > m_lastTeleportUpdate + m_teleportUpdateTime)
        {
            m_lastTeleportUpdate = Time.timeSinceLevelLoad;
            foreach (CreeplingPipData pipData in m_creeplingPipDataList)
            {
                // Only pip creeplings that currently hold a target are checked.
                if (pipData.m_spawnedCreepling != null && pipData.m_spawnedCreepling.AcquireTargetBehavior.TargetCache != null)
                {
                    // If a ground path exists from the creepling to its follow point beside the
                    // monster, it is teleported only when chasing a monster-type target over a
                    // path longer than m_teleportMaxPathDistance; with no path at all it is
                    // teleported regardless.
                    if (MonsterClient.Instance.TileMap.CanNavigateBetween(MonsterClient.Instance.TileMap.GroundNavTree,
                            pipData.m_spawnedCreepling.Transform.position,
                            MonsterClient.Instance.CurrentMonster.DataCacheBehavior.Transform.position + pipData.m_spawnedCreepling.MoveBehavior.GetFollowOffset()
                            ))
                    {
                        if (pipData.m_spawnedCreepling.AcquireTargetBehavior.TargetCache.ActorData.m_ActorType == ActorType.AT_Monster)
                        {
                            if (pipData.m_spawnedCreepling.MoveBehavior.GetPathDistance() > m_teleportMaxPathDistance)
                            {
                                TeleportCreeplingToMonster(pipData.m_spawnedCreepling);
                            }
                        }
                    }
                    else
                    {
                        TeleportCreeplingToMonster(pipData.m_spawnedCreepling);
                    }
                }
            }
        }
    }

    private void TeleportCreeplingToMonster(DataCacheBehavior a_dataCache)
    {
        // The move happens only if the follow point is reachable from the monster and the
        // creepling is more than 10 units from it; a creepling 8 units away is left where it is.
        if (MonsterClient.Instance.TileMap.CanNavigateBetween(MonsterClient.Instance.TileMap.GroundNavTree,
            MonsterClient.Instance.CurrentMonster.DataCacheBehavior.Transform.position + a_dataCache.MoveBehavior.GetFollowOffset(),
            MonsterClient.Instance.CurrentMonster.DataCacheBehavior.Transform.position)
            && Vector3.Distance(MonsterClient.Instance.CurrentMonster.DataCacheBehavior.Transform.position + a_dataCache.MoveBehavior.GetFollowOffset(), a_dataCache.MoveBehavior.GetCurrentPosition()) > 10.0f
            )
        {
            a_dataCache.MoveBehavior.SetCurrentPosition(MonsterClient.Instance.CurrentMonster.DataCacheBehavior.Transform.position + a_dataCache.MoveBehavior.GetFollowOffset());

            // After the jump the creepling gets a unit-spawn event, its target acquisition is
            // reset and its interaction list cleared, so it restarts as if freshly spawned.
            EventData data = new EventData();
            EventManager.NotifyEvent(a_dataCache.gameObject, Events.EVENT_ON_UNIT_SPAWN, data);
            a_dataCache.AcquireTargetBehavior.Reset();
            a_dataCache.AgentBehavior.ClearInteractingList();
        }
    }

    /// <summary>
    /// Returns false when there is no spawn manager, no free spawn point (after playing the fail
    /// tween), or the spawn gives no object or one without a DataCacheBehavior; OnCreeplingButton
    /// checks ownership and the type cap before calling.
    /// </summary>
    private bool PlaceCreepling(CreeplingSlot a_creeplingSlot, bool a_monsterite = false)
    {
        SpawnManagerBehavior spawnManagerBehavior = MonsterClient.Instance.SpawnManager;
        if (spawnManagerBehavior == null)
        {
            return false;
        }

        // use monster location
        Vector3? randomRadiusPos = spawnManagerBehavior.GetSpawnPositionInArea(MonsterClient.Instance.MonsterDataCache.Transform.position, m_minCreeplingRadius, m_maxCreeplingRadius);
        if (randomRadiusPos == null)
        {
            UIUtils.ReenableTweens(a_creeplingSlot.m_creeplingButton, TG_CREEPLING_SPAWN_FAIL);
            return false;
        }

        PlayerDataManager playerDataMan = MonsterClient.Instance.PlayerDataManager;
        if (playerDataMan != null && a_creeplingSlot.CreeplingInstance.NumOwned > 0 &&
           spawnManagerBehavior.CanSpawnObject(a_creeplingSlot.CreeplingInstance.CreeplingDataTemp.m_characterPrefab))
        {
            // One owned creepling is consumed through the ledger with reason Consume before the
            // spawn call.
            a_creeplingSlot.CreeplingInstance.SetNumOwned(a_creeplingSlot.CreeplingInstance.NumOwned - 1, Accounting.Ledger.Reason.Consume, "PlaceCreepling");

            GameObject spawnedObj = spawnManagerBehavior.SpawnObject(a_creeplingSlot.CreeplingInstance.CreeplingDataTemp.m_characterPrefab, (Vector3)randomRadiusPos, Quaternion.identity, false);
            if (spawnedObj == null)
            {
                return false;
            }

            DataCacheBehavior dataBehavior = spawnedObj.GetComponent<DataCacheBehavior>();
            if (dataBehavior == null)
            {
                return false;
            }

            if (dataBehavior.MonsterLevelingBehavior)
            {
                // Level is the creepling's rank, floored at 1, so rank 0 spawns at level 1.
                dataBehavior.MonsterLevelingBehavior.SetLevel(Mathf.Max(a_creeplingSlot.CreeplingInstance.CurrentRank, 1));
            }

            if (dataBehavior.AbilityBehavior)
            {
                dataBehavior.AbilityBehavior.RefreshAbilities();
            }

            // Stat effects go on before the death listener, label refresh, pip assignment and
            // cooldown start.
            ApplyCreeplingEffects(spawnedObj);
            RegisterCreepling(spawnedObj, dataBehavior.EventMgr);
            UpdateCreeplingCount(a_creeplingSlot);
            AddCreeplingToPips(a_creeplingSlot, dataBehavior);
            Cooldown = m_creeplingCooldownTime;
            MonsterClient.Instance.GameManager.HasSpawnedCreeplings = true;

            // Adjust the Accumulator if we had a refill and are placing a cached one.
            if (m_creeplingRefillAccumulator.ContainsKey(a_creeplingSlot) && m_creeplingRefillAccumulator[a_creeplingSlot] > 0)
            {
                m_creeplingRefillAccumulator[a_creeplingSlot]--;
            }
        }

        if (a_monsterite)
        {
            // The fanfare plays only when the caller passes true.
            UIUtils.PlayPrefabEffect("UI/UI_Monsterite_Fanfare1", a_creeplingSlot.m_creeplingButton);
        }
        return true;
    }

    /// <summary>
    /// Looks up the player's creepling data by the template's actor name and applies each current
    /// stat modifier as its own constant-duration effect, with the creepling as both owner and
    /// target; returns silently if there is no ActorData, the template is not an ActorDataTemplate,
    /// or no data instance matches.
    /// </summary>
    public void ApplyCreeplingEffects(GameObject a_creeplingGO)
    {
        ActorData creeplingData = a_creeplingGO.GetComponent<ActorData>();
        if (creeplingData == null)
        {
            return;
        }

        ActorDataTemplate creeplingTemp = creeplingData.m_pTemplate as ActorDataTemplate;
        if (creeplingTemp == null)
        {
            return;
        } 

        CreeplingDataInstance creeplingInst = MonsterClient.Instance.PlayerDataManager.GetCreeplingDataInstance(creeplingTemp.m_ActorName);
        if (creeplingInst == null)
        {
            return;
        }

        if (creeplingInst.CurrentStatModifiers != null && creeplingInst.CurrentStatModifiers.Count > 0)
        {
            DataCacheBehavior dataCache = a_creeplingGO.GetComponent<DataCacheBehavior>();
            foreach(AffectStatResult statResult in creeplingInst.CurrentStatModifiers)
            {
                MonsterEffect effect = new MonsterEffect();
                effect.DurType = MonsterEffect.DurationType.DT_CONSTANT;
                effect.AddResult(statResult);
                effect.GenId(false);
                effect.Initialize();

                EventParticipant participant = new EventParticipant();
                EffectEventData eventData = new EffectEventData();
                eventData.SetOwner(a_creeplingGO);
                eventData.SetTarget(a_creeplingGO);
                eventData.SetEffect(effect);
                participant.AddData(eventData);

                dataCache.EffectBehavior.ApplyEffect(participant, effect, true);
            }
        }
    }

	/// <summary>
	/// When this GameObject is registered again while it still has a coverage entry, the entry is
	/// dropped now and the object is marked so the pending delayed removal leaves any new entry
	/// alone; a null or destroyed event manager means no death listener.
	/// </summary>
	public void RegisterCreepling(GameObject a_creeplingGO, EventManager a_creeplingEvntMgr)
	{
        if (m_creeplingTargets.ContainsKey(a_creeplingGO))
        {
            m_creeplingTargets.Remove(a_creeplingGO);
            m_reusedCreepling.Add(a_creeplingGO);
        }

		if (a_creeplingEvntMgr)
		{
			a_creeplingEvntMgr.RegisterForEvent(Events.EVENT_DEATH, OnCreeplingDeath);
		}
	}

    /// <summary>
    /// Takes the first free pip; if none is free, candidates are all pips held by other slots, or
    /// this slot's own pips when every pip is this slot's, and the most damaged (then oldest)
    /// candidate is evicted. Example: pips held by A, B, A and a new A spawn evicts B's creepling.
    /// </summary>
    private void AddCreeplingToPips(CreeplingSlot a_creeplingSlot, DataCacheBehavior a_spawnedCreepling)
    {
        bool pipsInOrder = true;
        List<CreeplingPipData> pipsFromCreeplingSlot = new List<CreeplingPipData>();
        CreeplingPipData nextPipData = null;
        foreach (CreeplingPipData pipData in m_creeplingPipDataList)
        {
            if (pipData.m_creeplingSlot == null)
            {
                nextPipData = pipData;
                break;
            }
            else if (pipData.m_creeplingSlot == a_creeplingSlot)
            {
                if (pipsInOrder)
                {
                    pipsFromCreeplingSlot.Add(pipData);
                }
            }
            else
            {
                if (pipsInOrder)
                {
                    pipsInOrder = false;
                    pipsFromCreeplingSlot.Clear();
                }
                pipsFromCreeplingSlot.Add(pipData);
            }
        }

        if (nextPipData == null)
        {
            pipsFromCreeplingSlot.Sort(new CreeplingPipDataComparer());
            nextPipData = pipsFromCreeplingSlot[0];

            if (nextPipData.m_spawnedCreepling.EventMgr != null)
            {
                // The death listener is removed before the kill so OnCreeplingDeath does not clear
                // the pip this method is about to reuse.
                nextPipData.m_spawnedCreepling.EventMgr.UnregisterEvent(Events.EVENT_DEATH, OnCreeplingDeath);
            }
            MonsterClientUtility.KillObject(gameObject, nextPipData.m_spawnedCreepling.gameObject);
            // Starts the delayed removal of the evicted creepling's coverage entry, which the
            // death handler would otherwise have started.
            OnCreeplingDeathTargeting(nextPipData.m_spawnedCreepling.gameObject);
        }

        nextPipData.m_creeplingSlot = a_creeplingSlot;
        nextPipData.m_spawnedCreepling = a_spawnedCreepling;
        nextPipData.m_spawnTime = Time.time;
        NGUITexture.SetSprite(nextPipData.m_pipSprite, a_creeplingSlot.m_pipIcon);
        nextPipData.m_pipSprite.enabled = true;
    }

    /// <summary>
    /// Only the unlock tween and the flag change; the cover lock sprite and purchase object are not
    /// touched here, and UpdateAllCreeplingSlots refreshes the purchase objects.
    /// </summary>
    public void PlayCreeplingUnlock(CreeplingDataTemplate a_creeplingTemp)
    {
        CreeplingSlot slot = GetCreeplingSlot(a_creeplingTemp);
        if (slot == null) return;

        UIUtils.ReenableTweens(slot.m_creeplingButton, TG_CREEPLING_UNLOCK);
        slot.IsLocked = false;
    }

	#region PreviewMode - Creeplings added from Cache
	/// <summary>
	/// Snapshot of each bound slot's owned count, taken when preview mode finishes.
	/// </summary>
	private Dictionary<CreeplingSlot, int> m_oldCreeplingCount = new Dictionary<CreeplingSlot, int>();
	/// <summary>
	/// Per slot, reward refills not yet offset by a placement; reset to zero when preview mode
	/// finishes.
	/// </summary>
	private Dictionary<CreeplingSlot, int> m_creeplingRefillAccumulator = new Dictionary<CreeplingSlot, int>();

	/// <summary>
	/// Clears and reseeds both maps; slots with no instance get no keys in either.
	/// </summary>
	public void OnPreviewModeDone(EventParticipant a_participant, Events a_event)
	{
		m_oldCreeplingCount.Clear();
		m_creeplingRefillAccumulator.Clear();
		foreach (CreeplingSlot slot in m_creeplingSlots)
		{
		    if (slot == null || slot.CreeplingInstance == null)
		    {
                continue;
		    }

		    m_oldCreeplingCount.Add(slot, slot.CreeplingInstance.NumOwned);
		    m_creeplingRefillAccumulator.Add(slot, 0);
		}
	}

	public void UpdateAllCreeplingSlots()
	{
		foreach (CreeplingSlot slot in m_creeplingSlots)
		{
			UpdateCreeplingCount(slot);
		}
	}
	#endregion

	#region Reset Cooldown and Pips on Creepling death
	/// <summary>
	/// Frees every pip holding the dead creepling by unregistering the listener, nulling the slot
	/// and creepling and hiding the sprite, then schedules removal of its coverage entry.
	/// </summary>
	private void OnCreeplingDeath(EventParticipant a_participant, Events a_event)
	{
       DeathData deathData = a_participant.GetDataByType<DeathData>();
       GameObject deadCreepling = deathData.GetSource();
       if(deadCreepling == null)
       {
           return;
       }

	    foreach (CreeplingPipData pipData in m_creeplingPipDataList)
	    {
	        if (pipData.m_spawnedCreepling != null && pipData.m_spawnedCreepling.gameObject == deadCreepling)
	        {
	            if (pipData.m_spawnedCreepling.EventMgr != null)
	            {
	                pipData.m_spawnedCreepling.EventMgr.UnregisterEvent(Events.EVENT_DEATH, OnCreeplingDeath);
	            }
	            pipData.m_spawnedCreepling = null;
	            pipData.m_pipSprite.enabled = false;
	            pipData.m_creeplingSlot = null;
	        }
	    }

        OnCreeplingDeathTargeting(deadCreepling);
	}
	#endregion

	#region Buttons
	/// <summary>
	/// Acts only on press down, and only for a bound, unlocked slot while off cooldown and before
	/// the game has ended.
	/// </summary>
	public void OnCreeplingButton(GameObject a_button, bool a_pressed)
	{
		if (!a_pressed)
        {
			return;
		}

		CreeplingSlot slot = GetCreeplingSlot(a_button);
		if (slot == null)
		{
			return;
		}

		if (slot.CreeplingInstance == null || slot.IsLocked)
        {
			return;
		}

		if (OnCooldown)
        {
			return;
		}

		if (MonsterClient.Instance.GameManager == null || MonsterClient.Instance.GameManager.IsGameEnded())
        {
			return;
		}

		//	Starts game if Someone taps creepling before anything else.
		if (MonsterClient.Instance.GameManager != null && !MonsterClient.Instance.GameManager.IsGameStarted())
		{
			MonsterClient.Instance.GameManager.SetGameStarted(true);
		}

		// The press tween plays before the spawn manager and ownership checks, so it shows even
		// when nothing spawns.
		UIUtils.ReenableTweens(a_button, TG_CREEPLING_PRESSED, false, true);

		SpawnManagerBehavior spawnManagerBehavior = MonsterClient.Instance.SpawnManager;
		if (spawnManagerBehavior == null)
        {
			return;
		}

		PlayerDataManager playerDataMan = MonsterClient.Instance.PlayerDataManager;
		if (playerDataMan != null
           && slot.CreeplingInstance.NumOwned > 0
           && spawnManagerBehavior.CanSpawnObject(slot.CreeplingInstance.CreeplingDataTemp.m_characterPrefab))    // make sure not at cap for type first
		{
		    // The reward roll happens only when PlaceCreepling reports success.
		    if (PlaceCreepling(slot)) 
		    {
                DoCreeplingReward(slot);
            }
		}
	}

    private void DoCreeplingReward(CreeplingSlot a_slot)
    {
        // The chance is a fraction from 0 to 1 compared against a uniform roll; with 0.25, a roll
        // of 0.2 refills one creepling and a roll of 0.3 does not.
        if (a_slot.CreeplingInstance.RewardPercentChance > 0) 
        {
            float randomRoll = UnityEngine.Random.Range(0f, 1f);
            if (randomRoll <= a_slot.CreeplingInstance.RewardPercentChance) 
            {
                UIUtils.ReenableTweens(a_slot.m_creeplingButton, TG_CREEPLING_REFILL, false, true);
                a_slot.CreeplingInstance.SetNumOwned(a_slot.CreeplingInstance.NumOwned + 1, Accounting.Ledger.Reason.Reward, "RewardCreepling");
                UpdateCreeplingCount(a_slot);
                
                // Accumulate an extra so the placing of the creep doesn't decrement the refilled creep value
                // We don't want it to count as an extra use.
                m_creeplingRefillAccumulator[a_slot]++;
            }
        }
    }
	#endregion

	#region Cooldown
	/// <summary>
	/// Skipped when no teleporter equipment is assigned or the player has no data for it.
	/// </summary>
	private void UpdateSwapCooldownFromTeleporter()
	{
		if (m_teleporterEquipment)
		{
			EquipmentDataInstance equipmentData = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(m_teleporterEquipment);
			if (equipmentData != null)
			{
				m_teleporterEquipment.ApplyEquipmentUpgrades(gameObject, equipmentData.CurrentRank);
			}
		}
	}

    /// <summary>
    /// Applies the cloner equipment's upgrades from the client constants to this object at the
    /// player's rank for that equipment.
    /// </summary>
    private void UpdateCreeplingRewards()
    {
        EquipmentDataInstance clonerData = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(MonsterClient.Instance.ClientConstants.m_cloner);
        CloningSlotEquipmentBehavior clonerBehavior = MonsterClient.Instance.ClientConstants.m_cloner.GetComponent<CloningSlotEquipmentBehavior>();
        clonerBehavior.ApplyEquipmentUpgrades(gameObject, clonerData.CurrentRank);
    }
	#endregion

	#region Utility
	/// <summary>
	/// Linear scan returning the first slot bound to this template, or null; unbound slots never
	/// match.
	/// </summary>
	private CreeplingSlot GetCreeplingSlot(CreeplingDataTemplate a_creeplingData)
	{
		foreach (CreeplingSlot slot in m_creeplingSlots)
		{
			if (slot.CreeplingInstance != null && slot.CreeplingInstance.CreeplingDataTemp == a_creeplingData)
			{
				return slot;
			}
		}
		return null;
	}

	/// <summary>
	/// Linear scan matching the exact button object that raised the press, or null.
	/// </summary>
	private CreeplingSlot GetCreeplingSlot(GameObject a_creeplingButton)
	{
		foreach (CreeplingSlot slot in m_creeplingSlots)
		{
			if (slot.m_creeplingButton == a_creeplingButton)
			{
				return slot;
			}
		}
		return null;
	}
	#endregion

    #region New Creeplings
    /// <summary>
    /// Returns false without changing anything if the creepling already covers an enemy, so a new
    /// target needs the old entry removed first.
    /// </summary>
    public bool AddCreeplingTarget(GameObject a_creepling, GameObject a_enemy, ActorType a_enemyType, float a_radius)
    {
		if (m_creeplingTargets.ContainsKey(a_creepling))
		{
			return false;
		}

		m_creeplingTargets.Add(a_creepling, new CreeplingCoverage(a_enemy.transform, a_radius, a_enemyType));
		return true;
    }

	/// <summary>
	/// Removal happens two seconds later through the same coroutine the death path uses; no entry
	/// means nothing is scheduled.
	/// </summary>
	public void ClearCreeplingTarget(GameObject a_creepling)
	{
		if (!m_creeplingTargets.ContainsKey(a_creepling))
		{
			return;
		}

		StartCoroutine(DelayRemoveCreeplingCoverage(a_creepling));
	}


	/// <summary>
	/// Returns true if any creepling covering this enemy type has its target within its radius of
	/// a_enemy, and false when the source's own entry for this exact enemy is reached first; the
	/// first qualifying entry in dictionary enumeration order decides. Example: X covers E with
	/// radius 5, so a query from Y about F 3 units from E returns true.
	/// </summary>
	public bool IsEnemyTargeted(GameObject a_source, GameObject a_enemy, ActorType a_enemyType)
	{
		foreach (GameObject creeplingGO in m_creeplingTargets.Keys)
		{
			CreeplingCoverage creeplingOnDuty = m_creeplingTargets[creeplingGO];
			if (a_enemyType != creeplingOnDuty.EnemyType)
			{
				continue;
			}

			if (creeplingOnDuty.TargetTrans == a_enemy.transform)
			{
				if (creeplingGO == a_source)
				{
					return false;
				}
			}

			if (Vector3.Distance(a_enemy.transform.position, creeplingOnDuty.TargetTrans.position) <= creeplingOnDuty.Radius)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Same delayed removal as ClearCreeplingTarget, started from the death paths.
	/// </summary>
	public void OnCreeplingDeathTargeting(GameObject a_deadCreepling)
	{
		if (!m_creeplingTargets.ContainsKey(a_deadCreepling))
		{
			return;
		}

		StartCoroutine(DelayRemoveCreeplingCoverage(a_deadCreepling));
	}

    /// <summary>
    /// Runs on this component, so Unity stops it if this object is disabled or destroyed before the
    /// two seconds pass; Dictionary.Remove on a missing key simply returns false.
    /// </summary>
    private IEnumerator DelayRemoveCreeplingCoverage(GameObject a_deadCreepling)
	{
		yield return new WaitForSeconds(2);
		// A mark here means the object was registered for a new spawn meanwhile, so the entry now
		// belongs to that spawn and is kept.
		if (m_reusedCreepling.Contains(a_deadCreepling))
		{
		    m_reusedCreepling.Remove(a_deadCreepling);
		    yield break;
		}

		m_creeplingTargets.Remove(a_deadCreepling);
	}
    #endregion
}
