/*
 * Resolves incoming attacks against one actor and runs the resulting damage, hit and death
 * responses. Attack events go to OnAttackEvent, which gets a final amount from
 * GetActualDamageAmount. That amount passes through the DamageResolver and then through a
 * per-actor-type rule before health is decremented. A surviving actor gets an on-damage
 * notification and its damage action. A killed one goes through OnDeath, which picks a death
 * action, queues it on the GameActionBehavior, and ends in DeathActionComplete, where the tile is
 * unblocked and the object is destroyed. Cached components, the template's actions and the two
 * timer ids are shared state; OnAddToWorld must run before attacks arrive, because OnAttackEvent
 * dereferences m_actorData without a check.
 */
using System;
using System.Collections.Generic;
using Platform.Logging;
using UnityEngine;

/// <summary>
/// Component on an actor's game object that owns its damage rules, its death sequence, an optional
/// self-destruct timer and a pooled get-hit particle effect.
/// </summary>
public class DamageBehavior : BehaviorInstance
{
    /// <summary>
    /// Holds health and the dead flag; looked up in OnAddToWorld and dereferenced unchecked by
    /// OnAttackEvent and by the death-type choice in NotifyDeathEvents.
    /// </summary>
    protected ActorData         m_actorData;
    
    /// <summary>
    /// Source of the attack, hit and death events this behavior listens to and raises; may be
    /// missing, and most uses check for null first.
    /// </summary>
    protected EventManager      m_eventManager = null;
    protected AnimationBehavior m_animationBehavior = null;    
    protected GameActionBehavior m_actionBehavior = null;
    /// <summary>
    /// Used only to reach the actor's EffectBehavior when deciding whether a death is an eviscerate
    /// death.
    /// </summary>
    protected DataCacheBehavior m_dataCacheBehavior = null;

    private static string SUBSYSTEM = "DamageBehavior";

    /// <summary>
    /// Default death action; each other death variant falls back to this one when it is null. It
    /// can be swapped through the DeathAction setter or ReplaceDeathAction.
    /// </summary>
    protected GameAction m_deathAction = null;
    protected GameAction m_damageAction = null;
    protected GameAction m_getHitNormal = null;
    protected GameAction m_getHitLarge = null;
    protected GameAction m_loseAction = null;
    protected GameAction m_knockWallAction = null;
    protected GameAction m_knockGroundAction = null;
    /// <summary>
    /// Runs next to the death action, or alone when the death action is bypassed or absent; in the
    /// alone case it takes over the completion callback.
    /// </summary>
    protected GameAction m_deathConstantAction = null;
    protected GameAction m_selfDestructAction = null;

    /// <summary>
    /// Copied from the template in OnAddToWorld; when false, ReplaceDeathAction leaves
    /// m_deathAction unchanged.
    /// </summary>
    protected bool m_bAllowDeathActionReplacement = true;

    protected TileOccupant m_tileOccupant = null;
    protected ObjectiveTrackerBehavior m_objectiveTracker = null;

    /// <summary>
    /// Id of the pending self-destruct timer, with 0 meaning none pending; it is zeroed in OnEnable
    /// and when the timer fires.
    /// </summary>
    protected int m_iSelfDestructTimerId = 0;
    //moved get hit effect destroy to the behavior so we can reuse the prefab better
    protected int m_getHitTimerID = 0;
    protected GameObject m_getHitEffectObject = null;
    /// <summary>
    /// DestroyObject found on the template's get-hit prefab; when set, its m_lifeTime is used as
    /// the effect duration in place of the template lifetime.
    /// </summary>
    protected DestroyObject m_getHitEffectDestroyObject = null;

    /// <summary>
    /// Created once per component and reused across re-adds; OnAddToWorld reloads its modifiers
    /// from the template each time.
    /// </summary>
    public DamageResolver DamageResolver { get; private set; }

    /// <summary>
    /// When true, OnDeath skips the death action and runs the constant action or completes at once;
    /// reset to false on add and on enable.
    /// </summary>
    public bool BypassDeathAction { get; set; }
    public GameAction DeathAction { get { return m_deathAction; } set { m_deathAction = value; } }
    /// <summary>
    /// Destroy delay in seconds for DeathActionComplete; any negative value selects the 5 second
    /// default, and -1 is restored on add and on enable.
    /// </summary>
    public float DelayDestroyOverride { get; set; }

    /// <summary>
    /// Runs before OnAddToWorld: it loads the template's action list and caches the get-hit
    /// prefab's DestroyObject when the template asks for it.
    /// </summary>
    public override void InitBehavior(BehaviorTemplate a_pTemplate)
    {
        base.InitBehavior(a_pTemplate);

        DamageBehaviorTemplate castTemplate = m_pTemplate as DamageBehaviorTemplate;
        if (castTemplate)
        {
            castTemplate.m_actionList.LoadList();

            if (castTemplate.m_useGetHitEffectDestroyObject)
            {
                // Stays null when the flag is off or no prefab is set; PlayGetHitEffects then
                // takes its lifetime from the template field.
                m_getHitEffectDestroyObject = castTemplate.m_getHitEffect == null ? null : castTemplate.m_getHitEffect.GetComponent<DestroyObject>();
            }
        }
    }

    /// <summary>
    /// Caches sibling components, subscribes to attack events, fetches and initializes every action
    /// the template defines, and rebuilds the resolver's modifier set. Because pooled objects can
    /// be added again, the per-life flags are reset here as well as in OnEnable.
    /// </summary>
    public override void OnAddToWorld()
    {
        base.OnAddToWorld();
        
        m_actorData = gameObject.GetComponent<ActorData>();
        m_eventManager = gameObject.GetComponent<EventManager>();
        m_animationBehavior = gameObject.GetComponent<AnimationBehavior>();
        m_actionBehavior = gameObject.GetComponent<GameActionBehavior>();
        m_tileOccupant = gameObject.GetComponent<TileOccupant>();
        m_dataCacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
        m_objectiveTracker = MonsterClient.Instance.ObjectiveTracker;
        BypassDeathAction = false;
        DelayDestroyOverride = -1f;

        if (m_eventManager)
        {
            // Regular and pulse attacks share one handler, so both go through the same damage
            // pipeline.
            m_eventManager.RegisterForEvent(Events.EVENT_ON_ATTACK, OnAttackEvent);
            m_eventManager.RegisterForEvent(Events.EVENT_ON_PULSE_ATTACK, OnAttackEvent);
        }

        DamageBehaviorTemplate castTemplate = m_pTemplate as DamageBehaviorTemplate;
        if (castTemplate != null)
        {
            m_deathAction = castTemplate.GetDeathAction();
            m_damageAction = castTemplate.GetDamageAction();
            m_getHitNormal = castTemplate.GetNormalHitAction();
            m_getHitLarge = castTemplate.GetLargeHitAction();
            m_loseAction = castTemplate.GetLoseAction();
            m_deathConstantAction = castTemplate.GetDeathConstantAction();
            m_knockWallAction = castTemplate.GetByType(DamageActionTypes.DAT_KNOCKWALL);
            m_knockGroundAction = castTemplate.GetByType(DamageActionTypes.DAT_KNOCKGROUND);
            m_selfDestructAction = castTemplate.GetByType(DamageActionTypes.DAT_SELF_DESTRUCT);

            m_bAllowDeathActionReplacement = castTemplate.m_bAllowDeathActionReplacement;

            // Each action is initialized against this object once per add; actions the template
            // lacks stay null and are skipped by every later use.
            if (m_deathAction != null)
            {
                m_deathAction.Initialize(gameObject);
            }

            if (m_damageAction != null)
            {
                m_damageAction.Initialize(gameObject);
            }

            if (m_getHitNormal != null)
            {
                m_getHitNormal.Initialize(gameObject);
                // The hit handlers are subscribed only when their action exists, but
                // OnRemoveFromWorld unregisters all four events unconditionally.
                if (m_eventManager != null)
                {
                    m_eventManager.RegisterForEvent(Events.EVENT_ON_HIT_NORMAL, OnHitNormal);
                }
            }
            if (m_getHitLarge != null)
            {
                m_getHitLarge.Initialize(gameObject);
                if (m_eventManager != null)
                {
                    m_eventManager.RegisterForEvent(Events.EVENT_ON_HIT_LARGE, OnHitLarge);
                }
            }

            if (m_loseAction != null)
            {
                m_loseAction.Initialize(gameObject);
            }

            if (m_knockWallAction != null)
            {
                m_knockWallAction.Initialize(gameObject);
            }

            if (m_knockGroundAction != null)
            {
                m_knockGroundAction.Initialize(gameObject);
            }

            if (m_deathConstantAction != null)
            {
                m_deathConstantAction.Initialize(gameObject);
            }

            if (m_selfDestructAction != null)
            {
                m_selfDestructAction.Initialize(gameObject);
            }

            // Here the timer starts only for a positive time. OnEnable starts it whenever the flag
            // is set, and StartSelfDestructTimer drops any pending timer first, so at most one is
            // pending.
            if (castTemplate.m_bSelfDestruct && castTemplate.m_fSelfDestructTime > 0)
            {
                StartSelfDestructTimer(castTemplate.m_fSelfDestructTime);
            }
        }

        if(DamageResolver == null)
        {
            DamageResolver = new DamageResolver();
        }

        // CleanUp runs on every add and before the template modifiers are added, so re-adding a
        // pooled object follows the same sequence as the first add.
        DamageResolver.CleanUp();

        // Set after CleanUp, so the parent reference is in place for the resolver from this point
        // on.
        DamageResolver.Parent = gameObject;

        if (castTemplate != null)
        {
            foreach (DamageModifier damageModifier in castTemplate.m_damageModifiers)
            {
                DamageResolver.AddModifier(damageModifier);
            }
        }       
    }

    /// <summary>
    /// Mirrors the subscriptions made in OnAddToWorld so a removed object stops reacting to attacks
    /// and hits.
    /// </summary>
    public override void OnRemoveFromWorld()
    {
        base.OnRemoveFromWorld();
        if (m_eventManager != null)
        {
            m_eventManager.UnregisterEvent(Events.EVENT_ON_ATTACK, OnAttackEvent);
            m_eventManager.UnregisterEvent(Events.EVENT_ON_PULSE_ATTACK, OnAttackEvent);
            m_eventManager.UnregisterEvent(Events.EVENT_ON_HIT_NORMAL, OnHitNormal);
            m_eventManager.UnregisterEvent(Events.EVENT_ON_HIT_LARGE, OnHitLarge);
        }
    }

    /// <summary>
    /// Pipeline for one attack: compute the modified damage, decrement health, tell the attacker it
    /// hit, then branch on whether the actor is now dead. Ability and effect data are optional and
    /// forwarded as they are; attack data is required.
    /// </summary>
    public void OnAttackEvent( EventParticipant a_participant, Events a_event )
    {
        // Ignoring attacks on an actor that is already dead stops a second death sequence from
        // starting.
        if(a_participant == null || m_actorData.IsDead== true)
        {
            return;
        }

        AttackData attackData = a_participant.GetDataByType<AttackData>();
        if(attackData == null)
        {
            return;
        }
        
        AbilityData abilityData = a_participant.GetDataByType<AbilityData>();
        EffectEventData effectData = a_participant.GetDataByType<EffectEventData>();

        GameObject cAttacker = attackData.GetAttacker();
        float rawDamage = attackData.GetDamage();
        DamageFlag damageFlags = attackData.GetDamageFlags();

        // The flags go by reference, so resolver modifiers can change them; the changed flags feed
        // the DecrementHealth call below. The death-type choice further down re-reads the flags
        // from attackData, not from this local copy.
        float damage = GetActualDamageAmount(a_participant, cAttacker, rawDamage, ref damageFlags, true);

        // Damage logging runs only when a DebugManager exists, LogDamage is on and a current
        // monster is set.
        if ((MonoSingleton<DebugManager>.Instance) && (MonoSingleton<DebugManager>.Instance.LogDamage) && (MonsterClient.Instance.CurrentMonster != null))
        {
            if(MonsterClient.Instance.CurrentMonster.gameObject == cAttacker)
            {
                Logger.LogStatus(SUBSYSTEM, "Monster dealt " + rawDamage + " (" + damage + " after modification) to " + this.name + " at position " + this.transform.position);
            }

            if( cAttacker.name.Contains("GoopTower") || cAttacker.name.Contains("MindControl"))
            {
                Logger.LogStatus(SUBSYSTEM, "Monster summoned object dealt " + rawDamage + " (" + damage + " after modification) to " + this.name + " at position " + this.transform.position);
            }
        }

        // The actual health change; the last argument is true only when DF_LOSE is set in the
        // modified flags.
        m_actorData.DecrementHealth(cAttacker, false, damage, CheckIgnoreInvFlag(damageFlags));

        if (cAttacker)
        {
            // Snapshot taken after the decrement. If the on-hit notification below is what turns
            // IsDead true, the method returns and skips the death branch. For example, health 10
            // and damage 4 leave the actor alive; if a handler then kills it, nothing further runs
            // here.
            bool isAlreadyDead = m_actorData.IsDead;
            DamageData cDamageData = new DamageData();
            cDamageData.SetDamageAmount(damage);
            cDamageData.SetTargetObject(gameObject);
            EffectResultData ctmpOnHitResultData = new EffectResultData();
            ctmpOnHitResultData.SetEvent(Events.EVENT_ON_HIT);
            ctmpOnHitResultData.SetTarget(gameObject);
            ctmpOnHitResultData.SetOriginator(cAttacker);
            // The notification goes to the attacker's listeners, carrying the damage amount and
            // this object as target.
            EventManager.NotifyEvent(cAttacker, Events.EVENT_ON_HIT, cDamageData, ctmpOnHitResultData, abilityData, attackData, effectData);
            if(m_actorData.IsDead && !isAlreadyDead)
            {
                return;
            }
        }

        if (m_actorData.IsDead == true)
        {
            bool evicerateOverride = false;

            // Eviscerate death is forced when the attack requests it, when the actor carries a
            // MonsterElementalEffect, or when DF_VOLT is set.
            if (attackData.Eviscerate() || m_dataCacheBehavior.EffectBehavior.GetEffectByType<MonsterElementalEffect>() != null || BitOperations.IsSet(attackData.GetDamageFlags(), DamageFlag.DF_VOLT))
            {
                evicerateOverride = true;
            }

            bool toSpawnBomb = false;
            // The fall-down override (stored in toSpawnBomb) applies only to DF_GRABWEAPON kills
            // that are not also eviscerate kills.
            if(!evicerateOverride && BitOperations.IsSet( attackData.GetDamageFlags(), DamageFlag.DF_GRABWEAPON))
            {
                toSpawnBomb = true;
            }

            DeathData deathData = new DeathData();
            deathData.SetKiller(attackData.GetAttacker());
            deathData.SetSource(gameObject);
            deathData.SetEviscerateOverride(evicerateOverride);
            deathData.SetFallDownOverride(toSpawnBomb);

            // Every piece of attack context goes into the death participant, because OnDeath later
            // reads AttackData, EffectEventData and ElementData from it.
            EventParticipant participant = new EventParticipant();
            participant.AddData(deathData);
            participant.AddData(abilityData);
            participant.AddData(effectData);
            participant.AddData(attackData);

            if(m_eventManager != null)
            {
                // EVENT_DEATH listeners run before OnDeath starts any action.
                m_eventManager.NotifyEvent(Events.EVENT_DEATH, participant);
            }

            // Checked in order LOSE, SELFDESTRUCT, KNOCKWALL, KNOCKGROUND, so the first set flag
            // wins. For example, DF_LOSE together with DF_KNOCKWALL gives DAT_LOSE; with none of
            // them set it stays DAT_DEATH.
            DamageActionTypes deathType = DamageActionTypes.DAT_DEATH;
            if(BitOperations.IsSet(attackData.GetDamageFlags(),DamageFlag.DF_LOSE) == true)
            {
                deathType = DamageActionTypes.DAT_LOSE;
            }
            else if(BitOperations.IsSet(attackData.GetDamageFlags(), DamageFlag.DF_SELFDESTRUCT) == true)
            {
                deathType = DamageActionTypes.DAT_SELF_DESTRUCT;
            }
            else if(BitOperations.IsSet(attackData.GetDamageFlags(), DamageFlag.DF_KNOCKWALL) == true)
            {
                deathType = DamageActionTypes.DAT_KNOCKWALL;
            }
            else if (BitOperations.IsSet(attackData.GetDamageFlags(), DamageFlag.DF_KNOCKGROUND) == true)
            {
                deathType = DamageActionTypes.DAT_KNOCKGROUND;
            }

            OnDeath(participant, deathType);
        }
        else
        {
            //tell the gui responsible for the object to update its state
            EventParticipant updateGuiParticipant = new EventParticipant();

            // The copy carries the modified damage, not the raw value: a raw hit of 20 reduced to
            // 12 by modifiers reports 12 to on-damage listeners.
            AttackData dataCopy = new AttackData();
            dataCopy.SetSource(attackData.GetSource());
            dataCopy.SetDamage(damage);
            dataCopy.SetAttacker(attackData.GetAttacker());

            updateGuiParticipant.AddData(dataCopy);

            EffectResultData effectResultData = new EffectResultData();
            effectResultData.SetOriginator(attackData.GetAttacker());
            effectResultData.SetTarget(gameObject);
            effectResultData.SetEvent(Events.EVENT_ON_DAMAGE);

            updateGuiParticipant.AddData(effectResultData);            
            updateGuiParticipant.AddData(abilityData);
            
            // In this branch the event manager is used without a null check, so surviving actors
            // are expected to have one.
            m_eventManager.NotifyEvent(Events.EVENT_ON_DAMAGE, updateGuiParticipant);

            // Plays the damage reaction after listeners have seen the event.
            OnDamage(updateGuiParticipant);
        }
    }

    /// <summary>
    /// Stops the current action, fires building-destruction events, builds the death and constant
    /// action contexts, and starts whichever applies. Without a GameActionBehavior only the
    /// GameManager notification at the end runs; the early returns for missing data skip that
    /// notification too.
    /// </summary>
    public void OnDeath( EventParticipant a_participant, DamageActionTypes a_damageType )
    {
        if(a_participant == null)
        {
            return;
        }
        
        if(!gameObject)
        {
            Logger.LogError(SUBSYSTEM, "Parent gameobject is NULL!");
            return;
        }

        // Captured before any action runs; used to detect an attack whose origin is the actor's
        // own spot and as the end point for the direction lookup.
        Vector3 ourPosition = gameObject.transform.position;

        if (m_actionBehavior != null)
        {
            // Stops whatever is playing so the death action does not wait behind it.
            m_actionBehavior.Stop();

            DeathData deathData = a_participant.GetDataByType<DeathData>();

            if (deathData == null)
            {
                Logger.LogError(SUBSYSTEM, "OnDeath -- No attack data found");
                return;
            }

            CoreObject components = gameObject.GetComponentInChildren<CoreObject>();
            if (components == null)
            {
                Logger.LogError(SUBSYSTEM, "OnDeath -- No Core Object found on " + gameObject.name);
                return;
            }
            
            NotifyDeathEvents(deathData);

            // DeathActionComplete is the completion callback. The default action is replaced only
            // when the death type has a matching specialized action, so a knock-wall death without
            // a knock-wall action still plays m_deathAction.
            GameActionContext deathActionContext = new GameActionContext(components, m_deathAction, null, DeathActionComplete);

            if(a_damageType == DamageActionTypes.DAT_LOSE && m_loseAction != null)
            {
                deathActionContext.SetAction(m_loseAction);
            }
            else if(a_damageType == DamageActionTypes.DAT_KNOCKWALL && m_knockWallAction != null)
            {
                deathActionContext.SetAction(m_knockWallAction);
            }
            else if( a_damageType == DamageActionTypes.DAT_KNOCKGROUND && m_knockGroundAction != null)
            {
                deathActionContext.SetAction(m_knockGroundAction);
            }
            else if(a_damageType == DamageActionTypes.DAT_SELF_DESTRUCT && m_selfDestructAction != null)
            {
                deathActionContext.SetAction(m_selfDestructAction);
            }

            GameActionContext constantActionContext = null;
            if (m_deathConstantAction != null)
            {
                // No callback here, so the constant action finishing does not end the death
                // sequence, except in the branch where it plays alone.
                constantActionContext = new GameActionContext(components, m_deathConstantAction, null, null);
            }

            // May be null, as for a SelfDestruct participant; the direction then falls back to the
            // killer's position.
            AttackData causeOfDeathData = a_participant.GetDataByType<AttackData>();
                        
            Vector3? candidatedirection = null;
            Vector3? candidateOriginatorDirection = null;
            
            CommandAttackData attackData = new CommandAttackData();
            
            // Firt attempt to replicate the attack location.
            GameObject cAttacker = deathData.GetKiller();
            attackData.SetAttacker(cAttacker);
            attackData.SetFallDownOverride(deathData.GetFallDownOverride());
            attackData.SetEvicerateOverride(deathData.GetEviscerateOverride());
            // Both recorded locations are copied into the command data whether or not they are
            // later used to pick the direction.
            if (causeOfDeathData != null)
            {
                candidatedirection = causeOfDeathData.GetAttackOrigLocation();
                candidateOriginatorDirection = causeOfDeathData.GetAttackOriginatorLocation();
                attackData.SetSourceAttacker(causeOfDeathData.GetSource());
            }
            if (candidatedirection != null)
            {
                attackData.SetAttackSourcePosition(candidatedirection.Value);
            }
            if (candidateOriginatorDirection != null)
            {
                attackData.SetAttackerSourcePosition(candidateOriginatorDirection.Value);
            }
            
            Vector3? attackDirection = null;
            // The attack's origin location is used unless it is missing or zero. The originator
            // location replaces it when the effect asks for it, or when the origin equals this
            // actor's own position and an originator location exists.
            if (candidatedirection != null
                && (candidatedirection != Vector3.zero
                    || candidatedirection == null))
            {
                attackDirection = candidatedirection;
                EffectEventData effectData = a_participant.GetDataByType<EffectEventData>();

                bool gistUseOriginPosition = effectData != null && effectData.UseOriginatorForAttackDir;
                if(gistUseOriginPosition || (attackDirection == ourPosition && attackDirection!=null && candidateOriginatorDirection != null))
                {
                    attackDirection = candidateOriginatorDirection;
                }
            }        
            
            // Use the originator's position if all else fails.
            if(cAttacker!=null && attackDirection == null)
            {
                // For a self-destruct the killer is this object, so this yields the actor's own
                // position.
                attackDirection = cAttacker.transform.position;
            }

            if(attackDirection!=null)
            {
                // Direction from the attack point toward the actor, used by the death action to
                // pick its facing.
                Direction cdirection = MonsterClient.Instance.TileMap.GetDirection(attackDirection.Value, ourPosition);
                if (cdirection == Direction.Invalid)
                {
                    // The warning is skipped for self-kills, such as SelfDestruct, where the
                    // killer is this object.
                    if (cAttacker != gameObject)
                    {
                        Logger.LogWarning(SUBSYSTEM, "OnDeath on " + gameObject.name + " received an invalid attack direction!");
                    }

                    // Play eviscration death.
                    attackData.SetEvicerateOverride(true);
                    // An Invalid direction is replaced with North and the eviscerate override is
                    // forced, so the death action always gets a usable direction.
                    cdirection = Direction.North;
                }
                attackData.SetAttackDirection(cdirection);
            }

            List<GameObject> targets = new List<GameObject>();
            targets.Add(gameObject);
            CommandTargetData targetData = new CommandTargetData(targets);

            // Element details go to both contexts, so the death action and the constant action see
            // the same element and application count.
            ElementData participantElement = a_participant.GetDataByType<ElementData>();
            if(participantElement != null)
            {
                ElementActionData elementData = new ElementActionData();
                elementData.NumApplications = participantElement.GetApplicationCount();
                elementData.Element = participantElement.GetElement();

                deathActionContext.AddData(elementData);

                if(constantActionContext != null)
                {
                    constantActionContext.AddData(elementData);
                }
            }

            // Copied from the DeathData; DeathActionComplete reads it from the context to rebuild
            // the EVENT_ON_DEATH_COMPLETE payload.
            CommandDeathData commandDeathData = new CommandDeathData();
            commandDeathData.SetEviscerateOverride(deathData.GetEviscerateOverride());
            commandDeathData.SetFallDownOverride(deathData.GetFallDownOverride());
            commandDeathData.SetKiller(deathData.GetKiller());
            commandDeathData.SetSource(deathData.GetSource());

            deathActionContext.AddData(attackData);
            deathActionContext.AddData(targetData);
            deathActionContext.AddData(commandDeathData);

            // play actions if there's anything to play
            if (!BypassDeathAction && deathActionContext.GetAction() != null)
            {
                // Three outcomes. With a death action, the constant action also starts, without a
                // callback. With only a constant action, it takes over the callback. With neither,
                // completion runs right away in this call. The shared data objects are added to
                // the constant context only when it actually starts.
                m_actionBehavior.StartAction(deathActionContext, deathActionContext.GetAction().QueueAction);    
                if (constantActionContext != null && constantActionContext.GetAction() != null)
                {
                    constantActionContext.AddData(attackData);
                    constantActionContext.AddData(targetData);
                    constantActionContext.AddData(commandDeathData);
                    m_actionBehavior.StartAction(constantActionContext, constantActionContext.GetAction().QueueAction);
                }
            }
            else if (constantActionContext != null && constantActionContext.GetAction() != null)
            {
                // Moving the callback here makes sure DeathActionComplete still runs when no death
                // action plays.
                constantActionContext.SetCallback(DeathActionComplete);

                constantActionContext.AddData(attackData);
                constantActionContext.AddData(targetData);
                constantActionContext.AddData(commandDeathData);

                m_actionBehavior.StartAction(constantActionContext, constantActionContext.GetAction().QueueAction);
            }
            else
            {
                // Completion runs synchronously here, so the tile is unblocked and destruction is
                // scheduled before the GameManager call below.
                DeathActionComplete(deathActionContext);
            }
        }

        // The GameManager hears of the death whichever action path ran, but only after any actions
        // have been started.
        if (MonoSingleton<BaseClient>.HasInstance == true)
        {
            if ((MonsterClient.Instance.GameManager != null) )
            {
                MonsterClient.Instance.GameManager.OnObjectDeath(gameObject, a_participant, a_damageType);                
            }
        }
    }

    /// <summary>
    /// Ends a death: raises EVENT_ON_DEATH_COMPLETE with killer and source only, frees the tile,
    /// returns any outstanding get-hit effect to the pool, then destroys the object. The stop flag
    /// is not consulted, so a stopped action completes the same way as a finished one.
    /// </summary>
    public void DeathActionComplete( GameActionContext a_pActionContext, bool a_bWasStopped = false )
    {
        if (a_pActionContext!=null)
        {
            CommandDeathData data = a_pActionContext.GetDataByType<CommandDeathData>();
            // Only contexts built by OnDeath carry CommandDeathData; without it, no completion
            // event is raised, but cleanup still runs.
            if(data != null)
            {
                EventParticipant participant = new EventParticipant();

                DeathData deathData = new DeathData();
                deathData.SetKiller(data.GetKiller());
                deathData.SetSource(data.GetSource());

                participant.AddData(deathData);

                m_eventManager.NotifyEvent(Events.EVENT_ON_DEATH_COMPLETE, participant);
            }            
        }

        if(m_tileOccupant != null)
        {
            m_tileOccupant.UnblockTile();
        }
        
        if (m_getHitTimerID != 0)
        {
            // The pending timer is killed and the effect is returned now, so the pooled effect is
            // not left attached to the timer after this object dies.
            TimerWheel.sm_Instance.KillTimer(m_getHitTimerID);
            GetHitEffectComplete(null);
        }

        // A child DestroyObject, when present, handles destruction itself and the delay values
        // below are not used.
        DestroyObject components = gameObject.GetComponentInChildren<DestroyObject>();
        
        if(components != null)
        {
            components.DestroyGameObject();
        }
        else if(gameObject != MonsterClient.Instance.CurrentMonster)
        {
            // Otherwise the delay is DelayDestroyOverride when it is zero or more, else 5 seconds:
            // -1 gives 5, 2 gives 2, and 0 gives no added delay.
            if(DelayDestroyOverride >= 0)
            {
                GameObject.DestroyObject(gameObject, DelayDestroyOverride);
            }
            else
            {
                GameObject.DestroyObject(gameObject, 5.0f);
            }
        }
    }

    /// <summary>
    /// Plays m_damageAction on a surviving actor, facing from the attacker toward it. Returns
    /// quietly when there is no action behavior, attack data or CoreObject child.
    /// </summary>
    public void OnDamage( EventParticipant a_participant )
    {
        if(a_participant == null)
        {
            return;
        }

        if(m_actionBehavior != null)
        {
            AttackData damageData = a_participant.GetDataByType<AttackData>();
            if(damageData == null)
            {
                return;
            }

            CoreObject components = gameObject.GetComponentInChildren<CoreObject>();
            if(components == null)
            {
                return; 
            }

            if(m_damageAction != null)
            {
                GameActionContext damageContext = new GameActionContext(components, m_damageAction, null, null);

                CommandAttackData attackData = new CommandAttackData();
                GameObject cAttacker = damageData.GetAttacker();
                attackData.SetAttacker(cAttacker);
                attackData.SetSourceAttacker(damageData.GetSource());
                // The direction stays Invalid when the attacker is missing; the action still
                // starts after the error is logged.
                Direction direction = Direction.Invalid;
                if (cAttacker && gameObject)
                {
                    direction = MonsterClient.Instance.TileMap.GetDirection(cAttacker.transform.position, gameObject.transform.position);
                }
                else
                {
                    string nameDebug = string.Empty;
                    if (gameObject) nameDebug = gameObject.name;
                    else nameDebug = "NULL OBJECT";
                    Logger.LogError(SUBSYSTEM, "Got a null Attacker on an attack against "+nameDebug);
                }
                attackData.SetAttackDirection(direction);

                List<GameObject> targets = new List<GameObject>();
                targets.Add(gameObject);
                CommandTargetData targetData = new CommandTargetData(targets);

                damageContext.AddData(attackData);
                damageContext.AddData(targetData);

                // The action's own QueueAction setting decides how it queues behind anything
                // already playing.
                m_actionBehavior.StartAction(damageContext, m_damageAction.QueueAction);
            }            
        }
    }

    /// <summary>
    /// Resets the per-life state for a pooled object being re-enabled and restarts its
    /// self-destruct timer.
    /// </summary>
    protected void OnEnable()
    {
        BypassDeathAction = false;
        DelayDestroyOverride = -1f;
        // The id is zeroed first, so StartSelfDestructTimer does not try to kill an id left from
        // the object's previous life.
        m_iSelfDestructTimerId = 0;

        // for reuse of objects, restart self destruct timer
        DamageBehaviorTemplate castTemplate = m_pTemplate as DamageBehaviorTemplate;
        if (castTemplate != null && castTemplate.m_bSelfDestruct)
        {
            StartSelfDestructTimer(castTemplate.m_fSelfDestructTime);
        }
    }

    /// <summary>
    /// Cancels a pending self-destruct while disabled; the id itself is cleared in OnEnable.
    /// </summary>
    protected void OnDisable()
    {
        if (m_iSelfDestructTimerId != 0)
        {
            TimerWheel.sm_Instance.KillTimer(m_iSelfDestructTimerId);
        }
    }

    protected void OnDestroy()
    {
        // Also requires the TimerWheel instance, because it may no longer exist when this object
        // is destroyed during teardown.
        if (m_getHitTimerID != 0 && TimerWheel.sm_Instance != null)
        {
            TimerWheel.sm_Instance.KillTimer(m_getHitTimerID);
            GetHitEffectComplete(null);
        }
    }

    /// <summary>
    /// Plays the normal get-hit action, facing the attacker when attack data is present, with this
    /// object as the only target. It is subscribed only when m_getHitNormal exists.
    /// </summary>
    public void OnHitNormal( EventParticipant a_participant, Events a_event)
    {
        if(a_participant == null)
        {
            return;
        }

        if(m_actionBehavior != null && m_getHitNormal != null)
        {
           
            AttackData data = a_participant.GetDataByType<AttackData>();
            
            CoreObject components = gameObject.GetComponentInChildren<CoreObject>();
            if(components == null)
            {
                return;
            }

            GameActionContext actionContext = new GameActionContext(components, m_getHitNormal, null, null);

            if (data != null)
            {
                CommandAttackData attackData = new CommandAttackData();
                GameObject cAttacker = data.GetAttacker();
                attackData.SetAttacker(cAttacker);
                attackData.SetSourceAttacker(data.GetSource());
                // The attacker is dereferenced here, so attack data reaching this handler must
                // carry an attacker.
                Direction direction = MonsterClient.Instance.TileMap.GetDirection(cAttacker.transform.position, gameObject.transform.position);
                attackData.SetAttackDirection(direction);
                actionContext.AddData(attackData);
            }

            List<GameObject> targets = new List<GameObject>();
            targets.Add(gameObject);
            CommandTargetData targetData = new CommandTargetData(targets);

            actionContext.AddData(targetData);


            m_actionBehavior.StartAction(actionContext, m_getHitNormal.QueueAction);
        }
    }

    /// <summary>
    /// Same as OnHitNormal but plays m_getHitLarge; the attacker likewise must be present whenever
    /// attack data is.
    /// </summary>
    public void OnHitLarge( EventParticipant a_participant, Events a_event)
    {
        if(a_participant == null)
        {
            return;
        }

        if(m_actionBehavior != null && m_getHitLarge != null)
        {
            AttackData data = a_participant.GetDataByType<AttackData>();
            CoreObject components = gameObject.GetComponentInChildren<CoreObject>();
            if(components == null)
            {
                return;
            }

            GameActionContext actionContext = new GameActionContext(components, m_getHitLarge, null, null);

            if (data != null)
            {
                CommandAttackData attackData = new CommandAttackData();
                GameObject cAttacker = data.GetAttacker();
                attackData.SetAttacker(cAttacker);
                attackData.SetSourceAttacker(data.GetSource());
                Direction direction = MonsterClient.Instance.TileMap.GetDirection(cAttacker.transform.position, gameObject.transform.position);
                attackData.SetAttackDirection(direction);
                actionContext.AddData(attackData);
            }

            List<GameObject> targets = new List<GameObject>();
            targets.Add(gameObject);
            CommandTargetData targetData = new CommandTargetData(targets);

            actionContext.AddData(targetData);

            m_actionBehavior.StartAction(actionContext, m_getHitLarge.QueueAction);
        }
    }

    /// <summary>
    /// The id is cleared before SelfDestruct runs, so its kill check skips this already-finished
    /// timer.
    /// </summary>
    protected void OnSelfDestructTimerEnd(TimerWheel.Timer a_timer)
    {
        m_iSelfDestructTimerId = 0;
        SelfDestruct();
    }

    /// <summary>
    /// Two stages: the resolver's modifiers adjust the damage and flags, then a rule chosen by
    /// actor type turns the result into the health actually removed. A true a_applyModifications
    /// calls ApplyDamageModifications and false calls GetDamageModifications; both work through the
    /// same ref parameters.
    /// </summary>
    public float GetActualDamageAmount(EventParticipant a_participant,GameObject a_attacker, float a_rawDamage, ref DamageFlag a_damageFlags, bool a_applyModifications)
    {
        // A monster hit with DF_IGNOREMONSTER takes 0 before any modifier runs.
        if (m_actorData.m_ActorType == ActorType.AT_Monster)
        {
            if (BitOperations.IsSet(a_damageFlags, DamageFlag.DF_IGNOREMONSTER))
            {
                return 0f;
            }
        }

        float damage = a_rawDamage;

        if (a_applyModifications)
        {
            DamageResolver.ApplyDamageModifications(a_participant, ref damage, m_actorData, ref a_damageFlags);
        }
        else
        {
            DamageResolver.GetDamageModifications(a_participant, ref damage, m_actorData, ref a_damageFlags);
        }

        float actualDamage = damage;
                
        // Combo and turret buildings share one rule, and so do both fodder kinds. Any type not
        // listed, monsters included, uses GetDamageMonster, which yields 0 when there is no
        // attacker.
        switch(m_actorData.m_ActorType)
        {

            case ActorType.AT_ComboBuilding:
            case ActorType.AT_TurretBuilding:
            {
                actualDamage = GetDamageComboBuilding(a_attacker, a_damageFlags, damage);
            }
            break;

            case ActorType.AT_HQBuilding:
            {
                actualDamage = GetDamageHQBuilding(a_attacker, a_damageFlags, damage);
            }
            break;        

            case ActorType.AT_FodderBuilding:
            {
                actualDamage = GetDamageFodderBuilding(a_attacker, a_damageFlags, damage);
            }
            break;        

            case ActorType.AT_FodderHealthBuilding:
            {
                actualDamage = GetDamageFodderBuilding(a_attacker, a_damageFlags, damage);
            }
            break;

            case ActorType.AT_TreasureBuilding:
            {
                actualDamage = GetDamageTreasureBuilding(a_attacker, a_damageFlags, damage);
            }
            break;

            case ActorType.AT_Enemy_Soldier:
                {
                    actualDamage = GetDamageSoldier(a_attacker, a_damageFlags, damage);
                }
                break;

            case ActorType.AT_Enemy_Goliath:
                {
                    actualDamage = GetDamageGoliath(a_attacker, a_damageFlags, damage);
                }
                break;

            case ActorType.AT_Enemy_Armored:
                {
                    actualDamage = GetDamageArmored(a_attacker, a_damageFlags, damage);
                }
                break;
            
            case ActorType.AT_Enemy_Flying:
                {
                    actualDamage = GetDamageFlying(a_attacker, a_damageFlags, damage);
                }
                break;

            default:
            {
                actualDamage = GetDamageMonster(a_attacker, a_damageFlags, damage);
            }
            break;

        };

        return actualDamage;
    }

    /// <summary>
    /// True exactly when DF_LOSE is set; the result is the extra argument to
    /// DamageAmountToBeReceived and DecrementHealth.
    /// </summary>
    public static bool CheckIgnoreInvFlag(DamageFlag a_damageFlags)
    {
        return BitOperations.IsSet(a_damageFlags, DamageFlag.DF_LOSE);
    }

    /// <summary>
    /// Damage that is zero or less, or missing actor data, gives 0. COMBO or GRABWEAPON removes all
    /// health. HEAVY or VOLT takes the normal amount. The DF_NONE branch leaves at least 1 health,
    /// and any other flag set gives 0. For example, with health 10, a DF_NONE hit of 15 returns 9,
    /// and a hit of 4 returns DamageAmountToBeReceived(4).
    /// </summary>
    protected float GetDamageComboBuilding(GameObject a_attacker, DamageFlag a_damageFlags, float a_damageAmount)
    {
        float actualDamageDone = 0f;
        if(m_actorData == null || a_damageAmount <= 0)
        {
            return actualDamageDone;
        }

        if (BitOperations.IsSet(a_damageFlags, DamageFlag.DF_COMBO)
        || BitOperations.IsSet(a_damageFlags, DamageFlag.DF_GRABWEAPON))
        {
            actualDamageDone = m_actorData.Health;
        }
        else if( BitOperations.IsSet(a_damageFlags, DamageFlag.DF_HEAVY)
            || BitOperations.IsSet(a_damageFlags, DamageFlag.DF_VOLT))
        {
            actualDamageDone = m_actorData.DamageAmountToBeReceived(a_damageAmount, CheckIgnoreInvFlag(a_damageFlags));
        }
        else if( BitOperations.IsSet(a_damageFlags, DamageFlag.DF_NONE))
        {
            if (m_actorData.Health == 1.0f)
            {
                actualDamageDone = 0.0f;
            }
            // This check overrides the health-equals-1 result above: at health 1, a hit of 5
            // returns 1 - 1 = 0.
            if (a_damageAmount >= m_actorData.Health)
            {
                actualDamageDone = m_actorData.Health - 1.0f;
            }
            else
            {
                actualDamageDone = m_actorData.DamageAmountToBeReceived(a_damageAmount, CheckIgnoreInvFlag(a_damageFlags));
            }
        }
        
        return actualDamageDone;
    }

    /// <summary>
    /// Used for both fodder kinds: COMBO removes all remaining health, anything else takes the
    /// normal amount.
    /// </summary>
    protected float GetDamageFodderBuilding(GameObject a_attacker, DamageFlag a_damageFlags, float a_damageAmount)
    {
        if(m_actorData == null)
        {
            return 0f;
        }
        
        if( BitOperations.IsSet( a_damageFlags, DamageFlag.DF_COMBO ))
        {
            return m_actorData.Health;
        }

        return m_actorData.DamageAmountToBeReceived(a_damageAmount, CheckIgnoreInvFlag(a_damageFlags));
    }

    /// <summary>
    /// Only DF_INSTANTKILL removes all health at once; other hits take the normal amount.
    /// </summary>
    protected float GetDamageTreasureBuilding(GameObject a_attacker, DamageFlag a_damageFlags, float a_damageAmount)
    {
        if(m_actorData == null)
        {
            return 0f;
        }

        if( BitOperations.IsSet(a_damageFlags, DamageFlag.DF_INSTANTKILL) )
        {
            return m_actorData.Health;
        }

        return m_actorData.DamageAmountToBeReceived(a_damageAmount, CheckIgnoreInvFlag(a_damageFlags));
    }

    /// <summary>
    /// HQ buildings have no special flags and always take the normal amount.
    /// </summary>
    protected float GetDamageHQBuilding(GameObject a_attacker, DamageFlag a_damageFlags, float a_damageAmount)
    {
        if(m_actorData == null)
        {
            return 0f;
        }
        
        return m_actorData.DamageAmountToBeReceived(a_damageAmount, CheckIgnoreInvFlag(a_damageFlags));
    }

    /// <summary>
    /// COMBO or KILLHUMAN removes all health; otherwise the normal amount applies. Missing actor
    /// data gives 0.
    /// </summary>
    protected float GetDamageSoldier(GameObject a_attacker, DamageFlag a_damageFlags, float a_damageAmount)
    {
        float damage = 0f;
        if(m_actorData != null)
        {
            if( BitOperations.IsSet( a_damageFlags, DamageFlag.DF_COMBO ) || BitOperations.IsSet(a_damageFlags, DamageFlag.DF_KILLHUMAN) )
            {
                damage = m_actorData.Health;
            }
            else
            {
                damage = m_actorData.DamageAmountToBeReceived(a_damageAmount, CheckIgnoreInvFlag(a_damageFlags));
            }
        }

        return damage;
    }

    /// <summary>
    /// No special flags apply; the result is the normal amount, or 0 without actor data.
    /// </summary>
    protected float GetDamageGoliath(GameObject a_attacker, DamageFlag a_damageFlags, float a_damageAmount)
    {
        if (m_actorData == null)
        {
            return 0f;
        }

        float damage = m_actorData.DamageAmountToBeReceived(a_damageAmount, CheckIgnoreInvFlag(a_damageFlags));

        return damage;
    }

    /// <summary>
    /// Same rule as the goliath: the normal amount, or 0 without actor data.
    /// </summary>
    protected float GetDamageArmored(GameObject a_attacker, DamageFlag a_damageFlags, float a_damageAmount)
    {
        if (m_actorData == null)
        {
            return 0f;
        }

        float damage = m_actorData.DamageAmountToBeReceived(a_damageAmount, CheckIgnoreInvFlag(a_damageFlags));

        return damage;
    }

    /// <summary>
    /// Same rule as the goliath and armored types.
    /// </summary>
    protected float GetDamageFlying(GameObject a_attacker, DamageFlag a_damageFlags, float a_damageAmount)
    {
        if (m_actorData == null)
        {
            return 0f;
        }

        float damage = m_actorData.DamageAmountToBeReceived(a_damageAmount, CheckIgnoreInvFlag(a_damageFlags));

        return damage;
    }

    /// <summary>
    /// Also the default for unlisted types, so the DF_IGNOREMONSTER check here covers actors that
    /// are not monsters too. No attacker means no damage.
    /// </summary>
    protected float GetDamageMonster(GameObject a_attacker, DamageFlag a_damageFlags, float a_damageAmount)
    {
        if (a_attacker == null || m_actorData == null || BitOperations.IsSet(a_damageFlags, DamageFlag.DF_IGNOREMONSTER))
        {
            return 0f;
        }

        float damage = m_actorData.DamageAmountToBeReceived(a_damageAmount, CheckIgnoreInvFlag(a_damageFlags));

        return damage;
    }


    /// <summary>
    /// The new action is initialized before it is stored, matching how OnAddToWorld prepares
    /// actions. Specialized death actions still take precedence over it for matching death types.
    /// Nothing changes when the template disallows replacement.
    /// </summary>
    public void ReplaceDeathAction(GameAction a_newDeathAction, params CommandActionData[] a_extraDeathData)
    {
        if (m_bAllowDeathActionReplacement)
        {
            a_newDeathAction.Initialize(gameObject);
            m_deathAction = a_newDeathAction;
        }
    }

    /// <summary>
    /// Any pending timer is killed first so that only one self-destruct timer is pending at a time.
    /// </summary>
    protected void StartSelfDestructTimer(float a_fTime)
    {
        if (m_iSelfDestructTimerId != 0)
        {
            TimerWheel.sm_Instance.KillTimer(m_iSelfDestructTimerId);
        }
        m_iSelfDestructTimerId = TimerWheel.sm_Instance.AddTimer(a_fTime, false, false, OnSelfDestructTimerEnd);
    }

    /// <summary>
    /// Kills the actor on its own behalf: it marks it dead, raises EVENT_DEATH with itself as
    /// killer and with both overrides set, then runs OnDeath as a self-destruct. Without actor
    /// data, nothing beyond the timer kill happens.
    /// </summary>
    public void SelfDestruct()
    {
        if(m_iSelfDestructTimerId > 0)
        {
            TimerWheel.sm_Instance.KillTimer(m_iSelfDestructTimerId);
        }

        if(m_actorData)
        {            
            m_actorData.KillObject();

            DeathData deathData = new DeathData();
            // With this object as killer, OnDeath aims the death direction at the actor's own
            // position and suppresses the invalid-direction warning.
            deathData.SetKiller(gameObject);
            deathData.SetSource(gameObject);
            deathData.SetEviscerateOverride(true);
            deathData.SetFallDownOverride(true);

            EventParticipant participant = new EventParticipant();
            participant.AddData(deathData);

            EffectEventData effectData = new EffectEventData();
            effectData.SetOwner(gameObject);
            effectData.SetTarget(gameObject);            
            effectData.SetOriginationPos(this.transform.position);
            effectData.SetTargetPosition(this.transform.position);
            participant.AddData(effectData);

            if(m_eventManager != null)
            {
                m_eventManager.NotifyEvent(Events.EVENT_DEATH, participant);
            }

            OnDeath(participant, DamageActionTypes.DAT_SELF_DESTRUCT);
        }
    }

    //efficiency optimizations for spawning get hit particles
    public void PlayGetHitEffects()
    {
        // Only one effect at a time: any call while m_getHitTimerID is nonzero does nothing. For
        // example, with a 1.5 second lifetime, a second hit 0.5 seconds after the first shows no
        // new effect.
        if (m_getHitTimerID != 0)
        {
            return;
        }

        DamageBehaviorTemplate template = m_pTemplate as DamageBehaviorTemplate;
        if (template == null)
        {
            Logger.LogWarning(SUBSYSTEM, string.Format("[{0}] DamageBehaviorTemplate is invalid, can't play get hit effect", gameObject.name));
            return;
        }

        GameObject prefab = template.m_getHitEffect == null ? null : template.m_getHitEffect.GetGameObject();
        if (prefab == null)
        {
            Logger.LogWarning(SUBSYSTEM, string.Format("[{0}] DamageBehaviorTemplate.m_getHitEffect is invalid, can't play get hit effect", gameObject.name));
            return;
        }

        // The lifetime comes from the prefab's DestroyObject when cached in InitBehavior,
        // otherwise from the template; it must be positive or no effect is requested.
        float lifetime = (m_getHitEffectDestroyObject == null ? template.m_getHitEffectLifetime : m_getHitEffectDestroyObject.m_lifeTime);
        if (lifetime <= 0)
        {
            if (m_getHitEffectDestroyObject == null)
            {
                Logger.LogWarning(SUBSYSTEM, string.Format("[{0}] DamageBehaviorTemplate.m_getHitEffectLifetime must be positive", gameObject.name));
            }
            else
            {
                Logger.LogWarning(SUBSYSTEM, string.Format("[{0}] DestroyObject.m_lifeTime must be positive", gameObject.name));
            }
            return;
        }

        m_getHitEffectObject = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(prefab, null, null, false, false);
        if (m_getHitEffectObject == null)
        {
            return;
        }

        if (m_getHitEffectDestroyObject != null)
        {
            //Note: because we're recycling the prefab, we will want to disable the destroy on retrieve, and call it manually
            DestroyObject destroyObject = m_getHitEffectObject.GetComponent<DestroyObject>();
            if (destroyObject != null)
            {
                destroyObject.enabled = false;
            }
        }

        Transform t = m_getHitEffectObject.transform;
        // The pooled instance is moved to the actor's pose each time, since it is reused across
        // hits.
        t.position = transform.position;
        t.rotation = transform.rotation;

        PoolManager.RestartParticleSystems(m_getHitEffectObject);

        // When this timer fires, GetHitEffectComplete returns the instance to the pool.
        m_getHitTimerID = TimerWheel.sm_Instance.AddTimer(lifetime, false, false, GetHitEffectComplete);
    }
    /// <summary>
    /// Also called directly with a null timer from DeathActionComplete and OnDestroy after they
    /// kill the timer.
    /// </summary>
    protected void GetHitEffectComplete(TimerWheel.Timer a_timer)
    {
        m_getHitTimerID = 0;
        MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_getHitEffectObject);
        m_getHitEffectObject = null;
    }

    /// <summary>
    /// Only objects tagged as buildings raise an event, and the event goes to the killer's
    /// listeners. Turrets raise the turret event and both fodder kinds raise the fodder event.
    /// Every other type falls back to the building event, whether or not a case lists it.
    /// </summary>
    protected void NotifyDeathEvents( DeathData a_data )
    {
        if(a_data == null)
        {
            return;
        }

        if(gameObject.CompareTag(Constants.TAG_BUILDING) == true)
        {
            Events eventToThrow = Events.EVENT_ON_DESTROY_BUILDING;
            switch(m_actorData.m_ActorType)
            {
                case ActorType.AT_ComboBuilding:
                case ActorType.AT_HQBuilding:
                    {
                        eventToThrow = Events.EVENT_ON_DESTROY_BUILDING;
                    }
                    break;

                case ActorType.AT_TurretBuilding:
                    {
                        eventToThrow = Events.EVENT_ON_DESTROY_TURRET;
                    }
                    break;

                case ActorType.AT_FodderBuilding:
                    {
                        eventToThrow = Events.EVENT_ON_DESTROY_FODDER;                    
                    }
                    break;

                case ActorType.AT_FodderHealthBuilding:
                    {
                        eventToThrow = Events.EVENT_ON_DESTROY_FODDER;
                    }
                    break;
            };

            GameObject attacker = a_data.GetKiller();
            EffectResultData destroyBuildingEventData = new EffectResultData();
            destroyBuildingEventData.SetEvent( eventToThrow );
            destroyBuildingEventData.SetTarget(gameObject);
            destroyBuildingEventData.SetOriginator(attacker);
					
			EventManager.NotifyEvent(attacker, eventToThrow, destroyBuildingEventData);
		}
    }
}
