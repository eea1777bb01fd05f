/*
 * Wraps several child ability instances, one per named state, behind one ability and forwards most
 * queries and commands to whichever child is current. Initialize builds the children from the
 * template's state list, makes the default-flagged state current and maps transition events to
 * target state names. Transition events and Cleanup record a pending state name through
 * SetNextState; Tick, ActionComplete and Cleanup apply it with SetState, the first two only when
 * CanSwitchState finds nothing queued or invoked. SetState swaps the current child, hands it the
 * shared UI pieces and recomputes TargetingDisabled. Cooldown and duration countdowns live on this
 * wrapper but take their values from the current child.
 */
using System.Collections.Generic;

public class MultiStateAbilityInstance : AbilityInstance
{
    /// <summary>
    /// One entry of m_stateDictionary: the state name used as its key, the child instance built for
    /// that state, and whether the template flagged it as default.
    /// </summary>
    protected class AbilityInstanceState
    {
        #region Constructors (1) 

        public AbilityInstanceState()
        {
            DefaultState = false;
        }

        #endregion Constructors 

        #region Properties (3) 

        public string StateName { get; set; }
        public AbilityInstance Instance { get; set; }
        public bool DefaultState { get; set; }

        #endregion Properties 
    }

    /// <summary>
    /// Set only by the four-argument constructor; Initialize builds no states when it is missing.
    /// </summary>
    protected MultiStateAbilityTemplate m_multiStateAbilityTemplate;
    /// <summary>
    /// Filled once in Initialize and keyed by state name; SetState and SetNextState look names up
    /// here.
    /// </summary>
    protected Dictionary<string, MultiStateAbilityInstance.AbilityInstanceState> m_stateDictionary = new Dictionary<string, MultiStateAbilityInstance.AbilityInstanceState>();

    /// <summary>
    /// Event to target state name; Initialize keeps only the first entry per event and only targets
    /// already present in m_stateDictionary.
    /// </summary>
    protected Dictionary<Events, string> m_stateTransitionDictionary = new Dictionary<Events, string>();
    /// <summary>
    /// Null until Initialize builds a default-flagged state; CurrentInstance and most members read
    /// through it.
    /// </summary>
    protected AbilityInstanceState m_currentState = null;
    /// <summary>
    /// Pending state name; an empty value means no switch is pending. SetState clears it whether or
    /// not a switch happened.
    /// </summary>
    protected string m_sNextState = string.Empty;
    /// <summary>
    /// Copied from the current child on a successful Invoke and reset to EA_NOTHING once
    /// OnDurationExpire has acted on it.
    /// </summary>
    protected ExpireAction m_expireAction = ExpireAction.EA_NOTHING;
    /// <summary>
    /// Entry that was current before the last SetState switch; stays null until the first switch.
    /// </summary>
    protected AbilityInstanceState m_previousInstanceState = null;
    /// <summary>
    /// Returned by GetBaseCooldownTime; StartCoolDown updates it except on its early-out path.
    /// </summary>
    protected float m_fBaseCoolDown = 1.0f;

    #region Constructors (2) 

    public MultiStateAbilityInstance()
    {
    }

    /// <summary>
    /// The explicit cast throws InvalidCastException unless the template is a
    /// MultiStateAbilityTemplate or a subclass of it.
    /// </summary>
    public MultiStateAbilityInstance(AbilityTemplate a_abilityTemplate, UnityEngine.GameObject a_source, AbilityBehavior a_parentBehavior, SerializedList a_logicList)
        : base(a_abilityTemplate, a_source, a_parentBehavior, a_logicList)
    {
        m_multiStateAbilityTemplate = (MultiStateAbilityTemplate)a_abilityTemplate;
    }

    #endregion Constructors 

    #region Properties (39) 

    /// <summary>
    /// Most overrides below share one pattern: use the current child's value when a child is
    /// current, otherwise fall back to this wrapper's own base value.
    /// </summary>
    public override GameAction AbilityAction
    {
        get
        {
            if (CurrentInstance == null)
                return base.AbilityAction;
            return CurrentInstance.AbilityAction;
        }
    }

    public override GameAction ActivateAction
    {
        get
        {
            if (CurrentInstance == null)
                return base.ActivateAction;
            return CurrentInstance.ActivateAction;
        }
    }

    /// <summary>
    /// The getter follows the current child, but the setter writes only the wrapper's base flag, so
    /// while a child is current the set value does not show through the getter.
    /// </summary>
    public override bool Active
    {
        get { return CurrentInstance == null ? base.Active : CurrentInstance.Active; }
        set
        {
            base.Active = value;
        }
    }

    public override bool AllowCancel
    {
        get { return CurrentInstance != null ? CurrentInstance.AllowCancel : base.AllowCancel; }
        // Writes both the current child and the base, so the value holds whichever way the getter
        // resolves.
        set
        {
            if (CurrentInstance != null)
            {
                CurrentInstance.AllowCancel = value;
            }
            base.AllowCancel = value;
        }
    }

    public override bool AllowExternalCancel
    {
        get { return CurrentInstance != null ? CurrentInstance.AllowExternalCancel : base.AllowExternalCancel; }
    }

    public override bool BlockMovementWhileActive
    {
        get { return CurrentInstance == null ? base.BlockMovementWhileActive: CurrentInstance.BlockMovementWhileActive; }
    }

    public override bool BlockMovementUntilTouchUp
    {
        get { return CurrentInstance == null ? base.BlockMovementUntilTouchUp : CurrentInstance.BlockMovementUntilTouchUp; }
    }

    public override GameAction CancelAction
    {
        get { return CurrentInstance == null ? base.CancelAction : CurrentInstance.CancelAction; }
    }

    /// <summary>
    /// No base fallback: with no current child the context is null, which makes Cancel return
    /// early.
    /// </summary>
    public override GameActionContext Context
    {
        get { return CurrentInstance == null ? null : CurrentInstance.Context; }
    }

    /// <summary>
    /// Reads 0 with no current child; the setter pushes the value to each state's child that exists
    /// and stores nothing on the wrapper itself.
    /// </summary>
    public override float CoolDownAdjustment
    {
        get { return CurrentInstance != null ? CurrentInstance.CoolDownAdjustment : 0; }
        set
        {
            foreach (var instanceState in m_stateDictionary)
            {
                if(instanceState.Value.Instance != null)
                    instanceState.Value.Instance.CoolDownAdjustment = value;
            }
        }
    }

    public override float CoolDownOverride
    {
        get
        {
            return CurrentInstance != null ? CurrentInstance.CoolDownOverride : base.CoolDownOverride;
        }
        // Writes every child and the base, so the override still applies after a state switch.
        set
        {
            foreach (var instanceState in m_stateDictionary)
            {
                instanceState.Value.Instance.CoolDownOverride = value;
            }
            base.CoolDownOverride = value;
        }
    }

    /// <summary>
    /// Null when no state is current or the current entry has no instance; the forwarding members
    /// test this before delegating.
    /// </summary>
    public AbilityInstance CurrentInstance
    {
        get { return m_currentState == null || m_currentState.Instance == null ? null : m_currentState.Instance; }
    }

    public override bool DisableTargetingWhileActive
    {
        get { return CurrentInstance == null ? base.DisableTargetingWhileActive : CurrentInstance.DisableTargetingWhileActive; }
    }

    public override bool DragToSelectTarget
    {
        get { return CurrentInstance == null ? base.DragToSelectTarget : CurrentInstance.DragToSelectTarget; }
    }

    public override bool ForceStopOnCancel
    {
        get { return CurrentInstance == null ? base.ForceStopOnCancel : CurrentInstance.ForceStopOnCancel; }
    }

    public override bool HideDurationFromUI
    {
        get { return CurrentInstance == null ? base.HideDurationFromUI : CurrentInstance.HideDurationFromUI; }
    }

    /// <summary>
    /// Falls back to true rather than the base value when no child is current.
    /// </summary>
    public override bool IgnoreAnimState
    {
        get { return CurrentInstance == null ? true : CurrentInstance.IgnoreAnimState; }
    }

    public override bool IgnoreKnockbackDisable
    {
        get { return CurrentInstance == null ? base.IgnoreKnockbackDisable : CurrentInstance.IgnoreKnockbackDisable; }
    }

    public override bool InvokeOnReactivate
    {
        get { return CurrentInstance == null ? base.InvokeOnReactivate : CurrentInstance.InvokeOnReactivate; }
    }

    public override SpecificSoundGroup InvokeFailSound
    {
        get { return CurrentInstance == null ? base.InvokeFailSound : CurrentInstance.InvokeFailSound; }
    }

    public override bool MustHaveTargetToInvoke
    {
        get { return CurrentInstance == null ? base.MustHaveTargetToInvoke : CurrentInstance.MustHaveTargetToInvoke; }
    }

    public override bool OverrideStartCooldown
    {
        get
        {
            return CurrentInstance == null ? base.OverrideStartCooldown : CurrentInstance.OverrideStartCooldown;
        }
        // Writes only to the side the getter reads, the current child if there is one, else the
        // base.
        set
        {
            if (CurrentInstance == null)
                base.OverrideStartCooldown = value;
            else
                CurrentInstance.OverrideStartCooldown = value;
        }
    }

    public override UnityEngine.Vector3 OverrideTargetLocation
    {
        get
        {
            return CurrentInstance != null ? CurrentInstance.OverrideTargetLocation : base.OverrideTargetLocation;
        }
        set
        {
            if (CurrentInstance != null)
                CurrentInstance.OverrideTargetLocation = value;
            else
                base.OverrideTargetLocation = value;
        }
    }

    public override bool OverrideTargetData
    {
        get
        {
            return CurrentInstance != null ? CurrentInstance.OverrideTargetData : base.OverrideTargetData;
        }
        set
        {
            if (CurrentInstance != null)
                CurrentInstance.OverrideTargetData = value;
            else
                base.OverrideTargetData = value;
        }
    }

    public override UnityEngine.GameObject OverrideTargetObject
    {
        get
        {
            return CurrentInstance != null ? CurrentInstance.OverrideTargetObject : base.OverrideTargetObject;
        }
        set
        {
            if (CurrentInstance != null)
                CurrentInstance.OverrideTargetObject = value;
            else
                base.OverrideTargetObject = value;
        }
    }

    public override bool PassiveAbility
    {
        get
        {
            return CurrentInstance != null ? CurrentInstance.PassiveAbility : base.PassiveAbility;
        }
    }

    /// <summary>
    /// Only usable after SetState has switched at least once, since the previous entry is null
    /// before then.
    /// </summary>
    public AbilityInstance PreviousInstance
    {
        get { return m_previousInstanceState.Instance; }
    }

    public override bool Ranged
    {
        get { return CurrentInstance == null ? base.Ranged : CurrentInstance.Ranged; }
    }

    public override bool ReadyToInvoke
    {
        get { return CurrentInstance == null ? base.ReadyToInvoke : CurrentInstance.ReadyToInvoke; }
        set 
        {
            if (CurrentInstance == null)
                base.ReadyToInvoke = value;
            else
                CurrentInstance.ReadyToInvoke = value;
        }
    }

    public override bool RequiresTarget
    {
        get { return CurrentInstance != null ? CurrentInstance.RequiresTarget : base.RequiresTarget; }
    }

    public override UnityEngine.GameObject Reticle
    {
        get { return CurrentInstance != null ? CurrentInstance.Reticle : base.Reticle; }
        set
        {
            if (CurrentInstance != null)
                CurrentInstance.Reticle = value;
            else
                base.Reticle = value;
        }
    }

    public override bool StopOnActivate
    {
        get
        {
            return CurrentInstance != null ? CurrentInstance.StopOnActivate : base.StopOnActivate;
        }
    }

    public override bool StopOnInvoke
    {
        get
        {
            return CurrentInstance != null ? CurrentInstance.StopOnInvoke : base.StopOnInvoke;
        }
    }

    /// <summary>
    /// The getter reads only the wrapper's own flag, while the setter also copies the value to
    /// every state's child, so SetState updates all children at once.
    /// </summary>
    public override bool TargetingDisabled
    {
        get
        {
            return base.TargetingDisabled;
        }
        set
        {
            foreach (var instanceState in m_stateDictionary)
            {
                instanceState.Value.Instance.TargetingDisabled = value;
            }
            base.TargetingDisabled = value;
        }
    }

    public override List<UnityEngine.GameObject> TargetList
    {
        get { return CurrentInstance != null ? CurrentInstance.TargetList : base.TargetList; }
    }

    public override UnityEngine.GameObject Target
    {
        get { return CurrentInstance != null ? CurrentInstance.Target : base.Target; }
    }

    public override bool UseActivateInvoke
    {
        get 
        { 
            return CurrentInstance != null ? CurrentInstance.UseActivateInvoke : base.UseActivateInvoke; 
        }
    }

    public override bool WasCanceled
    {
        get { return CurrentInstance != null ? CurrentInstance.WasCanceled : base.WasCanceled; }
        set
        {
            if (CurrentInstance != null)
            {
                CurrentInstance.WasCanceled = value;
            }
            base.WasCanceled = value;
        }
    }

    /// <summary>
    /// False when no child is current; there is no base fallback.
    /// </summary>
    public override bool ControlsInput
    {
        get
        {
            if (CurrentInstance != null && CurrentInstance.ControlsInput)
                return true;
            return false;
        }
    }

    #endregion Properties 

    #region Methods (45) 

    /// <summary>
    /// Reached through OnStateAbilityComplete when the current child's action finishes, and needs a
    /// current child. Clearing m_bInvoked lets CanSwitchState pass, so a pending state is applied
    /// here at once rather than on the next Tick.
    /// </summary>
    protected override void ActionComplete(GameActionContext a_pContext, bool a_bWasStopped = false)
    {
        if (!CurrentInstance.PassiveAbility)
        {
            m_parentBehavior.PassiveAbilityCancelled(this);
        }
        m_bInvoked = false;
        if (CanSwitchState())
        {
            SetState();
        }
    }

    /// <summary>
    /// With EA_REINVOKE recorded from the last Invoke, the current state is invoked again instead
    /// of cancelled; otherwise the current child cancels itself, playing its cancel action.
    /// </summary>
    public override void CancelPassive()
    {
        if (m_expireAction == ExpireAction.EA_REINVOKE)
        {
            InvokeCurrentState();
        }
        else
        {
            CurrentInstance.Cancel(true);
        }
    }

    /// <summary>
    /// Returns without effect unless cancel is allowed, this wrapper is invoked and the current
    /// child has a context. The child receives a MultiStateAbilityData pointing back to this
    /// wrapper in place of a_extraData.
    /// </summary>
    public override void Cancel(bool a_bPlayCancelAction = true, params CommandActionData[] a_extraData)
    {
        if (!AllowCancel || m_bInvoked == false || Context == null)
            return;
        
        MultiStateAbilityData newData = new MultiStateAbilityData();
        newData.StateAbility = this;
        CurrentInstance.Cancel(a_bPlayCancelAction, newData);
    }

    /// <summary>
    /// Both the wrapper must be enabled and a child current; the child's own checks decide the
    /// rest.
    /// </summary>
    public override bool CanInvoke()
    {
        if (Enabled == false || CurrentInstance == null)
            return false;

        return CurrentInstance.CanInvoke();
    }

    /// <summary>
    /// On reaching the default-flagged entry, the wrapper switches back to it directly with
    /// SetNextState and SetState, bypassing CanSwitchState, and zeroes the duration countdown.
    /// Every child is cleaned up before the base, and SetNextState needs a current state here.
    /// </summary>
    public override void Cleanup()
    {
        foreach (var state in m_stateDictionary)
        {
            if (state.Value.DefaultState)
            {
                SetNextState(state.Value.StateName);
                SetState();
                m_fDurationCountdown = 0.0f;
            }

            state.Value.Instance.Cleanup();
        }
        
        base.Cleanup();
    }

    /// <summary>
    /// Children are disabled before the base so they follow the wrapper's enabled state.
    /// </summary>
    protected override void Disable()
    {
        foreach (var instanceState in m_stateDictionary)
        {
            instanceState.Value.Instance.Enabled = false;
        }
        
        base.Disable();
    }

    /// <summary>
    /// Children are enabled before the base, mirroring Disable.
    /// </summary>
    protected override void Enable()
    {
        foreach (var instanceState in m_stateDictionary)
        {
            instanceState.Value.Instance.Enabled = true;
        }
        
        base.Enable();
    }

    /// <summary>
    /// Empty body, so nothing the base would do when the duration countdown ends runs for this
    /// wrapper.
    /// </summary>
    protected override void EndDurationCountdown()
    {
    }

    /// <summary>
    /// Each child is force-enabled before the wrapper itself.
    /// </summary>
    public override void ForceEnable()
    {
        foreach (var instanceState in m_stateDictionary)
        {
            instanceState.Value.Instance.ForceEnable();
        }
        
        base.ForceEnable();
    }

    /// <summary>
    /// Runs the base setup first, then builds one child per usable template state. States without
    /// ability info, without an ability object, or whose object has no AbilityTemplate component
    /// are skipped.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        if (m_multiStateAbilityTemplate == false || m_parentBehavior == false)
            return;

        foreach (var state in m_multiStateAbilityTemplate.m_abilityStates)
        {
            if(state == null || state.m_stateAbilityInfo == null)
                continue;
            
            AbilityInfo abilityInfo = state.m_stateAbilityInfo;
            if (abilityInfo.m_abilityObject != null)
            {
                UnityEngine.GameObject abilityObject = abilityInfo.m_abilityObject;
                AbilityTemplate abilityTemplate = abilityObject.GetComponent<AbilityTemplate>();
                if (abilityTemplate == false)
                    continue;

                AbilityInstance abilityInstance = null;

                // Exact type comparison, not an is-check: a template whose type is a subclass of
                // one of these three matches no branch, so no child and no state entry are created
                // for it.
                if (abilityTemplate.GetType() == typeof(AbilityTemplate))
                {
                    abilityInstance = new AbilityInstance(abilityTemplate, m_parentBehavior.gameObject, m_parentBehavior, abilityInfo.m_extendedAbilityLogic);
                }
                else if (abilityTemplate.GetType() == typeof(DelayedAbilityTemplate))
                {
                    abilityInstance = new DelayedAbilityInstance(abilityTemplate, m_parentBehavior.gameObject, m_parentBehavior, abilityInfo.m_extendedAbilityLogic);
                }
                else if (abilityTemplate.GetType() == typeof(MultiStateAbilityTemplate))
                {
                    // A nested multi-state template yields a nested wrapper, which builds its own
                    // states when its Initialize runs below.
                    abilityInstance = new MultiStateAbilityInstance(abilityTemplate, m_parentBehavior.gameObject, m_parentBehavior, abilityInfo.m_extendedAbilityLogic);
                }

                if (abilityInstance != null)
                {
                    // The template's action is post-loaded and initialized against the parent's
                    // game object before the child instance initializes.
                    abilityInstance.Template.AbilityAction.OnPostLoad();
                    abilityInstance.Template.AbilityAction.Initialize(m_parentBehavior.gameObject);
                    abilityInstance.Initialize();
                    // ParentInstance and CompleteDelegate link the child back here;
                    // OnStateAbilityComplete runs ActionComplete and then this wrapper's own
                    // completion callback.
                    abilityInstance.ParentInstance = this;

                    MultiStateAbilityInstance.AbilityInstanceState instanceState = new AbilityInstanceState();
                    instanceState.StateName = state.m_stateName;
                    instanceState.Instance = abilityInstance;
                    instanceState.DefaultState = state.m_bDefaultState;

                    abilityInstance.AbilityCategory = abilityInfo.m_category;
                    abilityInstance.CompleteDelegate = OnStateAbilityComplete;

                    // Dictionary.Add throws ArgumentException on a repeated state name, which ends
                    // Initialize before later states and the event mapping are set up.
                    m_stateDictionary.Add(instanceState.StateName, instanceState);

                    // When several states are default-flagged, each overwrites m_currentState, so
                    // the last one in template order becomes current.
                    if (instanceState.DefaultState)
                    {
                        m_currentState = instanceState;
                    }

                    m_parentBehavior.RegisterChildAbility(abilityTemplate, abilityInstance);
                }
            }
        }

        //register for transition event handling
        if (m_multiStateAbilityTemplate.m_transitionEvents != null &&
            m_multiStateAbilityTemplate.m_transitionEvents.Count > 0)
        {
            // Looked up only when transition events exist, and called directly, so the parent
            // object or one of its children must carry an EventManager.
            EventManager eventManager = m_parentBehavior.gameObject.GetComponentInChildren<EventManager>();
            foreach (var abilityStateEvent in m_multiStateAbilityTemplate.m_transitionEvents)
            {
                // Skipped events: empty target, target not built as a state, or event already
                // mapped. For example two entries for the same event map to the first target only,
                // and the handler registers once per event.
                if (string.IsNullOrEmpty(abilityStateEvent.m_targetState))
                    continue;

                if (!m_stateDictionary.ContainsKey(abilityStateEvent.m_targetState))
                    continue;

                if (m_stateTransitionDictionary.ContainsKey(abilityStateEvent.m_transitionEvent))
                    continue;

                m_stateTransitionDictionary.Add(abilityStateEvent.m_transitionEvent, abilityStateEvent.m_targetState);
                eventManager.RegisterForEvent(abilityStateEvent.m_transitionEvent, StateTransitionHandler);
            }
        }
    }

    /// <summary>
    /// Refused while invoked, while this wrapper is on cooldown or without a template; otherwise
    /// the current child decides.
    /// </summary>
    public override bool Activate(params CommandActionData[] a_extraData)
    {
        if (CurrentInstance == null || m_bInvoked || m_bIsOnCooldown || m_abilityTemplate == false)
            return false;
        return CurrentInstance.Activate(a_extraData);
    }

    /// <summary>
    /// The button deactivate tween runs on the shared UI object before the child deactivates.
    /// </summary>
    public override bool Deactivate(bool a_bPlayCancelAction = true)
    {
        if(CurrentInstance == null)
            return false;
        PlayButtonDeactivate();
        return CurrentInstance.Deactivate(a_bPlayCancelAction);
    }

    /// <summary>
    /// m_bInvoked is cleared first, so a refused invoke also leaves the wrapper not invoked. The
    /// wrapper and the current child must both be off cooldown and the child not already invoked.
    /// </summary>
    public override bool Invoke(params CommandActionData[] a_extraData)
    {
        m_bInvoked = false;
        if (IsOnCooldown() == false && CurrentInstance != null && CurrentInstance.IsOnCooldown() == false && CurrentInstance.Invoked == false)
        {
            MultiStateAbilityData newData = new MultiStateAbilityData();
            newData.StateAbility = this;
            SetAbilityUIQueued(false);
            Queued = false;
            // The caller's data is passed on with a MultiStateAbilityData appended, so the child
            // can reach this wrapper.
            List<CommandActionData> extraData = new List<CommandActionData>(a_extraData);
            extraData.Add(newData);

            m_bInvoked = CurrentInstance.Invoke(extraData.ToArray());
            // Duration and expire action come from the current child; for example a child template
            // with Duration 3 and EA_REINVOKE sets m_fDurationCountdown to 3 and m_expireAction to
            // EA_REINVOKE for OnDurationExpire.
            if (m_bInvoked)
            {
                m_fDurationCountdown = CurrentInstance.Template.Duration;
                m_expireAction = CurrentInstance.ExpireAction;
            }
        }
        return m_bInvoked;
    }

    public override void OnAbilityButtonPressed(UnityEngine.GameObject a_abilityButton, bool a_pressed)
    {
        base.OnAbilityButtonPressed(a_abilityButton, a_pressed);
    }

    /// <summary>
    /// Acts on the expire action copied at invoke: cancel, invoke the current state again, or the
    /// base behavior. The reset afterwards means each invoke's expire action is used at most once.
    /// </summary>
    public override void OnDurationExpire()
    {
        switch (m_expireAction)
        {
            case ExpireAction.EA_CANCELABILITY:
                Cancel();
                break;
            case ExpireAction.EA_REINVOKE:
                InvokeCurrentState();
                break;
            case ExpireAction.EA_NOTHING:
            default:
                base.OnDurationExpire();
                break;
        }
        m_expireAction = ExpireAction.EA_NOTHING;
    }

    protected override void OnInvokeCancelEvent(EventParticipant a_participant, Events a_event)
    {
        //check if we are currently invoked by checking only the multistate ability
        if (m_bInvoked == false)
            return;

        //are we the current invoked ability, if so then call the cancel event on behavior
        if (m_parentBehavior.CurrentInvokedAbility == this)
            m_parentBehavior.OnCancelEvent(a_participant, a_event);
        else
            Cancel();
    }

    /// <summary>
    /// Starts the wrapper's cooldown only when none is running, taking the time from
    /// GetBaseCooldownTime at the current level.
    /// </summary>
    protected override void OnCooldownEvent(EventParticipant a_participant, Events a_event)
    {
        if (IsOnCooldown() == false)
        {
            StartCoolDown(0.0f, true);
        }
    }

    /// <summary>
    /// Three cases pick the time. If an action context exists and its current action time is at or
    /// below EarlyOutThreshold, the child's early-out time is used and m_fBaseCoolDown is kept.
    /// Otherwise a non-positive argument takes both values from the current child, and a positive
    /// one sets both, e.g. 4 gives m_fBaseCoolDown = m_fCoolDown = 4. The first two cases need a
    /// current child.
    /// </summary>
    public override void StartCoolDown(float a_coolDownTime = 0.0f)
    {
        if (m_actionContext != null && m_actionContext.CurrentActionTime <= EarlyOutThreshold)
        {
            m_fCoolDown = CurrentInstance.GetEarlyOutCooldownTime();
        }
        else if (a_coolDownTime <= 0.0f)
        {
            m_fBaseCoolDown = CurrentInstance.GetBaseCooldownTime();
            m_fCoolDown = CurrentInstance.CoolDown;
        }
        else
        {
            m_fBaseCoolDown = m_fCoolDown = a_coolDownTime;
        }
        m_bIsOnCooldown = true;
        SetUIButtonColorState();
    }

    /// <summary>
    /// True routes through GetBaseCooldownTime(CurrentLevel); false uses the zero-argument path,
    /// which reads the current child's cooldown.
    /// </summary>
    public void StartCoolDown(float a_cooldownTime, bool a_bUseMyCooldown)
    {
        if(a_bUseMyCooldown)
        {
            StartCoolDown(GetBaseCooldownTime(CurrentLevel));
        }
        else
        {
            StartCoolDown();
        }
    }

    /// <summary>
    /// Proceeds only when an action is given. The duration is chosen before the base starts the
    /// action, from the current child's template when there is one, and is applied only if the base
    /// reports success.
    /// </summary>
    public override bool StartAction(GameAction a_action, List<UnityEngine.GameObject> a_targetList, GameActionContext.Del a_delegate, params CommandActionData[] a_extraData)
    {
        if (a_action != null)
        {
            float duration = Template.Duration;
            if (CurrentInstance != null)
            {
                duration = CurrentInstance.Template.Duration;
            }

            // ActionComplete is passed as the completion delegate, so a finished action can apply
            // a pending state.
            if (base.StartAction(AbilityAction, a_targetList, ActionComplete, a_extraData))
            {
                m_fDurationCountdown = duration;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A pending switch is applied before the children tick, so they tick with the new current
    /// state in place; every state's child ticks, not only the current one.
    /// </summary>
    public override void Tick()
    {
        if (CanSwitchState())
        {
            SetState();
        }
        foreach (var state in m_stateDictionary)
        {
            state.Value.Instance.Tick();
        }
        base.Tick();
    }

    /// <summary>
    /// The value last stored by StartCoolDown, 1 until it first runs.
    /// </summary>
    public override float GetBaseCooldownTime()
    {
        return m_fBaseCoolDown;
    }

    /// <summary>
    /// Uses the current child's template at this wrapper's level, so a current child is required.
    /// </summary>
    public override AbilityLevelData GetLevelData()
    {
        return CurrentInstance.Template.GetLevelData(m_nCurrentLevel);
    }

    public override bool ValidateTarget(UnityEngine.GameObject a_targetObject)
    {
        return CurrentInstance != null ? CurrentInstance.ValidateTarget(a_targetObject) : base.ValidateTarget(a_targetObject);
    }

    /// <summary>
    /// After the base binds the slot, the current child receives the same UI pieces, including the
    /// cooldown sprite; needs a current child.
    /// </summary>
    public override void SetAbilityUISlot(UnityEngine.GameObject a_uiObject)
    {
        base.SetAbilityUISlot(a_uiObject);
        CurrentInstance.SetAbilityUI(m_uiObject, m_uiCooldownSprite, m_uiIconSprite, m_uiActivationTimerSprite, m_uiTimerLabel, m_uiCancelSprite);
    }

    /// <summary>
    /// Points the shared icon sprite at the new state's template icon, reassigning the atlas only
    /// when it differs. Nothing changes when the template lacks an atlas or sprite name, or no icon
    /// sprite is bound.
    /// </summary>
    protected void SwapAbilityUI(AbilityTemplate a_template)
    {
        if (a_template.m_iconAtlas == null || string.IsNullOrEmpty(a_template.m_iconSpriteName))
        {
            return;
        }

        if (m_uiIconSprite == null)
        {
            return;
        }

        if (m_uiIconSprite.atlas != a_template.m_iconAtlas)
        {
            m_uiIconSprite.atlas = a_template.m_iconAtlas;
        }

        m_uiIconSprite.spriteName = a_template.m_iconSpriteName;
        
        NGUITexture.SetSprite(m_uiObject, "sprite_cooldown", a_template.m_cooldownStateIcon);
    }

	/// <summary>
	/// Only updates when Duration is above zero, so a state without duration leaves the timer as it
	/// is.
	/// </summary>
	public override void UpdateUITimer(bool a_bClearTimer = false)
	{
        if (Duration > 0.0f)
        {
            base.UpdateUITimer(a_bClearTimer);
        }
	}

    /// <summary>
    /// Same Duration gate as UpdateUITimer.
    /// </summary>
    public override void UpdateUIActivationTimer()
    {
        if (Duration > 0.0f)
        {
            base.UpdateUIActivationTimer();
        }
    }
	
	/// <summary>
	/// Passes the wrapper's own m_uiObject in place of a_uiObject, since SetState hands the
	/// children this shared UI object.
	/// </summary>
	public override void PlayButtonActivate(UnityEngine.GameObject a_uiObject = null)
    {
        if (CurrentInstance != null)
            CurrentInstance.PlayButtonActivate(m_uiObject);
    }
    
    public override void PlayButtonDeactivate(UnityEngine.GameObject a_uiObject = null)
    {
        if (CurrentInstance != null)
            CurrentInstance.PlayButtonDeactivate(m_uiObject);
    }

    /// <summary>
    /// Called by SetState when switching into a non-default state. When the state being left used
    /// instant-travel activation, an extra tween group is replayed and the cancel sprite hidden.
    /// </summary>
    protected void PlayButtonStateTransition(AbilityInstanceState a_prevState)
    {
        if (a_prevState.Instance.ActivateType == ActivationType.AT_INSTANT_TRAVEL)
        {
            UIUtils.ReenableTweens(m_uiObject, TG_AI_UNPRESS, false, true);
            SetCancelSprite(false);
        }
        UIUtils.ReenableTweens(m_uiObject, TG_MS_TRANSITION, false, true);
    }

    /// <summary>
    /// Used when returning to the default state: stops the transition tweens, samples the
    /// first-press tweens at 1.0 and hides the cancel sprite.
    /// </summary>
    public void StopButtonStateTransition()
    {
        UIUtils.StopTweens(m_uiObject, TG_MS_TRANSITION, false, true);
        UIUtils.SampleTweens(m_uiObject, TG_INSTANT_FIRST_PRESS, 1.0f);
        SetCancelSprite(false);
    }

    /// <summary>
    /// Asks the parent behavior to invoke this wrapper by ability id, so the normal invoke path
    /// runs. Returns false while a switch is pending, while the child is already invoked, or while
    /// the child is on cooldown, logging a warning in that last case; returns true without invoking
    /// when there is no parent behavior or current child.
    /// </summary>
    protected bool InvokeCurrentState()
    {
        if (ParentBehavior && CurrentInstance != null)
        {
            if (string.IsNullOrEmpty(m_sNextState) == false)
                return false;

            if (CurrentInstance.Invoked)
                return false;

			if(CurrentInstance.IsOnCooldown())
			{
				Platform.Logging.Logger.LogWarning("MultistateAbilityInstance", "Ability: " + Template.m_sAbilityName +
				                                   " Instance " + CurrentInstance.Template.name + ". Cannot Invoke because it is on cooldown for " + CurrentInstance.CoolDown + " seconds. ");
				return false;
			}
			
            ParentBehavior.InvokeAbility(AbilityId);
        }
        return true;
    }

    /// <summary>
    /// Registered in Initialize for each mapped event. A matching event only records the pending
    /// state; the switch waits until CanSwitchState allows it.
    /// </summary>
    protected void StateTransitionHandler(EventParticipant a_participant, Events a_event)
    {
        if (m_stateTransitionDictionary != null &&
            m_stateTransitionDictionary.Count > 0)
        {
            string targetState = string.Empty;
            if (m_stateTransitionDictionary.TryGetValue(a_event, out targetState))
            {
                SetNextState(targetState);
            }
        }
    }

    /// <summary>
    /// Mirrors the registration in Initialize, removing the handler for each mapped event; does
    /// nothing when no EventManager is found.
    /// </summary>
    protected void UnRegisterEvents()
    {
        if (m_stateTransitionDictionary != null &&
            m_stateTransitionDictionary.Count > 0)
        {
            EventManager eventManager = m_parentBehavior.gameObject.GetComponentInChildren<EventManager>();
            if (eventManager)
            {
                foreach (var transition in m_stateTransitionDictionary)
                {
                    eventManager.UnregisterEvent(transition.Key, StateTransitionHandler);
                }
            }
        }
    }

    /// <summary>
    /// Installed as every child's CompleteDelegate: ActionComplete updates wrapper state first,
    /// then this wrapper's listener is told, with the wrapper as the instance.
    /// </summary>
    public void OnStateAbilityComplete(AbilityInstance a_instance, GameActionContext a_context)
    {
        ActionComplete(a_context);
        if (m_actionComplete != null)
        {
            m_actionComplete(this, a_context);
        }
    }

    /// <summary>
    /// Applies m_sNextState only if it names a built state, and needs a current state beforehand.
    /// The outgoing child releases the UI slot and is deactivated if active; the incoming child
    /// gets the shared UI pieces with null for the cooldown sprite.
    /// </summary>
    public void SetState()
    {
        if (m_stateDictionary.ContainsKey(m_sNextState))
        {
            CurrentInstance.UnSetAbilityUISlot();
            if (CurrentInstance.Active)
                CurrentInstance.Deactivate();
            m_previousInstanceState = m_currentState;
            m_currentState = m_stateDictionary[m_sNextState];
            SwapAbilityUI(CurrentInstance.Template);
            CurrentInstance.SetAbilityUI(m_uiObject, null, m_uiIconSprite, m_uiActivationTimerSprite, m_uiTimerLabel, m_uiCancelSprite);
            // Entering a non-default state plays the transition tweens for the state left;
            // entering the default state stops them and resets the button.
            if (m_currentState.DefaultState == false)
            {
                PlayButtonStateTransition(m_previousInstanceState);
            }
            else
            {
                StopButtonStateTransition();
                PlayButtonDeactivate();
            }
            // States needing no target re-enable targeting. For a state that needs one, targeting
            // stays disabled unless the parent's acquire-target behavior already holds an object
            // that passes the new child's ValidateTarget.
            if (CurrentInstance.RequiresTarget == false)
            {
                TargetingDisabled = false;
            }
            else
            {
                TargetingDisabled = true;
                if (ParentBehavior &&
                    ParentBehavior.DataCacheBehavior &&
                    ParentBehavior.DataCacheBehavior.AcquireTargetBehavior)
                {
                    UnityEngine.GameObject activeTargetObject = ParentBehavior.DataCacheBehavior.AcquireTargetBehavior.TargetObject;
                    if (activeTargetObject && CurrentInstance.ValidateTarget(activeTargetObject))
                    {
                        TargetingDisabled = false;
                    }
                }
            }
        }
        // Cleared even when the name was not found, so an unknown pending name is dropped rather
        // than retried on each Tick.
        m_sNextState = string.Empty;
    }

    /// <summary>
    /// Returns true for the current state without queuing, true after queuing a built state, false
    /// for an unknown one. For example with current A and B pending, SetNextState("A") returns true
    /// and leaves B pending; a later known name overwrites an earlier one. Needs a current state.
    /// </summary>
    public bool SetNextState(string a_stateName)
    {
        if (m_currentState.StateName == a_stateName)
            return true;

        if (m_stateDictionary.ContainsKey(a_stateName))
        {
            m_sNextState = a_stateName;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tick waits while the ability is queued or invoked, so the state does not change under a
    /// running invoke; ActionComplete clears m_bInvoked and tries again.
    /// </summary>
    protected bool CanSwitchState()
    {
        if (string.IsNullOrEmpty(m_sNextState) || m_bIsQueued || m_bInvoked)
            return false;
        return true;
    }

    /// <summary>
    /// This and the following forwards fall back to the base only when no child is current.
    /// </summary>
    public override void DrawReticle()
    {
        if (CurrentInstance != null)
            CurrentInstance.DrawReticle();
        else
            base.DrawReticle();
    }

    public override void RemoveReticle()
    {
        if (CurrentInstance != null)
            CurrentInstance.RemoveReticle();
        else
            base.RemoveReticle();
    }

    public override void DisplayNotification(AbilityNotificationType a_notificationType)
    {
        if (CurrentInstance != null)
            CurrentInstance.DisplayNotification(a_notificationType);
        else
            base.DisplayNotification(a_notificationType);
    }

    public override void NotifyAbilityDisabled()
    {
        if (CurrentInstance != null)
            CurrentInstance.NotifyAbilityDisabled();
        else
            base.NotifyAbilityDisabled();
    }

    public override void IssueFailNotification()
    {
        if (CurrentInstance != null)
            CurrentInstance.IssueFailNotification();
        else
            base.IssueFailNotification();
    }

    /// <summary>
    /// Draws nothing with no current child; there is no base fallback.
    /// </summary>
    public override void OnDrawGizmos()
    {
        if (CurrentInstance != null)
        {
            CurrentInstance.OnDrawGizmos();
        }
    }
    #endregion Methods 
}
