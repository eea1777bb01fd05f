/*
 * Tracks one ability's runtime state for an owning game object: it takes per-instance logic clones
 * and settings from an AbilityTemplate, picks a target logic by targeting type, and drives the
 * activate, invoke, cancel and cooldown cycle. Activate and Invoke gather targets, filter them by
 * line of sight, test invoke requirements and hand a GameActionContext to the GameActionBehavior.
 * The completion callbacks then start cooldowns and reset the active, invoked and target state.
 * Tick counts cooldown and duration down by Time.deltaTime and refreshes the ability button, so it
 * needs calling once per frame. Initialize has to run before use, and FinalCleanUp at teardown, so
 * that event registrations on the source's EventManager stay paired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the mutable per-owner state for an ability. Most read-only settings are read from Template
/// on every access rather than stored here.
/// </summary>
public class AbilityInstance
{
  /// <summary>
  /// Leaves template, source and parent behavior unset; in that state only the properties that test
  /// m_abilityTemplate first return their defaults.
  /// </summary>
  public AbilityInstance()
  {
  }

  /// <summary>
  /// Stores the template, owner and parent behavior, then fills m_logicList with the Clone() result
  /// of each non-null logic entry, so StartLogic and StopLogic work on this instance's list rather
  /// than on the template's entries. A null or empty list leaves m_logicList empty.
  /// </summary>
  public AbilityInstance(AbilityTemplate a_abilityTemplate, GameObject a_source, AbilityBehavior a_parentBehavior, SerializedList a_logicList)
  {
    m_abilityTemplate = a_abilityTemplate;
    m_source = a_source;
    m_parentBehavior = a_parentBehavior;

    if ((a_logicList != null) && (a_logicList.Count > 0))
    {
      foreach(ExtendedAbilityLogic logicTemplate in a_logicList)
      {
        if (logicTemplate == null)
        {
          continue;
        }
        m_logicList.Add(logicTemplate.Clone());
      }
    }
  }

  /// <summary>
  /// Signature for CompleteDelegate. ActionComplete calls it after cooldown and duration handling
  /// but before the context and targets are cleared, so handlers can still read Context and
  /// TargetList.
  /// </summary>
  public delegate void ActionCompleteDelegate(AbilityInstance a_instance, GameActionContext a_context);

  /// <summary>
  /// Tween group ids passed to UIUtils.ReenableTweens and StopTweens by the button methods below;
  /// each selects the group of tweens on the ability button that a UI state plays or stops.
  /// </summary>
  protected static int TG_INSTANT_FIRST_PRESS = 2;
  protected static int TG_AI_FIRST_PRESS = 3;
  protected static int TG_AI_UNPRESS = 4;
  protected static int TG_AI_INSTANT = 5;
  protected static int TG_AI_HOLD = 6;
  protected static int TG_MS_TRANSITION = 7;
  protected static int TG_EFFECT_START = 8;
  protected static int TG_EFFECT_END = 9;
  protected static int TG_INSTANT_DEPRESSED = 10;
  protected static int TG_COOLDOWN_ENDED = 50;

  protected static string SUBSYTEM = "ABILITYINSTANCE";

  /// <summary>
  /// Forwards to Template without a null check, like most template-backed properties here; only the
  /// properties that test m_abilityTemplate first fall back to a default.
  /// </summary>
  public virtual GameAction AbilityAction
  {
    get { return Template.AbilityAction; }
  }

  public AbilityInfo.Category AbilityCategory
  {
    get { return m_abilityCategory; }
    set { m_abilityCategory = value; }
  }

  public virtual int AbilityId
  {
    get { return Template.AbilityId; }
  }

  public virtual GameAction ActivateAction
  {
    get { return Template.ActivateAction; }
  }

  public virtual bool Active
  {
    get { return m_bActive; }
    set { m_bActive = value; }
  }

  public virtual ActivationType ActivateType
  {
    get { return Template.m_activationType; }
  }

  public virtual bool AllowCancel { get; set; }

  public virtual bool WasCanceled { get; set; }

  public virtual bool AllowExternalCancel
  {
    get { return Template.AllowExternalCancel; }
  }

  /// <summary>
  /// Returns false instead of reading the template when none is assigned; the sibling properties
  /// below use the same guard with false or 0 as the default.
  /// </summary>
  public virtual bool BlockMovementUntilTouchUp {
    get {
      if(!m_abilityTemplate) {
        return false;
      }
      return m_abilityTemplate.m_bBlockMovementUntilTouchUp;
    }
  }

  public virtual bool BlockMovementWhileActive
  {
    get {
      if(!m_abilityTemplate) {
        return false;
      }
      return m_abilityTemplate.BlockMovementWhileActive;
    }
  }

  public virtual GameAction CancelAction
  {
    get { return Template.CancelAction; }
  }

  public ActionCompleteDelegate CompleteDelegate
  {
    get { return m_actionComplete; }
    set { m_actionComplete = value; }
  }

  public virtual GameActionContext Context
  {
    get { return m_actionContext; }
  }

  public float CoolDown
  {
    get { return m_fCoolDown; }
    set { m_fCoolDown = value; }
  }

  public virtual float CoolDownOverride
  {
    get { return m_fCooldownOverride; }
    set { m_fCooldownOverride = value; }
  }

  public virtual float CoolDownAdjustment
  {
    get { return m_fCooldownAdjustment; }
    set { m_fCooldownAdjustment = value; }
  }

  /// <summary>
  /// Setting the level immediately republishes the template's per-level key values through
  /// UpdateKeyValues. The level also selects the AbilityLevelData that Range, MinimumRange and the
  /// cooldown getters read.
  /// </summary>
  public int CurrentLevel
  {
    get { return m_nCurrentLevel; }
    set { m_nCurrentLevel = value; UpdateKeyValues(); }
  }

  /// <summary>
  /// Number of outstanding Disable calls not yet matched by Enable; Enabled is true only while this
  /// is 0.
  /// </summary>
  public int DisableCount
  {
    get { return m_iDisableCount; }
  }

  public virtual bool DisableTargetingWhileActive
  {
    get {
      if (!m_abilityTemplate) {
        return false;
      }
      return m_abilityTemplate.m_bDisableTargetingWhileActive;
    }
  }

  public virtual bool DragToSelectTarget
  {
    get {
      if (!m_abilityTemplate) {
        return false;
      }
      return m_abilityTemplate.m_bDragToSelectTarget;
    }
  }

  public virtual float EarlyOutThreshold
  {
    get {
      if (!m_abilityTemplate) {
        return 0.0f;
      }
      return m_abilityTemplate.EarlyOutThreshold;
    }
  }

  public virtual bool ForceStopOnCancel
  {
    get {
      if (!m_abilityTemplate) {
        return false;
      }
      return m_abilityTemplate.ForceStopOnCancel;
    }
  }

  public virtual bool HideDurationFromUI
  {
    get {
      if(!m_abilityTemplate) {
        return false;
      }
      return m_abilityTemplate.m_bHideDurationFromUI;
    }
  }


  /// <summary>
  /// Setting Duration also restarts the countdown at the same value, e.g. Duration = 5 gives a
  /// 5-second countdown that Tick lowers. OnDurationExpire sets it to 0 to clear both fields.
  /// </summary>
  public virtual float Duration
  {
    get { return m_totalDuration; }
    set { m_totalDuration = value; m_fDurationCountdown = value; }
  }

  public virtual float DurationCountdown
  {
    get { return m_fDurationCountdown; }
    set { m_fDurationCountdown = value; }
  }

  public virtual bool IgnoreAnimState
  {
    get { return m_abilityTemplate.m_bIgnoreAnimState; }
  }

  public virtual bool IgnoreKnockbackDisable
  {
    get { return m_abilityTemplate.m_bIgnoreKnockbackDisable; }
  }

  public virtual bool IgnoreTargetPosition
  {
    get { return m_abilityTemplate.IgnoreTargetPosition; }
  }

  /// <summary>
  /// True from a successful Invoke until ActionComplete or CancelActionComplete clears it; Activate
  /// and Invoke both refuse to start while it is set.
  /// </summary>
  public bool Invoked
  {
    get { return m_bInvoked; }
  }

  public virtual bool InvokeOnReactivate
  {
    get { return m_abilityTemplate.m_bInvokeOnReactivate; }
  }

  public bool IsStaticAbility
  {
    get { return m_abilityCategory == AbilityInfo.Category.Static; }
  }

  public bool IsPushAbility
  {
    get { return m_abilityCategory == AbilityInfo.Category.Push; }
  }

  /// <summary>
  /// Reads true only when targeting is not disabled and no Disable call is outstanding. Writes are
  /// dropped while the ability is locked for the level and otherwise go through Enable or Disable,
  /// so writing false twice needs two true writes to re-enable.
  /// </summary>
  public virtual bool Enabled
  {
    get { return !TargetingDisabled && m_iDisableCount == 0; }
    set {
      if (m_bLockedForLevel) {
        return;
      }
      if (value) {
        Enable();
      }
      else {
        Disable();
      }
    }
  }

  public virtual ExpireAction ExpireAction
  {
    get { return m_abilityTemplate.m_eDurationExpireAction; }
  }

  public ExtendedAbilityLogic Logic
  {
    get { return m_abilityLogic; }
  }

  /// <summary>
  /// Reads the current level's data; a level the template has no entry for yields 0, as Range below
  /// also does.
  /// </summary>
  public float MinimumRange
  {
    get
    {
      AbilityLevelData levelData = GetLevelData();
      return levelData == null ? 0 : levelData.m_fAttackMinRange;
    }
  }

  public virtual bool MustHaveTargetToInvoke
  {
    get { return m_abilityTemplate.m_bMustHaveTargetToInvoke; }
  }

  public int NumUses
  {
    get { return m_nUseCount; }
    set { m_nUseCount = value; }
  }

  public virtual bool OverrideStartCooldown { get; set; }

  public virtual Vector3 OverrideTargetLocation { get; set; }

  public virtual GameObject OverrideTargetObject { get; set; }

  public virtual bool OverrideTargetData { get; set; }

  public virtual MultiStateAbilityInstance ParentInstance { get; set; }

  public virtual bool PassiveAbility { get; set; }

  public virtual bool PassivelyActive { get; set; }

  public AbilityBehavior ParentBehavior
  {
    get { return m_parentBehavior; }
  }

  public bool Queued
  {
    get { return m_bIsQueued; }
    set { m_bIsQueued = value; }
  }

  public float Range
  {
    get
    {
      AbilityLevelData levelData = GetLevelData();
      return levelData == null ? 0 : levelData.m_fAttackRange;
    }
  }

  public virtual bool Ranged
  {
    get { return Template.Ranged; }
  }

  public virtual bool ReadyToInvoke { get; set; }

  public virtual RequirementList InvokeRequirements
  {
    get { return Template.m_InvokeRequirements; }
  }

  public virtual SpecificSoundGroup InvokeFailSound
  {
    get { return Template.m_InvokeFailSound; }
  }

  public virtual bool RequiresTarget
  {
    get { return Template.m_bRequiresTarget; }
  }

  public virtual GameObject Reticle { get; set; }

  public GameObject Source
  {
    get { return m_source; }
  }

  public virtual bool StopOnActivate
  {
    get { return Template.StopOnActivate; }
  }

  public virtual bool StopOnInvoke
  {
    get { return Template.StopOnInvoke; }
  }

  public virtual bool TargetingDisabled
  {
    get { return m_bTargetingDisabled; }
    set { m_bTargetingDisabled = value; ToggleUI(); }
  }

  public virtual List<GameObject> TargetList
  {
    get { return m_currentTargets; }
  }

  /// <summary>
  /// First entry of the current target list, or null when the list is missing or empty. The list is
  /// the one last built by GetTargets, Activate or Invoke, and ActionComplete clears it.
  /// </summary>
  public virtual GameObject Target
  {
    get {
      if ((m_currentTargets == null) || (m_currentTargets.Count <= 0)) {
        return null;
      }

      return m_currentTargets[0];
    }
  }


  public AbilityTemplate Template
  {
    get { return m_abilityTemplate; }
  }

  /// <summary>
  /// True for the two activate-then-invoke activation types; Activate arms its time-out timer only
  /// for these same two types.
  /// </summary>
  public virtual bool UseActivateInvoke
  {
    get {
      return ((Template.m_activationType == ActivationType.AT_ACTIVATE_INVOKE_HOLD) ||
             (Template.m_activationType == ActivationType.AT_ACTIVATE_INVOKE_INSTANT));
    }
  }

  public virtual bool ControlsInput {
    get {
      return Template.m_controlsInput;
    }
  }

  /*
   * Public Methods
   */

  public void AdjustActiveCooldown(float a_adjustment)
  {
    // Only shortens a running cooldown; with none running the adjustment is ignored. The remainder
    // is clamped at 0, e.g. 2 s left with an adjustment of 3 gives 0, and Tick then finds
    // m_bIsOnCooldown still set and calls EndCoolDown on its next run.
    if (m_fCoolDown <= 0f) {
      return;
    }

    m_fCoolDown -= a_adjustment;
    if (m_fCoolDown < 0f) {
      m_fCoolDown = 0f;
    }

    UpdateUICooldown(true);
  }

  public virtual void CancelPassive()
  {
    // Ends a passive ability's active phase: clears PassivelyActive, plays the cancel action if it
    // has keyframes, reports to the parent behavior and resets the button tweens.
    PassivelyActive = false;
    PlayCancelAction();
    m_parentBehavior.PassiveAbilityCancelled(this);
    PlayButtonDeactivate(m_uiObject);
  }

  public virtual void Cancel(bool a_bPlayCancelAction, params CommandActionData[] a_extraData)
  {
    // Acts only on an invoked ability that allows cancelling and still has an action context;
    // otherwise it returns with no side effects.
    if (!AllowCancel) {
      return;
    }

    if (!m_bInvoked) {
      return;
    }

    if (m_actionContext == null) {
      return;
    }

    // WasCanceled makes the next StartCoolDown prefer the cancel cooldown. The stop time is
    // captured only while the main ability action plays, and StartCoolDown compares it with
    // EarlyOutThreshold to pick the early-out cooldown.
    WasCanceled = true;
    if (m_actionContext.Action == Template.AbilityAction) {
      m_fActionStopTime = m_actionContext.CurrentActionTime;
    }
    // The running action is stopped before the cancel action starts, because StartAction replaces
    // m_actionContext and Stop would otherwise act on the new cancel context.
    Stop();
    if (a_bPlayCancelAction) {
      PlayCancelAction(a_extraData);
    }

    PlayButtonDeactivate();
  }

  public virtual void Cleanup()
  {
    // Stops every logic entry before clearing the list, so a later StartLogic has nothing left to
    // start. EndDurationCountdown runs the expire action if a countdown is still positive.
    StopLogic();
    PlayButtonDeactivate();
    m_logicList.Clear();
    OverrideTargetObject = null;
    EndDurationCountdown();
    UpdateUITimer(true);
  }

  public virtual bool CanInvoke()
  {
    // Invokable only when off cooldown, enabled, with no unexpired tracked monster effect, and,
    // for abilities whose UI follows the element behavior, once that element's duration has run
    // out. OnAbilityButtonPressed uses this only to decide whether to play press feedback.
    return !m_bIsOnCooldown && Enabled && ((m_monsterEffect == null) || (m_monsterEffect.Expired)) &&
      (!Template.m_bUseElementBehaviorForUI || (ParentBehavior.DataCacheBehavior.ElementBehavior.Duration <= 0f));
  }

  protected virtual void Disable()
  {
    // Each call adds one to the disable count and kills any pending activation time-out, so an
    // ability disabled while active will not be auto-invoked or auto-cancelled by that timer.
    m_iDisableCount++;
    ToggleUI();
    KillActivationTimer();
  }

  public virtual void DrawReticle()
  {
    // The reticle is detached from the source so it stays at the target point instead of following
    // the owner. For tile targeting it snaps, unrotated, to the center of the tile under
    // OverrideTargetLocation and stays put if there is no tile map or tile there; other types use
    // the raw location.
    if(Reticle) {
      Transform reticleTransform = Reticle.transform;
      reticleTransform.parent = null;
      Reticle.SetActive(true);
      if (Template.TargetingType == TargetType.TS_TILE) {
        GameTileMap tileMap = MonsterClient.Instance.TileMap;
        if (tileMap) {
          GameTileInfo tileInfo = tileMap.Template.GetTileInfo(OverrideTargetLocation);
          if (tileInfo != null) {
            Vector3 pos = tileMap.Template.GetTileCenter(tileInfo.Coord);
            reticleTransform.position = pos;
            reticleTransform.rotation = Quaternion.identity;
          }
        }
      }
      else {
        Reticle.transform.position = OverrideTargetLocation;
      }
    }
  }

  protected virtual void Enable()
  {
    // Undoes one Disable and clamps at 0, so extra Enable calls cannot bank credit: two Enable
    // calls from 0 followed by one Disable still leave a count of 1 and the ability disabled.
    m_iDisableCount--;
    m_iActivateTimerId = 0;

    if (m_iDisableCount < 0)
    {
      m_iDisableCount = 0;
    }

    ToggleUI();
  }

  public virtual void EndCoolDown(bool a_forceChildren = false)
  {
    AbilityInstance instance = this;
    // Does nothing while locked for the level, which keeps the full overlay set by
    // DisableAbilityButton. Otherwise clears the cooldown flag and remaining time, recolors the
    // button, optionally ends the current child of a multi-state instance, refreshes the fill and
    // plays the finished tween group.
    if(m_bLockedForLevel) {
      return;
    }
    m_bIsOnCooldown = false;
    m_fCoolDown = 0f;
    SetUIButtonColorState();
    if (a_forceChildren && instance is MultiStateAbilityInstance) {
      ((MultiStateAbilityInstance)instance).CurrentInstance.EndCoolDown(false);
    }

    UpdateUICooldown(true);
    PlayCooldownFinishedEffect();
  }

  protected virtual void EndDurationCountdown()
  {
    // A countdown still running here counts as expiring now, so the template's expire action runs
    // before both duration fields are zeroed and the timer label is cleared.
    if(m_fDurationCountdown > 0f) {
      OnDurationExpire();
    }
    m_fDurationCountdown = 0f;
    m_totalDuration = 0f;
    UpdateUITimer(true);
  }

  public virtual void FinalCleanUp()
  {
    // Unregisters the same template event lists that RegisterForEvents added, then drops the
    // enable and disable event maps so OnEnableEvent and OnDisableEvent return early from then on.
    UnregisterEvents();
    if (m_enableEventDictionary != null) {
      m_enableEventDictionary.Clear();
      m_enableEventDictionary = null;
    }

    if (m_disableEventDictionary != null) {
      m_disableEventDictionary.Clear();
      m_disableEventDictionary = null;
    }
  }

  public virtual void ForceEnable()
  {
    // Clears every outstanding Disable at once, unlike Enable, and does not check the level lock
    // that the Enabled setter honours.
    m_iDisableCount = 0;
    ToggleUI();
  }

  public List<GameObject> GetTargets(bool a_bUseSourceLocation = false)
  {
    // Without a target logic the previous target list is kept and filtered again. With
    // RequiresLOS, a target stays only if HasLineOfSight returns true for it, and line targeting
    // also passes the source's forward direction. The filtered list replaces m_currentTargets'
    // contents in place and is returned, so callers share the instance's list.
    if(m_targetLogic != null) {
      m_currentTargets = m_targetLogic.GetTargets(this, a_bUseSourceLocation);
    }

    if ((bool)m_abilityTemplate && m_abilityTemplate.RequiresLOS) {
      List<GameObject> remove = new List<GameObject>();

      foreach (GameObject target in m_currentTargets) {
        if (Template.TargetingType == TargetType.TS_LINE &&
            MonsterClientUtility.HasLineOfSight(m_source, target, m_source.transform.forward, 3.0f, (int)Constants.OBSTACLE_MASK, null, Constants.OBSTACLE_LAYER)) {
          remove.Add(target);
        }
        else if (Template.TargetingType != TargetType.TS_LINE &&
            MonsterClientUtility.HasLineOfSight(m_source, target, 3.0f, (int)Constants.OBSTACLE_MASK, null, Constants.OBSTACLE_LAYER)) {
          remove.Add(target);
        }
      }
      m_currentTargets.Clear();
      m_currentTargets.AddRange(remove);
    }

    return m_currentTargets;
  }

  public List<GameObject> GetTargets(float a_fDistanceOverride, bool a_bUseSourceLocation = false)
  {
    // Same flow as the overload above with a distance override passed to the target logic; here
    // the line-of-sight test never passes the forward direction.
    if(m_targetLogic != null) {
      m_currentTargets = m_targetLogic.GetTargets(this, a_fDistanceOverride, a_bUseSourceLocation);
    }

    if ((bool)m_abilityTemplate && m_abilityTemplate.RequiresLOS) {
      List<GameObject> remove = new List<GameObject>();

      foreach (GameObject target in m_currentTargets) {
        if (MonsterClientUtility.HasLineOfSight(m_source, target, 3.0f, (int)Constants.OBSTACLE_MASK, null, Constants.OBSTACLE_LAYER)) {
          remove.Add(target);
        }
      }
      m_currentTargets.Clear();
      m_currentTargets.AddRange(remove);
    }

    return m_currentTargets;
  }

  protected virtual void KillActivationTimer()
  {
    // An id above 0 means a timer is pending; the id is reset to 0 after killing so a second call
    // does nothing.
    if (m_iActivateTimerId > 0) {
      TimerWheel.sm_Instance.KillTimer(m_iActivateTimerId);
      m_iActivateTimerId = 0;
    }
  }

  /// <summary>
  /// Callback form handed to TimerWheel.AddTimer in Activate; it forwards to the parameterless
  /// handler.
  /// </summary>
  public virtual void OnActiveTimerExpire(TimerWheel.Timer a_timer)
  {
    OnActiveTimerExpire();
  }

  public virtual void OnActiveTimerExpire()
  {
    // Clears the id first since the timer has already fired. The template chooses the outcome:
    // invoke through the parent behavior, otherwise clear the parent's active ability if
    // cancel-on-timeout is set; with neither flag only the timer label is cleared.
    m_iActivateTimerId = 0;
    if (m_abilityTemplate.m_bInvokeOnActiveTimeOut) {
      ParentBehavior.InvokeAbility(AbilityId, false);
    }
    else if (m_abilityTemplate.m_bCancelOnActiveTimeOut) {
      ParentBehavior.ClearActiveAbility(true);
    }

    UpdateUITimer(true);
  }

  public virtual void OnDurationExpire()
  {
    // EA_ENDABILITY ends through the parent when this is its current invoked ability, else stops
    // this instance's running context directly. EA_CANCELABILITY uses CancelPassive for a passive
    // ability and Cancel otherwise, which does nothing unless the ability is cancellable and
    // invoked. EA_NOTHING and EA_REINVOKE take no action here.
    switch (m_abilityTemplate.m_eDurationExpireAction)
    {
      case ExpireAction.EA_ENDABILITY:
      {
        if (m_parentBehavior && m_parentBehavior.CurrentInvokedAbility == this) {
          m_parentBehavior.ForceEnd(false);
        }
        else if (Context != null) {
          m_actionBehavior.Stop(Context, true);
        }
        break;
      }

      case ExpireAction.EA_CANCELABILITY:
      {
        if (PassiveAbility) {
          CancelPassive();
        }
        else {
          Cancel(true);
        }
        break;
      }

      case ExpireAction.EA_NOTHING:
      {
        break;
      }
      
      case ExpireAction.EA_REINVOKE:
      {
        break;
      }
    }

    // The cooldown starts here when the template ties it to duration expiry, and ActionComplete
    // skips StartCoolDown under the same flag. Setting Duration to 0 clears both total and
    // countdown so Tick does not fire this again.
    if (m_abilityTemplate.m_bStartCooldownOnDurationExpire) {
      StartCoolDown();
    }
    UpdateUITimer(true);
    Duration = 0f;
  }

  public virtual void PlayCancelAction(params CommandActionData[] a_extraData)
  {
    // Skipped when there is no cancel action, it has no keyframes, or one is already playing.
    // m_bIsCanceling stays set until CancelActionComplete, and Invoke refuses to run while it is
    // set.
    if (CancelAction == null || !CancelAction.HasKeyFrames || m_bIsCanceling) {
      return;
    }

    StartAction(CancelAction, null, CancelActionComplete, a_extraData);
    m_bIsCanceling = true;
  }

  public virtual void PlayInvokeFailSound()
  {
    // Plays the template's fail sound group and bank on the parent behavior's object.
    AudioManager.Instance().Play(m_parentBehavior.gameObject, InvokeFailSound.m_soundGroup, InvokeFailSound.m_soundBank);
  }

  public virtual void RemoveReticle()
  {
    // Reparents the reticle under the source before hiding it, undoing DrawReticle's detachment; a
    // reticle already hidden is left as is.
    if (Reticle && Reticle.activeInHierarchy) {
      Reticle.transform.parent = Source.transform;
      Reticle.SetActive(false);
    }
  }

  public virtual bool StartAction(GameAction a_action, List<GameObject> a_targetList, GameActionContext.Del a_delegate, params CommandActionData[] a_extraData)
  {
    // Refuses actions without keyframes. Only the main ability action demands targets when
    // RequiresTarget is set; activate and cancel actions may start with an empty or null list.
    // Returns true once the context is built, whether or not a GameActionBehavior was found to run
    // it.
    if (a_action == null || !a_action.HasKeyFrames) {
      return false;
    }

    if (a_action == Template.AbilityAction) {
      if (RequiresTarget) {
        if (a_targetList == null || a_targetList.Count <= 0) {
          return false;
        }
      }
    }

    // The completion callback is the caller's delegate, or ActionComplete by default. The new
    // context replaces m_actionContext, so later Stop, Cancel and Deactivate calls act on this
    // action.
    if (a_delegate != null) {
      m_actionContext = new GameActionContext(ParentBehavior.m_pCoreObject, a_action, null, a_delegate);
    }
    else {
      m_actionContext = new GameActionContext(ParentBehavior.m_pCoreObject, a_action, null, ActionComplete);
    }

    // Null entries in the extra data are skipped; each other entry is added to the context as
    // given.
    if (a_extraData != null) {
      foreach (CommandActionData commandActionData in a_extraData)
      {
        if (commandActionData != null) {
          m_actionContext.AddData(commandActionData);
        }
      }
    }

    //Adding targets to the context.
    if (a_targetList != null) {
      CommandTargetData targetData = new CommandTargetData(a_targetList);
      m_actionContext.AddData(targetData);
    }

    //Initialize the position data.
    {
      // Position data has three cases. With OverrideTargetData set, the override object and
      // location are used and IgnoreTargetPosition only switches the attack direction to the
      // player position. Otherwise the first target's transform is used, with the player position
      // as target point when IgnoreTargetPosition is set. With no targets the target point is the
      // player position; PlayerPosition is not assigned when there is no source.
      CommandPositionData positionData = new CommandPositionData();

      if(m_source) {
        positionData.PlayerPosition = m_source.transform.position;
      }

      if (OverrideTargetData) {
        if (OverrideTargetObject != null) {
          positionData.TargetTransform = OverrideTargetObject.transform;
        }
        else {
          positionData.TargetTransform = null;
        }
        positionData.TargetPosition = OverrideTargetLocation;

        if (Template.IgnoreTargetPosition) {
          positionData.UsePlayerPosForAttackDirection = true;
        }
        else {
          positionData.UsePlayerPosForAttackDirection = false;
        }
      }
      else if (a_targetList != null && a_targetList.Count > 0) {
        positionData.TargetTransform = a_targetList[0].gameObject.transform;

        if (Template.IgnoreTargetPosition) {
          positionData.TargetPosition = positionData.PlayerPosition;
        }
        else {
          positionData.TargetPosition = positionData.TargetTransform.position;
        }
      }
      else {
        positionData.TargetTransform = null;
        positionData.TargetPosition = positionData.PlayerPosition;
      }
    
      m_actionContext.AddData(positionData);
    }

    {
      AbilityInstanceActionData abilityData = new AbilityInstanceActionData(this);
      m_actionContext.AddData(abilityData);

      // Agility scaling applies only when this is the parent's basic attack and the owner's actor
      // type is monster. The agility table entry is looked up by TotalAgility cast to int, and a
      // missing entry or IgnoreAgility on the template gives a scale of 1.
      if (m_parentBehavior.DataCacheBehavior && m_parentBehavior.DataCacheBehavior.ActorData && m_parentBehavior.BasicAttack == this && m_parentBehavior.DataCacheBehavior.ActorData.m_ActorType == ActorType.AT_Monster) {
        AgilityDataTableEntry entry = MonsterClient.Instance.AgilityDataTable.GetAgilityDataTableEntry((int)m_parentBehavior.DataCacheBehavior.ActorData.TotalAgility);
        if(entry != null && !Template.IgnoreAgility) {
          m_actionContext.SetDurationScale(entry.m_attackAnimationScale);
        }
        else {
          m_actionContext.SetDurationScale(1.0f);
        }
      }

    }

    if (m_actionBehavior) {
      m_actionBehavior.StartAction(m_actionContext, Template.AbilityAction.QueueAction);
    }

    // Starting the main ability action arms the duration countdown from the template; Tick lowers
    // it and calls OnDurationExpire when it reaches 0.
    if (a_action == Template.AbilityAction && Template.Duration > 0f) {
      m_fDurationCountdown = Template.Duration;
    }

    return true;
  }

  public virtual void StartCoolDown(float a_coolDownTime = 0)
  {
    float cooldown = 0f;
    // Picks the cooldown in priority order: the early-out time when the last stop time lies
    // between 0 and EarlyOutThreshold, then the cancel time after a cancel if positive, then the
    // computed default when no positive time was passed, else the passed time. E.g. a threshold of
    // 0.5 and a stop time of 0.3 gives the early-out cooldown even after a cancel.
    if (EarlyOutThreshold > 0f && m_fActionStopTime >= 0f && m_fActionStopTime <= EarlyOutThreshold) {
      cooldown = GetEarlyOutCooldownTime();
    }
    else if(WasCanceled && GetCancelCooldownTime() > 0f) {
      cooldown = GetCancelCooldownTime();
    }
    else if (a_coolDownTime <= 0) {
      cooldown = GetCooldownTime();
    }
    else {
      cooldown = a_coolDownTime;
    }

    // The stop time returns to its -1 sentinel so an early-out choice applies to one cooldown
    // only. A child of a multi-state instance hands the chosen time to its parent instead of
    // cooling down itself.
    m_fActionStopTime = -1f;

    if(ParentInstance != null) {
      ParentInstance.StartCoolDown(cooldown);
    }
    else {
      m_bIsOnCooldown = true;
      SetUIButtonColorState();
      m_fCoolDown = cooldown;
    }
  }

  public void StartLogic(bool a_bFreshInstance)
  {
    // Does nothing while locked for the level. A fresh start runs every logic entry; later starts
    // skip entries marked RunOnce so they are not started twice. Initialize makes the fresh call.
    if(m_bLockedForLevel) {
      return;
    }

    if ((m_logicList != null) && (m_logicList.Count > 0)) {
      foreach (ExtendedAbilityLogic logic in m_logicList)
      {
        if (logic == null) {
          continue;
        }
        if (!a_bFreshInstance && logic.RunOnce) {
          continue;
        }
        else {
          logic.StartLogic(this);
        }
      }
    }
  }

  public void Stop()
  {
    if (m_actionBehavior == null || m_actionContext == null) {
      return;
    }

    m_actionBehavior.Stop(m_actionContext, true);
  }

  public void StopLogic()
  {
    // Stops each logic entry in list order; the constructor only ever adds non-null clones to this
    // list.
    foreach (ExtendedAbilityLogic logic in m_logicList)
    {
      logic.StopLogic();
    }
  }

  public virtual bool TestRequirements(List<GameObject> a_targetList)
  {
    // An empty requirement list passes without building any data. Otherwise the target is the
    // override object, else the first target, else none; the location is the override point, the
    // target's position, or the parent's position when IgnoreTargetPosition is set or nothing is
    // targeted. Owner, target data and this instance are wrapped in one EventParticipant for the
    // test.
    if (InvokeRequirements.GetRequirements().Count <= 0)
    {
      return true;
    }

    EventParticipant participant = new EventParticipant();
    TargetingData targetingData = new TargetingData();
    EffectEventData effectEventData = new EffectEventData();
    effectEventData.SetOwner(m_source);

    if (a_targetList != null) {
      targetingData.TargetList = a_targetList;
    }

    if (OverrideTargetData)
    {
      if (OverrideTargetObject != null) {
        targetingData.Target = OverrideTargetObject;
        effectEventData.SetTarget(OverrideTargetObject);
      }
      targetingData.TargetLocation = OverrideTargetLocation;
      effectEventData.SetTargetPosition(OverrideTargetLocation);
    }
    else if (a_targetList != null && a_targetList.Count > 0) {
      targetingData.Target = a_targetList[0];
      effectEventData.SetTarget(targetingData.Target);
      if (Template.IgnoreTargetPosition) {
        targetingData.TargetLocation = ParentBehavior.gameObject.transform.position;
        effectEventData.SetTargetPosition(targetingData.TargetLocation.Value);
      }
      else {
        targetingData.TargetLocation = targetingData.Target.transform.position;
        effectEventData.SetTargetPosition(targetingData.TargetLocation.Value);
      }
    }
    else {
      targetingData.Target = null;
      effectEventData.SetTarget(null);
      targetingData.TargetLocation = ParentBehavior.gameObject.transform.position;
      effectEventData.SetTargetPosition(targetingData.TargetLocation.Value);
    }

    participant.AddData(targetingData);
    participant.AddData(effectEventData);

    AbilityData abilityData = new AbilityData();
    abilityData.Instance = this;
    participant.AddData(abilityData);

    return InvokeRequirements.TestRequirement(participant);
  }

  protected virtual void RegisterForEvents()
  {
    // Registers on the first EventManager found under the source; without a source or manager
    // nothing is registered. Cooldown events start a cooldown whenever they fire, and the element
    // events are registered only for abilities whose UI follows the element behavior.
    if(m_source) {
      EventManager eventMgr = m_source.GetComponentInChildren<EventManager>();
      if(eventMgr) {
        // Cancel Events
        if ((Template.m_ActiveStateCancelEvents != null) && (Template.m_ActiveStateCancelEvents.Count > 0))
        {
          foreach (Events eventType in Template.m_ActiveStateCancelEvents)
          {
            eventMgr.RegisterForEvent(eventType, OnActiveCancelEvent);
          }
        }
        if ((Template.m_InvokedStateCancelEvents != null) && (Template.m_InvokedStateCancelEvents.Count > 0))
        {
          foreach (Events eventType in Template.m_InvokedStateCancelEvents)
          {
            eventMgr.RegisterForEvent(eventType, OnInvokeCancelEvent);
          }
        }
        if ((Template.m_cooldownEvents != null)) {
          foreach(Events eventType in Template.m_cooldownEvents) {
            eventMgr.RegisterForEvent(eventType, OnCooldownEvent);
          }
        }
        if(Template.m_bUseElementBehaviorForUI) {
          eventMgr.RegisterForEvent(Events.EVENT_ON_ELEMENT_ACTIVATE, OnElementActivate);
          eventMgr.RegisterForEvent(Events.EVENT_ON_ELEMENT_DEACTIVATE, OnElementDeactivate);
          eventMgr.RegisterForEvent(Events.EVENT_ON_ELEMENT_REFRESH, OnElementRefresh);
        }
      }
    }
  }

  protected virtual void UnregisterEvents()
  {
    // Mirrors RegisterForEvents list by list. It reads the template lists at call time, so they
    // need to match what was registered for every handler to be removed.
    if(m_source) {
      EventManager eventMgr = m_source.GetComponentInChildren<EventManager>();
      if(eventMgr) {
        // Cancel Events
        if ((Template.m_ActiveStateCancelEvents != null) && (Template.m_ActiveStateCancelEvents.Count > 0))
        {
          foreach (Events eventType in Template.m_ActiveStateCancelEvents)
          {
            eventMgr.UnregisterEvent(eventType, OnActiveCancelEvent);
          }
        }
        if ((Template.m_InvokedStateCancelEvents != null) && (Template.m_InvokedStateCancelEvents.Count > 0))
        {
          foreach (Events eventType in Template.m_InvokedStateCancelEvents)
          {
            eventMgr.UnregisterEvent(eventType, OnInvokeCancelEvent);
          }
        }
        if ((Template.m_cooldownEvents != null)) {
          foreach(Events eventType in Template.m_cooldownEvents) {
            eventMgr.UnregisterEvent(eventType, OnCooldownEvent);
          }
        }
        if(Template.m_bUseElementBehaviorForUI) {
          eventMgr.UnregisterEvent(Events.EVENT_ON_ELEMENT_ACTIVATE, OnElementActivate);
          eventMgr.UnregisterEvent(Events.EVENT_ON_ELEMENT_DEACTIVATE, OnElementDeactivate);
          eventMgr.UnregisterEvent(Events.EVENT_ON_ELEMENT_REFRESH, OnElementRefresh);
        }
      }
    }
  }

  public virtual bool ValidateTarget(GameObject a_targetObject)
  {
    // Delegates to the template with the parent object as source and the given object as target.
    return m_abilityTemplate.ValidateTarget(m_parentBehavior.gameObject, a_targetObject);
  }

  public virtual float GetCooldownTime()
  {
    // A non-negative override wins outright; the field starts at -1, meaning no override.
    // Otherwise the level's base time minus the adjustment is used, e.g. base 10 with adjustment 2
    // gives 8. The result is not clamped, and a cooldown of 0 or less is ended by the next Tick.
    if (CoolDownOverride >= 0f)
    {
      return CoolDownOverride;
    }
    return GetBaseCooldownTime() - m_fCooldownAdjustment;
  }

  public virtual float GetBaseCooldownTime()
  {
    // The level-less getters below all read the current level; the overloads taking a level read
    // that level's data and return 0 when the template has no entry for it.
    return GetBaseCooldownTime(CurrentLevel);
  }

  public float GetBaseCooldownTime(int a_nLevel)
  {
    AbilityLevelData levelData = m_abilityTemplate.GetLevelData(a_nLevel);
    return levelData == null ? 0 : levelData.m_fBaseCoolDownTime;
  }

  public virtual float GetEarlyOutCooldownTime()
  {
    return GetEarlyOutCooldownTime(CurrentLevel);
  }

  public float GetEarlyOutCooldownTime(int a_nLevel)
  {
    AbilityLevelData levelData = m_abilityTemplate.GetLevelData(a_nLevel);
    return levelData == null ? 0 : levelData.m_fEarlyOutCoolDownTime;
  }

  public virtual float GetCancelCooldownTime()
  {
    return GetCancelCooldownTime(CurrentLevel);
  }

  public float GetCancelCooldownTime(int a_nLevel)
  {
    AbilityLevelData levelData = m_abilityTemplate.GetLevelData(a_nLevel);
    return levelData == null ? 0 : levelData.m_fCancelCoolDownTime;
  }

  public float GetConeAngle()
  {
    return GetConeAngle(CurrentLevel);
  }

  public float GetConeAngle(int a_nLevel)
  {
    AbilityLevelData levelData = m_abilityTemplate.GetLevelData(a_nLevel);
    return levelData == null ? 0 : levelData.m_fConeAngle;
  }

  public float GetConeDistance()
  {
    return GetConeDistance(CurrentLevel);
  }

  public float GetConeDistance(int a_nLevel)
  {
    AbilityLevelData levelData = m_abilityTemplate.GetLevelData(a_nLevel);
    return levelData == null ? 0 : levelData.m_fConeDistance;
  }

  public float GetPointAoeRadius()
  {
    return GetPointAoeRadius(CurrentLevel);
  }

  public float GetPointAoeRadius(int a_nLevel)
  {
    AbilityLevelData levelData = m_abilityTemplate.GetLevelData(a_nLevel);
    return levelData == null ? 0 : levelData.m_fPointAoeRadius;
  }

  public virtual float GetDamage()
  {
    // Returns the owner's TotalAttackValue, or 0 when the parent behavior, data cache or actor
    // data is missing; the ability level does not enter into it.
    float baseDamage = 0;
    if (ParentBehavior && ParentBehavior.DataCacheBehavior && ParentBehavior.DataCacheBehavior.ActorData) {
      baseDamage = ParentBehavior.DataCacheBehavior.ActorData.TotalAttackValue;
    }
    return baseDamage;
  }

  public virtual AbilityLevelData GetLevelData()
  {
    // May return null for a level the template lacks; Range and MinimumRange turn that into 0.
    return m_abilityTemplate.GetLevelData(m_nCurrentLevel);
  }

  public float GetLineTargetDistance()
  {
    return GetLineTargetDistance(CurrentLevel);
  }

  public float GetLineTargetDistance(int a_nLevel)
  {
    AbilityLevelData levelData = m_abilityTemplate.GetLevelData(a_nLevel);
    return levelData == null ? 0 : levelData.m_fLineTargetDistance;
  }

  public float GetLineWidth()
  {
    return GetLineWidth(CurrentLevel);
  }

  public float GetLineWidth(int a_nLevel)
  {
    AbilityLevelData levelData = m_abilityTemplate.GetLevelData(a_nLevel);
    return levelData == null ? 0 : levelData.m_fLineWidth;
  }

  public virtual bool IsOnCooldown()
  {
    return m_bIsOnCooldown;
  }

  public virtual bool Activate(params CommandActionData[] a_extraData)
  {
    // Refuses while invoked, on cooldown or without a template; once past this check it returns
    // true even if no activate action was started. The stop time is reset to -1 so an earlier stop
    // cannot trigger the early-out cooldown.
    if (m_bInvoked || m_bIsOnCooldown || !m_abilityTemplate) {
      return false;
    }

    m_bActive = true;
    m_fActionStopTime = -1f;
    m_currentTargets.Clear();
    if (DisableTargetingWhileActive && m_parentBehavior) {
      ParentBehavior.ToggleTargeting(false);
    }

    if (ActivateAction != null && ActivateAction.HasKeyFrames) {
      // Targets are gathered only for an activate action with keyframes; without one the target
      // list stays empty after the Clear above. The line-of-sight filter keeps targets that have
      // line of sight, as in GetTargets.
      m_currentTargets = (m_targetLogic == null) ? new List<UnityEngine.GameObject>() : m_targetLogic.GetTargets(this, false);
      if ((bool)m_abilityTemplate && m_abilityTemplate.RequiresLOS) {
        List<GameObject> remove = new List<GameObject>();

        foreach (GameObject target in m_currentTargets) {
          if (MonsterClientUtility.HasLineOfSight(m_source, target, 3.0f, (int)Constants.OBSTACLE_MASK, null, Constants.OBSTACLE_LAYER)) {
            remove.Add(target);
          }
        }
        m_currentTargets.Clear();
        m_currentTargets.AddRange(remove);

        // The playing flag is set only when StartAction succeeds; ActivateActionComplete clears
        // it, and Deactivate uses it to stop a still-running activate action.
        if (StartAction(ActivateAction, m_currentTargets, ActivateActionComplete)) {
          m_bIsPlayingActivateAction = true;
        }
      }
      else if (StartAction(ActivateAction, m_currentTargets, ActivateActionComplete)) {
        m_bIsPlayingActivateAction = true;
      }
    }

    if ((ActivateType == ActivationType.AT_ACTIVATE_INVOKE_HOLD) || (ActivateType == ActivationType.AT_ACTIVATE_INVOKE_INSTANT))
    {
      // The time-out timer is armed only for the activate-then-invoke types, only when the
      // template asks to invoke or cancel on time-out, and only for a positive limit. Its id is
      // kept so Disable, Deactivate and Invoke can kill it.
      if (m_abilityTemplate.m_bInvokeOnActiveTimeOut || m_abilityTemplate.m_bCancelOnActiveTimeOut) {
        if (m_abilityTemplate.m_fActiveTimeLimit > 0) {
          m_iActivateTimerId = TimerWheel.sm_Instance.AddTimer(m_abilityTemplate.m_fActiveTimeLimit, false, false, OnActiveTimerExpire);
        }
      }
    }

    return true;
  }

  protected virtual void ActivateActionComplete(GameActionContext a_pContext, bool a_bWasStopped = false)
  {
    // Only clears the playing flag, whether the activate action finished or was stopped; Active is
    // left for Invoke or Deactivate to clear.
    m_bIsPlayingActivateAction = false;
  }

  protected virtual void ActionComplete(GameActionContext a_pContext, bool a_bWasStopped = false)
  {
    // A cooldown starts here unless the template defers it to duration expiry, the ability follows
    // the element behavior, or OverrideStartCooldown is set. With start-on-effect-expire set, only
    // a stopped action starts it here; a natural finish leaves it to OnEffectEnd.
    if (!Template.m_bStartCooldownOnDurationExpire && !OverrideStartCooldown && !m_abilityTemplate.m_bUseElementBehaviorForUI) {
      if(!m_abilityTemplate.m_bStartCooldownOnEffectExpire || a_bWasStopped) {
        StartCoolDown();
      }
    }

    m_bInvoked = false;

    // A passive ability stays passively active after its action instead of ending its duration
    // countdown; CancelPassive later clears that state.
    if (PassiveAbility) {
      PassivelyActive = true;
    }
    else {
      EndDurationCountdown();
    }

    if(m_actionComplete != null) {
      m_actionComplete(this, a_pContext);
    }

    // Clearing the override flag here means the next use has to set OverrideTargetData again for
    // StartAction and TestRequirements to use override targets.
    m_actionContext = null;
    m_bActive = false;
    OverrideTargetData = false;
    m_currentTargets.Clear();

    // Restores the parent's targeting that Activate turned off for abilities that disable
    // targeting while active.
    if (DisableTargetingWhileActive && m_parentBehavior) {
      ParentBehavior.ToggleTargeting(true);
    }
  }

  protected virtual void CancelActionComplete(GameActionContext a_pContext, bool a_bWasStopped = false)
  {
    // Ends any running duration first, which may run the template's expire action, then starts a
    // cooldown unless one is already running or the same flags as in ActionComplete prevent it.
    // Afterwards the instance is idle: not invoked, not canceling, not active, not passively
    // active, and cancellable again.
    EndDurationCountdown();
    if (!IsOnCooldown() && !OverrideStartCooldown && !m_abilityTemplate.m_bUseElementBehaviorForUI) {
      if(!m_abilityTemplate.m_bStartCooldownOnEffectExpire || a_bWasStopped) {
        StartCoolDown();
      }
    }

    m_bInvoked = false;
    m_bIsCanceling = false;
    m_actionContext = null;
    m_bActive = false;
    PassivelyActive = false;
    AllowCancel = true;
    if (OverrideTargetData)
    {
      OverrideTargetData = false;
    }
  }

  public virtual void Initialize()
  {
    // Needs both a template and a parent behavior and returns without any setup otherwise. It
    // resets the per-use flags, initializes the template's three actions for the source, and finds
    // the GameActionBehavior under the parent that StartAction and Stop use.
    if(!m_abilityTemplate || !m_parentBehavior) {
      return;
    }

    OverrideTargetData = false;
    OverrideTargetObject = null;
    OverrideTargetLocation = Vector3.zero;
    OverrideStartCooldown = false;
    ReadyToInvoke = false;
    TargetingDisabled = false;
    PassiveAbility = Template.PassiveAbility;
    PassivelyActive = false;
    AllowCancel = true;
    WasCanceled = false;
    ParentInstance = null;

    m_abilityTemplate.ActivateAction.Initialize(m_source);
    m_abilityTemplate.AbilityAction.Initialize(m_source);
    m_abilityTemplate.CancelAction.Initialize(m_source);

    m_actionBehavior = m_parentBehavior.gameObject.GetComponentInChildren<GameActionBehavior>();

    // Chooses the target logic from the targeting type; a type not listed leaves m_targetLogic
    // unchanged, and while it is null Activate and Invoke work with an empty target list.
    switch(m_abilityTemplate.TargetingType) 
    {
    case TargetType.TS_ARC:
      m_targetLogic = new ArcTargetLogic();
      break;
    case TargetType.TS_CONE:
      m_targetLogic = new ConeTargetLogic();
      break;
    case TargetType.TS_LINE:
      m_targetLogic = new LineTargetLogic();
      break;
    case TargetType.TS_RADIAL:
      m_targetLogic = new RadialTargetLogic();
      break;
    case TargetType.TS_TILE:
      m_targetLogic = new TileTargetLogic();
      break;
    case TargetType.TS_SINGLE_UNIT:
      m_targetLogic = new SingleUnitTargetLogic();
      break;
    case TargetType.TS_MONSTER:
      m_targetLogic = new MonsterAbilityTargetLogic();
      break;
    }

    // An effect id of 0 means the button does not follow a monster effect; otherwise
    // MonsterEffectUpdate is registered for that effect's updates on the parent's EffectBehavior.
    if (m_abilityTemplate.m_monsterEffectIDForUI != 0) {
      EffectBehavior eBehavior = m_parentBehavior.GetComponentInChildren<EffectBehavior>();
      eBehavior.RegisterUpdateDelegate(m_abilityTemplate.m_monsterEffectIDForUI, MonsterEffectUpdate);
    }

    RegisterForEvents();
    // The reticle comes from the pool and starts hidden under the source; DrawReticle detaches and
    // shows it, RemoveReticle reattaches and hides it.
    if(Template.ReticleObject) {
      Reticle = MonsterClient.Instance.PoolManager.RequestObject(Template.ReticleObject);
      if (Reticle != null) {
        PoolManager.SetObjectParent(Reticle.transform, Source.transform);
        Reticle.SetActive(false);
      }
    }

    // Texts are keyed by notification type, and the map exists only when the template lists
    // notifications, so DisplayNotification returns early otherwise. Dictionary.Add throws on a
    // repeated key, so each type may appear once.
    if(m_abilityTemplate.m_abilityNotifications.Count > 0) {
      m_notificationDictionary = new Dictionary<AbilityNotificationType, LocalizationText>();
      foreach(AbilityNotification notification in m_abilityTemplate.m_abilityNotifications) {
        if (notification == null) {
          continue;
        }
        m_notificationDictionary.Add(notification.m_notificationType, notification.m_notificationText);
      }
    }
    // Setting the level through the property pushes the level-1 key values; the logic entries then
    // start as a fresh instance, so RunOnce entries run too.
    CurrentLevel = 1;
    StartLogic(true);
  }

  public virtual bool Deactivate(bool a_bPlayCancelAction = true)
  {
    // Button tweens are reset and the time-out timer killed even for an inactive ability; the rest
    // only runs while active, and the method always returns true.
    PlayButtonDeactivate();
    KillActivationTimer();

    if (m_bActive)
    {
      if (DisableTargetingWhileActive && m_parentBehavior) {
        ParentBehavior.ToggleTargeting(true);
      }

      // A small positive stop time falls within any EarlyOutThreshold of 0.01 or more, so a
      // release before invoking makes StartCoolDown pick the early-out cooldown; -1 means no stop
      // was recorded.
      if (!m_bInvoked) {
        m_fActionStopTime = 0.01f; // Charge start time is 0. Need to differentiate the two.
      }

      m_bActive = false;
      ReadyToInvoke = false;
      RemoveReticle();

      // A still-playing activate action is stopped and its context dropped; with no behavior or
      // context to stop, only the flag is cleared.
      if (m_bIsPlayingActivateAction) {
        //It hasn't been queued up yet, just remove it
        if(m_actionBehavior != null && m_actionContext != null) {
          m_actionBehavior.Stop(m_actionContext, true);
          m_actionContext = null;
        }
        else {
          m_bIsPlayingActivateAction = false;
        }
      }

      if (a_bPlayCancelAction)
      {
        PlayCancelAction();
      }
    }
    return true;
  }

  public virtual bool Invoke(params CommandActionData[] a_extraData)
  {
    // Refuses while already invoked, on cooldown, without a template, or while a cancel action
    // plays. Queued state, cancel flag and cooldown override are reset and the time-out timer
    // killed before targets are gathered, so a pending auto-invoke cannot fire a second time.
    if (m_bInvoked || m_bIsOnCooldown || !m_abilityTemplate || m_bIsCanceling) {
      return false;
    }

    m_currentTargets.Clear();
    SetAbilityUIQueued(false);
    Queued = false;
    WasCanceled = false;
    OverrideStartCooldown = false;

    KillActivationTimer();
    m_currentTargets = (m_targetLogic == null) ? new List<UnityEngine.GameObject>() : m_targetLogic.GetTargets(this, false);

    if ((bool)m_abilityTemplate && m_abilityTemplate.RequiresLOS) {
      List<GameObject> remove = new List<GameObject>();

      foreach (GameObject target in m_currentTargets) {
        if (MonsterClientUtility.HasLineOfSight(m_source, target, 3.0f, (int)Constants.OBSTACLE_MASK, null, Constants.OBSTACLE_LAYER)) {
          remove.Add(target);
        }
      }
      m_currentTargets.Clear();
      m_currentTargets.AddRange(remove);
    }

    // A target-required ability with no targets fails quietly, while a failed requirement test
    // below also shows the fail notification, plays the fail sound and cancel action, and sets
    // OverrideStartCooldown so that cancel's completion does not start a cooldown.
    if(MustHaveTargetToInvoke && m_currentTargets.Count <= 0) {
      return false;
    }

    if (!TestRequirements(m_currentTargets))
    {
      OverrideStartCooldown = true;

      IssueFailNotification();
      PlayInvokeFailSound();
      PlayCancelAction();
      return false;
    }

    // Use count and invoked flag change only when the action really started; a failure leaves
    // Active and the reticle as they were.
    if (StartAction(AbilityAction, m_currentTargets, ActionComplete, a_extraData)) {
      m_bInvoked = true;
      m_nUseCount++;
    }
    else {
      return false;
    }

    RemoveReticle();
    m_bActive = false;
    ReadyToInvoke = false;
    // Hold and countdown activation types keep the cancel sprite visible after invoking; the other
    // types hide it.
    if (Template.m_activationType != ActivationType.AT_ACTIVATE_INVOKE_HOLD && Template.m_activationType != ActivationType.AT_INSTANT_COUNTDOWN) {
      SetCancelSprite(false);
    }

    return true;
  }

  public virtual void Tick()
  {
    // Counts the cooldown down by the frame time; when it reaches 0, EndCoolDown clears the flag
    // and UI, e.g. 0.02 left with a 0.033 frame ends it this frame. A flag left set with no
    // remaining time, as after AdjustActiveCooldown or a cooldown of 0, ends on the next Tick.
    if (m_fCoolDown > 0f) {
      float dt = Time.deltaTime;
      m_fCoolDown -= dt;
      if (m_fCoolDown <= 0f)
      {
        EndCoolDown();
        m_fCoolDown = 0f;
        UpdateUICooldown(true);
      }
      UpdateUICooldown();
    }
    else if (m_bIsOnCooldown)
    {
      EndCoolDown();
    }

    // Expires once per countdown: OnDurationExpire sets Duration to 0, which keeps this branch
    // from firing again.
    if (m_fDurationCountdown > 0f) {
      m_fDurationCountdown -= Time.deltaTime;
      if (m_fDurationCountdown <= 0f)
      {
        OnDurationExpire();
      }
    }

    // UI refresh runs every tick; each of these methods returns early when its UI element is not
    // bound.
    SetUIButtonColorState();
    UpdateUITimer();
    UpdateUIActivationTimer();

    // A finished action timer is dropped so the UI timers fall back to the duration countdown or
    // the monster effect.
    if (m_actionTimer != null && m_actionTimer.Expired()) {
      m_actionTimer = null;
    }
  }

  protected void UpdateKeyValues()
  {
    // Skipped without a parent object, without a KeyValueBehavior on it, or for a level of 0 or
    // below. For each usable key the value at index level-1 is written, and levels past the end
    // reuse the last value: with values {5, 8}, level 1 writes 5 and level 3 writes 8. Entries
    // with no key or no values are skipped.
    if (m_parentBehavior == null || m_parentBehavior.gameObject == null || CurrentLevel <= 0) {
      return;
    }

    KeyValueBehavior kvb = m_parentBehavior.gameObject.GetComponent<KeyValueBehavior>();
    if (kvb == null) {
      return;
    }

    foreach(KeyValueList list in Template.KVList) {
      if(list == null || list.m_key == null || list.m_key == string.Empty || list.m_valueList == null || list.m_valueList.Count == 0) {
        continue;
      }

      float value = 0f;

      if (CurrentLevel <= list.m_valueList.Count) {
        value = list.m_valueList[CurrentLevel - 1];
      }
      else {
        value = list.m_valueList[list.m_valueList.Count - 1];
      }

      kvb.SetValue(list.m_key, value);
    }
  }

  /// <summary>
  /// While an action timer is set it takes priority in both UI timer displays; Tick drops it once
  /// it expires.
  /// </summary>
  public void StartAbilityActionTimer(ActionTimerContextData a_actionTimer) {
    m_actionTimer = a_actionTimer;
  }

  public void StopAbilityActionTimer() {
    m_actionTimer = null;
  }

  protected virtual void OnActiveCancelEvent(EventParticipant a_participant, Events a_event)
  {
    // Only cancels an active ability. A move event is ignored while the owner's agent reports
    // movement blocked, so move input then does not cancel. The parent's current active ability is
    // cleared through the parent; any other instance deactivates itself and plays its cancel
    // action.
    if(!Active) {
      return;
    }
    if(a_event == Events.EVENT_MOVE && ParentBehavior && ParentBehavior.DataCacheBehavior && ParentBehavior.DataCacheBehavior.AgentBehavior && ParentBehavior.DataCacheBehavior.AgentBehavior.MovementBlocked) {
      return;
    }
    if (m_parentBehavior.CurrentActiveAbility == this) {
      m_parentBehavior.ClearActiveAbility(true);
    }
    else {
      Deactivate(a_bPlayCancelAction: true);
    }
  }

  protected virtual void OnInvokeCancelEvent(EventParticipant a_participant, Events a_event)
  {
    // Ignored unless invoked. For the parent's current invoked ability the event goes to the
    // parent's own cancel handling; any other invoked instance cancels itself with its cancel
    // action.
    if (!m_bInvoked) {
      return;
    }
    if (m_parentBehavior.CurrentInvokedAbility == this) {
      m_parentBehavior.OnCancelEvent(a_participant, a_event);
    }
    else {
      Cancel(true);
    }
  }

  protected virtual void OnDisableEvent(EventParticipant a_participant, Events a_event)
  {
    // Only events present in the disable map act; a null requirement list disables
    // unconditionally, otherwise the participant has to pass it. Each passing event adds one
    // Disable through the Enabled setter, which is ignored while locked.
    if (m_disableEventDictionary == null) {
      return;
    }

    if (!m_disableEventDictionary.ContainsKey(a_event)) {
      return;
    }

    RequirementList requirements = m_disableEventDictionary[a_event];
    if (requirements == null || requirements.TestRequirement(a_participant)) {
      Enabled = false;
    }
  }

  /// <summary>
  /// Any registered cooldown event starts a cooldown through StartCoolDown's normal selection, and
  /// a running cooldown is restarted with the new time.
  /// </summary>
  protected virtual void OnCooldownEvent(EventParticipant a_participant, Events a_event) {
    StartCoolDown();
  }

  /// <summary>
  /// For abilities following the element behavior, activation swaps to the active icon,
  /// deactivation restores the icon and starts the cooldown, and a refresh only updates the timer
  /// label.
  /// </summary>
  protected virtual void OnElementActivate(EventParticipant a_participant, Events a_event) {
    OnEffectStart();
  }

  protected virtual void OnElementDeactivate(EventParticipant a_participant, Events a_event) {
    OnEffectEnd();
    StartCoolDown();
  }

  protected virtual void OnElementRefresh(EventParticipant a_participant, Events a_event) {
    UpdateUITimer();
  }

  protected virtual void OnEnableEvent(EventParticipant a_participant, Events a_event)
  {
    // Mirror of OnDisableEvent: each passing event undoes one Disable through the Enabled setter.
    if (m_enableEventDictionary == null) {
      return;
    }

    if (!m_enableEventDictionary.ContainsKey(a_event)) {
      return;
    }

    RequirementList requirements = m_enableEventDictionary[a_event];
    if (requirements == null || requirements.TestRequirement(a_participant)) {
      Enabled = true;
    }
  }

  protected virtual void OnSelectTarget(EventParticipant a_participant, Events a_event)
  {
    // Only matters for abilities that require a target: losing the target disables once while
    // enabled, and a new target enables once. A target lost while already disabled adds no further
    // Disable.
    if (a_participant != null && RequiresTarget)
    {
      TargetingData data = a_participant.GetDataByType<TargetingData>();
      if (data != null)
      {
        if (data.Target == null && Enabled)
        {
          Enabled = false;
        }
        else if (data.NewTarget)
        {
          Enabled = true;
        }
      }
    }
  }

  public virtual void ToggleUI()
  {
    // Only recolors the button; it runs whenever the disable count or the targeting flag changes.
    SetUIButtonColorState();
  }

  public virtual void UpdateUICooldown(bool a_forceUpdate = false)
  {
    // With a monster effect tracked, the overlay hides while invoked or while the effect runs and
    // shows again afterwards; without one it is shown only for abilities not tied to an effect id.
    // The fill is remaining over full cooldown, e.g. 3 of 12 seconds gives 0.25, written when
    // forced or when the overlay is visible.
    if(m_uiCooldownSprite != null) {
      if(m_monsterEffect != null) {
        if ((m_bInvoked || m_monsterEffect.ActiveDuration > 0f) && (bool)m_uiCooldownSprite.gameObject.activeInHierarchy) {
          m_uiCooldownSprite.gameObject.SetActive(false);
        }
        else if(!m_bInvoked && m_monsterEffect.ActiveDuration <= 0f && !m_uiCooldownSprite.gameObject.activeInHierarchy) {
          m_uiCooldownSprite.gameObject.SetActive(true);
        }
      }
      else if(m_abilityTemplate.m_monsterEffectIDForUI == 0 && !m_uiCooldownSprite.gameObject.activeInHierarchy) {
        m_uiCooldownSprite.gameObject.SetActive(true);
      }

      if (a_forceUpdate || m_uiCooldownSprite.gameObject.activeInHierarchy) {
        m_uiCooldownSprite.fillAmount = CoolDown / GetCooldownTime();
      }
    }
  }

  public void PlayCooldownFinishedEffect() {
    if (m_uiObject != null) {
      // Replays the cooldown-ended tween group on the bound button, if any.
      UIUtils.ReenableTweens(m_uiObject, TG_COOLDOWN_ENDED, false, true, true, false);
    }
  }

  public virtual void UpdateUITimer(bool a_bClearTimer = false)
  {
    // Takes the first available time source: the action timer's remaining time, a running duration
    // countdown, the element behavior's duration, then the monster effect's time left; with none
    // the label is left unchanged. Clearing or hiding the duration blanks it. The value is rounded
    // up, so 2.1 seconds shows as 3 and 0 shows nothing.
    if (m_uiTimerLabel == null) {
      return;
    }

    float dt = 0f;
    if (!HideDurationFromUI && !a_bClearTimer) {
      if (m_actionTimer != null) {
        dt = m_actionTimer.Duration - m_actionTimer.Delta();
      }
      else if (m_totalDuration > 0 && m_fDurationCountdown > 0f) {
        dt = m_fDurationCountdown;
      }
      else if (Template.m_bUseElementBehaviorForUI) {
        dt = ParentBehavior.DataCacheBehavior.ElementBehavior.Duration;
      }
      else if (m_monsterEffect != null) {
        dt = m_monsterEffect.ActiveDuration;
      }
      else {
        return;
      }
    }

    if (dt > 0) {
      m_uiTimerLabel.text = Mathf.Ceil(dt).ToString();
    }
    else {
      m_uiTimerLabel.text = string.Empty;
    }
  }

  public virtual void UpdateUIActivationTimer()
  {
    // Fills the glow sprite with a timer fraction. An action timer's elapsed fraction is inverted
    // so the fill drains, e.g. 1 of 4 seconds elapsed gives 0.25, shown as 0.75; a duration
    // countdown shows remaining over total directly. An expired or absent timer gives an empty
    // fill.
    if (m_uiActivationTimerSprite == null) {
      return;
    }

    ///Linear timer
    bool timeOut = true;
    float time = 0f;
    bool reverse = false;

    if (m_actionTimer != null) {
      if (!m_actionTimer.Expired()) {
        time = m_actionTimer.Delta() / m_actionTimer.Duration;
        timeOut = false;
        reverse = true;
      }
    }
    else if (m_fDurationCountdown > 0) {
      time = DurationCountdown / Duration;
      timeOut = false;
    }
    else if(m_monsterEffect != null) {
      timeOut = m_monsterEffect.Expired;
      time = m_monsterEffect.ActiveDuration / m_monsterEffect.Duration;
    }
    
    if(timeOut) {
      m_uiActivationTimerSprite.fillAmount = 0;
    }
    else {
      if (reverse) {
        time -= 1f;
        time = -time;
      }

      m_uiActivationTimerSprite.fillAmount = time;
    }
  }

  public virtual void SetUIButtonColorState()
  {
    // Uses the sector's cooldown color while disabled or cooling down and white otherwise; if
    // sector constants are missing, a disabled button stays white.
    if (MonsterClient.Instance == null || m_uiObject == null || m_uiIconSprite == null) {
      return;
    }

    bool enabled = Enabled && !m_bIsOnCooldown;
    if (!enabled && MonsterClient.Instance.SectorConstants != null) {
      m_uiIconSprite.color = MonsterClient.Instance.SectorConstants.m_abilityButtonCooldownColor;
    } else {
      m_uiIconSprite.color = Color.white;
    }
  }

  public virtual void UnSetAbilityUISlot()
  {
    // Drops the UI references so the UI update methods return early until a slot is bound again.
    m_uiObject = null;
    m_uiCooldownSprite = null;
    m_uiIconSprite = null;
    m_uiActivationTimerSprite = null;
    m_uiTimerLabel = null;
  }

  public virtual void SetAbilityUI(GameObject a_uiObject, UISprite a_cooldownSprite, UISprite a_iconSprite, UISprite a_activationTimerSprite, UILabel a_timerLabel, UISprite a_cancelSprite) 
  {
    // Binds the supplied UI parts directly; unlike SetAbilityUISlot it adds no press listener and
    // does not set m_uiInitialized, which OnAbilityButtonPressed checks.
    m_uiObject = a_uiObject;
    m_uiCooldownSprite = a_cooldownSprite;
    m_uiIconSprite = a_iconSprite;
    m_uiActivationTimerSprite = a_activationTimerSprite;
    m_uiTimerLabel = a_timerLabel;
    m_uiCancelSprite = a_cancelSprite;
  }

  public virtual void SetAbilityUISlot(GameObject a_uiObject)
  {
    m_uiObject = a_uiObject;
    // Child sprites are matched by exact name; other sprites are left alone, and a missing part
    // leaves its field as before. The cooldown overlay starts hidden with its fill set from the
    // current cooldown, and the cancel sprite starts transparent.
    UISprite[] sprites = a_uiObject.GetComponentsInChildren<UISprite>();
    for(int i = 0; i < sprites.Length; ++i) {
      UISprite sprite = sprites[i];
      if(sprite.name == "sprite_cooldown") {
        m_uiCooldownSprite = sprite;
        m_uiCooldownSprite.fillAmount = CoolDown / GetCooldownTime();
        NGUITexture.SetSprite(m_uiCooldownSprite, Template.m_cooldownStateIcon);
        m_uiCooldownSprite.gameObject.SetActive(false);
      }
      else if(sprite.name == "sprite_ability_icon") {
        m_uiIconSprite = sprite;
      }
      else if(sprite.name == "sprite_glow2") {
        m_uiActivationTimerSprite = sprite;
      }
      else if (sprite.name == "sprite_cancel") {
        m_uiCancelSprite = sprite;
        m_uiCancelSprite.alpha = 0f;
      }
    }

    // The template icon is applied only when both an atlas and a sprite name are set; if no icon
    // sprite was found, the method returns here, skipping the timer label, the press listener and
    // the input delay.
    if(m_abilityTemplate.m_iconAtlas != null && !string.IsNullOrEmpty(m_abilityTemplate.m_iconSpriteName)) {
      if(m_uiIconSprite == null) {
        return;
      }
      if(m_uiIconSprite.atlas != m_abilityTemplate.m_iconAtlas) {
        m_uiIconSprite.atlas = m_abilityTemplate.m_iconAtlas;
      }
      m_uiIconSprite.spriteName = m_abilityTemplate.m_iconSpriteName;
      if(m_uiIconSprite.GetAtlasSprite() == null) {
      }
    }

    UILabel labelCandidate = a_uiObject.GetComponentInChildren<UILabel>();
    if(labelCandidate != null) {
      m_uiTimerLabel = labelCandidate;
      m_uiTimerLabel.text = string.Empty;
    }

    UIEventListener listener = UIEventListener.Get(a_uiObject);
    // Presses on the slot call OnAbilityButtonPressed. WaitToValidateInput sets m_uiInitialized
    // one frame later, so a press in the frame the slot is bound is ignored.
    listener.onPress += OnAbilityButtonPressed;

    ToggleUI();
    m_parentBehavior.StartCoroutine(WaitToValidateInput());
  }

  private System.Collections.IEnumerator WaitToValidateInput() {
    yield return null;
    m_uiInitialized = true;
  }

  public virtual void DisableAbilityButton()
  {
    // Disables before setting the lock, because the Enabled setter ignores writes while locked,
    // and shows the overlay fully filled. Without a cooldown sprite only the lock is set and the
    // disable count is not raised.
    if(m_uiCooldownSprite != null) {
      Enabled = false;
      m_uiCooldownSprite.gameObject.SetActive(true);
      m_uiCooldownSprite.fillAmount = 1f;
    }
    m_bLockedForLevel = true;
  }

  public virtual void EnableAbilityButton()
  {
    // Unlocks first so the Enabled write is accepted, then undoes one Disable, hides the overlay
    // and replays the first-press tween group.
    m_bLockedForLevel = false;
    if(m_uiCooldownSprite != null) {
      Enabled = true;
      m_uiCooldownSprite.fillAmount = 0f;

      m_uiCooldownSprite.gameObject.SetActive(false);
      UIUtils.ReenableTweens(m_uiObject, TG_INSTANT_FIRST_PRESS, true, true, true, false);
    }
  }

  public virtual void SetAbilityUIQueued(bool a_queued)
  {
    Queued = a_queued;
  }

  private void MonsterEffectUpdate(MonsterEffect a_effect) {
    // Tracks the latest instance reported for the template's effect id. An update whose active
    // duration equals the full duration counts as the effect starting; an expired one ends it and
    // drops the tracked effect.
    if(m_monsterEffect == null || m_monsterEffect != a_effect) {
      m_monsterEffect = a_effect;
    }
    UpdateUITimer();
    if(a_effect.ActiveDuration == a_effect.Duration) {
      OnEffectStarted(a_effect);
    }
    else if (a_effect.Expired) {
      OnEffectEnd(a_effect);
      m_monsterEffect = null;
    }
  }

  protected virtual void OnEffectStarted(MonsterEffect a_effect)
  {
    OnEffectStart();
  }

  /// <summary>
  /// Swaps in the active-state icon and plays the effect-start tweens, only when a button is bound.
  /// </summary>
  protected virtual void OnEffectStart() {
    if(m_uiObject != null) {
        if(m_uiIconSprite != null) {
          NGUITexture.SetSprite(m_uiIconSprite, Template.m_activeStateIcon);
        }
        UIUtils.ReenableTweens(m_uiObject, TG_EFFECT_START, true, true, true, true);
    }
  }

  protected virtual void OnEffectEnd(MonsterEffect a_effect)
  {
    // Always restores the button; the cooldown starts only for the template's own effect id and
    // only when the template defers cooldown to effect expiry, the case ActionComplete leaves for
    // this method.
    OnEffectEnd();
    if(a_effect == null) {
      return;
    }
    if(a_effect.EffectId != m_abilityTemplate.m_monsterEffectIDForUI || !m_abilityTemplate.m_bStartCooldownOnEffectExpire) {
      return;
    }
    StartCoolDown();
  }

  protected virtual void OnEffectEnd() {
    // Restores the template's atlas and icon, stops the effect-start tweens and plays the
    // effect-end ones.
    if(m_uiObject != null) {
      if (m_uiIconSprite != null) {
        m_uiIconSprite.atlas = Template.m_iconAtlas;
        m_uiIconSprite.spriteName = Template.m_iconSpriteName;
      }
      UIUtils.StopTweens(m_uiObject, TG_EFFECT_START, true, true, true, true);
      UIUtils.ReenableTweens(m_uiObject, TG_EFFECT_END, true, true, true, false);
    }
  }

  public virtual void OnAbilityButtonPressed(GameObject a_abilityButton, bool a_pressed)
  {
    // Acts only on press-down, after the slot's one-frame delay, and while a game manager exists
    // and the game has not ended.
    if(!a_pressed || !m_uiInitialized || !MonoSingleton<BaseClient>.HasInstance || MonsterClient.Instance.GameManager == null || MonsterClient.Instance.GameManager.IsGameEnded()){
      return;
    }

    // Pressing an already invoked ability only raises the invoked-button-press event carrying this
    // instance and its id, then returns.
    if(Invoked) {
      EventParticipant participant = new EventParticipant();
      AbilityData abilityData = new AbilityData();
      abilityData.SetAbilityId(Template.AbilityId);
      abilityData.Instance = this;
      participant.AddData(abilityData);
      m_parentBehavior.DataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_INVOKED_ABILITY_BUTTON_PRESS, participant);
      return;
    }

    // The first accepted press also marks the game as started.
    if(!MonsterClient.Instance.GameManager.IsGameStarted()) {
      MonsterClient.Instance.GameManager.SetGameStarted(true);
    }

    // While on cooldown only a passively active ability gets past here.
    if(IsOnCooldown() && !PassivelyActive) {
      return;
    }

    bool isDead = false;
    if (m_parentBehavior.DataCacheBehavior != null && m_parentBehavior.DataCacheBehavior.ActorData != null) {
      isDead = m_parentBehavior.DataCacheBehavior.ActorData.IsDead;
    }
    // Press feedback, a click or cancel sound chosen by the cancel sprite's visibility plus the
    // activate tweens, plays only for an idle, living, invokable ability; the parent's
    // InvokeAbility below is called in every case that reaches it.
    if(CanInvoke() && !Active && !Queued && !Invoked && !isDead && !PassivelyActive) {
      if (m_uiCancelSprite != null) {
        if (m_uiCancelSprite.alpha == 0f) {
          AudioManager.Instance().Play("UI_AbilityButton_Click");
        }
        else {
          AudioManager.Instance().Play("UI_AbilityButton_Cancel");
        }
      }
      PlayButtonActivate();
    }

    m_parentBehavior.InvokeAbility(Template.AbilityId, true);
  }

  public virtual void PlayButtonActivate(GameObject a_uiObject = null)
  {
    // Plays the tween groups for the template's activation type on the given button or the bound
    // one. Every type except AT_INSTANT also shows the cancel sprite; AT_INSTANT instead stops the
    // TG_MS_TRANSITION group before its press tweens.
    GameObject target = a_uiObject == null ? m_uiObject : a_uiObject;
    if(target == null) {
      return;
    }

    if (Template.m_activationType == ActivationType.AT_ACTIVATE_INVOKE_INSTANT) {
      UIUtils.ReenableTweens(target, TG_AI_FIRST_PRESS, false, true, true, false);
      UIUtils.ReenableTweens(target, TG_AI_INSTANT, false, true, true, false);
    }
    else if (Template.m_activationType == ActivationType.AT_ACTIVATE_INVOKE_HOLD) {
      UIUtils.ReenableTweens(target, TG_AI_FIRST_PRESS, false, true, true, false);
      UIUtils.ReenableTweens(target, TG_AI_INSTANT, false, true, true, false);
      UIUtils.ReenableTweens(target, TG_AI_HOLD, false, true, true, false);
    }
    else if (Template.m_activationType == ActivationType.AT_INSTANT) {
      UIUtils.StopTweens(target, TG_MS_TRANSITION, false, true, true, false);
      UIUtils.ReenableTweens(target, TG_INSTANT_FIRST_PRESS, false, true, true, false);
    }
    else if (Template.m_activationType == ActivationType.AT_INSTANT_TRAVEL) {
      UIUtils.ReenableTweens(target, TG_AI_FIRST_PRESS, false, true, true, false);
      UIUtils.ReenableTweens(target, TG_INSTANT_DEPRESSED, false, true, true, false);
    }
    else if (Template.m_activationType == ActivationType.AT_INSTANT_COUNTDOWN) {
      UIUtils.ReenableTweens(target, TG_AI_FIRST_PRESS, false, true, true, false);
      UIUtils.ReenableTweens(target, TG_AI_HOLD, false, true, true, false);
      UIUtils.ReenableTweens(target, TG_INSTANT_DEPRESSED, false, true, true, false);
    }

    if (Template.m_activationType != ActivationType.AT_INSTANT) {
      SetCancelSprite(true);
    }
  }

  public virtual void PlayButtonDeactivate(GameObject a_uiObject = null)
  {
    // Undoes PlayButtonActivate per activation type: disables the first-press scale tween, stops
    // the type's press or hold groups and plays the unpress group; AT_INSTANT plays nothing. The
    // cancel sprite is always hidden.
    GameObject target = a_uiObject == null ? m_uiObject : a_uiObject;
    if(target == null) {
      return;
    }

    if (Template.m_activationType == ActivationType.AT_ACTIVATE_INVOKE_INSTANT) {
      TweenScale scale = UIUtils.GetTweenByGroup<TweenScale>(target, TG_AI_FIRST_PRESS);
      if(scale != null) {
        scale.enabled = false;
      }
      UIUtils.StopTweens(target, TG_AI_INSTANT, true, true, true, false);
      UIUtils.ReenableTweens(target, TG_AI_UNPRESS, true, true, true, false);
    }
    else if (Template.m_activationType == ActivationType.AT_ACTIVATE_INVOKE_HOLD) {
      TweenScale scale = UIUtils.GetTweenByGroup<TweenScale>(target, TG_AI_FIRST_PRESS);
      if(scale != null) {
        scale.enabled = false;
      }
      UIUtils.StopTweens(target, TG_AI_INSTANT, true, true, true, false);
      UIUtils.StopTweens(target, TG_AI_HOLD, true, true, true, false);
      UIUtils.ReenableTweens(target, TG_AI_UNPRESS, true, true, true, false);
    }
    else if (Template.m_activationType == ActivationType.AT_INSTANT_TRAVEL) {
      TweenScale scale = UIUtils.GetTweenByGroup<TweenScale>(target, TG_AI_FIRST_PRESS);
      if(scale != null) {
        scale.enabled = false;
      }
      UIUtils.StopTweens(target, TG_INSTANT_DEPRESSED, true, true, true, false);
      UIUtils.StopTweens(target, TG_AI_INSTANT, true, true, true, false);
      UIUtils.ReenableTweens(target, TG_AI_UNPRESS, true, true, true, false);
    }
    else if (Template.m_activationType == ActivationType.AT_INSTANT_COUNTDOWN) {
      TweenScale scale = UIUtils.GetTweenByGroup<TweenScale>(target, TG_AI_FIRST_PRESS);
      if(scale != null) {
        scale.enabled = false;
      }
      UIUtils.StopTweens(target, TG_AI_HOLD, true, true, true, false);
      UIUtils.ReenableTweens(target, TG_AI_UNPRESS, true, true, true, false);
    }

    SetCancelSprite(false);
  }

  protected void SetCancelSprite(bool a_enabled) {
    if (m_uiCancelSprite) {
      // Makes the cancel sprite fully visible or transparent; OnAbilityButtonPressed reads that
      // alpha to pick its sound. The cancel sound plays whenever WasCanceled is set, whichever way
      // the sprite is switched.
      m_uiCancelSprite.alpha = a_enabled ? 1f : 0f;
    }

    if (WasCanceled) {
      AudioManager.Instance().Play("UI_AbilityButton_Cancel");
    }
  }

  public virtual void DisplayNotification(AbilityNotificationType a_notificationType)
  {
    // Types without a text are ignored. The popup is created on first use under the button's
    // parent, offset by the sector constant when available, and reused afterwards; the same type
    // while open and not closing only refreshes its timer, anything else reopens it with the new
    // text.
    if (m_notificationDictionary == null || m_notificationDictionary.Count <= 0) {
      return;
    }

    LocalizationText localizedText = null;
    if(m_notificationDictionary.TryGetValue(a_notificationType, out localizedText)) {

      if (m_invalidUsePopup == null) {
        Vector2 offset = Vector2.zero;
        if (MonoSingleton<BaseClient>.HasInstance && MonsterClient.Instance.SectorConstants != null) {
          offset = MonsterClient.Instance.SectorConstants.m_abilityPopupOffset;
        }
        m_invalidUsePopup = GenericUIPopup.CreatePopup(m_uiObject.transform.parent, offset);
      }

      if (m_invalidUsePopup == null) {
        return;
      }

      //Don't even try to open it if it is closing.
      if (m_invalidUsePopup.IsOpen && !m_invalidUsePopup.IsClosing && m_currentNotifType == a_notificationType) {
        m_invalidUsePopup.RefreshTimer();
      }
      else {
        m_invalidUsePopup.Open(localizedText.Text);
      }

      m_currentNotifType = a_notificationType;
    }
  }

  public virtual void IssueFailNotification()
  {
    // AN_NONE on the template means a failed invoke shows no message.
    if(Template.m_InvokeFailNotification != AbilityNotificationType.AN_NONE) {
      DisplayNotification(Template.m_InvokeFailNotification);
    }
  }

  public virtual void NotifyAbilityDisabled()
  {
    // Only for a disabled ability whose parent has a target-acquiring behavior and the monster
    // tag. For single-unit targeting an existing but rejected target shows the invalid-target
    // message; otherwise a missing required target shows the no-target message and anything else
    // the generic disabled one.
    if (Enabled || !m_parentBehavior || !m_parentBehavior.DataCacheBehavior || !m_parentBehavior.DataCacheBehavior.AcquireTargetBehavior || !m_parentBehavior.gameObject.CompareTag(Constants.TAG_MONSTER)) {
      return;
    }

    bool TargetExists = m_parentBehavior.DataCacheBehavior.AcquireTargetBehavior.TargetObject != null;
    if(Template.TargetingType == TargetType.TS_SINGLE_UNIT) {
      if(TargetExists && !Template.ValidateTarget(m_parentBehavior.DataCacheBehavior.AcquireTargetBehavior.TargetObject, m_parentBehavior.gameObject)) {
        DisplayNotification(AbilityNotificationType.AN_INVALID_TARGET);
        return;
      }
    }

    if(RequiresTarget && !TargetExists) {
      DisplayNotification(AbilityNotificationType.AN_NO_TARGET);
    }
    else {
      DisplayNotification(AbilityNotificationType.AN_DISABLED);
    }
  }

  public virtual void OnDrawGizmos()
  {
    // Draws the target logic's shape, so m_targetLogic has to have been set by Initialize.
    m_targetLogic.DrawGizmos(this, false);
  }

  /// <summary>
  /// PROTECTED DATA
  /// </summary>

  protected AbilityBehavior m_parentBehavior;

  /// <summary>
  /// Chosen by targeting type in Initialize; stays null for a type with no logic case.
  /// </summary>
  protected AbilityTargetLogic m_targetLogic;

  protected AbilityTemplate m_abilityTemplate;

  /// <summary>
  /// Set by Activate; cleared by Invoke, Deactivate and both completion callbacks.
  /// </summary>
  protected bool m_bActive;

  protected bool m_bIsCanceling;

  protected bool m_bIsPlayingActivateAction;

  protected bool m_bInvoked;

  protected bool m_bIsOnCooldown;

  protected bool m_bIsQueued;

  protected bool m_bTargetingDisabled;

  protected int m_iDisableCount;

  /// <summary>
  /// TimerWheel id of the pending active time-out; 0 means none.
  /// </summary>
  protected int m_iActivateTimerId;

  protected ExtendedAbilityLogic m_abilityLogic;

  /// <summary>
  /// Seconds of cooldown left; Tick lowers it, and the button fill is this over GetCooldownTime.
  /// </summary>
  protected float m_fCoolDown;

  /// <summary>
  /// Seconds subtracted from the level's base cooldown in GetCooldownTime.
  /// </summary>
  protected float m_fCooldownAdjustment;

  /// <summary>
  /// Negative means no override; any value of 0 or more replaces the computed cooldown.
  /// </summary>
  protected float m_fCooldownOverride = -1f;

  /// <summary>
  /// Action time of the last recorded stop; -1 means none, and StartCoolDown resets it after each
  /// use.
  /// </summary>
  protected float m_fActionStopTime = -1f;

  protected GameActionContext m_actionContext;

  protected GameActionBehavior m_actionBehavior;

  protected GameObject m_source;

  /// <summary>
  /// Replaced by the list the target logic returns, then filtered and cleared in place; Target
  /// reads its first entry.
  /// </summary>
  protected List<GameObject> m_currentTargets = new List<GameObject>();

  /// <summary>
  /// Latest update for the template's effect id, set by MonsterEffectUpdate and cleared when that
  /// effect expires.
  /// </summary>
  protected MonsterEffect m_monsterEffect = null;
  protected ActionCompleteDelegate m_actionComplete;

  protected bool m_uiInitialized = false;
  protected GameObject m_uiObject;
  protected UISprite m_uiCooldownSprite;
  protected UISprite m_uiIconSprite;
  protected UISprite m_uiActivationTimerSprite;
  protected UISprite m_uiCancelSprite;
  protected UILabel m_uiTimerLabel;

  protected AbilityInfo.Category m_abilityCategory;

  /// <summary>
  /// While set, Enabled writes, EndCoolDown and StartLogic are ignored; DisableAbilityButton sets
  /// it and EnableAbilityButton clears it.
  /// </summary>
  protected bool m_bLockedForLevel = false;

  protected GenericUIPopup m_invalidUsePopup;
  protected AbilityNotificationType m_currentNotifType;

  protected int m_nCurrentLevel;

  protected int m_nUseCount;

  /// <summary>
  /// Seconds of duration left; Tick lowers it and calls OnDurationExpire when it reaches 0.
  /// </summary>
  protected float m_fDurationCountdown;

  /// <summary>
  /// Full duration set through Duration; used as the divisor for the activation timer fill.
  /// </summary>
  protected float m_totalDuration;

  /// <summary>
  /// Maps an event to the requirements a participant has to meet to enable the ability; a null
  /// entry means unconditional. FinalCleanUp sets this and the disable map to null.
  /// </summary>
  protected Dictionary<Events, RequirementList> m_enableEventDictionary;

  protected Dictionary<Events, RequirementList> m_disableEventDictionary;

  protected Dictionary<AbilityNotificationType, LocalizationText> m_notificationDictionary;

  /// <summary>
  /// Per-instance logic clones from the constructor; emptied by Cleanup.
  /// </summary>
  protected List<ExtendedAbilityLogic> m_logicList = new List<ExtendedAbilityLogic>();

  /// <summary>
  /// Action timer that takes priority in both UI timers while set.
  /// </summary>
  protected ActionTimerContextData m_actionTimer = null;
}
