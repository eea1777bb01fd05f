/*
 * Tracks every effect on one game object across several collections. New effects wait in
 * m_addedEffects, expired ones wait in m_expiredEffects and m_expiredInactiveEffects, and deferred
 * re-applications wait in m_scheduledEffects. ProcessQueues, which runs at the start of each
 * Update, moves effects into and out of m_activeEffects before active and inactive effects are
 * ticked. A non-multi-stacking effect that arrives while one with the same id is active is either
 * refreshed or parked in m_inactiveEffects until the active one expires. Delayed effects run
 * through TimerWheel timers whose ids are kept so they can be killed. Permanent and stat-upgrade
 * effects are applied once when the object is ready and again on revive, and death or leaving the
 * world clears all effects.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Game/Behaviors/Instances/EffectBehavior")]
public class EffectBehavior : BehaviorInstance
{
    public delegate void EffectUpdateDelegate(MonsterEffect a_updatedEffect); 

    /// <summary>
    /// Pairs an effect with the participant it was applied with, so the effect can be applied
    /// later: as a scheduled, delayed or waiting inactive effect.
    /// </summary>
    protected class EffectHolder
    {
        public MonsterEffect m_effect;
        public EventParticipant m_participant;
        /// <summary>
        /// Only delayed effects set this; it is passed to ApplyEffect when their timer fires.
        /// </summary>
        public bool m_bRefreshEffect = true;
    }

    protected const string SUBSYSTEM = "EffectBehavior";

    public List<MonsterEffect> m_activeEffects = new List<MonsterEffect>();
    protected List<EffectHolder> m_inactiveEffects = new List<EffectHolder>();
    protected Queue<EffectHolder> m_scheduledEffects = new Queue<EffectHolder>();
    protected Queue<MonsterEffect> m_expiredEffects = new Queue<MonsterEffect>();
    protected Queue<EffectHolder> m_expiredInactiveEffects = new Queue<EffectHolder>();
    /// <summary>
    /// Effects accepted since the last ProcessQueues. Lookups read them by index, and the next
    /// update dequeues them into m_activeEffects.
    /// </summary>
    protected QueueList<MonsterEffect> m_addedEffects = new QueueList<MonsterEffect>();
    /// <summary>
    /// Ids of pending effects removed before they became active. ProcessQueues consumes one entry
    /// per matching effect and does not activate that effect.
    /// </summary>
    protected List<int> m_removedPending = new List<int>();
    protected bool m_bImmuneToDebuffs;
    protected EventManager m_eventManager;
    protected DataCacheBehavior m_dataCacheBehavior;
    protected Vector3 m_buildingTop;
    /// <summary>
    /// Stops OnCoreObjectReady from applying permanent effects twice. RemoveAllEffects clears it so
    /// revive applies them again.
    /// </summary>
    protected bool m_permanentEffectsApplied;

    /// <summary>
    /// Callbacks per effect id, run by NotifyEffectUpdate when an effect with that id is applied,
    /// refreshed or expired.
    /// </summary>
    private Dictionary<int, List<EffectUpdateDelegate>> m_effectDelegateDict = new Dictionary<int, List<EffectUpdateDelegate>>();

    //This is a list of effect that are being Delayed
    protected List<int> m_DelayedEffectTimerList = new List<int>();
    //This is a List of effect that are currently being delayed
    protected List<EffectHolder> m_delayedEffects = new List<EffectHolder>();

    public bool ImmuneToDebuffs
    {
        get { return m_bImmuneToDebuffs; }
        set { m_bImmuneToDebuffs = value; }
    }

    // Update is called once per frame
    // Tick the timing per frame
    public void Update()
    {
        // Queues are settled before the emptiness check, so effects added or expired since the
        // last frame are counted correctly.
        ProcessQueues();

        // With nothing active, inactive or pending, the component turns itself off. QueueEffect,
        // ApplyDelayedEffect, ApplyEffect and OnCoreObjectReady turn it back on.
        if ((m_activeEffects.Count == 0) && (m_inactiveEffects.Count == 0) && (m_addedEffects.Count == 0))
        {
            this.enabled = false;
            return;
        }

        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterEffect pEffect = m_activeEffects[i];
            if (pEffect == null)
            {
                Platform.Logging.Logger.LogError(SUBSYSTEM, "Invalid effect found in active effect list on " + this.gameObject.name); 
                continue;
            }
            pEffect.OnTick();
        }

        // Waiting inactive effects are ticked as well, not only active ones.
        for (int i = 0; i < m_inactiveEffects.Count; ++i)
        {
            EffectHolder holder = m_inactiveEffects[i];
            if (holder != null &&
                holder.m_effect != null)
            {
                holder.m_effect.OnTick();
            }
        }
    }
    #region Events

    private void OnEnable()
    {
        CheckForObjectReady();
    }

    public override void InitBehavior(BehaviorTemplate a_template)
    {
        base.InitBehavior(a_template);
        CheckForObjectReady();
    }

    /// <summary>
    /// When a CoreObject exists but has not been added to the world, the ready callback is queued.
    /// Otherwise, including when there is no CoreObject, it runs at once. Both OnEnable and
    /// InitBehavior call this, so the ready handler can run more than once; its flag prevents
    /// doubled effects.
    /// </summary>
    protected void CheckForObjectReady()
    {
        CoreObject coreObject = gameObject.GetComponent<CoreObject>();
        if (coreObject != null && !coreObject.m_addedToWorld)
        {
            CoreObject.QueueCoreObjectReady(gameObject, OnCoreObjectReady);
        }
        else
        {
            OnCoreObjectReady(gameObject);
        }
    }

    public void OnCoreObjectReady(GameObject a_object)
    {
        if (m_permanentEffectsApplied)
        {
            return;
        }

        m_permanentEffectsApplied = true;

        // The template's effects are cloned before use, so instances never change the shared
        // template list.
        EffectBehaviorTemplate effectTemplate = m_pTemplate as EffectBehaviorTemplate;
        if ((effectTemplate != null) &&
            (effectTemplate.m_PermenantEffectList != null))
        {
            // One participant, with this object as both owner and target, is shared by every
            // permanent effect.
            EventParticipant participant = new EventParticipant();
            EffectEventData eventData = new EffectEventData();
            eventData.SetOwner(this.gameObject);
            eventData.SetTarget(this.gameObject);
            participant.AddData(eventData);

            foreach (MonsterEffect currEffect in effectTemplate.m_PermenantEffectList)
            {
                MonsterEffect newEffect = currEffect.Clone();
                ApplyEffect(participant, newEffect);
            }
        }

        // Add in any constant effects from player stat upgraded
        // We cannot cache this data due to monster could become upgraded while monster is playing in the game and we need to update their stats in game.
        MonsterDataTemplate monsterData = MonsterClient.Instance.GetSelectedMonsterTemplate(a_object);
        if (monsterData)
        {
            MonsterDataInstance monsterDataInstance = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterData);
            if (monsterDataInstance != null &&
                monsterDataInstance.CurrentStatModifiers != null &&
                monsterDataInstance.CurrentStatModifiers.Count > 0)
            {
                DataCacheBehavior dataCahceBehavior = a_object.GetComponent<DataCacheBehavior>(); // DataCacheBehavior m_dataCacheBehavior is not initialized at this point yet.
                foreach (AffectStatResult affectStat in monsterDataInstance.CurrentStatModifiers)
                {
                    // Each stat modifier becomes its own constant-duration effect that wraps a
                    // clone of the modifier. It gets an id and is initialized before it is
                    // applied.
                    MonsterEffect effect = new MonsterEffect();
                    effect.DurType = MonsterEffect.DurationType.DT_CONSTANT;
                    effect.AddResult(affectStat.Clone());
                    effect.GenId(false);
                    effect.Initialize();

                    EventParticipant participant = new EventParticipant();
                    EffectEventData eventData = new EffectEventData();
                    eventData.SetOwner(this.gameObject);
                    eventData.SetTarget(this.gameObject);
                    eventData.SetEffect(effect);
                    participant.AddData(eventData);

                    dataCahceBehavior.EffectBehavior.ApplyEffect(participant, effect);
                }
            }
        }
       
        this.enabled = true;
    }

    public override void OnAddToWorld()
    {
        base.OnAddToWorld();
        m_eventManager = this.gameObject.GetComponentInChildren<EventManager>();
        m_dataCacheBehavior = this.gameObject.GetComponent<DataCacheBehavior>();
        RegisterForEvents();

        // For buildings, m_buildingTop is the position of a child named "BuildingTop" raised by 5
        // on y, for example (10, 20, 3) becomes (10, 25, 3). If no such child is found, the
        // object's own position is used.
        if (this.gameObject.CompareTag(Constants.TAG_BUILDING))
        {
            // find out the top of the building.
            Transform[] allChildren = this.gameObject.GetComponentsInChildren<Transform>(true);
            foreach (Transform child in allChildren)
            {
                if (child.name == "BuildingTop")
                {
                    m_buildingTop = child.position;
                    m_buildingTop.y += 5; // plus get a 5m offset
                    break;
                }
            }

            // if there is no "BuilingTop" just use the building position.
            if (m_buildingTop == Vector3.zero)
            {
                m_buildingTop = this.gameObject.transform.position;
            }
        }
    }

    /// <summary>
    /// Timers are killed before the delayed holders are cleared, so none fires after the object has
    /// left the world. Then all active and pending effects are removed.
    /// </summary>
    public override void OnRemoveFromWorld()
    {
        base.OnRemoveFromWorld();
        UnregisterEvents();
        ClearDelayedTimerList();
        ClearDelayedEffectsList();
        RemoveAllEffects();
    }
    #endregion
    #region pulic functions
    /// <summary>
    /// The effect is applied on the next ProcessQueues with refresh set to false, unless it has
    /// expired by then. A null participant or effect is ignored.
    /// </summary>
    public void QueueEffect(EventParticipant a_pParticipant, MonsterEffect a_pEffect)
    {
        if ((a_pParticipant == null) ||
            (a_pEffect == null))
        {
            return;
        }

        EffectHolder holder = new EffectHolder();
        holder.m_effect = a_pEffect;
        holder.m_participant = a_pParticipant;

        m_scheduledEffects.Enqueue(holder);
        this.enabled = true;
    }

    /// <summary>
    /// Without a TimerWheel instance nothing is applied, even for a zero delay, because that check
    /// comes first. A delay of zero or less applies the effect at once through ApplyEffect with its
    /// default refresh of true.
    /// </summary>
    public void ApplyDelayedEffect(EventParticipant a_pParticipant, MonsterEffect a_pEffect, float a_DelayTime, bool a_bRefreshEffect = true)
    {
        // No Effect return
        // No timer return
        if ((a_pEffect == null)
            || (a_pParticipant == null)
            || (TimerWheel.sm_Instance == null))
            return;

        //We have a valid effect and a valid timer
        //Check to see if the DelayTime is zero, if it is apply the effect now.
        if (a_DelayTime <= 0.0f)
        {
            // apply effect now
            ApplyEffect(a_pParticipant, a_pEffect);
            return;
        }

        // Set the timestamp
        SetEffectTimeStamp(a_pEffect);

        EffectHolder holder = new EffectHolder();
        holder.m_effect = a_pEffect;
        holder.m_participant = a_pParticipant;
        holder.m_bRefreshEffect = a_bRefreshEffect;

        // The timer id is kept so ClearDelayedTimerList can kill the timer. The holder is kept so
        // GetDelayedEffectsByType can see effects that are still waiting.
        int nTimerID = TimerWheel.sm_Instance.AddTimer(a_DelayTime, false, false, OnDelayedEffectTimerEnd, holder, false);
        m_DelayedEffectTimerList.Add(nTimerID);
        m_delayedEffects.Add(holder);
        this.enabled = true;
    }

    /// <summary>
    /// Runs when a delay timer fires. It stops tracking the timer and holder, then applies the
    /// effect with the refresh flag stored when it was scheduled.
    /// </summary>
    protected void OnDelayedEffectTimerEnd(TimerWheel.Timer a_timer)
    {
        m_DelayedEffectTimerList.Remove(a_timer.m_nTimerID);

        EffectHolder holder = a_timer.m_dataObject as EffectHolder;
        if (holder == null)
            return;

        //Remove this effect from the delayed effect list
        m_delayedEffects.Remove(holder);

        ApplyEffect(holder.m_participant, holder.m_effect, holder.m_bRefreshEffect);
    }

    protected void ClearDelayedEffectsList()
    {
        //Need to null the effect as it is not in a monobehaviour and will not be cleaned up.
        for (int i = 0; i < m_delayedEffects.Count; ++i)
        {
            EffectHolder effectInfoStruct = m_delayedEffects[i];
            if(effectInfoStruct != null)
            {
                // If a timer still fires for this holder, ApplyEffect sees the null effect and
                // returns without applying anything.
                effectInfoStruct.m_effect = null;
            }
        }
        m_delayedEffects.Clear();
    }

    /// <summary>
    /// Without a TimerWheel instance the ids are dropped without killing any timers.
    /// </summary>
    protected void ClearDelayedTimerList()
    {
        if (TimerWheel.sm_Instance != null)
        {
            for (int i = 0; i < m_DelayedEffectTimerList.Count; i++)
            {
                int iTimer = m_DelayedEffectTimerList[i];
                TimerWheel.sm_Instance.KillTimer(iTimer);
            }
        }
        m_DelayedEffectTimerList.Clear();
    }

    /// <summary>
    /// Checks run in this order: nulls, then debuff immunity, then for non-multi-stacking effects a
    /// pending duplicate (rejected), then an active duplicate. An effect that passes all of these
    /// is started and queued as pending. Id 0 never matches in HasEffect or HasPendingEffect, so
    /// such effects always take the new-effect path. Example: two STACKING_SINGLE effects with id
    /// 7. The first goes pending and then active. The second finds id 7 active and is parked as
    /// inactive. When the first expires, MarkExpired queues the second.
    /// </summary>
    public void ApplyEffect(EventParticipant a_pParticipant, MonsterEffect a_pEffect, bool a_bRefreshEffect = true)
    {
        if ((a_pEffect == null) ||
            (a_pParticipant == null))
        {
            return;
        }

        if(a_pEffect.IsDebuff && ImmuneToDebuffs)
        {
            //Leave function. this effect should not be applied.
            return;
        }

        // cannot add another effect with  same ID as one already added.
        if (a_pEffect.StackType != MonsterEffect.StackingType.STACKING_MULTI &&
            HasPendingEffect(a_pEffect))
        {
            return;
        }

        // check validity of the effect
        if (a_pEffect.StackType != MonsterEffect.StackingType.STACKING_MULTI &&
            HasEffect(a_pEffect))
        {
            // STACKING_NEWEST keeps the existing active instance and refreshes it; the incoming
            // effect object is discarded. Any stacking type other than NEWEST or SINGLE is simply
            // dropped here.
            if( a_pEffect.StackType == MonsterEffect.StackingType.STACKING_NEWEST)
            {
                // find the effect and refresh it
                MonsterEffect oldEffect = GetEffectById(a_pEffect.EffectId);
                // HasEffect just found this id in m_activeEffects, so the lookup returns a
                // non-null effect.
                oldEffect.Refresh();
                NotifyEffectUpdate(oldEffect.EffectId);
            }
            else if (a_pEffect.StackType == MonsterEffect.StackingType.STACKING_SINGLE)
            {
                EffectHolder holder = new EffectHolder();
                holder.m_effect = a_pEffect;
                holder.m_participant = a_pParticipant;
                m_inactiveEffects.Add(holder);

                if (a_pEffect.GetDurationType() == MonsterEffect.DurationType.DT_LIMITED)
                {
                    // refresh duration to the latest event.
                    a_pEffect.Refresh();
                }
            }
            return;
        }

		a_pEffect.ParentBehavior = this;

        SetEffectTimeStamp(a_pEffect);

        // Only effects that OnApplyEffect accepts are queued and announced. A rejected effect
        // still re-enables the component, which Update turns off again if nothing is left to tick.
        if (a_pEffect.OnApplyEffect(a_pParticipant, a_bRefreshEffect))
        {
            // New effects go to m_addedEffects and only join m_activeEffects in ProcessQueues, so
            // lists being looped over are not changed during a tick.
            // Constant effects join the active list too: their results stay in force until the
            // effect is removed (by id, on death or with all effects), which undoes them.
            m_addedEffects.Enqueue(a_pEffect);

            NotifyEffectUpdate(a_pEffect);
        }
        this.enabled = true;
    }

    /// <summary>
    /// Callbacks accumulate per id. Registering the same delegate twice makes it run twice for each
    /// notification.
    /// </summary>
    public void RegisterUpdateDelegate(int a_effectID, EffectUpdateDelegate a_delegate)
    {
        if (!m_effectDelegateDict.ContainsKey(a_effectID))
        {
            List<EffectUpdateDelegate> eff = new List<EffectUpdateDelegate>();
            eff.Add(a_delegate);
            m_effectDelegateDict.Add(a_effectID, eff);
        }
        else
        {
            m_effectDelegateDict[a_effectID].Add(a_delegate);
        }
    }

    /// <summary>
    /// The effect passed to callbacks is looked up only in m_activeEffects, so callbacks receive
    /// null when the effect is pending or inactive.
    /// </summary>
    public void NotifyEffectUpdate(int a_effectID)
    {
        MonsterEffect pEffect = GetEffectById(a_effectID);
        List<EffectUpdateDelegate> eff;
        if (m_effectDelegateDict.TryGetValue(a_effectID, out eff))
        {
            for(int i = 0; i < eff.Count; ++i)
            {
                eff[i](pEffect);
            }
        }
    }

    /// <summary>
    /// Passes the given effect directly. Newly applied effects are still pending and would not be
    /// found by id.
    /// </summary>
    public void NotifyEffectUpdate(MonsterEffect a_effect)
    {
        List<EffectUpdateDelegate> eff;
        if (m_effectDelegateDict.TryGetValue(a_effect.EffectId, out eff))
        {
            for (int i = 0; i < eff.Count; ++i)
            {
                eff[i](a_effect);
            }
        }
    }

    /// <summary>
    /// An ApplicationTime of 0 means unset; an earlier timestamp is never overwritten.
    /// </summary>
    protected void SetEffectTimeStamp(MonsterEffect a_effect)
    {
        // If the effect time wasn't already set, set the effect time
        if (a_effect != null &&
            a_effect.ApplicationTime == 0)
        {
            a_effect.ApplicationTime = UnityEngine.Time.timeSinceLevelLoad;
        }
    }

    public bool CanAddEffect(MonsterEffect a_pEffect)
    {
        return true;
    }

    /// <summary>
    /// Searches active effects only and returns the first with this id. Pending, inactive and
    /// delayed effects are not searched.
    /// </summary>
    public MonsterEffect GetEffectById(int a_iEffectId)
    {
        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterEffect monsterEffect = m_activeEffects[i];
            if (monsterEffect.EffectId == a_iEffectId)
            {
                return monsterEffect;
            }
        }
        return null;
    }

    public MonsterEffect GetPendingEffectById(int a_iEffectId)
    {
        for (int i = 0; i < m_addedEffects.Count; ++i)
        {
            MonsterEffect monsterEffect = m_addedEffects[i];
            if (monsterEffect.EffectId == a_iEffectId)
            {
                return monsterEffect;
            }
        }
        return null;
    }

    protected EffectHolder GetInactiveEffectById(int a_iEffectId)
    {
        for (int i = 0; i < m_inactiveEffects.Count; ++i)
        {
            EffectHolder holder = m_inactiveEffects[i];
            if (holder != null &&
                holder.m_effect != null &&
                holder.m_effect.EffectId == a_iEffectId)
            {
                return holder;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches the exact runtime type only, not subclasses, and returns the first match or null.
    /// </summary>
    public T GetEffectByType<T>() where T : MonsterEffect 
    {
        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterEffect monsterEffect = m_activeEffects[i];
            if (monsterEffect.GetType() == typeof(T))
            {
                return (T)monsterEffect;
            }
        }
        return null;
    }

    public List<T> GetEffectsByType<T>() where T : MonsterEffect 
    {
        List<T> a_ofEffects = new List<T>();
        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterEffect monsterEffect = m_activeEffects[i];
            if (monsterEffect.GetType() == typeof(T))
            {
                a_ofEffects.Add((T)monsterEffect);
            }
        }
        return a_ofEffects;
    }

    /// <summary>
    /// Unlike the active and delayed searches, this uses "as T", so pending effects of subclasses
    /// of T also match.
    /// </summary>
    public List<T> GetPendingEffectsByType<T>() where T : MonsterEffect
    {
        List<T> a_ofEffects = new List<T>();
        for (int i = 0; i < m_addedEffects.Count; ++i)
        {
            T monsterEffect = m_addedEffects[i] as T;
            if (monsterEffect != null)
            {
                a_ofEffects.Add(monsterEffect);
            }
        }
        return a_ofEffects;
    }

    public List<T> GetDelayedEffectsByType<T>() where T : MonsterEffect
    {
        List<T> delayedEffects = new List<T>();
        for (int i = 0; i < m_delayedEffects.Count; ++i)
        {
            EffectHolder m_delayedEffect = m_delayedEffects[i];
            if ((m_delayedEffect != null) &&
                (m_delayedEffect.m_effect != null) &&
                (m_delayedEffect.m_effect.GetType() == typeof(T)))
            {
                delayedEffects.Add((T)m_delayedEffect.m_effect);
            }
        }
        return delayedEffects;
    }

    /// <summary>
    /// Concatenates active, pending and delayed matches in that order. Waiting inactive effects are
    /// not included.
    /// </summary>
    public List<T> GetAllEffectsByType<T>() where T : MonsterEffect
    {
        List<T> effects = new List<T>();
        effects.AddRange(GetEffectsByType<T>());
        effects.AddRange(GetPendingEffectsByType<T>());
        effects.AddRange(GetDelayedEffectsByType<T>());

        return effects;
    }

    /// <summary>
    /// Searches active and pending effects. Inactive and delayed effects are not searched.
    /// </summary>
    public bool HasElementalEffect(ElementType a_elementType)
    {
        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterElementalEffect monsterEffect = m_activeEffects[i] as MonsterElementalEffect;
            if (monsterEffect != null &&
                monsterEffect.m_eElementType == a_elementType)
            {
                return true;
            }
        }

        for (int i = 0; i < m_addedEffects.Count; ++i)
        {
            MonsterElementalEffect monsterEffect = m_addedEffects[i] as MonsterElementalEffect;
            if (monsterEffect != null &&
                monsterEffect.m_eElementType == a_elementType)
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Id 0 is treated as no id and never matches.
    /// </summary>
    public bool HasEffect(int a_pEffectID)
    {
        if (a_pEffectID == 0)
        {
            return false;
        }

        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterEffect pEffect = m_activeEffects[i];
            if (pEffect.EffectId == a_pEffectID)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasInactiveEffect(int a_iEffectID)
    {
        if (a_iEffectID == 0)
        {
            return false;
        }

        for (int i = 0; i < m_inactiveEffects.Count; ++i)
        {
            EffectHolder holder = m_inactiveEffects[i];

            if (holder != null &&
                holder.m_effect != null &&
                holder.m_effect.EffectId == a_iEffectID)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasEffect(MonsterEffect a_pEffect)
    {
        if (a_pEffect == null)
        {
            return false;
        }
        return HasEffect(a_pEffect.EffectId);
    }

    public bool HasPendingEffect(MonsterEffect a_pEffect)
    {
        if (a_pEffect == null)
        {
            return false;
        }
        return HasPendingEffect(a_pEffect.EffectId);
    }

    public bool HasPendingEffect(int a_pEffectID)
    {
        if (a_pEffectID == 0)
        {
            return false;
        }

        for (int i = 0; i < m_addedEffects.Count; ++i)
        {
            MonsterEffect pEffect = m_addedEffects[i];
            if (pEffect.EffectId == a_pEffectID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Calls OnRemoveEffect on each effect whose exact type is T, without changing m_activeEffects
    /// here. The result tells whether any effect matched, not whether its removal succeeded.
    /// </summary>
    public bool RemoveEffectsByType<T>() where T : MonsterEffect
    {
        bool bRemoved = false;
        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterEffect monsterEffect = m_activeEffects[i];
            if (monsterEffect.GetType() == typeof(T))
            {
                monsterEffect.OnRemoveEffect();
                bRemoved = true;
            }
        }
        return bRemoved;
    }

    /// <summary>
    /// Ignores null effects, effects not yet expired and ids not in the active list. The action
    /// then depends on the effect's status.
    /// </summary>
    public void MarkExpired(MonsterEffect a_pEffect)
    {
        if (a_pEffect == null)
        {
            return;
        }
        //Only let expired effects through
        //Effects that are being timed should have already been removed.
        //Only Limited effects will be removed through this path.
        //Constant/Neverending/Permanent effects will never hit this point.
        if (!a_pEffect.Expired)
        {
            return;
        }

        //this effect expired but is not in our monster
        if (!HasEffect(a_pEffect))
        {
            //do not marked as expired.
            return;
        }

        // For an active effect, listeners are told, the effect is queued to leave m_activeEffects
        // on the next ProcessQueues and, for STACKING_SINGLE, the first waiting holder with the
        // same id is scheduled for application and dropped from the inactive list.
        if (a_pEffect.Status == MonsterEffect.EffectStatus.EFFECT_ACTIVE)
        {
            NotifyEffectUpdate(a_pEffect.EffectId);

            m_expiredEffects.Enqueue(a_pEffect);
            if (a_pEffect.StackType == MonsterEffect.StackingType.STACKING_SINGLE)
            {
                // if there is an inactive effect, we need to kick that one off when this one expires
                if( HasInactiveEffect(a_pEffect.EffectId))
                {
                    EffectHolder holder = GetInactiveEffectById(a_pEffect.EffectId);
                    if (holder != null &&
                        holder.m_effect != null &&
                        holder.m_participant != null)
                    {
                        QueueEffect(holder.m_participant, holder.m_effect);
                        m_inactiveEffects.Remove(holder);
                    }
                }
            }
        }
        else // This effect is in Inactive list
        {
            // GetInactiveEffectById returns the first holder with this id, which is not
            // necessarily the holder of a_pEffect.
            EffectHolder holder = GetInactiveEffectById(a_pEffect.EffectId);
            if (holder != null)
            {
                m_expiredInactiveEffects.Enqueue(holder);
            }
            else
            {
                // is currently in active effect queue (if its in both, who knows..)
                MonsterEffect pEffect = GetEffectById(a_pEffect.EffectId);
                if(pEffect != null)
                {
                    NotifyEffectUpdate(a_pEffect.EffectId);
                    m_expiredEffects.Enqueue(pEffect);
                }
            }
        }
    }

    /// <summary>
    /// Delegates to the effect's own OnRemoveEffect and returns its result.
    /// </summary>
    public bool RemoveEffect(MonsterEffect a_pEffect)
    {
        if (a_pEffect == null)
        {
            return false;
        }
        return a_pEffect.OnRemoveEffect();
    }

    /// <summary>
    /// Active effects are tried before pending ones. Inactive and delayed effects are not removed
    /// through this method.
    /// </summary>
    public bool RemoveEffect(int a_iEffectId)
    {
        if (HasEffect(a_iEffectId))
        {
            return RemoveEffect(GetEffectById(a_iEffectId));
        }
        else if (HasPendingEffect(a_iEffectId))
        {
            return RemovePendingEffect(a_iEffectId);
        }
        else
        {
            return false;
        }
    }

    protected bool RemovePendingEffect(int a_iEffectId)
    {
        MonsterEffect pEffect = GetPendingEffectById(a_iEffectId);
        if (pEffect != null)
        {
            // The id is recorded so ProcessQueues drops the effect instead of activating it, while
            // it stays in the pending queue until then.
            m_removedPending.Add(a_iEffectId);
            return RemoveEffect(pEffect);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Active effects get OnRemoveEffect but stay in the list here. Pending effects are dequeued
    /// and removed at once, so no recorded pending removal is still needed and the list is cleared.
    /// </summary>
    public void RemoveAllEffects()
    {
        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterEffect pEffect = m_activeEffects[i];
            pEffect.OnRemoveEffect();
        }

        while (m_addedEffects.Count > 0)
        {
            RemoveEffect(m_addedEffects.Dequeue());
        }

        m_removedPending.Clear();
        m_permanentEffectsApplied = false; // also remove the permanent effect flag to reapply the effect on revive.
    }

    /// <summary>
    /// Only DT_LIMITED effects are removed; constant and other duration types stay.
    /// </summary>
    public void RemoveTempEffects()
    {
        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterEffect pEffect = m_activeEffects[i];
            if (pEffect.GetDurationType() == MonsterEffect.DurationType.DT_LIMITED)
            {
                pEffect.OnRemoveEffect();
            }
        }
    }

    public void RemoveDebuffs()
    {
        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterEffect pEffect = m_activeEffects[i];
            if (pEffect.IsDebuff)
            {
                pEffect.OnRemoveEffect();
            }
        }
    }

    /// <summary>
    /// Processing runs in a fixed order: expired active effects out, expired inactive holders out,
    /// pending effects in, then scheduled effects applied. Scheduled effects pass through
    /// ApplyEffect into m_addedEffects, so they become active on the following call, not this one.
    /// </summary>
    public void ProcessQueues()
    {
        while (m_expiredEffects.Count > 0)
        {
            m_activeEffects.Remove(m_expiredEffects.Dequeue());
        }

        while (m_expiredInactiveEffects.Count > 0)
        {
            m_inactiveEffects.Remove(m_expiredInactiveEffects.Dequeue());
        }

        while (m_addedEffects.Count > 0)
        {
            MonsterEffect effect = m_addedEffects.Dequeue();
            // List.Remove drops one occurrence. If id 5 was removed once while two multi-stacked
            // effects with id 5 are pending, only the first is skipped.
            if (!m_removedPending.Remove(effect.EffectId))
            {
                // only add effect if it has not been removed in the mean time.
                m_activeEffects.Add(effect);
            }
        }

        while (m_scheduledEffects.Count > 0)
        {
            EffectHolder holder = m_scheduledEffects.Dequeue();
            if (holder != null)
            {
                // A scheduled effect that expired while waiting is discarded. Either way, the
                // holder's references are cleared.
                if (!holder.m_effect.Expired)
                {
                    ApplyEffect(holder.m_participant, holder.m_effect, false);
                }
                holder.m_effect = null;
                holder.m_participant = null;
                holder = null;
            }
        }
    }

    #endregion
    #region events

    /// <summary>
    /// Does nothing until OnAddToWorld has found the EventManager.
    /// </summary>
    public void RegisterForEvents()
    {
        if (m_eventManager)
        {
            m_eventManager.RegisterForEvent(Events.EVENT_DEATH, OnDeath);
            m_eventManager.RegisterForEvent(Events.EVENT_ON_REVIVE, OnRevive);
        }
    }

    public void UnregisterEvents()
    {
        if (m_eventManager)
        {
            m_eventManager.UnregisterEvent(Events.EVENT_DEATH, OnDeath);
            m_eventManager.UnregisterEvent(Events.EVENT_ON_REVIVE, OnRevive);
        }
    }

    /// <summary>
    /// Every active and pending effect is told of the death before timers, delayed effects and all
    /// effects are cleared. RemoveAllEffects resets the permanent-effects flag, so OnRevive can
    /// apply them again through OnCoreObjectReady.
    /// </summary>
    public void OnDeath(EventParticipant a_participant, Events a_event)
    {
        for (int i = 0; i < m_activeEffects.Count; ++i)
        {
            MonsterEffect pEffect = m_activeEffects[i];
            pEffect.OnTargetDeath(a_participant);
        }
        for (int i = 0; i < m_addedEffects.Count; ++i)
        {
            MonsterEffect pEffect = m_addedEffects[i];
            pEffect.OnTargetDeath(a_participant);
        }
        ClearDelayedTimerList();
        ClearDelayedEffectsList();
        RemoveAllEffects();
    }
    public void OnRevive(EventParticipant a_participant, Events a_event)
    {
        OnCoreObjectReady(this.gameObject);
    }
    #endregion
}
