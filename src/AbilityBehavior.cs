/*
 * Builds and runs the ability instances of one game object. It also decides when a requested
 * ability fires at once, waits in a command queue, or is refused. After PostOnAddToWorld fetches
 * the sibling components and registers event handlers, InitializeAbilities reads the behavior
 * template. It creates one AbilityInstance per slot for the actor's level, either at once or after
 * the skin reports its transforms loaded. InvokeAbility is the central gate: it checks death,
 * knockback, enabled state and game phase, handles passive toggling, two-step activate/invoke
 * abilities and range or animation-state queueing. On success it records the invoked ability,
 * which AbilityComplete clears. Update retries the queue only while nothing is invoked and ticks
 * each ability every frame. The cached Abilities array must be invalidated whenever the ability
 * dictionary changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Platform.Logging;

/// <summary>
/// Registers the component in the Unity editor's Add Component menu under the given path.
/// </summary>
[AddComponentMenu("Game/Behaviors/Instances/AcquireTargetBehavior")]
public class AbilityBehavior : BehaviorInstance
{
    /// <summary>
    /// Used to stop movement on activate or invoke, and only when its state is not locked.
    /// </summary>
    protected AgentBehavior m_agentBehavior;
    /// <summary>
    /// Basic attack slots, filled by InitializeAbilities from the template's slot type.
    /// IsBasicAttack compares against all four, and they are kept out of the core list and the
    /// cooldown override.
    /// </summary>
    protected AbilityInstance m_basicAttackAbility, m_groundAttackAbility, m_aerialAttackAbility, m_alternateBasicAttackAbility;
    /// <summary>
    /// Only takes effect in BasicAttack when an alternate ability was actually created.
    /// </summary>
    protected bool m_useAlternateBasicAttack;
    protected EventManager m_eventManager;
    protected DataCacheBehavior m_dataCacheBehavior;
    /// <summary>
    /// Lazily built snapshot of m_abilityDictionary values. Every dictionary change sets it to null
    /// so the Abilities getter rebuilds it.
    /// </summary>
    private AbilityInstance[] m_abilities;

    /// <summary>
    /// m_invokedAbility is the ability currently running: set after a successful Invoke, cleared by
    /// AbilityComplete, ForceEnd and OnObjectDeath. m_activeAbility is the armed first step of a
    /// two-step ability, set by ActivateAbility and cleared by ClearActiveAbility.
    /// </summary>
    protected AbilityInstance m_invokedAbility, m_activeAbility;
    /// <summary>
    /// Fetched in PostOnAddToWorld and exposed through MoveBehavior.
    /// </summary>
    protected MoveToBehavior m_moveToBehavior;
    protected CharacterController m_charController;
    /// <summary>
    /// m_bMovementBlocked is set when an invoked ability blocks movement until touch-up, and
    /// OnObjectDeath checks it to release the block. m_bIsMonster comes from the object's tag and
    /// decides whether other abilities are locked out while a non-basic one runs.
    /// </summary>
    protected bool m_bMovementBlocked, m_bIsMonster;

    /// <summary>
    /// Abilities owned by this behavior, keyed by AbilityId. InvokeAbility and QueueAbility search
    /// only this dictionary. The child dictionary is filled by RegisterChildAbility and consulted
    /// only as a fallback by GetAbilityById.
    /// </summary>
    protected Dictionary<int, AbilityInstance> m_abilityDictionary = new Dictionary<int, AbilityInstance>();
    protected Dictionary<int, AbilityInstance> m_childAbilityDictionary = new Dictionary<int, AbilityInstance>();
    /// <summary>
    /// Core abilities are the non-basic slots shown to the GUI. Passive abilities are those that
    /// completed without being canceled; invoking one of them again cancels it.
    /// </summary>
    protected List<AbilityInstance> m_coreAbilities = new List<AbilityInstance>();
    protected List<AbilityInstance> m_passiveAbilities = new List<AbilityInstance>();
    /// <summary>
    /// Pending ability commands that could not fire yet; Update retries them once no ability is
    /// invoked.
    /// </summary>
    protected CommandQueue m_commandQueue = new CommandQueue();

    /// <summary>
    /// Cleared by OnDisable and set again by either OnEnable.
    /// </summary>
    public bool m_bEnabled = true;
    /// <summary>
    /// When false, ForceToIdle plays the idle state immediately instead of blending into it.
    /// </summary>
    public bool m_crossfade = true;
    /// <summary>
    /// Ground point picked for the active ability. Vector3.zero means no point is set;
    /// InvokeActiveAbility with a location stores one, and InvokeAbility resets it once it gets
    /// past its early returns.
    /// </summary>
    private Vector3 m_vActiveTargetLoc = Vector3.zero;
    protected AbilityInstance m_debugAbility;
    /// <summary>
    /// Tag passed to every log call made here.
    /// </summary>
    private static string SUBSYSTEM = "AbilityBehavior";

    /// <summary>
    /// Static, so every AbilityBehavior shares one pair of lists, built by the first OnAddToWorld.
    /// </summary>
    protected static List<string> MoveStates, IdleStates;

    public Vector3 ActiveTargetLoc
    {
        get { return m_vActiveTargetLoc; }
    }

    public AbilityInstance BasicAttack
    {
        // Falls back to the normal basic attack when the alternate is requested but missing; for
        // example a flag of true with a null alternate still yields m_basicAttackAbility.
        get { return m_useAlternateBasicAttack && m_alternateBasicAttackAbility != null ? m_alternateBasicAttackAbility : m_basicAttackAbility; }
    }

    public bool UseAlternateBasicAbility
    {
        set { m_useAlternateBasicAttack = value; }
        get { return m_useAlternateBasicAttack; }
    }

    public AbilityInstance CurrentActiveAbility
    {
        get { return m_activeAbility; }
    }

    public bool HasActiveAbility
    {
        get { return m_activeAbility != null; }
    }

    public AbilityInstance CurrentInvokedAbility
    {
        get { return m_invokedAbility; }
    }

    public AbilityInstance GroundAttack
    {
        get { return m_groundAttackAbility; }
    }

    public AbilityInstance AerialAttack
    {
        get { return m_aerialAttackAbility; }
    }

    public bool Enabled
    {
        get { return m_bEnabled; }
    }

    public float BasicAttackRange
    {
        get
        {
            // An actor with no basic attack reports a range of 0.
            if (this.BasicAttack == null)
            {
                return 0.0f;
            }
            return this.BasicAttack.Range;
        }
    }

    public DataCacheBehavior DataCacheBehavior
    {
        get { return m_dataCacheBehavior; }
    }

    public MoveToBehavior MoveBehavior
    {
        get { return m_moveToBehavior; }
    }

    public CharacterController CharController
    {
        get { return m_charController; }
    }

    public bool IsInvokingAbility
    {
        get
        {
            if (m_invokedAbility != null)
            {
                return true;
            }
            return false;
        }
    }

    public bool IsInControllingInputAbility
    {
        // True only while an ability is invoked and that ability has ControlsInput set.
        get { return !(m_invokedAbility == null || !m_invokedAbility.ControlsInput); }
    }

    public List<AbilityInstance> CoreAbilities
    {
        // Hands out the live list; GetAbilityListForTarget sorts this same list in place.
        get { return m_coreAbilities; }
    }

    public AbilityInstance[] Abilities
    {
        get
        {
            // Rebuilt only after an invalidation; the array order follows the dictionary's
            // enumeration of its values.
            if (m_abilities == null)
            {
                Dictionary<int, AbilityInstance>.ValueCollection collection = m_abilityDictionary.Values;
                m_abilities = new AbilityInstance[collection.Count];
                collection.CopyTo(m_abilities, 0);
            }
            return m_abilities;
        }
    }

    #region MonoBehavior

    /// <summary>
    /// Lock for ForceToIdle; when false no idle animation is forced. OnAddToWorld and both OnEnable
    /// overloads reset it to true.
    /// </summary>
    public bool AllowForceToIdle{ get; set; }

    public override void OnAddToWorld()
    {
        base.OnAddToWorld();
        AllowForceToIdle = true;
        // The null checks make the shared state lists get filled once rather than once per
        // instance.
        if (MoveStates == null)
        {
            MoveStates = new List<string>();
            MoveStates.Add(Constants.ANIMATION_MOVE_STATE);
            MoveStates.Add(Constants.ANIMATION_WEAPON_MOVE_STATE);
            MoveStates.Add(Constants.ANIMATION_ABILITY_MOVE_STATE);
            MoveStates.Add(Constants.ANIMATION_ABILITY_01_MOVE_STATE);
            MoveStates.Add(Constants.ANIMATION_ABILITY_02_MOVE_STATE);
        }
        if (IdleStates == null)
        {
            IdleStates = new List<string>();
            IdleStates.Add(Constants.ANIMATION_IDLE_STATE);
            IdleStates.Add(Constants.ANIMATION_WEAPON_IDLE_STATE);
            IdleStates.Add(Constants.ANIMATION_ABILITY_IDLE_STATE);
            IdleStates.Add(Constants.ANIMATION_ABILITY_01_IDLE_STATE);
            IdleStates.Add(Constants.ANIMATION_ABILITY_02_IDLE_STATE);
        }
    }

    public override void PostOnAddToWorld()
    {
        base.PostOnAddToWorld();
        // Each lookup yields null when the component is absent. The handlers that check these
        // fields skip their work in that case.
        m_agentBehavior = gameObject.GetComponent<AgentBehavior>();
        m_dataCacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
        m_moveToBehavior = gameObject.GetComponent<MoveToBehavior>();
        m_charController = gameObject.GetComponent<CharacterController>();
        m_eventManager = gameObject.GetComponent<EventManager>();

        // we catch the event here instead of template.postload
        // because the skin transforms are not known until the skin
        // has OnAddToWorld run
        RegisterForEvents();
        // When a skin child exists, ability setup waits for EVENT_ON_TRANSFORMS_LOADED, which
        // calls OnTransformsLoaded. Without a skin it runs right away.
        SkinBehavior skinBehavior = gameObject.GetComponentInChildren<SkinBehavior>();
        if (skinBehavior != null)
        {
            m_eventManager.RegisterForEvent(Events.EVENT_ON_TRANSFORMS_LOADED, OnTransformsLoaded);
        }
        else
        {
            InitializeAbilities();
        }
        // Cached once here and used by the monster-only lockout in InvokeAbility, ForceEnd,
        // AbilityComplete and OnObjectDeath.
        m_bIsMonster = gameObject.CompareTag(Constants.TAG_MONSTER);
    }

    public override void OnRemoveFromWorld()
    {
        base.OnRemoveFromWorld();
        // clean up the abilities
        for (int i = 0; i < Abilities.Length; ++i )
        {
            // Read through the cached array; it is discarded only after the loop.
            AbilityInstance instance = Abilities[i];
            if (instance != null)
            {
                instance.FinalCleanUp();
            }
        }
        // Both dictionaries and the cache are emptied after FinalCleanUp, so later lookups find
        // nothing.
        m_abilityDictionary.Clear();
        m_abilities = null;
		m_childAbilityDictionary.Clear();

        // Ends any armed two-step ability, with no cancel feedback, before the event handlers are
        // removed.
        ClearActiveAbility(false);
        UnregisterEvents();
    }

    void Update()
    {
        // Queued commands wait while any ability is invoked. Each frame handles at most the one
        // command UpdateCommandQueue fetches.
        if (m_commandQueue.HasCommands() && !IsInAbility())
        {
            UpdateCommandQueue();
        }

        // Every ability ticks each frame, whether or not one is invoked or queued.
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance instance = Abilities[i];
            if (instance != null)
            {
                instance.Tick();
            }
        }
    }
    #endregion

    #region Ability
    //---------------

    public void RefreshAbilities()
    {
        // Clears the owned abilities, cache, core list and the basic, alternate and ground slots
        // before rebuilding from the template; the child dictionary and passive list are left as
        // they are.
        m_abilityDictionary.Clear();
        m_abilities = null;
        m_coreAbilities.Clear();
        m_basicAttackAbility = m_alternateBasicAttackAbility = m_groundAttackAbility = null;

        InitializeAbilities();
    }

    protected void InitializeAbilities()
    {
        // A template of another type produces no abilities, but EVENT_ON_ABILITIES_INIT is still
        // sent below.
        AbilityBehaviorTemplate abilityTemplate = m_pTemplate as AbilityBehaviorTemplate;

        if (abilityTemplate != null)
        {
            // Participant carrying this actor's object data. Unlock requirements in
            // CreateAbilityInstance are tested against it.
            EventParticipant participant = new EventParticipant();
            ObjectData actorData = new ObjectData();
            actorData.SetGameObject(this.gameObject);
            CoreObject coreObject = this.gameObject.GetComponent<CoreObject>();
            actorData.SetCoreObject(coreObject);
            participant.AddData(actorData);

            List<AbilityDataTemplate> abilityDataList = abilityTemplate.GetAbilityDataList();
            if (abilityDataList.Count > 0)
            {
                // Level 1 is used unless a monster leveling behavior supplies the level that
                // GetAbilityForLevel selects by.
                int level = 1;
                if (DataCacheBehavior != null && DataCacheBehavior.MonsterLevelingBehavior != null)
                {
                    level = DataCacheBehavior.MonsterLevelingBehavior.Level;
                }

                foreach (AbilityDataTemplate abilityDataTemplate in abilityDataList)
                {
                    // Entries with no template or no ability templates are skipped silently.
                    if (abilityDataTemplate == null || abilityDataTemplate.m_AbilityTemplates == null) continue;

                    AbilityInstanceData an_instance = abilityDataTemplate.GetAbilityForLevel(level);
                    if (an_instance != null)
                    {
                        AbilityTemplate ability = an_instance.m_ability;
                        // Ability ids must be unique: the first entry with an id wins, and later
                        // duplicates are logged with the owner's name and not created.
                        if (m_abilityDictionary.ContainsKey(ability.AbilityId))
                        {
                            AbilityInstance ai = m_abilityDictionary[ability.AbilityId];
                            string owner = string.Empty;
                            if (ai != null)
                                owner = ai.Template.name;
                            Platform.Logging.Logger.LogError(SUBSYSTEM, "Ability " + ability.m_sAbilityName + " with ID " + ability.AbilityId + " already exists in the ability dictionary.  It belongs to " + owner);
                        }
                        else
                        {
                            // A null result means the unlock requirement failed or the template
                            // type has no matching instance class, and the slot is skipped.
                            AbilityInstance arg = CreateAbilityInstance(an_instance, participant);
                            if (arg != null)
                            {
                                // set the ability category
                                switch (abilityDataTemplate.m_abilitySlot)
                                {
                                // Element abilities become Static, a category that
                                // GetAbilityListForTarget lists for any target.
                                case AbilityDataTemplate.AbilitySlot.Element:
                                    arg.AbilityCategory = AbilityInfo.Category.Static;
                                    break;

                                // save off the basic attack ability
                                case AbilityDataTemplate.AbilitySlot.Basic:
                                    arg.AbilityCategory = AbilityInfo.Category.None;
                                    m_basicAttackAbility = arg;
                                    break;

                                case AbilityDataTemplate.AbilitySlot.Basic_Ground:
                                    arg.AbilityCategory = AbilityInfo.Category.None;
                                    m_groundAttackAbility = arg;
                                    break;

                                case AbilityDataTemplate.AbilitySlot.Basic_Aerial:
                                    arg.AbilityCategory = AbilityInfo.Category.None;
                                    m_aerialAttackAbility = arg;
                                    break;

                                case AbilityDataTemplate.AbilitySlot.Basic_Alternate:
                                    arg.AbilityCategory = AbilityInfo.Category.None;
                                    m_alternateBasicAttackAbility = arg;
                                    break;

                                default:
                                    arg.AbilityCategory = AbilityInfo.Category.None;
                                    break;
                                }
                                // Routes completion back to AbilityComplete so the invoked,
                                // passive and active state is cleared.
                                arg.CompleteDelegate = new AbilityInstance.ActionCompleteDelegate(AbilityComplete);
                                m_abilityDictionary.Add(ability.AbilityId, arg);
                                // Invalidates the Abilities cache now that the dictionary holds a
                                // new entry.
                                m_abilities = null;
                                // Only non-basic slots join the core list, so the basic,
                                // alternate, ground and aerial attacks never appear in the GUI
                                // list.
                                if (abilityDataTemplate.m_abilitySlot != AbilityDataTemplate.AbilitySlot.Basic &&
                                    abilityDataTemplate.m_abilitySlot != AbilityDataTemplate.AbilitySlot.Basic_Alternate &&
                                    abilityDataTemplate.m_abilitySlot != AbilityDataTemplate.AbilitySlot.Basic_Ground &&
                                    abilityDataTemplate.m_abilitySlot != AbilityDataTemplate.AbilitySlot.Basic_Aerial)
                                    m_coreAbilities.Add(arg);
                                // Initialize runs only after the instance is registered and its
                                // completion delegate is set.
                                arg.Initialize();
                            }
                        }
                    }
                }
            }

            // With a null target, every ability that requires a target gets TargetingDisabled
            // until a target-set event arrives.
            UpdateReqTargetAbilities(null, false);
        }

        if (m_eventManager != null)
        {
            // Sent whether or not any abilities were created, so listeners can rely on it after
            // each initialization.
            m_eventManager.NotifyEvent(Events.EVENT_ON_ABILITIES_INIT, null);
        }
    }

    /// <summary>
    /// Returns null for missing data, a missing template or a failed unlock test. The type tests
    /// are exact GetType comparisons, so a template of any type not listed here also yields null.
    /// </summary>
    protected AbilityInstance CreateAbilityInstance(AbilityInstanceData a_abilityData, EventParticipant a_participant)
    {
        if(a_abilityData == null)
        {
            return null;
        }

        AbilityTemplate abilityTemplate = a_abilityData.m_ability;
        if (abilityTemplate == null)
        {
            return null;
        }

        if (!abilityTemplate.m_abilityUnlockRequirements.TestRequirement(a_participant))
        {
            return null;
        }

        AbilityInstance instance = null;
        // Each template class maps to its own instance class; all receive the owning object, this
        // behavior and the extended logic from the data.
        if (abilityTemplate.GetType() == typeof(AbilityTemplate))
        {
            instance = new AbilityInstance(abilityTemplate, this.gameObject, this, a_abilityData.m_extendedAbilityLogic);
        }
        else if (abilityTemplate.GetType() == typeof(DamageChargedAbilityTemplate))
        {
            instance = new DamageChargedAbilityInstance(abilityTemplate, this.gameObject, this, a_abilityData.m_extendedAbilityLogic); 
        }
        else if (abilityTemplate.GetType() == typeof(DelayedAbilityTemplate))
        {
            instance = new DelayedAbilityInstance(abilityTemplate, this.gameObject, this, a_abilityData.m_extendedAbilityLogic);
        }
        else if (abilityTemplate.GetType() == typeof(MultiStateAbilityTemplate))
        {
            instance = new MultiStateAbilityInstance(abilityTemplate, this.gameObject, this, a_abilityData.m_extendedAbilityLogic);
        }

        return instance;
    }

	/// <summary>
	/// Same mapping as the overload above, but it reads the AbilityTemplate component from the
	/// info's ability object; null when that object has no such component.
	/// </summary>
	protected AbilityInstance CreateAbilityInstance(AbilityInfo a_abilityInfo, EventParticipant a_participant)
    {
        GameObject aoAbilityObject = a_abilityInfo.m_abilityObject;
        AbilityTemplate pAbility = aoAbilityObject.GetComponent<AbilityTemplate>();

        if (!pAbility)
        {
            return null;
        }

        if (!pAbility.m_abilityUnlockRequirements.TestRequirement(a_participant))
        {
            return null;
        }

        AbilityInstance pInstance = null;
        if (pAbility.GetType() == typeof(AbilityTemplate))
        {
            pInstance = new AbilityInstance(pAbility, this.gameObject, this, a_abilityInfo.m_extendedAbilityLogic);
        }
        else if (pAbility.GetType() == typeof(DamageChargedAbilityTemplate))
        {
            pInstance = new DamageChargedAbilityInstance(pAbility, this.gameObject, this, a_abilityInfo.m_extendedAbilityLogic);
        }
        else if (pAbility.GetType() == typeof(DelayedAbilityTemplate))
        {
            pInstance = new DelayedAbilityInstance(pAbility, this.gameObject, this, a_abilityInfo.m_extendedAbilityLogic);
        }
        else if (pAbility.GetType() == typeof(MultiStateAbilityTemplate))
        {
            pInstance = new MultiStateAbilityInstance(pAbility, this.gameObject, this, a_abilityInfo.m_extendedAbilityLogic);
        }

        return pInstance;
    }

    /// <summary>
    /// Always builds a plain AbilityInstance and skips the unlock test. It registers the instance
    /// in the dictionary but assigns no slot and no core entry.
    /// </summary>
    private AbilityInstance CreateBasicAbilityInstance(AbilityInfo a_ability)
    {
        AbilityInstance pInstance = null;
        if (a_ability != null && a_ability.m_abilityObject != null)
        {
            AbilityTemplate pAbility = a_ability.m_abilityObject.GetComponent<AbilityTemplate>();
            // An id already present is logged as a warning and the existing instance is returned
            // instead of a new one.
            if (m_abilityDictionary.ContainsKey(pAbility.AbilityId))
            {
                Platform.Logging.Logger.LogWarning(
                    SUBSYSTEM,
                    "Trying to create an ability that is already in the ability list:  " +
                    pAbility.AbilityId +
                    "--" +
                    pAbility.m_sAbilityName
                    );
                return m_abilityDictionary[pAbility.AbilityId];
            }

            pInstance = new AbilityInstance(pAbility, this.gameObject, this, a_ability.m_extendedAbilityLogic);
            m_abilityDictionary.Add(pAbility.AbilityId, pInstance);
            // Invalidates the Abilities cache after the new entry.
            m_abilities = null;
            pInstance.CompleteDelegate = new AbilityInstance.ActionCompleteDelegate(this.AbilityComplete);
            pInstance.Initialize();
        }

        return pInstance;
    }

    /// <summary>
    /// Only the basic and alternate slots are checked, and each is canceled only while invoked. The
    /// idle state is then played without crossfade.
    /// </summary>
    public void CancelBasicAttack()
    {
        if (m_basicAttackAbility != null && m_basicAttackAbility.Invoked)
        {
            m_basicAttackAbility.Cancel(true);
        }
        if (m_alternateBasicAttackAbility != null && m_alternateBasicAttackAbility.Invoked)
        {
            m_alternateBasicAttackAbility.Cancel(true);
        }
        ForceToIdle(true);
    }

    /// <summary>
    /// No-op when nothing is invoked. For a knockback, an ability that disallows either external
    /// cancel or cancel keeps running.
    /// </summary>
    public void ForceEnd(bool a_bWasKnockback = false)
    {
        if (m_invokedAbility == null || (a_bWasKnockback && (!m_invokedAbility.AllowExternalCancel || !m_invokedAbility.AllowCancel)))
        {
            return;
        }
        m_invokedAbility.Cancel(true);
        // Undoes the monster lockout that InvokeAbility applies for non-basic abilities.
        if (!IsBasicAttack(m_invokedAbility) && m_bIsMonster)
        {
            EnableAllAbilities();
        }
        m_invokedAbility = null;
        // Returns to idle with crossfade when m_crossfade allows it.
        ForceToIdle(false);
    }

    /// <summary>
    /// Owned abilities take precedence; child abilities are found only when the id is absent from
    /// the main dictionary. Returns null when neither holds the id.
    /// </summary>
    public AbilityInstance GetAbilityById(int a_abilityId)
    {
        AbilityInstance instance;
        if (!m_abilityDictionary.TryGetValue(a_abilityId, out instance))
        {
            m_childAbilityDictionary.TryGetValue(a_abilityId, out instance);
        }
        return instance;
    }

    /// <summary>
    /// Linear search returning the first match in cache order, or null.
    /// </summary>
    public AbilityInstance GetAbilityByDebugName(string a_sAbilityDebugName)
    {
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance instance = Abilities[i];
            if (instance != null)
            {
                if(instance.Template.m_sAbilityDebugName == a_sAbilityDebugName)
                    return instance;
            }
        }

        return null;
    }

    /// <summary>
    /// The as-cast matches subclasses too, so AbilitiesByType&lt;AbilityInstance&gt; returns every
    /// non-null ability.
    /// </summary>
    public List<T> AbilitiesByType<T>() where T : AbilityInstance
    {
        List<T> lAbilities = new List<T>();
        for (int i = 0; i < Abilities.Length; i++)
        {
            T t = Abilities[i] as T;
            if (t != null)
                lAbilities.Add(t);
        }
        return lAbilities;
    }

    /// <summary>
    /// UnregisterEvents must remove exactly this set of handlers, so the two lists have to change
    /// together.
    /// </summary>
    protected void RegisterForEvents()
    {
        if (m_eventManager)
        {
            // death
            m_eventManager.RegisterForEvent(Events.EVENT_DEATH, OnObjectDeath);

            // revive
            m_eventManager.RegisterForEvent(Events.EVENT_ON_REVIVE, OnObjectRevive);

            // targeting events
            m_eventManager.RegisterForEvent(Events.EVENT_ON_TARGET_SET, OnSelectTarget);

            // monster swap event
            m_eventManager.RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, OnCancelEvent);

            // Touch-down feeds a point to the armed two-step ability through OnTouchDown.
            m_eventManager.RegisterForEvent(Events.EVENT_HANDLE_TOUCH_DOWN, OnTouchDown);

            // knockback
            m_eventManager.RegisterForEvent(Events.EVENT_ON_KNOCKBACK, OnKnockback);
            m_eventManager.RegisterForEvent(Events.EVENT_ON_KNOCKBACK_COMPLETE, OnKnockbackComplete);
        }
    }

    /// <summary>
    /// Mirror of RegisterForEvents; handlers registered elsewhere, for drag and touch-up, are
    /// removed by their own owners.
    /// </summary>
    protected void UnregisterEvents()
    {
        if (m_eventManager)
        {
            // death
            m_eventManager.UnregisterEvent(Events.EVENT_DEATH, OnObjectDeath);

            // revive
            m_eventManager.UnregisterEvent(Events.EVENT_ON_REVIVE, OnObjectRevive);

            // targeting events
            m_eventManager.UnregisterEvent(Events.EVENT_ON_TARGET_SET, OnSelectTarget);

            // monster swap event
            m_eventManager.UnregisterEvent(Events.EVENT_ON_MONSTER_SWAP, OnCancelEvent);

            m_eventManager.UnregisterEvent(Events.EVENT_HANDLE_TOUCH_DOWN, OnTouchDown);

            // knockback
            m_eventManager.UnregisterEvent(Events.EVENT_ON_KNOCKBACK, OnKnockback);
            m_eventManager.UnregisterEvent(Events.EVENT_ON_KNOCKBACK_COMPLETE, OnKnockbackComplete);
        }
    }

    /// <summary>
    /// Empties the queue without clearing the abilities' UI queued flags, unlike ClearCommandQueue.
    /// OnDestroy reuses this path.
    /// </summary>
    public void OnDisable()
    {
        StopAbilityLogics();
        m_commandQueue.ClearQueue();
        m_bEnabled = false;
        ClearActiveAbility(false);
        ClearPassiveAbilities(false, false);
    }

    public void OnEnable()
    {
        // Unity calls the parameterless overload; C# overload resolution picks it over the
        // default-argument version for a bare OnEnable() call.
        StartAbilityLogics(true);
        m_bEnabled = true;

        // reset state lock
        AllowForceToIdle = true;
    }

    public void OnEnable(bool a_bFreshInstance = true)
    {
        // Lets callers choose whether ability logic restarts as a fresh instance.
        StartAbilityLogics(a_bFreshInstance);
        m_bEnabled = true;

        // reset state lock
        AllowForceToIdle = true;
    }

    public void OnDestroy()
    {
        OnDisable();
    }

	/// <summary>
	/// Deferred setup path chosen in PostOnAddToWorld when a skin is present.
	/// </summary>
	public void OnTransformsLoaded(EventParticipant a_participant, Events a_event)
	{
		InitializeAbilities();
	}

    #endregion

    #region Command Queue
    //---------------------

    protected void ClearCommandQueue()
    {
        // Drains the whole queue and clears the UI queued flag of each ability command, so buttons
        // stop showing a pending state.
        while (m_commandQueue.HasCommands())
        {
            CommandQueue.QueuedCommand pCommand = m_commandQueue.GetCommand();

            switch (pCommand.CommandType)
            {
                case CommandQueue.QueuedCommandType.Ability:
                    {
                        CommandQueue.QueuedAbilityCommand pAbilityCommand = pCommand as CommandQueue.QueuedAbilityCommand;
                        AbilityInstance instance = GetAbilityById(pAbilityCommand.AbilityId);
                        instance.SetAbilityUIQueued(false);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Before adding the new id, a pending command is taken off and its ability's UI queued flag
    /// cleared. A new request therefore displaces the command GetCommand returns.
    /// </summary>
    public void QueueAbilityCommand(int a_abilityId)
    {
        if (m_commandQueue == null)
        {
            return;
        }

        if (m_commandQueue.HasCommands())
        {
            CommandQueue.QueuedCommand lastQueuedCommand = m_commandQueue.GetCommand();

            // A null pending command stops the new id from being queued at all.
            if (lastQueuedCommand == null)
            {
                return;
            }

            switch (lastQueuedCommand.CommandType)
            {
                case CommandQueue.QueuedCommandType.Ability:
                    {
                        CommandQueue.QueuedAbilityCommand lastQueuedAbilityCommand = lastQueuedCommand as CommandQueue.QueuedAbilityCommand;
                        AbilityInstance lastQueuedAbility = GetAbilityById(lastQueuedAbilityCommand.AbilityId);
                        lastQueuedAbility.SetAbilityUIQueued(false);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        m_commandQueue.QueueAbilityCommand(a_abilityId);
    }

    public bool IsAbilityQueued(int a_abilityId)
    {
        if (m_commandQueue == null)
        {
            return false;
        }
        return m_commandQueue.IsAbilityQueued(a_abilityId);
    }

    public void RemoveFromQueue(int a_abilityId)
    {
        if (m_commandQueue == null)
        {
            return;
        }
        m_commandQueue.RemoveAbilityFromQueue(a_abilityId);
    }

    /// <summary>
    /// Runs only from Update while nothing is invoked. It also needs the animator to be in a move
    /// or idle state, or to define none of those states.
    /// </summary>
    protected void UpdateCommandQueue()
    {
        if (IsInAnimMoveState() || IsInAnimIdleState())
        {
            CommandQueue.QueuedCommand pCommand = m_commandQueue.GetCommand();
            if (pCommand == null)
            {
                return;
            }
            if (pCommand.CommandType == CommandQueue.QueuedCommandType.Ability)
            {
                CommandQueue.QueuedAbilityCommand pAbilityCommand = pCommand as CommandQueue.QueuedAbilityCommand;
                AbilityInstance pAbility = GetAbilityById(pAbilityCommand.AbilityId);

                // when using the 2-step ability, is the target point still valid?
                if ((pAbility == m_activeAbility) && m_vActiveTargetLoc != Vector3.zero && PointInCastingRange(m_vActiveTargetLoc, pAbility))
                {
                    // Second step of a two-step ability whose stored ground point is still within
                    // range.
                    InvokeAbility(pAbilityCommand.AbilityId);
                }
                else
                {
                    // is it a target ability that requires us to chase the target first and what is
                    // the current target?  We don't want to chase a ground target.
                    if (pAbility.RequiresTarget && pAbility.Ranged && TargetInCastingRange(m_dataCacheBehavior.AcquireTargetBehavior.TargetObject, pAbility))
                    {
                        InvokeAbility(pAbilityCommand.AbilityId);
                    }
                    else if (pAbility.RequiresTarget && !IsInAnimMoveState() && !IsInAnimIdleState())
                    {
                        // keep the command in the queue, but wait for the target to be acquired or
                        // for the character to return to a stand still if we're melee-based ability
                        m_commandQueue.QueueAbilityCommand(pAbilityCommand.AbilityId);
                    }
                    else
                    {
                        // Covers non-target abilities and target abilities not handled above;
                        // InvokeAbility repeats its own range and state checks and may queue the
                        // id again.
                        InvokeAbility(pAbilityCommand.AbilityId);
                    }
                }
            }
        }
    }

    #endregion

    #region Toggle Active

    /// <summary>
    /// First step of a two-step ability. Only when Activate succeeds does it arm the ability, block
    /// movement if asked, and listen for drag input; ClearActiveAbility undoes each of these.
    /// </summary>
    protected bool ActivateAbility(AbilityInstance a_activeAbility)
    {
        if (a_activeAbility.Activate())
        {
            SetActiveAbility(a_activeAbility);
            if (m_activeAbility.BlockMovementWhileActive)
            {
                ToggleBlockMovement(true);
            }
            if (a_activeAbility.DragToSelectTarget)
            {
                m_eventManager.RegisterForEvent(Events.EVENT_HANDLE_DRAG, OnDrag);
                m_eventManager.RegisterForEvent(Events.EVENT_HANDLE_DRAG_END, OnDragEnd);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Writes the movement-block flag on the AgentBehavior reached through the data cache; no-op
    /// when either is missing.
    /// </summary>
    public void ToggleBlockMovement(bool a_toggle)
    {
        if (m_dataCacheBehavior && m_dataCacheBehavior.AgentBehavior)
        {
            m_dataCacheBehavior.AgentBehavior.m_bBlockMovement = a_toggle;
        }
    }

    /// <summary>
    /// False when a command is queued, no basic attack is selected, it cannot be invoked, another
    /// ability is invoked, or it is recharging.
    /// </summary>
    public bool CanFireBasicAttack()
    {
        // if the queue has a command in it, don't fire
        if (m_commandQueue.HasCommands())
        {
            return false;
        }

        AbilityInstance basicAttack = this.GetBasicAttack();
        if (basicAttack == null || !basicAttack.CanInvoke() || m_invokedAbility != null)
        {
            return false;
        }

        // recharging
        if (basicAttack.IsOnCooldown())
        {
            return false;
        }

        return true;
    }

    public void ClearPassiveAbilities(bool a_bPlayCancel, bool a_bWasKnockback = false)
    {
        if (m_passiveAbilities.Count > 0)
        {
            // Iterates a copy because abilities are removed from m_passiveAbilities inside the
            // loop.
            List<AbilityInstance> pPassiveAbilities = new List<AbilityInstance>(m_passiveAbilities);

            foreach (AbilityInstance pAbility in pPassiveAbilities)
            {
                // During a knockback, passives that disallow external cancel or cancel stay
                // running and stay in the list.
                if (a_bWasKnockback && (!pAbility.AllowExternalCancel || !pAbility.AllowCancel))
                {
                    continue;
                }
                pAbility.CancelPassive();
                m_passiveAbilities.Remove(pAbility);
            }
        }
    }

    /// <summary>
    /// Drops the armed ability from the queue, restores movement, deactivates it, and removes the
    /// drag handlers that ActivateAbility added.
    /// </summary>
    public void ClearActiveAbility(bool a_bPlayCancel)
    {
        if (m_activeAbility != null)
        {
            if (IsAbilityQueued(m_activeAbility.AbilityId))
            {
                RemoveFromQueue(m_activeAbility.AbilityId);
                if (m_activeAbility.Queued)
                {
                    m_activeAbility.Queued = false;
                }
            }

            if (m_activeAbility.BlockMovementWhileActive)
            {
                ToggleBlockMovement(false);
            }

            m_activeAbility.Deactivate(a_bPlayCancel);
            if (m_activeAbility.DragToSelectTarget)
            {
                m_eventManager.UnregisterEvent(Events.EVENT_HANDLE_DRAG, OnDrag);
                m_eventManager.UnregisterEvent(Events.EVENT_HANDLE_DRAG_END, OnDragEnd);
            }
            m_activeAbility = null;
        }
    }

    /// <summary>
    /// Unknown ids are ignored; the ability stays registered and only its Enabled flag changes.
    /// </summary>
    public void DisableAbility(int a_iAbilityId)
    {
        AbilityInstance pInstance = GetAbilityById(a_iAbilityId);
        if (pInstance != null)
        {
            pInstance.Enabled = false;
        }
    }

    /// <summary>
    /// Used for the monster lockout while a non-basic ability runs; EnableAllAbilities reverses it.
    /// </summary>
    public void DisableAllAbilities()
    {
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance pInstance = Abilities[i];
            if (pInstance != null)
            {
                pInstance.Enabled = false;
            }
        }
    }

    /// <summary>
    /// No-op when the data cache or its input handler is missing.
    /// </summary>
    public void ToggleTargeting(bool a_bToggleState)
    {
        if (this.DataCacheBehavior && this.DataCacheBehavior.InputHandler)
        {
            if (a_bToggleState)
            {
                this.DataCacheBehavior.InputHandler.EnableTargeting();
            }
            else
            {
                this.DataCacheBehavior.InputHandler.DisableTargeting();
            }
        }
    }

    public void EnableAbility(int a_iAbilityId)
    {
        AbilityInstance pInstance = GetAbilityById(a_iAbilityId);
        if (pInstance != null)
        {
            pInstance.Enabled = true;
        }
    }

    public void EnableAllAbilities()
    {
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance pInstance = Abilities[i];
            if (pInstance != null)
            {
                pInstance.Enabled = true;
            }
        }
    }

    /// <summary>
    /// Does nothing while AllowForceToIdle is false. An animator bool named "Fat" switches the
    /// target to the second ability idle state.
    /// </summary>
    protected void ForceToIdle(bool a_bIgnoreCrossfade = false)
    {
        if (!AllowForceToIdle)
        {
            return;
        }
        string targetState = Constants.ANIMATION_IDLE_NAME;
        if (m_dataCacheBehavior.AnimationBehavior.GetBoolValue("Fat"))
        {
            targetState = Constants.ANIMATION_ABILITY_02_IDLE_STATE;
        }
        if (m_crossfade && !a_bIgnoreCrossfade)
        {
            m_dataCacheBehavior.AnimationBehavior.CrossFade(targetState, Constants.ANIMATION_BLEND_TIME);
        }
        else
        {
            m_dataCacheBehavior.AnimationBehavior.Play(targetState);
        }
    }

    /// <summary>
    /// Compares against all four slot fields; a null argument also counts as basic whenever any
    /// slot is empty.
    /// </summary>
    public bool IsBasicAttack(AbilityInstance a_instance)
    {
        return (a_instance == m_basicAttackAbility ||
                a_instance == m_groundAttackAbility ||
                a_instance == m_aerialAttackAbility ||
                a_instance == m_alternateBasicAttackAbility);
    }

    public bool IsInAbility()
    {
        if (m_invokedAbility == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true when there is no animation behavior or none of the listed states is defined.
    /// Otherwise it is true only if a defined state is current. For example, with only the idle
    /// state defined and the animator elsewhere, the result is false.
    /// </summary>
    public bool IsInAnimState(List<string> a_animStates)
    {
        bool definedFound = false;
        bool inStateFound = false;
        AnimationBehavior animationBehavior = m_dataCacheBehavior.AnimationBehavior;

        if (animationBehavior == null)
        {
            return true;
        }

        foreach (string animState in a_animStates)
        {
            if (animationBehavior.IsStateDefined(animState))
            {
                definedFound = true;
            }
            else
            {
                continue;
            }

            if (animationBehavior.IsInState(animState))
            {
                inStateFound = true;
                break;
            }
        }
        return (!definedFound) || (definedFound && inStateFound);
    }

    protected bool IsInAnimMoveState()
    {
        return IsInAnimState(MoveStates);
    }

    protected bool IsInAnimIdleState()
    {
        return IsInAnimState(IdleStates);
    }

    /// <summary>
    /// Runs OnPostLoad on the action of the object's ability template; no-op without an object or
    /// template.
    /// </summary>
    protected void InitAbilityAction(GameObject a_abilityObject)
    {
        if (a_abilityObject == null)
        {
            return;
        }

        AbilityTemplate abilityTemplate = a_abilityObject.GetComponent<AbilityTemplate>();

        if (!abilityTemplate)
        {
            return;
        }

        abilityTemplate.AbilityAction.OnPostLoad();
    }

    /// <summary>
    /// Only owned abilities can be queued. An ability on cooldown gets no command, but its UI
    /// queued flag is still set.
    /// </summary>
    protected void QueueAbility(int a_abilityID)
    {
        AbilityInstance queuedAbility = null;
        if (m_abilityDictionary.TryGetValue(a_abilityID, out queuedAbility))
        {
            if (!queuedAbility.IsOnCooldown())
            {
                QueueAbilityCommand(a_abilityID);
            }
            queuedAbility.SetAbilityUIQueued(true);
        }
    }

    /// <summary>
    /// Lets an ability remove itself from the passive list; calls with null or unlisted instances
    /// do nothing.
    /// </summary>
    public void PassiveAbilityCancelled(AbilityInstance a_instance)
    {
        if (a_instance != null)
        {
            if (m_passiveAbilities.Contains(a_instance))
            {
                m_passiveAbilities.Remove(a_instance);
            }
        }
    }

    /// <summary>
    /// False when there is no ability or acquire-target behavior; otherwise the stored target
    /// location is tested against the ability's Range.
    /// </summary>
    protected bool PointInCastingRange(Vector3 a_vPoint, AbilityInstance a_instance)
    {
        if (a_instance == null || m_dataCacheBehavior.AcquireTargetBehavior == null)
        {
            return false;
        }

        return m_dataCacheBehavior.AcquireTargetBehavior.PointInRange(m_vActiveTargetLoc, a_instance.Range);
    }

    public void FireBasicAttack()
    {
        // A creature with no basic attack skips this check; GetBasicAttack below handles that
        // case.
        if (this.BasicAttack != null && !this.BasicAttack.Enabled)
        {
            return;
        }

        AbilityInstance basicAttack = GetBasicAttack();
        if (basicAttack == null)
        {
            return;
        }

        // Monsters scale attack animation speed by agility. TotalAgility is truncated to an int
        // key, so 12.7 looks up entry 12, and a missing entry or an agility-ignoring template sets
        // the scale to 1.
        if (gameObject.CompareTag(Constants.TAG_MONSTER))
        {
            AgilityDataTableEntry agilityEntry = MonsterClient.Instance.AgilityDataTable.GetAgilityDataTableEntry((int)gameObject.GetComponent<ActorData>().TotalAgility);
            if (null != agilityEntry && !basicAttack.Template.IgnoreAgility)
            {
                gameObject.GetComponentInChildren<Animator>().SetFloat("AgilityScale", agilityEntry.m_attackAnimationScale);
            }
            else
            {
                gameObject.GetComponentInChildren<Animator>().SetFloat("AgilityScale", 1);
            }
        }

        // Goes through the full InvokeAbility gate, so the attack can still be refused or queued.
        InvokeAbility(basicAttack.Template.AbilityId);
    }

    /// <summary>
    /// Returns null only when both the basic and ground attacks are missing. Non-monsters always
    /// get BasicAttack, which can itself be null if only a ground attack exists.
    /// </summary>
    public AbilityInstance GetBasicAttack()
    {
        if ((this.BasicAttack == null) && (this.GroundAttack == null)) {
            return null;
        }

		AbilityInstance selectAttack = null;

        // for monsters we have to eval the target and determine which
        // attack to use
        if (this.gameObject.CompareTag(Constants.TAG_MONSTER))
        {
            if(m_groundAttackAbility == null && m_basicAttackAbility != null)
            {
                // if this monster does not have a ground attack, then force
                // the basic attack.  Mainly because there are heroes using
                // this behavior and their empty slots can't be ignored
                selectAttack = this.BasicAttack;
            }
            else if(m_groundAttackAbility != null && m_basicAttackAbility == null)
            {
                // if we have the ground attack, but not the basic attack we should assume
                // that we would only ever use this one
                selectAttack = this.GroundAttack;
            }
            else if ((this.DataCacheBehavior == null) || (this.DataCacheBehavior.AcquireTargetBehavior == null))
            {
                // if we don't have an acquire target behavior then no way to find the target,
                // so fire the basic attack
                selectAttack = m_basicAttackAbility;
            }
            else if (m_dataCacheBehavior.AcquireTargetBehavior.TargetCache != null && m_dataCacheBehavior.AcquireTargetBehavior.TargetCache.ActorData)
            {
                // Soldier or armored targets get the ground attack, flying targets the aerial
                // attack (null if the monster has none), and all others the basic attack.
                if (m_dataCacheBehavior.AcquireTargetBehavior.TargetCache.ActorData.IsSoldier || m_dataCacheBehavior.AcquireTargetBehavior.TargetCache.ActorData.IsArmored)
                {
                    selectAttack = this.GroundAttack;
                }
                else if (m_dataCacheBehavior.AcquireTargetBehavior.TargetCache.ActorData.IsFlying)
                {
                    selectAttack = this.AerialAttack;
                }
                else
                {
                    selectAttack = this.BasicAttack;
                }
            }
            else
            {
                // default attack
                selectAttack = this.BasicAttack;
            }
        }
        else
        {
            selectAttack = BasicAttack;
        }

        return selectAttack;
    }

    protected void SetActiveAbility(AbilityInstance a_activeAbility)
    {
        m_activeAbility = a_activeAbility;
    }

    /// <summary>
    /// Re-enables each ability before restarting its logic; used by both OnEnable overloads and on
    /// revive.
    /// </summary>
    protected void StartAbilityLogics(bool a_bFreshInstance = true)
    {
        for(int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance pAbility = Abilities[i];
            if(pAbility == null)
            {
                continue;
            }

            pAbility.Enabled = true;
            pAbility.StartLogic(a_bFreshInstance);
        }
    }

    protected void StopAbilityLogics()
    {
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance pAbility = Abilities[i];
            if (pAbility != null)
            {
                pAbility.StopLogic();
            }
        }
    }

    /// <summary>
    /// False without a target, ability or acquire-target behavior; otherwise the target's position
    /// is tested against the ability's Range.
    /// </summary>
    protected bool TargetInCastingRange(GameObject a_target, AbilityInstance a_instance)
    {
        if (a_target == null || a_instance == null || m_dataCacheBehavior.AcquireTargetBehavior == null)
        {
            return false;
        }

        return m_dataCacheBehavior.AcquireTargetBehavior.TargetInRange(a_target, a_target.transform.position, a_instance.Range);
    }

    /// <summary>
    /// Applies a cooldown override to all abilities except the basic attacks.
    /// </summary>
    /// <param name="a_fCoolDownValue">the duration of the cooldown override, set to -1 to cancel</param>
    public void OverrideAllCooldowns(float a_fCoolDownValue)
    {
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance pInstance = Abilities[i];

            // The ground, aerial, basic and alternate basic attacks keep their own cooldowns; every
            // other non-null ability gets the override.
            if(pInstance != null && 
                (pInstance != m_basicAttackAbility && pInstance != m_groundAttackAbility && pInstance != m_aerialAttackAbility && pInstance != m_alternateBasicAttackAbility))
            {
                pInstance.CoolDownOverride = a_fCoolDownValue;

                // Only a running cooldown is adjusted. With an override of 3, a remaining 7 drops
                // to 3 while a remaining 2 stays 2.
                if(pInstance.IsOnCooldown())
                {
                    if(a_fCoolDownValue < 0)
                    {
                        pInstance.CoolDown = 1.0f; // will force the ability into a zero cooldown
                    }
                    else if(pInstance.CoolDown > a_fCoolDownValue)
                    {
                        pInstance.CoolDown = a_fCoolDownValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Duplicate ids are logged and the first registration is kept. Null template or instance is
    /// ignored.
    /// </summary>
    public void RegisterChildAbility(AbilityTemplate a_template, AbilityInstance a_instance)
    {
        if (a_template != null && a_instance != null)
        {
            if (m_childAbilityDictionary.ContainsKey(a_template.AbilityId))
            {
                AbilityInstance ai = m_childAbilityDictionary[a_template.AbilityId];
                string owner = string.Empty;
                if (ai != null)
                    owner = ai.Template.name;
                Platform.Logging.Logger.LogError(SUBSYSTEM, "Ability " + a_template.m_sAbilityName + " with ID " + a_template.AbilityId + " already exists in the ability dictionary.  It belongs to " + owner);
            }
            else
            {
                m_childAbilityDictionary.Add(a_template.AbilityId, a_instance);
            }
        }
    }

    /// <summary>
    /// Resets all of the ability cooldowns on the monster.
    /// </summary>
    public void ResetAllCooldowns()
    {
        // Ends the cooldown of every ability, basic attacks included, unlike OverrideAllCooldowns.
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance pInstance = Abilities[i];
            if (pInstance != null)
            {
                pInstance.EndCoolDown(true);
            }
        }
    }

    /// <summary>
    /// Recomputes TargetingDisabled for abilities that require a target. A queued one is dropped,
    /// unqueued and deactivated when its target became invalid or the target changed.
    /// </summary>
    protected void UpdateReqTargetAbilities(GameObject a_targetObject, bool a_isNewTarget)
    {
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance pInstance = Abilities[i];
            if (pInstance != null && pInstance.RequiresTarget)
            {
                if (a_targetObject == null || !pInstance.ValidateTarget(a_targetObject))
                {
                    pInstance.TargetingDisabled = true;
                }
                else
                {
                    pInstance.TargetingDisabled = false;
                }
                if (IsAbilityQueued(pInstance.AbilityId) && (pInstance.TargetingDisabled || a_isNewTarget))
                {
                    RemoveFromQueue(pInstance.AbilityId);
                    pInstance.Queued = false;
                    pInstance.Deactivate(false);
                }
            }
        }
    }
    #endregion

    #region Calledbacks
    //------------------

    public void AbilityComplete(
        AbilityInstance a_abilityInstance,
        GameActionContext a_context)
    {
        // if this is a passive, then remember it
        if (a_abilityInstance.PassiveAbility)
        {
            // A passive is remembered only when it finished without being canceled, and only once.
            if (!a_abilityInstance.WasCanceled && !m_passiveAbilities.Contains(a_abilityInstance))
            {
                m_passiveAbilities.Add(a_abilityInstance);
            }
        }

        // handles all of the non-active abilities such as the basic attack, which always
        // ends up getting here
        m_invokedAbility = null;
        // Basic attacks leave the lockout and the armed ability alone; other abilities lift the
        // monster lockout and disarm any active ability.
        if (!IsBasicAttack(a_abilityInstance))
        {
            if (m_bIsMonster)
            {
                EnableAllAbilities();
            }
            ClearActiveAbility(false);
        }
    }
    #endregion

    #region Invoke
    //-------------

    public void InvokeActiveAbility()
    {
        if (m_activeAbility == null)
        {
            return;
        }

        if (!m_activeAbility.TestRequirements(m_activeAbility.GetTargets(false)))
        {
            m_activeAbility.OverrideTargetData = false;
            m_activeAbility.OverrideTargetObject = null;
            m_activeAbility.OverrideTargetLocation = Vector3.zero;

            m_activeAbility.IssueFailNotification();
            return;
        }
        
        // Releases the movement block that ActivateAbility applied, then sends the id through the
        // full InvokeAbility gate.
        if (m_activeAbility.BlockMovementWhileActive && m_dataCacheBehavior && m_dataCacheBehavior.AgentBehavior)
        {
            m_dataCacheBehavior.AgentBehavior.m_bBlockMovement = false;
        }
        InvokeAbility(m_activeAbility.AbilityId);
    }

    /// <summary>
    /// Sets the override target before the requirement test so the test sees the chosen point or
    /// object. On success the point is stored for range checks and the other overload re-tests
    /// before invoking.
    /// </summary>
    public void InvokeActiveAbility(Vector3 a_vLocation, GameObject a_vTargetObject)
    {
        if (m_activeAbility == null)
        {
            return;
        }

        m_activeAbility.OverrideTargetData = true;
        m_activeAbility.OverrideTargetObject = a_vTargetObject;
        m_activeAbility.OverrideTargetLocation = a_vLocation;

        if (!m_activeAbility.TestRequirements(m_activeAbility.GetTargets(false)))
        {
            m_activeAbility.OverrideTargetData = false;
            m_activeAbility.OverrideTargetObject = null;
            m_activeAbility.OverrideTargetLocation = Vector3.zero;

            m_activeAbility.IssueFailNotification();
            return;
        }
        m_vActiveTargetLoc = a_vLocation;
        m_activeAbility.DrawReticle();
        InvokeActiveAbility();
    }

    /// <summary>
    /// Central gate for every ability request. The checks run in a fixed order, and reordering them
    /// changes which case wins: dead or knocked-back actors, unknown or disabled ids, paused game
    /// phases, passive toggling and UI dequeueing, two-step activation, busy or out-of-range
    /// queueing, and animation state.
    /// </summary>
    public void InvokeAbility(int a_abilityID, bool a_bWasFromUI = false)
    {
        //Test for guard clauses that shouldn't need set, late addition
        if (MonsterClient.Instance == null || MonsterClient.Instance.GameManager == null || !m_dataCacheBehavior)
        {
            return;
        }

        if (m_dataCacheBehavior.ActorData && m_dataCacheBehavior.ActorData.IsDead)
        {
            return;
        }

        if (m_dataCacheBehavior.AgentBehavior && m_dataCacheBehavior.AgentBehavior.IsKnockedBack())
        {
            return;
        }

        // try and retrieve the instance
        AbilityInstance pAbilityInstance = null;
        // Child abilities are not in this dictionary and cannot be invoked by id here.
        if (!m_abilityDictionary.TryGetValue(a_abilityID, out pAbilityInstance))
        {
            return;
        }
        if (!pAbilityInstance.Enabled)
        {
            pAbilityInstance.NotifyAbilityDisabled();
            return;
        }
        
        //Don't proceed if game hasn't started
        if ((pAbilityInstance.Template.m_bPauseOnPreLevelStart && !MonsterClient.Instance.GameManager.IsGameStarted()) ||
            (pAbilityInstance.Template.m_bPauseOnLevelEnd && MonsterClient.Instance.GameManager.IsGameEnded()))
        {
            return;
        }

        // did we hit on a passive ability?
        if (pAbilityInstance.PassiveAbility && m_passiveAbilities.Contains(pAbilityInstance))
        {
            pAbilityInstance.CancelPassive();
            if (a_bWasFromUI)
            {
                AudioManager.Instance().Play("UI_AbilityButton_Cancel");
            }
            return;
        }

        // are we just trying to remove this ability from the queue?
        if (a_bWasFromUI && m_commandQueue.IsAbilityQueued(a_abilityID))
        {
            RemoveFromQueue(pAbilityInstance.AbilityId);
            if (pAbilityInstance.Queued)
            {
                pAbilityInstance.Queued = false;
            }
            AudioManager.Instance().Play("UI_AbilityButton_Cancel");
            pAbilityInstance.Deactivate(false);
            return;
        }

        bool bIsBasicAttack = IsBasicAttack(pAbilityInstance);

        // if we've got an active ability then we need to invoke that first, but make sure
        // that we're not trying to invoke a basic attack
        if (m_activeAbility != null && !bIsBasicAttack)
        {
            // Pressing a different ability disarms the armed one, then continues to invoke the new
            // ability.
            if (m_activeAbility.AbilityId != pAbilityInstance.AbilityId)
            {
                m_activeAbility.OverrideStartCooldown = true;
                ClearActiveAbility(true);
            }
            else if (
                a_bWasFromUI &&
                m_activeAbility.AbilityId == pAbilityInstance.AbilityId &&
                !pAbilityInstance.Invoked &&
                !pAbilityInstance.InvokeOnReactivate)
            {
                m_activeAbility.OverrideStartCooldown = true;
                AudioManager.Instance().Play("UI_AbilityButton_Cancel");
                ClearActiveAbility(true);
                return;
            }
        }

        // is this an ability that is executed in two-steps?  The second step of that is the real
        // invokation
        if (pAbilityInstance.UseActivateInvoke)
        {
            // is the ability already active, then play the cancel sound
            if (pAbilityInstance.Active)
            {
                if (a_bWasFromUI)
                {
                    AudioManager.Instance().Play("UI_AbilityButton_Cancel");
                }
            }
            else
            {
                // First press only arms the ability; the real invocation comes from a second
                // press, a touch or a drag end.
                if (!ActivateAbility(pAbilityInstance))
                {
                    Platform.Logging.Logger.LogWarning(SUBSYSTEM, "Unable to activate ability " + pAbilityInstance.Template.name + " because the instance is already active");
                    return;
                }

                // the active ability triggered a stop
                if (pAbilityInstance.StopOnActivate && m_agentBehavior != null && !m_agentBehavior.IsStateLocked())
                {
                    m_agentBehavior.StopMoving();
                }

                return;
            }

            // invoke the active ability
            if (a_bWasFromUI && !pAbilityInstance.InvokeOnReactivate)
            {
                m_activeAbility.OverrideStartCooldown = true;
                ClearActiveAbility(true);
                return;
            }
            else if (!pAbilityInstance.IgnoreTargetPosition && m_vActiveTargetLoc != Vector3.zero && !PointInCastingRange(m_vActiveTargetLoc, m_activeAbility))
            {
                QueueAbility(a_abilityID);
                return;
            }
        }

        // if we are currently executing an ability, then we'll have to cancel out of it and
        // queue this ability to go off.  Also, if it's a basic attack, we don't want to do that
        if (m_invokedAbility != null)
        {
            // A running basic attack is ended to make way; any other running ability makes the new
            // request wait in the queue.
            if (m_invokedAbility == GetBasicAttack())
            {
                ForceEnd();
            }
            else
            {
                QueueAbility(a_abilityID);
                return;
            }
        }

        // is this a ranged attack and are we within range of the current has target?
        if (!pAbilityInstance.RequiresTarget && pAbilityInstance.Ranged && m_dataCacheBehavior.AcquireTargetBehavior.TargetObject != null
            && !TargetInCastingRange(m_dataCacheBehavior.AcquireTargetBehavior.TargetObject, pAbilityInstance))
        {
            QueueAbility(a_abilityID);
            return;
        }

        // is it even okay to cast in a certain state?  If not, we queue the ability and test again
        // in the Update
        if (!pAbilityInstance.IgnoreAnimState)
        {
            // push ability into queue if
            // a) the current state is not move or idle
            // b) if this action can cast while in move state but we're not within the targeting distance
            // c) time to see if we're a basic attack, if are the target isn't within default range or attack range
            // d) as long as we're in idle or move states let the code check our range and find the target
            // e) if the ability is ground targeted and not within range, then queue
            if (!IsInAnimIdleState() && !IsInAnimMoveState() ||
                (pAbilityInstance.UseActivateInvoke && pAbilityInstance.Ranged && (m_vActiveTargetLoc != Vector3.zero) && !PointInCastingRange(m_vActiveTargetLoc, pAbilityInstance)) ||
                (pAbilityInstance.Ranged && (m_dataCacheBehavior.AcquireTargetBehavior.TargetObject != null) && !TargetInCastingRange(m_dataCacheBehavior.AcquireTargetBehavior.TargetObject, pAbilityInstance)) ||
                (!pAbilityInstance.Ranged && pAbilityInstance.RequiresTarget && (!IsInAnimIdleState() || !TargetInCastingRange(m_dataCacheBehavior.AcquireTargetBehavior.TargetObject, pAbilityInstance))))
            {
                QueueAbility(a_abilityID);
                return;
            }
            else
            {
                // only continue while in the move or idle state
                if (!IsInAnimMoveState() && !IsInAnimIdleState())
                {
                    return;
                }
            }
        }

        // A refused invoke also clears the UI queued flag so the button stops showing it as
        // pending.
        if (!pAbilityInstance.CanInvoke())
        {
            pAbilityInstance.SetAbilityUIQueued(false);
            return;
        }

        // if the action wants to the stop on invoke, then do it
        if (pAbilityInstance.StopOnInvoke && m_agentBehavior != null && !m_agentBehavior.IsStateLocked())
        {
            m_agentBehavior.StopMoving();
        }

        // otherwise invoke the ability
        pAbilityInstance.CompleteDelegate = new AbilityInstance.ActionCompleteDelegate(this.AbilityComplete);
        if (pAbilityInstance.Invoke())
        {
            // we don't really care about basic attacks from the event standpoint
            if (pAbilityInstance != m_basicAttackAbility
             && pAbilityInstance != m_alternateBasicAttackAbility
             && pAbilityInstance != m_aerialAttackAbility
             && pAbilityInstance != m_groundAttackAbility)
            {
	            EventParticipant pEventParticipant = new EventParticipant();
	            AbilityData pAbilityData = new AbilityData();
	            pAbilityData.SetAbilityId(pAbilityInstance.Template.AbilityId);
                pAbilityData.Instance = pAbilityInstance;
	            pEventParticipant.AddData(pAbilityData);
	            m_eventManager.NotifyEvent(Events.EVENT_ON_ABILITY_USE, pEventParticipant);

	            // register for the touchup event
	            if (pAbilityInstance.BlockMovementUntilTouchUp)
	            {
	                // OnTouchUp later lifts this block and unregisters itself.
	                m_eventManager.RegisterForEvent(Events.EVENT_HANDLE_TOUCH_UP, OnTouchUp);
	                m_bMovementBlocked = true;
	                ToggleBlockMovement(true);
	            }
            }
            
            // Recorded only when Invoke succeeded. While it is set, Update does not drain the
            // queue and later requests are queued or end a basic attack.
            m_invokedAbility = pAbilityInstance;
            if (!bIsBasicAttack && m_bIsMonster)
            {
                DisableAllAbilities();
            }
        }

        // Reached whether or not Invoke succeeded; requests that returned early above keep the
        // stored target point.
        m_vActiveTargetLoc = Vector3.zero;
    }

    /// <summary>
    /// Cancels invoked basic attacks, cancels any other invoked ability that is still running, and
    /// disarms the active ability without cancel feedback.
    /// </summary>
    protected void StopAbility()
    {
        // if we're invoking a basic attack and it's not finished, stop it
        CancelBasicAttack();

        // stop the ability if there is an invoked one
        if (m_invokedAbility != null)
        {
            if(m_invokedAbility.Invoked)
                m_invokedAbility.Cancel(true);
        }

        // if we have an active state, do the cancel
        ClearActiveAbility(false);
    }
    #endregion

    #region Abilities for Gui
    //-----------------------

    public List<int> GetAbilityListForTarget(GameObject a_target)
    {
        List<AbilityInstance> coreAbilities = m_coreAbilities;
        List<int> abilityList = new List<int>();
        AbilityInfo.Category targetCategory = AbilityInfo.Category.None;

        // sort the list by priority value to allow us to easily add the visible
        // abilities
        coreAbilities.Sort(new AbilityListPriorityComparer());

        foreach (AbilityInstance ability in coreAbilities)
        {
            if (a_target == null || ability.AbilityCategory == AbilityInfo.Category.Static || ability.AbilityCategory == targetCategory)
            {
                abilityList.Add(ability.Template.AbilityId);
            }
        }

        return abilityList;
    }
    #endregion

    #region Public Functions
    //--------------------------

    public void UnlockAbility(int a_abilityId, bool a_isElement)
    {
        // get the object first                
        AbilityInstance pAbility = GetAbilityById(a_abilityId);
        if (pAbility != null)
        {
            pAbility.EnableAbilityButton();
        }
		else
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "UnlockAbility was unable to get ability with ID - " + a_abilityId + " AbilityBehavior->" + gameObject.name);
		}
		
        if (a_isElement)
        {
            MonsterClient.Instance.MonsterActorView.PlayUnlockElementAnimation();
        }
    }

    /// <summary>
    /// Missing ids are logged; otherwise only the ability's button is disabled.
    /// </summary>
    public void LockAbility(int a_abilityId)
    {
        AbilityInstance pAbility = GetAbilityById(a_abilityId);

        if (pAbility != null)
        {
            pAbility.DisableAbilityButton();
        }
        else
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "UnlockAbility was unable to get ability with ID - " + a_abilityId + " AbilityBehavior->" + gameObject.name);
        }
    }

    /// <summary>
    /// Registered for the monster swap event. It disarms any armed ability, empties the queue with
    /// UI flags reset, and then ends the invoked ability: ForceEnd when it demands a forced stop,
    /// otherwise StopAbility.
    /// </summary>
    public void OnCancelEvent(EventParticipant a_participant, Events a_event)
    {
        if (m_activeAbility != null)
        {
            m_activeAbility.OverrideTargetData = false;
            m_activeAbility.OverrideTargetObject = null;
            m_activeAbility.OverrideTargetLocation = Vector3.zero;
            this.ClearActiveAbility(true);
        }

        this.ClearCommandQueue();

        if (this.CurrentInvokedAbility != null)
        {
            if (this.CurrentInvokedAbility.ForceStopOnCancel)
            {
                this.ForceEnd();
                this.ClearActiveAbility(true);
            }
            else
            {
                this.StopAbility();
            }
        }
    }

    /// <summary>
    /// Re-validates every target-requiring ability against the newly set target.
    /// </summary>
    protected void OnSelectTarget(EventParticipant a_participant, Events a_event)
    {
        if (a_participant == null)
            return;

        TargetingData targetData = a_participant.GetDataByType<TargetingData>();
        if (targetData != null)
        {
            UpdateReqTargetAbilities(targetData.Target, targetData.NewTarget);
        }
    }

    /// <summary>
    /// Ignored when no two-step ability is armed. Drag-select abilities only move their reticle
    /// here; others are invoked at the touched point.
    /// </summary>
    protected void OnTouchDown(EventParticipant a_participant, Events a_event)
    {
        if (a_participant == null || m_activeAbility == null)
        {
            return;
        }

        if (m_activeAbility.DragToSelectTarget)
        {
            OnDrag(a_participant, a_event);
            return;
        }

        InputData inputData = a_participant.GetDataByType<InputData>();
        if (inputData != null)
        {
            Vector3 vTouch = MonsterClientUtility.GetPoint(inputData.GetInputPosition());
            InvokeActiveAbility(vTouch, null);
        }
    }

    /// <summary>
    /// Registered by InvokeAbility for abilities that block movement until touch-up; it removes
    /// itself after restoring movement.
    /// </summary>
    protected void OnTouchUp(EventParticipant a_participant, Events a_event)
    {
        ToggleBlockMovement(false);
        m_eventManager.UnregisterEvent(Events.EVENT_HANDLE_TOUCH_UP, OnTouchUp);
    }

    /// <summary>
    /// Clears the queue and movement block first, then cancels the invoked ability without
    /// feedback, disarms, and runs Cleanup on each ability. It ends by lifting the monster lockout.
    /// </summary>
    public void OnObjectDeath(EventParticipant a_participant, Events a_event)
    {
        m_commandQueue.ClearQueue();
        
        if (m_bMovementBlocked)
        {
            OnTouchUp(null, Events.EVENT_HANDLE_TOUCH_UP);
        }

        if (m_invokedAbility != null)
        {
            m_invokedAbility.Cancel(false);
            m_invokedAbility = null;
        }

        ClearActiveAbility(false);

        // clean up the ability
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance instance = Abilities[i];
            if (instance != null)
            {
                instance.Cleanup();
            }
        }

        if (m_bIsMonster)
        {
            EnableAllAbilities();
        }
    }

    /// <summary>
    /// Revived actors restart every ability's logic as a fresh instance, which also re-enables
    /// them.
    /// </summary>
    public void OnObjectRevive(EventParticipant a_participant, Events a_event)
    {
        StartAbilityLogics(true);
    }

    /// <summary>
    /// Listening only while a drag-select ability is armed; it moves the override target point and
    /// redraws the reticle.
    /// </summary>
    protected void OnDrag(EventParticipant a_participant, Events a_event)
    {
        if (a_participant == null || m_activeAbility == null || !m_activeAbility.DragToSelectTarget)
        {
            return;
        }

        if (m_activeAbility.DragToSelectTarget)
        {
            InputData inputData = a_participant.GetDataByType<InputData>();
            if (inputData != null)
            {
                Vector3 vTouch = MonsterClientUtility.GetPoint(inputData.GetInputPosition());
                m_activeAbility.OverrideTargetLocation = vTouch;
                m_activeAbility.DrawReticle();
            }
        }
    }

    /// <summary>
    /// Releasing the drag invokes the armed ability at the release point.
    /// </summary>
    protected void OnDragEnd(EventParticipant a_participant, Events a_event)
    {
        if (a_participant == null || m_activeAbility == null || !m_activeAbility.DragToSelectTarget)
        {
            return;
        }

        if (m_activeAbility.DragToSelectTarget)
        {
            InputData inputData = a_participant.GetDataByType<InputData>();
            if (inputData != null)
            {
                Vector3 vTouch = MonsterClientUtility.GetPoint(inputData.GetInputPosition());
                InvokeActiveAbility(vTouch, null);
            }
        }
    }

    /// <summary>
    /// Disables every ability that does not opt out of knockback disabling; OnKnockbackComplete
    /// re-enables the same set.
    /// </summary>
    protected void OnKnockback(EventParticipant a_participant, Events a_event)
    {
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance pInstance = Abilities[i];
            if (pInstance != null && !pInstance.IgnoreKnockbackDisable)
            {
                pInstance.Enabled = false;
            }
        }
    }

    protected void OnKnockbackComplete(EventParticipant a_participant, Events a_event)
    {
        for (int i = 0; i < Abilities.Length; ++i)
        {
            AbilityInstance pInstance = Abilities[i];
            if (pInstance != null && !pInstance.IgnoreKnockbackDisable)
            {
                pInstance.Enabled = true;
            }
        }
    }
    #endregion

    #region Debug Functions
    //------------------------

    void OnDrawGizmos()
    {
        // Editor gizmos: the debug ability draws its own shapes, and a stored target point is
        // marked by a sphere of radius 2.
        if (m_debugAbility != null)
        {
            m_debugAbility.OnDrawGizmos();
        }

        if (m_vActiveTargetLoc != Vector3.zero)
        {
            Gizmos.DrawSphere(m_vActiveTargetLoc, 2.0f);
        }
    }

    /// <summary>
    /// Also searches child abilities through GetAbilityById; a missing id is logged and clears the
    /// debug ability.
    /// </summary>
    public bool SetDebugAbility(int a_iAbilityId)
    {
        m_debugAbility = GetAbilityById(a_iAbilityId);
        if (m_debugAbility == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "No ability found with the ID " + a_iAbilityId);
            return false;
        }

        return true;
    }

    public void ClearDebug()
    {
        m_debugAbility = null;
    }
    #endregion
    //--------------------------

    /// <summary>
    /// Comparison for sorting abilities in lowest to highest priority order.
    /// </summary>
    protected class AbilityListPriorityComparer : IComparer<AbilityInstance>
    {
        public int Compare(AbilityInstance a_left, AbilityInstance a_right)
        {
            // Ascending order, so an ability with priority 1 sorts before one with priority 5.
            return a_left.Template.m_iPriorityLevel.CompareTo(a_right.Template.m_iPriorityLevel);
        }
    }
}
