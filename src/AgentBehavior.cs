/*
 * Drives a game agent's state machine each frame from its cached sibling components (actor data,
 * movement, targeting, abilities, animation), so that the animator flags follow the current
 * AgentState. Input events and select messages never act directly: they store a queued move or
 * target, and Update applies it in UpdateCurrentState on the next unlocked frame. Jumps,
 * knockbacks and pushes hand MoveBehavior an internal completion callback, keep the caller's
 * delegate, and lock or reset state when the motion ends. A RadarTrigger feeds an area-of-interest
 * list whose enter and exit delegates run once per core object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[AddComponentMenu("Game/Behaviors/Instances/AgentBehavior")]
public class AgentBehavior : BehaviorInstance, IRadarListener
{
	/// <summary>
	/// Callback for area-of-interest changes; it receives the core object, not the collider that
	/// touched the radar.
	/// </summary>
	public delegate void AOIDelegate(GameObject a_gameObject);

	/// <summary>
	/// Caller-supplied completion for jumps, knockbacks, pushes and move orders; it is held in
	/// m_pMoveDoneDelegate and run at most once.
	/// </summary>
	public delegate void MoveDoneDelegate(bool newLocation = false, DamageActionTypes damageActionType = DamageActionTypes.DAT_DEATH);

	/// <summary>
	/// While false, Update does nothing at all: no state evaluation, collider toggling or target
	/// tracking.
	/// </summary>
	protected bool m_bAgentEnabled = true;

	[PropertyFlags(PropertyFlags.PF_NOEDIT)]
	public int m_skinTID;

	public bool m_bBlockMovement;

	/// <summary>
	/// When true, UpdateCurrentState returns at once, so jump and celebrate/fail states are not
	/// overwritten by per-frame evaluation.
	/// </summary>
	public bool m_bStateLocked;

	/// <summary>
	/// Written through SwitchState everywhere in this class so that animator flags stay paired with
	/// the state.
	/// </summary>
	public AgentState m_currentState;

	/// <summary>
	/// Records whether UpdateCollision has already turned colliders off, so the collider scan runs
	/// only when the agent enters or leaves Dead.
	/// </summary>
	protected bool m_bCollisionDisabled;

	private List<AOIDelegate> m_EnterAOIDelegateList = new List<AOIDelegate>();

	private List<AOIDelegate> m_ExitAOIDelegateList = new List<AOIDelegate>();

	/// <summary>
	/// Core objects currently inside the radar range; duplicates are refused in OnRadarEnter.
	/// </summary>
	private List<GameObject> m_InRangeGoList = new List<GameObject>();

	private bool m_bQueuedMove;

	/// <summary>
	/// Keeps the last ordered location even after the queued flag clears; KnockBackComplete
	/// reissues it.
	/// </summary>
	private Vector3 m_vQueuedMove;

	private bool m_bQueuedTarget;

	private GameObject m_pQueuedTarget;

	/// <summary>
	/// Optional ground location passed with a queued select; null when the select carried none.
	/// </summary>
	private Nullable<Vector3> m_pQueuedTargetLocation;

	private Direction m_queuedTargetDirection = Direction.Invalid;

	/// <summary>
	/// Hold flag of the last move order; on monsters a hold move does not set a ground target
	/// location.
	/// </summary>
	private bool m_bQueuedIsHold;

	private DataCacheBehavior m_dataCacheBehavior;

	private float m_fForcedMoveSpeed;

	/// <summary>
	/// Pending caller completion; while it is non-null, OnEventMoveTo ignores new move orders.
	/// </summary>
	private MoveDoneDelegate m_pMoveDoneDelegate;

	private GameObject m_pEffectTarget;

	/// <summary>
	/// Shared by every AgentBehavior, so at most one non-monster agent can start a queued move per
	/// rendered frame.
	/// </summary>
	private static int sm_lastFrameCountForQueuedMove;

	/// <summary>
	/// When set, Update turns the agent toward its current target every frame; OnAddToWorld sets it
	/// to false.
	/// </summary>
	public bool TrackTarget { get; set; }

	public AgentBehavior()
	{
	}

	public List<GameObject> GetObjectsInRange()
	{
		return m_InRangeGoList;
	}

	/// <summary>
	/// Falls back to 0 when the data cache or movement component is missing.
	/// </summary>
	public float GetRadius()
	{
		if (m_dataCacheBehavior != null && m_dataCacheBehavior.MoveBehavior != null)
		{
			return m_dataCacheBehavior.MoveBehavior.GetRadius();
		}
		return 0f;
	}

	public bool IsMoving()
	{
		return m_currentState == AgentState.Moving;
	}

	public bool IsKnockedBack()
	{
		return m_currentState == AgentState.KnockedBack;
	}

	public bool IsJumping()
	{
		return m_currentState == AgentState.Jumping;
	}

	public bool IsAttacking()
	{
		return m_currentState == AgentState.Attacking;
	}

	public bool IsDead()
	{
		return m_currentState == AgentState.Dead;
	}

	public bool IsStunned()
	{
		return m_currentState == AgentState.Stunned;
	}

	public bool IsConfused()
	{
		return m_currentState == AgentState.Confused;
	}

	public bool IsIdle()
	{
		return m_currentState == AgentState.Idle;
	}

	public bool AgentEnabled
	{
		get
		{
			return m_bAgentEnabled;
		}
		set
		{
			m_bAgentEnabled = value;
		}
	}

	/// <summary>
	/// The setter runs SwitchState, so assigning the same state again does nothing and a new state
	/// also updates animator flags.
	/// </summary>
	public AgentState CurrentState
	{
		get
		{
			return m_currentState;
		}
		set
		{
			SwitchState(value);
		}
	}

	public AbilityBehavior Abilities
	{
		get
		{
			if (m_dataCacheBehavior != null)
			{
				return m_dataCacheBehavior.AbilityBehavior;
			}
			return null;
		}
	}

	public bool QueuedMove
	{
		get
		{
			return m_bQueuedMove;
		}
		set
		{
			m_bQueuedMove = value;
		}
	}

	public bool MovementBlocked
	{
		get
		{
			return m_bBlockMovement;
		}
		set
		{
			m_bBlockMovement = value;
		}
	}

	/// <summary>
	/// State starts at Idle, and the data cache must be fetched before the radar and event setup,
	/// because RegisterEventHandlers prefers the cached EventManager. An existing RadarTrigger is
	/// reused, otherwise one is added, and its range comes from the template's area-of-interest
	/// radius.
	/// </summary>
	public override void OnAddToWorld()
	{
		base.OnAddToWorld();
		m_currentState = AgentState.Idle;
		m_dataCacheBehavior = base.gameObject.GetComponent<DataCacheBehavior>();
		AgentBehaviorTemplate agentBehaviorTemplate = (AgentBehaviorTemplate)m_pTemplate;
		RadarTrigger radarTrigger = base.gameObject.GetComponent<RadarTrigger>();
		if (radarTrigger == null)
		{
			radarTrigger = base.gameObject.AddComponent<RadarTrigger>();
		}
		radarTrigger.SetRange(agentBehaviorTemplate.m_AOIRadius);
		radarTrigger.AddListener(this);
		RegisterEventHandlers();
		// When the core object reports ready, OnCoreObjectReady broadcasts OnObjectReady up the
		// hierarchy.
		CoreObject.QueueCoreObjectReady(m_pCoreObject.m_globalID, OnCoreObjectReady);
		TrackTarget = false;
	}

	/// <summary>
	/// Uses the cached EventManager when present, otherwise looks one up on this object; with none
	/// found, no handlers are registered. Monster-tagged objects also listen for revive.
	/// </summary>
	protected void RegisterEventHandlers()
	{
		EventManager eventManager = (!(m_dataCacheBehavior != null) || !(m_dataCacheBehavior.EventMgr != null)) ? base.gameObject.GetComponent<EventManager>() : m_dataCacheBehavior.EventMgr;
		if (eventManager != null)
		{
			eventManager.RegisterForEvent(Events.EVENT_MOVE, OnEventMoveTo);
			eventManager.RegisterForEvent(Events.EVENT_ON_SELECT_OBJECT, OnEventSelectObject);
			eventManager.RegisterForEvent(Events.EVENT_ON_DESELECT_OBJECT, OnEventDeselectObject);
			eventManager.RegisterForEvent(Events.EVENT_DEATH, OnDeath);
			if (base.gameObject.CompareTag(Constants.TAG_MONSTER))
			{
				eventManager.RegisterForEvent(Events.EVENT_ON_REVIVE, OnMonsterRevive);
			}
		}
	}

	/// <summary>
	/// Must mirror RegisterEventHandlers exactly, including the monster-only revive handler, so
	/// every registration is removed.
	/// </summary>
	protected void UnregisterEventHandlers()
	{
		EventManager eventManager = (!(m_dataCacheBehavior != null) || !(m_dataCacheBehavior.EventMgr != null)) ? base.gameObject.GetComponent<EventManager>() : m_dataCacheBehavior.EventMgr;
		if ((bool)eventManager)
		{
			eventManager.UnregisterEvent(Events.EVENT_MOVE, OnEventMoveTo);
			eventManager.UnregisterEvent(Events.EVENT_ON_SELECT_OBJECT, OnEventSelectObject);
			eventManager.UnregisterEvent(Events.EVENT_ON_DESELECT_OBJECT, OnEventDeselectObject);
			eventManager.UnregisterEvent(Events.EVENT_DEATH, OnDeath);
			if (base.gameObject.CompareTag(Constants.TAG_MONSTER))
			{
				eventManager.UnregisterEvent(Events.EVENT_ON_REVIVE, OnMonsterRevive);
			}
		}
	}

	/// <summary>
	/// Besides unregistering events, destroys the held effect target object, if any.
	/// </summary>
	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();
		UnregisterEventHandlers();
		if (m_pEffectTarget != null)
		{
			UnityEngine.Object.Destroy(m_pEffectTarget);
			m_pEffectTarget = null;
		}
	}

	/// <summary>
	/// Empties the area-of-interest list without calling exit delegates, then clears the radar's
	/// own tracking too.
	/// </summary>
	public void ClearInteractingList()
	{
		m_InRangeGoList.Clear();
		RadarTrigger component = GetComponent<RadarTrigger>();
		if ((bool)component)
		{
			component.Clear();
		}
	}

	/// <summary>
	/// Returns false if either side lacks actor data. Monsters shove anything; equal actor types
	/// never shove each other; armored and goliath enemies shove soldiers and minions only.
	/// Example: armored against minion gives true, minion against armored gives false.
	/// </summary>
	public bool CanShove(AgentBehavior a_pOtherAgent)
	{
		if (m_dataCacheBehavior == null || m_dataCacheBehavior.ActorData == null || a_pOtherAgent == null || a_pOtherAgent.m_dataCacheBehavior == null || a_pOtherAgent.m_dataCacheBehavior.ActorData == null)
		{
			return false;
		}
		if (m_dataCacheBehavior.ActorData.m_ActorType == ActorType.AT_Monster)
		{
			return true;
		}
		if (m_dataCacheBehavior.ActorData.m_ActorType == a_pOtherAgent.m_dataCacheBehavior.ActorData.m_ActorType)
		{
			return false;
		}
		if (m_dataCacheBehavior.ActorData.m_ActorType == ActorType.AT_Enemy_Armored && (a_pOtherAgent.m_dataCacheBehavior.ActorData.m_ActorType == ActorType.AT_Enemy_Soldier || a_pOtherAgent.m_dataCacheBehavior.ActorData.m_ActorType == ActorType.AT_Minion))
		{
			return true;
		}
		if (m_dataCacheBehavior.ActorData.m_ActorType == ActorType.AT_Enemy_Goliath && (a_pOtherAgent.m_dataCacheBehavior.ActorData.m_ActorType == ActorType.AT_Minion || a_pOtherAgent.m_dataCacheBehavior.ActorData.m_ActorType == ActorType.AT_Enemy_Soldier))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// MoveBehavior gets the internal MoveDone, not a_MoveDone; the caller's delegate is stored and
	/// run by MoveDone. The state lock keeps UpdateCurrentState from replacing Jumping until
	/// MoveDone clears it, and the current target is dropped.
	/// </summary>
	public void JumpTo(Vector2 a_vPosition, float a_fJumpTime, float a_fJumpHeight, float a_fKnockBackForce = 0f, MoveDoneDelegate a_MoveDone = null, MoveToBehavior.CollisionDelegate a_Collision = null)
	{
		if (m_dataCacheBehavior != null && m_dataCacheBehavior.MoveBehavior != null)
		{
			m_dataCacheBehavior.MoveBehavior.JumpTo(a_vPosition, a_fJumpTime, a_fJumpHeight, a_fKnockBackForce, MoveDone, a_Collision);
			m_bStateLocked = true;
			SwitchState(AgentState.Jumping);
			m_pMoveDoneDelegate = a_MoveDone;
			if (m_dataCacheBehavior.AcquireTargetBehavior != null)
			{
				m_dataCacheBehavior.AcquireTargetBehavior.SetTargetObject(null);
			}
			if (m_dataCacheBehavior.EventMgr != null)
			{
				EventParticipant eventParticipant = new EventParticipant();
				EffectResultData effectResultData = new EffectResultData();
				effectResultData.SetEvent(Events.EVENT_ON_JUMP);
				eventParticipant.AddData(effectResultData);
				m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_JUMP, eventParticipant);
			}
		}
	}

	/// <summary>
	/// Same as JumpTo but aimed at an object; the jump event also names this object as originator
	/// and the target.
	/// </summary>
	public void JumpToTarget(GameObject a_pTarget, float a_fJumpTime, float a_fJumpHeight, float a_fKnockBackForce = 0f, MoveDoneDelegate a_MoveDone = null, MoveToBehavior.CollisionDelegate a_Collision = null)
	{
		if (m_dataCacheBehavior != null && m_dataCacheBehavior.MoveBehavior != null)
		{
			m_dataCacheBehavior.MoveBehavior.JumpToTarget(a_pTarget, a_fJumpTime, a_fJumpHeight, a_fKnockBackForce, MoveDone, a_Collision);
			m_bStateLocked = true;
			SwitchState(AgentState.Jumping);
			m_pMoveDoneDelegate = a_MoveDone;
			if (m_dataCacheBehavior.AcquireTargetBehavior != null)
			{
				m_dataCacheBehavior.AcquireTargetBehavior.SetTargetObject(null);
			}
			if (m_dataCacheBehavior.EventMgr != null)
			{
				EventParticipant eventParticipant = new EventParticipant();
				EffectResultData effectResultData = new EffectResultData();
				effectResultData.SetEvent(Events.EVENT_ON_JUMP);
				effectResultData.SetOriginator(base.gameObject);
				effectResultData.SetTarget(a_pTarget);
				eventParticipant.AddData(effectResultData);
				m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_JUMP, eventParticipant);
			}
		}
	}

	/// <summary>
	/// Skipped when the actor is knockback-immune unless a_bOverrideImmunity is set; with no actor
	/// data it proceeds. Pending queued orders are dropped so they don't resume mid-flight. The
	/// state is not locked here; rotation stays locked until KnockBackComplete.
	/// </summary>
	public void KnockBack(Vector2 a_vPosition, float a_fTime, float a_fHeight, bool a_bVerifyOpenLanding, GameObject a_target, int a_knockbackDamage = 0, MoveDoneDelegate a_MoveDone = null, bool a_bOverrideImmunity = false)
	{
		if (m_dataCacheBehavior != null && m_dataCacheBehavior.MoveBehavior != null && (!m_dataCacheBehavior.ActorData || !m_dataCacheBehavior.ActorData.IsImmuneToKnockback || a_bOverrideImmunity))
		{
			m_bQueuedMove = false;
			m_bQueuedTarget = false;
			SwitchState(AgentState.KnockedBack);
			m_dataCacheBehavior.MoveBehavior.KnockBack(a_vPosition, a_fTime, a_fHeight, a_bVerifyOpenLanding, a_knockbackDamage, MoveDone);
			m_dataCacheBehavior.MoveBehavior.SetRotationLock(true);
			m_pMoveDoneDelegate = a_MoveDone;
			if ((bool)m_dataCacheBehavior.EventMgr)
			{
				EventParticipant eventParticipant = new EventParticipant();
				EffectResultData effectResultData = new EffectResultData();
				effectResultData.SetEvent(Events.EVENT_ON_KNOCKBACK);
				effectResultData.SetOriginator(base.gameObject);
				effectResultData.SetTarget(a_target);
				eventParticipant.AddData(effectResultData);
				m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_KNOCKBACK, eventParticipant);
			}
		}
	}

	/// <summary>
	/// Leaves the agent state as it is and completes through PushDone rather than MoveDone.
	/// </summary>
	public void Push(Vector3 a_vPosition, float a_fTime, float a_fHeight, MoveDoneDelegate a_MoveDone = null)
	{
		if (m_dataCacheBehavior != null && m_dataCacheBehavior.MoveBehavior != null)
		{
			m_dataCacheBehavior.MoveBehavior.SetRotationLock(true);
			m_dataCacheBehavior.MoveBehavior.Push(a_vPosition, a_fTime, a_fHeight, PushDone);
			m_pMoveDoneDelegate = a_MoveDone;
		}
	}

	/// <summary>
	/// Unlocks rotation and raises the knockback-complete event. If a ground marker is showing and
	/// nothing is targeted, the last ordered location is ordered again, with its hold flag.
	/// </summary>
	public void KnockBackComplete()
	{
		if (m_dataCacheBehavior == null)
		{
			return;
		}
		if (m_dataCacheBehavior.MoveBehavior != null)
		{
			m_dataCacheBehavior.MoveBehavior.SetRotationLock(false);
		}
		if ((bool)m_dataCacheBehavior.EventMgr)
		{
			EventParticipant eventParticipant = new EventParticipant();
			EffectResultData effectResultData = new EffectResultData();
			effectResultData.SetEvent(Events.EVENT_ON_KNOCKBACK_COMPLETE);
			effectResultData.SetOriginator(base.gameObject);
			eventParticipant.AddData(effectResultData);
			m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_KNOCKBACK_COMPLETE, eventParticipant);
		}
		if (TargetMarker.IsShowingGroundMarker() && (bool)m_dataCacheBehavior.AcquireTargetBehavior && m_dataCacheBehavior.AcquireTargetBehavior.m_pCurrentTarget == null)
		{
			OnEventMoveTo(m_vQueuedMove, m_bQueuedIsHold);
		}
	}

	/// <summary>
	/// The stored delegate is cleared before it runs so the callback can itself issue a new move
	/// order, which OnEventMoveTo would refuse while a delegate is pending. A living agent then
	/// finishes a knockback and, once movement has stopped, becomes Idle; monsters also drop their
	/// ground target location, kept only when newLocation is true.
	/// </summary>
	private void MoveDone(GameObject a_movingObject, object a_dataObject = null, bool newLocation = false, DamageActionTypes damageActionType = DamageActionTypes.DAT_DEATH)
	{
		if (m_pMoveDoneDelegate != null)
		{
			MoveDoneDelegate moveDoneDelegate = m_pMoveDoneDelegate;
			m_pMoveDoneDelegate = null;
			moveDoneDelegate(newLocation, damageActionType);
		}
		if (m_dataCacheBehavior != null && m_dataCacheBehavior.ActorData != null && !m_dataCacheBehavior.ActorData.IsDead)
		{
			if (m_currentState == AgentState.KnockedBack)
			{
				KnockBackComplete();
			}
			if (m_dataCacheBehavior.MoveBehavior != null && !m_dataCacheBehavior.MoveBehavior.IsMoving())
			{
				if (base.gameObject.CompareTag(Constants.TAG_MONSTER) && m_dataCacheBehavior.AcquireTargetBehavior != null)
				{
					m_dataCacheBehavior.AcquireTargetBehavior.RemoveGroundTargetLocation(!newLocation);
				}
				SwitchState(AgentState.Idle);
			}
		}
		// Unlocking here ends the Jumping lock set by JumpTo and JumpToTarget.
		m_bStateLocked = false;
		if (m_fForcedMoveSpeed != 0f)
		{
			if (m_dataCacheBehavior.MoveBehavior != null && m_dataCacheBehavior.ActorData != null)
			{
				m_dataCacheBehavior.ActorData.ModifySpeedValue -= m_fForcedMoveSpeed;
			}
			m_fForcedMoveSpeed = 0f;
		}
	}

	/// <summary>
	/// Same cleanup as MoveDone in a different order: state and speed are restored first, and the
	/// caller's delegate runs last, always with newLocation false.
	/// </summary>
	private void PushDone(GameObject a_movingObject, object a_dataObject = null, bool newLocation = false, DamageActionTypes damageActionType = DamageActionTypes.DAT_DEATH)
	{
		if (m_dataCacheBehavior != null && m_dataCacheBehavior.ActorData != null && !m_dataCacheBehavior.ActorData.IsDead && m_dataCacheBehavior.MoveBehavior != null && !m_dataCacheBehavior.MoveBehavior.IsMoving())
		{
			SwitchState(AgentState.Idle);
		}
		m_bStateLocked = false;
		if (m_fForcedMoveSpeed != 0f)
		{
			if (m_dataCacheBehavior != null && m_dataCacheBehavior.ActorData != null)
			{
				m_dataCacheBehavior.ActorData.ModifySpeedValue -= m_fForcedMoveSpeed;
			}
			m_fForcedMoveSpeed = 0f;
		}
		if (m_pMoveDoneDelegate != null)
		{
			MoveDoneDelegate moveDoneDelegate = m_pMoveDoneDelegate;
			m_pMoveDoneDelegate = null;
			moveDoneDelegate(false);
		}
	}

	public bool IsMovementBlocked()
	{
		return m_bBlockMovement;
	}

	public bool IsStateLocked()
	{
		return m_bStateLocked;
	}

	/// <summary>
	/// Matches the callback signature used with CoreObject.QueueCoreObjectReady; the id is not
	/// used.
	/// </summary>
	public void OnCoreObjectReady(ulong a_objectID)
	{
		SendMessageUpwards("OnObjectReady", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Resets MoveBehavior after teleporting so it does not continue toward a path from the old
	/// position.
	/// </summary>
	public void PlaceAtPosition(Vector3 a_position)
	{
		base.gameObject.transform.position = a_position;
		if (m_dataCacheBehavior != null && m_dataCacheBehavior.MoveBehavior != null)
		{
			m_dataCacheBehavior.MoveBehavior.Reset();
		}
	}

	public void RegisterEnterAOIDelegate(AOIDelegate a_EnterDelegate)
	{
		m_EnterAOIDelegateList.Add(a_EnterDelegate);
	}

	public void RegisterExitAOIDelegate(AOIDelegate a_ExitDelegate)
	{
		m_ExitAOIDelegateList.Add(a_ExitDelegate);
	}

	/// <summary>
	/// Includes inactive children, so objects that are activated later also pick up the new
	/// visibility.
	/// </summary>
	public void SetRendering(bool a_enabled)
	{
		Renderer[] componentsInChildren = base.gameObject.GetComponentsInChildren<Renderer>(true);
		Renderer[] array = componentsInChildren;
		foreach (Renderer renderer in array)
		{
			renderer.enabled = a_enabled;
		}
		Animator[] componentsInChildren2 = base.gameObject.GetComponentsInChildren<Animator>(true);
		Animator[] array2 = componentsInChildren2;
		foreach (Animator animator in array2)
		{
			((Behaviour)animator).enabled = a_enabled;
		}
	}

	public void SetBlockMovement(bool a_bBlockMovement)
	{
		m_bBlockMovement = a_bBlockMovement;
	}

	/// <summary>
	/// Refused while any lock is held, such as during a jump; on success the lock holds the
	/// Celebrating state until StopCelebrating.
	/// </summary>
	public bool StartCelebrating()
	{
		if (m_bStateLocked)
		{
			return false;
		}
		SwitchState(AgentState.Celebrating);
		m_bStateLocked = true;
		return true;
	}

	/// <summary>
	/// Only releases the lock if the agent is still celebrating, so a lock owned by another action
	/// is left alone.
	/// </summary>
	public void StopCelebrating()
	{
		if (m_currentState == AgentState.Celebrating)
		{
			SwitchState(AgentState.Idle);
			m_bStateLocked = false;
		}
	}

	/// <summary>
	/// Same locking rules as StartCelebrating, for the Failing state.
	/// </summary>
	public bool StartFailing()
	{
		if (m_bStateLocked)
		{
			return false;
		}
		SwitchState(AgentState.Failing);
		m_bStateLocked = true;
		return true;
	}

	public void StopFailing()
	{
		if (m_currentState == AgentState.Failing)
		{
			SwitchState(AgentState.Idle);
			m_bStateLocked = false;
		}
	}

	public void StopMoving()
	{
		if (m_dataCacheBehavior != null && m_dataCacheBehavior.MoveBehavior != null && m_dataCacheBehavior.MoveBehavior.IsMoving())
		{
			m_dataCacheBehavior.MoveBehavior.Stop();
		}
	}

	/// <summary>
	/// No effect when the state is unchanged. The animator flag of the old state is cleared before
	/// the new one is set; Idle, KnockedBack, Jumping, Blocked and Ability have no flag. Without an
	/// AnimationBehavior only the state field changes, and Ability then does not clear queued
	/// orders.
	/// </summary>
	public void SwitchState(AgentState a_newState)
	{
		if (a_newState != m_currentState)
		{
			if (m_dataCacheBehavior != null && m_dataCacheBehavior.AnimationBehavior != null)
			{
				switch (m_currentState)
				{
				case AgentState.Dead:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Death", false);
					break;
				case AgentState.Stunned:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Stun", false);
					break;
				case AgentState.Moving:
				case AgentState.MovingToTarget:
				case AgentState.Confused:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Move", false);
					break;
				case AgentState.Attacking:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Attack", false);
					break;
				case AgentState.Celebrating:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Celebrate", false);
					break;
				case AgentState.Failing:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Fail", false);
					break;
				}
				switch (a_newState)
				{
				case AgentState.Ability:
					// Entering an ability discards pending move and select orders.
					m_bQueuedMove = false;
					m_bQueuedTarget = false;
					break;
				case AgentState.Dead:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Death", true);
					break;
				case AgentState.Stunned:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Stun", true);
					break;
				case AgentState.Moving:
				case AgentState.MovingToTarget:
				case AgentState.Confused:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Move", true);
					break;
				case AgentState.Attacking:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Attack", true);
					break;
				case AgentState.Celebrating:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Celebrate", true);
					break;
				case AgentState.Failing:
					m_dataCacheBehavior.AnimationBehavior.SetValue("Fail", true);
					break;
				}
			}
			m_currentState = a_newState;
		}
	}

	/// <summary>
	/// Uses the target transform's position, so it needs a live current target; a destroyed target
	/// fails the bool check.
	/// </summary>
	protected void TrackCurrentTarget()
	{
		if (m_dataCacheBehavior != null && m_dataCacheBehavior.MoveBehavior != null && m_dataCacheBehavior.AcquireTargetBehavior != null && (bool)m_dataCacheBehavior.AcquireTargetBehavior.m_pCurrentTarget)
		{
			m_dataCacheBehavior.MoveBehavior.LookAt(m_dataCacheBehavior.AcquireTargetBehavior.TargetTransform.position, true);
		}
	}

	/// <summary>
	/// Makes every agent that currently targets this one pick a new target. The loop walks a copy,
	/// so those calls may change the targeting set while it runs.
	/// </summary>
	public void UntargetObject()
	{
		if (!(m_dataCacheBehavior != null) || !(m_dataCacheBehavior.AcquireTargetBehavior != null))
		{
			return;
		}
		HashSet<GameObject> targetingList = m_dataCacheBehavior.AcquireTargetBehavior.GetTargetingList();
		if (targetingList.Count <= 0)
		{
			return;
		}
		GameObject[] array = new GameObject[targetingList.Count];
		targetingList.CopyTo(array);
		GameObject[] array2 = array;
		foreach (GameObject gameObject in array2)
		{
			if ((bool)gameObject)
			{
				AcquireTargetBehavior component = gameObject.GetComponent<AcquireTargetBehavior>();
				if ((bool)component)
				{
					component.SetTargetObject();
				}
			}
		}
	}

	/// <summary>
	/// Order matters: the state is settled first, then colliders follow it within the same frame.
	/// </summary>
	private void Update()
	{
		if (m_bAgentEnabled)
		{
			UpdateCurrentState();
			UpdateCollision();
			if (TrackTarget)
			{
				TrackCurrentTarget();
			}
		}
	}

	/// <summary>
	/// Checks run in priority order: dead, knocked back, ability, stunned, confused; the first
	/// match wins and ends the frame. After that, queued orders are applied, targeting is
	/// refreshed, and the agent attacks, chases, follows or idles.
	/// </summary>
	protected void UpdateCurrentState()
	{
		if (m_bStateLocked || m_dataCacheBehavior == null || m_dataCacheBehavior.ActorData == null || m_dataCacheBehavior.AcquireTargetBehavior == null)
		{
			return;
		}
		if (m_dataCacheBehavior.ActorData.IsDead)
		{
			SwitchState(AgentState.Dead);
			return;
		}
		if ((bool)m_dataCacheBehavior.MoveBehavior && m_dataCacheBehavior.MoveBehavior.IsKnockedBack())
		{
			SwitchState(AgentState.KnockedBack);
			return;
		}
		if ((bool)m_dataCacheBehavior.AbilityBehavior && m_dataCacheBehavior.AbilityBehavior.IsInAbility())
		{
			SwitchState(AgentState.Ability);
			return;
		}
		if (m_dataCacheBehavior.ActorData.IsStunned)
		{
			SwitchState(AgentState.Stunned);
			return;
		}
		if (m_dataCacheBehavior.ActorData.IsConfused)
		{
			SwitchState(AgentState.Confused);
			return;
		}
		// Leaving confusion ends the wander move before any queued order or target move starts.
		if (m_currentState == AgentState.Confused)
		{
			StopMoving();
		}
		// Monsters bypass the shared frame gate. Example: two soldiers queue moves in frame 100;
		// the first updated one moves and records 100, and the second keeps its queued flag and
		// moves in frame 101.
		if (m_bQueuedMove && (sm_lastFrameCountForQueuedMove != Time.frameCount || base.gameObject.CompareTag(Constants.TAG_MONSTER)))
		{
			sm_lastFrameCountForQueuedMove = Time.frameCount;
			if ((bool)m_dataCacheBehavior.AcquireTargetBehavior)
			{
				m_dataCacheBehavior.AcquireTargetBehavior.SetTargetObject();
			}
			if ((bool)m_dataCacheBehavior.MoveBehavior)
			{
				// GetValidPosition may adjust m_vQueuedMove in place, so any later reuse of the
				// stored location gets the adjusted point.
				m_dataCacheBehavior.MoveBehavior.GetValidPosition(ref m_vQueuedMove);
				m_dataCacheBehavior.MoveBehavior.MoveTo_V3(m_vQueuedMove, MoveDone);
			}
			if (base.gameObject.CompareTag(Constants.TAG_MONSTER) && !m_bQueuedIsHold && (bool)m_dataCacheBehavior.AcquireTargetBehavior)
			{
				m_dataCacheBehavior.AcquireTargetBehavior.SetGroundTargetLocation(m_vQueuedMove);
			}
			m_bQueuedMove = false;
		}
		// A queued select is applied after any queued move in the same frame, so its target is set
		// last.
		if (m_bQueuedTarget)
		{
			if ((bool)m_dataCacheBehavior.AcquireTargetBehavior)
			{
				m_dataCacheBehavior.AcquireTargetBehavior.SetTargetObject(m_pQueuedTarget, m_pQueuedTargetLocation, m_queuedTargetDirection);
			}
			m_bQueuedTarget = false;
		}
		if ((bool)m_dataCacheBehavior.AcquireTargetBehavior)
		{
			m_dataCacheBehavior.AcquireTargetBehavior.UpdateTarget();
		}
		// Blocked stops target pursuit, but queued orders above have already been applied.
		if (m_bBlockMovement)
		{
			SwitchState(AgentState.Blocked);
			return;
		}
		if ((bool)m_dataCacheBehavior.AcquireTargetBehavior && ((Behaviour)m_dataCacheBehavior.AcquireTargetBehavior).enabled && m_dataCacheBehavior.AcquireTargetBehavior.TargetObject != null)
		{
			if (m_dataCacheBehavior.AcquireTargetBehavior.TargetIsEnemy() && m_dataCacheBehavior.MoveBehavior != null)
			{
				// The active ability takes precedence over the basic attack when choosing which
				// range and target rules apply.
				if (m_dataCacheBehavior.AbilityBehavior != null && (m_dataCacheBehavior.AbilityBehavior.HasActiveAbility || m_dataCacheBehavior.AbilityBehavior.BasicAttack != null))
				{
					AbilityInstance abilityInstance = m_dataCacheBehavior.AbilityBehavior.BasicAttack;
					if (m_dataCacheBehavior.AbilityBehavior.HasActiveAbility)
					{
						abilityInstance = m_dataCacheBehavior.AbilityBehavior.CurrentActiveAbility;
					}
					// A targeted ability with range at most 20 against a building advances on it
					// and attacks only on reaching the end position. The last SwitchState in this
					// branch sets the state left for the frame from whether the agent is still
					// moving.
					if (abilityInstance.RequiresTarget && abilityInstance.Range <= 20f && m_dataCacheBehavior.AcquireTargetBehavior.m_pCurrentTarget.CompareTag(Constants.TAG_BUILDING))
					{
						m_dataCacheBehavior.MoveBehavior.MoveToCurrentTarget();
						if (m_dataCacheBehavior.MoveBehavior.IsAtEndPosition())
						{
							SwitchState(AgentState.Attacking);
							StopMoving();
						}
						SwitchState((!m_dataCacheBehavior.MoveBehavior.IsMoving()) ? AgentState.Idle : AgentState.MovingToTarget);
					}
					else
					{
						// Attack needs range, a target with its own agent component, line of
						// sight, and for non-monsters a target that is not moving; otherwise the
						// agent keeps closing in.
						if (m_dataCacheBehavior.AcquireTargetBehavior.TargetInRange() && (bool)m_dataCacheBehavior.AcquireTargetBehavior.TargetCache && (bool)m_dataCacheBehavior.AcquireTargetBehavior.TargetCache.AgentBehavior && (((Component)m_dataCacheBehavior).gameObject.CompareTag(Constants.TAG_MONSTER) || (m_dataCacheBehavior.AcquireTargetBehavior.TargetCache.AgentBehavior.CurrentState != AgentState.Moving && m_dataCacheBehavior.AcquireTargetBehavior.TargetCache.AgentBehavior.CurrentState != AgentState.MovingToTarget)) && MonsterClientUtility.HasLineOfSight(base.gameObject, m_dataCacheBehavior.AcquireTargetBehavior.TargetObject, 3f, (int)Constants.ACTOR_MASK | (int)Constants.COLLIDER_MASK | (int)Constants.OBSTACLE_MASK, new string[1] { Constants.TAG_BUILDING }, new int[1] { Constants.OBSTACLE_LAYER }))
						{
							SwitchState(AgentState.Attacking);
							StopMoving();
						}
						else
						{
							m_dataCacheBehavior.MoveBehavior.MoveToCurrentTarget();
						}
						SwitchState((!m_dataCacheBehavior.MoveBehavior.IsMoving()) ? AgentState.Idle : AgentState.MovingToTarget);
					}
				}
				else if (m_dataCacheBehavior.AcquireTargetBehavior.TargetInRange() && MonsterClientUtility.HasLineOfSight(base.gameObject, m_dataCacheBehavior.AcquireTargetBehavior.TargetObject, 3f, (int)Constants.ACTOR_MASK | (int)Constants.COLLIDER_MASK | (int)Constants.OBSTACLE_MASK, new string[1] { Constants.TAG_BUILDING }, new int[1] { Constants.OBSTACLE_LAYER }))
				{
					SwitchState(AgentState.Attacking);
					StopMoving();
				}
				else
				{
					m_dataCacheBehavior.MoveBehavior.MoveToCurrentTarget();
					SwitchState((!m_dataCacheBehavior.MoveBehavior.IsMoving()) ? AgentState.Idle : AgentState.MovingToTarget);
				}
				return;
			}
			// Non-enemy target: the agent follows it and stops once within range or once the
			// target is dead.
			if (m_dataCacheBehavior.MoveBehavior != null)
			{
				// Mind-controlled or minion logic keeps a monster target chased without stopping
				// when there is no follow offset.
				if (m_dataCacheBehavior.MoveBehavior.GetFollowOffset() == Vector3.zero && m_dataCacheBehavior.AcquireTargetBehavior.m_pCurrentTarget.CompareTag(Constants.TAG_MONSTER) && (m_dataCacheBehavior.AcquireTargetBehavior.m_LogicType == AcquireTargetBehaviorTemplate.AcquireTargetLogicType.HUMAN_MIND_CONTROL_LOGIC || m_dataCacheBehavior.AcquireTargetBehavior.m_LogicType == AcquireTargetBehaviorTemplate.AcquireTargetLogicType.MINION_LOGIC))
				{
					m_dataCacheBehavior.MoveBehavior.MoveToCurrentTarget();
				}
				else
				{
					bool hasFollowOffset = m_dataCacheBehavior.MoveBehavior.GetFollowOffset() != Vector3.zero;
					// With a follow offset, range is measured from the offset point against the
					// navigation range; without one, the plain range check is used.
					if ((hasFollowOffset && m_dataCacheBehavior.AcquireTargetBehavior.TargetInRange(m_dataCacheBehavior.MoveBehavior.GetFollowOffset(), m_dataCacheBehavior.MoveBehavior.GetNavigationRange())) || (!hasFollowOffset && m_dataCacheBehavior.AcquireTargetBehavior.TargetInRange()) || m_dataCacheBehavior.AcquireTargetBehavior.TargetIsDead())
					{
						StopMoving();
					}
					else
					{
						m_dataCacheBehavior.MoveBehavior.MoveToCurrentTarget();
					}
				}
				SwitchState((!m_dataCacheBehavior.MoveBehavior.IsMoving()) ? AgentState.Idle : AgentState.MovingToTarget);
			}
		}
		else if (m_dataCacheBehavior.MoveBehavior != null)
		{
			SwitchState((!m_dataCacheBehavior.MoveBehavior.IsMoving()) ? AgentState.Idle : AgentState.Moving);
		}
		else
		{
			SwitchState(AgentState.Idle);
		}
	}

	/// <summary>
	/// Colliders are turned off once on entering Dead and turned back on once on leaving it. Only
	/// active children are scanned.
	/// </summary>
	protected void UpdateCollision()
	{
		if (!m_bCollisionDisabled && m_currentState == AgentState.Dead)
		{
			Collider[] componentsInChildren = base.gameObject.GetComponentsInChildren<Collider>();
			Collider[] array = componentsInChildren;
			foreach (Collider collider in array)
			{
				collider.enabled = false;
			}
			m_bCollisionDisabled = true;
		}
		else if (m_bCollisionDisabled && m_currentState != AgentState.Dead)
		{
			Collider[] componentsInChildren2 = base.gameObject.GetComponentsInChildren<Collider>();
			Collider[] array2 = componentsInChildren2;
			foreach (Collider collider2 in array2)
			{
				collider2.enabled = true;
			}
			m_bCollisionDisabled = false;
		}
	}

	protected void OnDeath(EventParticipant a_participant, Events a_event)
	{
		ClearInteractingList();
	}

	/// <summary>
	/// A revived monster must not carry out orders queued before it died.
	/// </summary>
	public void OnMonsterRevive(EventParticipant a_participant, Events a_event)
	{
		m_bQueuedMove = false;
		m_bQueuedTarget = false;
	}

	/// <summary>
	/// Reached through PoolManagerReset when a pooled object is reused; it returns the agent to
	/// Idle with no queued orders and resets movement.
	/// </summary>
	protected void Reset()
	{
		SwitchState(AgentState.Idle);
		m_bQueuedMove = false;
		m_bQueuedTarget = false;
		if ((bool)m_dataCacheBehavior)
		{
			if ((bool)m_dataCacheBehavior.CharacterController)
			{
				m_dataCacheBehavior.CharacterController.velocity.Set(0f, 0f, 0f);
			}
			if ((bool)m_dataCacheBehavior.MoveBehavior)
			{
				m_dataCacheBehavior.MoveBehavior.Reset();
			}
		}
	}

	protected void PoolManagerReset()
	{
		Reset();
	}

	/// <summary>
	/// Several colliders of one core object add it only once, so enter delegates fire once per
	/// object.
	/// </summary>
	public void OnRadarEnter(Collider a_other, RadarTrigger sender)
	{
		GameObject coreObject = CoreObject.GetCoreObject(((Component)a_other).gameObject);
		if (!m_InRangeGoList.Contains(coreObject))
		{
			m_InRangeGoList.Add(coreObject);
			foreach (AOIDelegate enterAOIDelegate in m_EnterAOIDelegateList)
			{
				enterAOIDelegate(coreObject);
			}
		}
	}

	/// <summary>
	/// A null collider is ignored, since it cannot be mapped to a core object.
	/// </summary>
	public void OnRadarExit(Collider a_other, RadarTrigger sender)
	{
		if (!(a_other == null))
		{
			GameObject coreObject = CoreObject.GetCoreObject(((Component)a_other).gameObject);
			RemoveObjectFromAOI(coreObject);
		}
	}

	/// <summary>
	/// Ignored while movement is blocked; the order is queued, not started, and UpdateCurrentState
	/// applies it later.
	/// </summary>
	public void OnEventMoveTo(EventParticipant a_participant, Events a_event)
	{
		if (m_bBlockMovement || a_participant == null)
		{
			return;
		}
		MoveData dataByType = a_participant.GetDataByType<MoveData>();
		if (dataByType != null)
		{
			OnEventMoveTo(dataByType.GetTargetLocation(), dataByType.IsHold());
		}
	}

	/// <summary>
	/// Refused once the game has ended, when dead, or while a completion delegate is pending. A new
	/// move order cancels any queued select.
	/// </summary>
	public void OnEventMoveTo(Vector3 a_location, bool a_isHold = false, MoveDoneDelegate a_moveDoneDelegate = null)
	{
		if ((!(MonsterClient.Instance.GameManager != null) || !MonsterClient.Instance.GameManager.IsGameEnded()) && !IsDead() && m_pMoveDoneDelegate == null)
		{
			m_bQueuedMove = true;
			m_vQueuedMove = a_location;
			m_bQueuedIsHold = a_isHold;
			m_bQueuedTarget = false;
			m_pMoveDoneDelegate = a_moveDoneDelegate;
		}
	}

	/// <summary>
	/// Dead or stunned agents ignore selections. A queued target cancels any queued move, and the
	/// last selection in a frame wins.
	/// </summary>
	public void OnEventSelectObject(EventParticipant a_participant, Events a_event)
	{
		if (a_participant == null)
		{
			return;
		}
		SelectData dataByType = a_participant.GetDataByType<SelectData>();
		if (dataByType != null)
		{
			GameObject selectedObject = dataByType.Object;
			if (!IsDead() && !IsStunned())
			{
				m_bQueuedTarget = true;
				m_pQueuedTarget = selectedObject;
				m_pQueuedTargetLocation = dataByType.Location;
				m_queuedTargetDirection = dataByType.Direction;
				m_bQueuedMove = false;
			}
		}
	}

	/// <summary>
	/// Only a select still waiting in the queue is cancelled; a target already applied is kept.
	/// </summary>
	public void OnEventDeselectObject(EventParticipant a_participant, Events a_event)
	{
		if (a_participant == null)
		{
			return;
		}
		if (m_bQueuedTarget)
		{
			m_bQueuedTarget = false;
			m_pQueuedTarget = null;
		}
	}

	/// <summary>
	/// Exit delegates run only for objects that were in the list, so repeated exits for one object
	/// notify once.
	/// </summary>
	public void RemoveObjectFromAOI(GameObject a_GObject)
	{
		if (!(a_GObject == null) && m_InRangeGoList.Contains(a_GObject))
		{
			m_InRangeGoList.Remove(a_GObject);
			foreach (AOIDelegate exitAOIDelegate in m_ExitAOIDelegateList)
			{
				exitAOIDelegate(a_GObject);
			}
		}
	}

	public void OnRadarStay(Collider a_other, RadarTrigger sender)
	{
	}
}
