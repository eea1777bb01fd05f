/*
 * Targeting for a monster unit. While its agent is moving, an update only refreshes the move
 * timestamp and turns on the alternate basic ability when the target is a treasure building. Once
 * the agent has been idle longer than AcquireDelay with auto targeting on, a missing, dead,
 * knocked-back or agentless target is replaced by the closest enemy human; flying enemies are
 * skipped unless the input handler allows them. Submerge and emerge events turn auto targeting off
 * and on, and killing the current target triggers an immediate search.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	/// <summary>
	/// Found among the children in RegisterDelegates. UpdateTarget and OnKilled use it without null
	/// checks, so RegisterDelegates must run first.
	/// </summary>
	private AgentBehavior m_pAgentBehavior;
	/// <summary>
	/// Last time the agent was seen moving, or was stopped after a kill. Idle retargeting waits
	/// AcquireDelay past this time.
	/// </summary>
	private float m_lastMoveTime;
	private bool m_autoTargetingEnabled = true;
	protected AbilityBehavior MyAbilityBehavior { get; set; }

	/// <summary>
	/// Hits are ignored: the monster does not turn on its attacker, and the base handler is not
	/// called.
	/// </summary>
	public override void OnHit(GameObject a_attackingObject, float a_fDamage)
	{
	}

	//NOTE: IMPORTANT! This should never be called if the event wasn't triggered by OnDeath
	public override void OnKilled(GameObject a_killedObject)
	{
		if(a_killedObject == GetCurrentTarget())
		{
			// Cleared before the search, so a failed search leaves the monster with no target, and
			// it stops.
			SetTargetObject(null);

			if(!FindClosestTarget(Constants.TAG_HUMAN))
			{
				m_pAgentBehavior.StopMoving();
				// Restarting the timer holds off the next idle retarget for AcquireDelay.
				m_lastMoveTime = Time.timeSinceLevelLoad;
			}
		}
	}

	public override void RegisterDelegates()
	{
		base.RegisterDelegates();
		m_pAgentBehavior = m_pGameObject.GetComponentInChildren<AgentBehavior>();
		MyAbilityBehavior = m_pGameObject.GetComponent<AbilityBehavior>();
		EventManager myEventManager = m_pGameObject.GetComponent<EventManager>();
		// Registered without a null check, so an EventManager must be on the same object.
		myEventManager.RegisterForEvent(Events.EVENT_ON_SUBMERGE, OnDisableAutoTargetingEvent);
		myEventManager.RegisterForEvent(Events.EVENT_ON_EMERGE, OnEnableAutoTargetingEvent);
	}

	public override void UpdateTarget()
	{
		GameObject currentTarget = GetCurrentTarget();
		if(!m_pAgentBehavior.IsIdle())
		{
			m_lastMoveTime = Time.timeSinceLevelLoad;
			// this is gross.. but checking agent's state instead because it is the only data on
			// hand here and currently this is only way to differentiate between normal destination and
			// defendtreasure destination for monster.
			if(currentTarget)
			{
				DataCacheBehavior currentTargetCache = currentTarget.GetComponent<DataCacheBehavior>();
				if(currentTargetCache != null && currentTargetCache.ActorData != null && currentTargetCache.ActorData.m_ActorType == ActorType.AT_TreasureBuilding)
				{
					MyAbilityBehavior.UseAlternateBasicAbility = true;
				}
				else
				{
					MyAbilityBehavior.UseAlternateBasicAbility = false;
				}
			}

			return;
		}

		// Example: with AcquireDelay 2 and the agent stopping at 5.0, retargeting begins with
		// updates after 7.0. Because the test is strict, an update at exactly 7.0 still waits.
		if(m_autoTargetingEnabled && Time.timeSinceLevelLoad - m_lastMoveTime > AcquireDelay)
		{
			if(currentTarget)
			{
				DataCacheBehavior currentTargetCache = currentTarget.GetComponent<DataCacheBehavior>();
				// Unlike the other checks, a target without an AgentBehavior is replaced here too.
				if(currentTargetCache == null || 
				   currentTargetCache.ActorData == null || 
				   currentTargetCache.ActorData.IsDead ||
				   currentTargetCache.AgentBehavior == null ||
				   currentTargetCache.AgentBehavior.CurrentState == AgentState.KnockedBack)
				{
					FindClosestTarget(Constants.TAG_HUMAN);
				}
			}
			else
			{
				// With no target, the ability is reset before searching. A target found by the
				// search keeps it off until the moving branch sees a treasure building.
				MyAbilityBehavior.UseAlternateBasicAbility = false;
				FindClosestTarget(Constants.TAG_HUMAN);
			}
		}
	}

	public void OnDisableAutoTargetingEvent(EventParticipant a_participant, Events a_events)
	{
		m_autoTargetingEnabled = false;
	}

	public void OnEnableAutoTargetingEvent(EventParticipant a_participant, Events a_events)
	{
		m_autoTargetingEnabled = true;
	}

	public override bool FindClosestTarget(string a_targetTag, bool a_enemyOnly = true)
	{
		if(m_pParentBehavior != null && m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior != null)
		{
			List<GameObject> objectsInRange = m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior.GetObjectsInRange();
			List<GameObject> objectsToFindClosestIn = new List<GameObject>();
			MonsterInputHandler monsterInput = m_pParentBehavior.GetComponent<MonsterInputHandler>();
			foreach(GameObject go in objectsInRange)
			{
				if(go == null)
					continue;

				bool AddToList = true;
				ActorData actorData = go.GetComponent<ActorData>();
				if(actorData)
					AddToList = monsterInput.m_canTargetFlyingEnemies || actorData.m_ActorType != ActorType.AT_Enemy_Flying;

				if(AddToList)
					objectsToFindClosestIn.Add(go);
			}

			AcquireTargetBehaviorTemplate template = (AcquireTargetBehaviorTemplate)m_pParentBehavior.m_pTemplate;
			List<AssetRef> ignoredBuildings = null;
			if(template)
				ignoredBuildings = template.m_ignoredBuildingsRef;

			GameObject closestObject = AcquireTargetBehavior.FindClosestTarget(
				m_pParentBehavior.m_myDataCacheBehavior.Transform,
				m_pParentBehavior.m_myDataCacheBehavior.TeamBehavior,
				objectsToFindClosestIn,
				a_targetTag,
				a_enemyOnly,
				ignoredBuildings);

			if(closestObject != null)
			{
				SetTargetObject(closestObject);
				return true;
			}
		}

		return false;
	}
}
