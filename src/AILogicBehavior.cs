/*
 * Runs a monster's AI each frame through one movement logic and a list of AI logic objects. These
 * are cloned from an AILogicBehaviorTemplate and initialized against the object's
 * DataCacheBehavior once the core object is ready. Update does nothing until that cache exists and
 * CanUpdate holds (actor alive, not knocked back, not stunned); it then moves toward
 * MonsterTransform and ticks each logic. MonsterTransform is taken from the client's current
 * monster, either directly or later through the monsters-ready and monster-swap events. Nesting
 * disable counters gate each part, and destroy, disable, reset and AOI enter/exit callbacks are
 * passed on to the logic objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class AILogicBehavior : BehaviorInstance
{
    /// <summary>
    /// Nesting counters: EnableX(false) adds one and EnableX(true) subtracts one, and Update runs a
    /// part only while its counter is exactly 0. For example, two disables and one enable leave 1,
    /// so the part is still off.
    /// </summary>
    protected int MovementDisableCount = 0;
    protected int LogicDisableCount = 0;
    
    protected DataCacheBehavior MyDataCacheBehavior { get; private set; }
    protected Transform MonsterTransform { get; private set; }
    /// <summary>
    /// Holds a clone made in OnCoreObjectReady, not the template's own object, and stays null until
    /// then or if Initialize fails.
    /// </summary>
    protected AIMovementLogic MovementLogic { get; set; }
    
    /// <summary>
    /// Null until OnCoreObjectReady runs, which is why Update, OnDestroy and OnDisable check it.
    /// </summary>
    protected List<AILogic> AILogic { get; set; }

    private void Start()
    {
    }
    
    protected void Update()
    {
        // MyDataCacheBehavior is only assigned in OnCoreObjectReady, so nothing runs before setup.
        // CanUpdate reads from the cache, so the null test must come first.
        if (MyDataCacheBehavior == null || !CanUpdate(MyDataCacheBehavior))
        {
            return;
        }
        
        if (MovementDisableCount == 0 && MovementLogic != null)
        {
            // MonsterTransform can still be null here when no monster is selected yet;
            // FollowTargetMovement and CircleTargetMovement do nothing for a null target.
            MovementLogic.Update(MonsterTransform);
        }
        if (LogicDisableCount == 0 && AILogic != null)
        {
            foreach (AILogic logic in AILogic)
            {
                logic.Update();
            }
        }
    }

    protected void OnDestroy()
    {
        if (MovementLogic != null)
        {
            MovementLogic.OnDestroy();
        }
        if (AILogic != null)
        {
            foreach (AILogic logic in AILogic)
            {
                logic.OnDestroy();
            }
            // Emptied after the destroy callbacks so the list no longer holds the torn-down logic.
            AILogic.Clear();
        }
    }

    protected void OnDisable()
    {
        if (MovementLogic != null)
        {
            MovementLogic.OnDisable();
        }
        if (AILogic != null)
        {
            foreach (AILogic logic in AILogic)
            {
                logic.OnDisable();
            }
        }
    }
    
    private void OnEnable()
    {
        if(MonsterClient.Instance)
        {
            // With no monster selected yet, OnMonstersReady fills MonsterTransform later and
            // unregisters itself after its first call.
            if(MonsterClient.Instance.CurrentMonster != null)
            {
                MonsterTransform = MonsterClient.Instance.CurrentMonster.transform;
            }
            else
            {
                MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_SELECTED_MONSTERS_READY, OnMonstersReady);
            }
        }
    }
    
	public override void InitBehavior(BehaviorTemplate a_template)
    {
        base.InitBehavior(a_template);
        CoreObject coreObj = gameObject.GetComponent<CoreObject>();
        // While the CoreObject is not yet added to the world, setup is queued until it is. With no
        // CoreObject, or one already in the world, setup runs at once.
        if (coreObj != null && !coreObj.m_addedToWorld)
        {
            CoreObject.QueueCoreObjectReady(gameObject, OnCoreObjectReady);
        }
        else
        {
            OnCoreObjectReady(gameObject);
        }
    }

    public override void OnAddToWorld()
    {
        base.OnAddToWorld();
    }

    public override void OnRemoveFromWorld()
    {
        base.OnRemoveFromWorld();
    }
    
    public void OnCoreObjectReady(GameObject a_object)
    {
        MyDataCacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
        if (MyDataCacheBehavior != null && MyDataCacheBehavior.AgentBehavior != null)
        {
            // The agent calls these delegates when objects enter or leave its area of interest;
            // they pass the object on to every AI logic.
            MyDataCacheBehavior.AgentBehavior.RegisterEnterAOIDelegate(OnEnterAOI);
            MyDataCacheBehavior.AgentBehavior.RegisterExitAOIDelegate(OnExitAOI);
        }
        
        if(MonsterClient.Instance)
        {
            // When registering for swaps fails, the teleporter-ready event retries the
            // registration in OnMonsterTeleporterReady.
            if (!MonsterClient.Teleporter_RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, OnMonsterSwap))
            {
                MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_MONSTER_TELEPORTER_READY, OnMonsterTeleporterReady);
            }
            if (MonsterClient.Instance.CurrentMonster != null)
            {
                MonsterTransform = MonsterClient.Instance.CurrentMonster.transform;
            }
            else
            {
                MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_SELECTED_MONSTERS_READY, OnMonstersReady);
            }
        }

        AILogicBehaviorTemplate aiLogicTemplate = m_pTemplate as AILogicBehaviorTemplate;
        if (aiLogicTemplate != null)
        {
            if (aiLogicTemplate.m_movementLogic != null)
            {
                if (aiLogicTemplate.m_movementLogic.Count > 0)
                {
                    // Only the first movement entry is used; any further entries are ignored.
                    MovementLogic = (aiLogicTemplate.m_movementLogic[0] as AIMovementLogic).Clone();
                }
            }
            if (MovementLogic != null)
            {
                // A movement logic whose Initialize fails, for example because the data cache is
                // null, is dropped, so Update skips movement.
                if (!MovementLogic.Initialize(MyDataCacheBehavior))
                {
                    MovementLogic = null;
                }
            }

            // Built fresh; AI logic entries that fail Initialize are left out.
            AILogic = new List<AILogic>();
            foreach (AILogic logic in aiLogicTemplate.m_aiLogic)
            {
                var clonedLogic = logic.Clone();
                if (clonedLogic.Initialize(MyDataCacheBehavior))
                {
                    AILogic.Add(clonedLogic);
                }
            }
        }
    }

    /// <summary>
    /// Zeroes both counters, so everything is enabled again however many disables were outstanding.
    /// </summary>
    public void Reset()
    {
        ResetMovement();
        ResetAILogic();
    }
    
    public void ResetMovement()
    {
        if (MovementLogic != null)
        {
            MovementLogic.Reset();
        }
        MovementDisableCount = 0;
    }
    
    public void ResetAILogic()
    {
        if (AILogic != null)
        {
            foreach (AILogic logic in AILogic)
            {
                logic.Reset();
            }
        }
        LogicDisableCount = 0;
    }

    protected void OnEnterAOI(GameObject a_object)
    {
        foreach (AILogic logic in AILogic)
        {
            logic.OnEnterAOI(a_object);
        }
    }

    protected void OnExitAOI(GameObject a_object)
    {
        foreach (AILogic logic in AILogic)
        {
            logic.OnExitAOI(a_object);
        }   
    }

    public void EnableMovement(bool a_enable)
    {
        // wasDisabled is true when the counter was 0, that is, when movement was running. The
        // callback fires only when that running state flips. Disabling from 0 to 1 fires
        // OnMovementEnabled(false), 1 to 2 fires nothing, and enabling from 1 to 0 fires
        // OnMovementEnabled(true).
        bool wasDisabled = (MovementDisableCount == 0);
        MovementDisableCount = a_enable ? MovementDisableCount - 1 : MovementDisableCount + 1;
        if (MovementLogic != null && ((MovementDisableCount == 0) != wasDisabled))
        {
            MovementLogic.OnMovementEnabled(a_enable);
        }
    }

    public void EnableLogic(bool a_enable)
    {
        // Same counting as EnableMovement, but on a flip every AI logic is told.
        bool wasDisabled = (LogicDisableCount == 0);
        LogicDisableCount = a_enable ? LogicDisableCount - 1 : LogicDisableCount + 1;
        if (AILogic != null && ((LogicDisableCount == 0) != wasDisabled))
        {
            foreach (AILogic logic in AILogic)
            {
                logic.OnLogicEnabled(a_enable);
            }
        }
    }

    /// <summary>
    /// Missing ActorData counts as not alive and stops updates, while a missing AgentBehavior
    /// counts as neither knocked back nor stunned.
    /// </summary>
    public static bool CanUpdate(DataCacheBehavior a_dataCache)
    {
        return IsAlive(a_dataCache.ActorData) && !IsKnockedBack(a_dataCache.AgentBehavior) && !IsStunned(a_dataCache.AgentBehavior);
    }

    public static bool IsAlive(ActorData a_data)
    {
        return a_data != null && !a_data.IsDead;
    }

    public static bool IsKnockedBack(AgentBehavior a_agent)
    {
        return IsInState(a_agent, AgentState.KnockedBack);
    }
    
    public static bool IsStunned(AgentBehavior a_agent)
    {
        return IsInState(a_agent, AgentState.Stunned);
    }
    
    public static bool IsInState(AgentBehavior a_agent, AgentState a_state)
    {
        return a_agent != null && a_agent.CurrentState == a_state;
    }

    protected void OnMonsterTeleporterReady(EventParticipant a_participant, Events a_event)
    {
        MonsterClient.Teleporter_RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, OnMonsterSwap);
    }

    protected void OnMonsterSwap(EventParticipant a_participant, Events a_event)
    {
        // Events without a participant or without MonsterSwapData are ignored.
        if (a_participant == null)
        {
            return;
        }
        MonsterSwapData eventData = a_participant.GetDataByType<MonsterSwapData>();
        if (eventData == null)
        {
            return;
        }

        // Retargets movement on the next Update and lets each logic react to the swap.
        MonsterTransform = eventData.NewMonster.transform;
        foreach (AILogic logic in AILogic)
        {
            logic.OnMonsterSwap(eventData.PreviousMonster, eventData.NewMonster);
        }
    }

    protected void OnMonstersReady(EventParticipant a_participant, Events a_event)
    {
        // Unregisters first, using the event it was called for, so this handler runs once.
        MonsterClient.Instance.ClientEventManager.UnregisterEvent(a_event, OnMonstersReady);
        MonsterTransform = MonsterClient.Instance.CurrentMonster.transform;
    }
    
    private void OnDrawGizmos()
    {
        // Lets the movement logic draw its own gizmos.
        if (MovementLogic != null)
        {
            MovementLogic.OnDrawGizmos();
        }
    }
}
