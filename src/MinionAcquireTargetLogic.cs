/*
 * Creepling targeting coordinated through the client's CreeplingManager. Each update first tries
 * to claim a special-attack target: a human of the template's special actor type that the manager
 * reports as not yet targeted. A successful claim switches on the alternate basic ability.
 * Otherwise the current target is checked, and an invalid one is replaced by the closest enemy
 * human not of the special type, or else by a monster. This creepling's reservation is released
 * before any new pick.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinionAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	/// <summary>
	/// Time of the last update that got past the delay while a target was held. With no target the
	/// delay is not applied.
	/// </summary>
	private float m_lastTargetTime;

	public override void OnHit(GameObject a_attackingObject, float a_fDamage)
	{
		base.OnHit(a_attackingObject, a_fDamage);
	}

	public override void RegisterDelegates()
	{
		base.RegisterDelegates();
	}

	public override void UpdateTarget()
	{
		// Nothing happens until the client and its creepling manager exist, since every
		// reservation goes through them.
		if(MonsterClient.Instance == null || MonsterClient.Instance.CreeplingManager == null)
			return;

		List<GameObject> objectsInRange = null;
		AcquireTargetBehaviorTemplate template = (AcquireTargetBehaviorTemplate)m_pParentBehavior.m_myDataCacheBehavior.AcquireTargetBehavior.m_pTemplate;
		GameObject currentTarget = GetCurrentTarget();
		ActorData currentActorData = null;
		if(currentTarget != null)
		{
			currentActorData = currentTarget.GetComponent<ActorData>();
			// Example: with AcquireDelay 0.5 and a last time of 10.0, updates at 10.3 and 10.5
			// return early, while one at 10.6 proceeds and records 10.6.
			if(AcquireDelay != 0 && Time.timeSinceLevelLoad - m_lastTargetTime <= AcquireDelay)
				return;

			m_lastTargetTime = Time.timeSinceLevelLoad;
		}

		//NOTE: Immediately look for a special attack target if present.
		if(currentTarget == null || (currentActorData != null && currentActorData.m_ActorType != template.m_specialAttackActorType))
		{
			//NOTE: Find objects in minion range
			objectsInRange = m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior.GetObjectsInRange();
			List<GameObject> potentialSpecialAttackTargets = new List<GameObject>();
			// Releases any reservation this creepling holds before looking for a new one.
			MonsterClient.Instance.CreeplingManager.ClearCreeplingTarget(m_pGameObject);
			foreach(GameObject go in objectsInRange)
			{
				if(go != null && go.tag == Constants.TAG_HUMAN)
				{
					DataCacheBehavior dataCache = go.GetComponent<DataCacheBehavior>();
					// Takes only humans of the special type that the manager does not report as
					// already targeted by another creepling.
					if(dataCache != null && dataCache.ActorData.m_ActorType == template.m_specialAttackActorType && !MonsterClient.Instance.CreeplingManager.IsEnemyTargeted(m_pGameObject, go, template.m_specialAttackActorType))
						potentialSpecialAttackTargets.Add(go);
				}
			}

			if(potentialSpecialAttackTargets.Count > 0)
			{
				GameObject closestObject = AcquireTargetBehavior.FindClosestTarget(
					 m_pParentBehavior.m_myDataCacheBehavior.Transform,
					 m_pParentBehavior.m_myDataCacheBehavior.TeamBehavior,
					 potentialSpecialAttackTargets,
					 Constants.TAG_HUMAN,
					 true,
					 null);
				
				// Rechecked after the closest one is picked, and AddCreeplingTarget can still
				// refuse. Either failure falls through to the validity check below.
				if(closestObject != null && !MonsterClient.Instance.CreeplingManager.IsEnemyTargeted(m_pGameObject, closestObject, template.m_specialAttackActorType))
				{
					if(MonsterClient.Instance.CreeplingManager.AddCreeplingTarget(m_pGameObject, closestObject, template.m_specialAttackActorType, template.m_specialAttackRadius))
					{
						SetTargetObject(closestObject);
						m_pParentBehavior.m_myDataCacheBehavior.AbilityBehavior.UseAlternateBasicAbility = true;
						return;
					}
				}
			}
		}
	
		//NOTE: Check to see if the current target is still valid
		if(currentTarget != null)
		{
			DataCacheBehavior currentTargetCache = GetCurrentTarget().GetComponent<DataCacheBehavior>();
			if(currentTargetCache == null || 
			   currentTargetCache.ActorData == null || 
			   currentTargetCache.ActorData.IsDead ||
			   (currentTargetCache.AgentBehavior != null && currentTargetCache.AgentBehavior.CurrentState == AgentState.KnockedBack) ||
			   (currentTargetCache.ActorData.IsMonster || !m_pParentBehavior.TargetIsEnemy(currentTargetCache.gameObject)))
			{
				// The special ability is switched off only when retargeting. A valid regular
				// target keeps whatever setting it had.
				m_pParentBehavior.m_myDataCacheBehavior.AbilityBehavior.UseAlternateBasicAbility = false;
				//NOTE: Find objects in minion range
				if(objectsInRange == null)
					objectsInRange = m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior.GetObjectsInRange();

				List<GameObject> creeplingObjectsInRange = new List<GameObject>();
				foreach(GameObject go in objectsInRange)
				{
					if(go != null)
					{
						ActorData actorData = go.GetComponent<ActorData>();
						// With a special type set, actors of that type and objects without
						// ActorData are left out here; with AT_Undefined, everything in range is a
						// candidate.
						if(template.m_specialAttackActorType == ActorType.AT_Undefined || (actorData && actorData.m_ActorType != template.m_specialAttackActorType))
							creeplingObjectsInRange.Add(go);
					}
				}
				
				GameObject closestObject = AcquireTargetBehavior.FindClosestTarget(
					 m_pParentBehavior.m_myDataCacheBehavior.Transform,
					 m_pParentBehavior.m_myDataCacheBehavior.TeamBehavior,
					 creeplingObjectsInRange,
					 Constants.TAG_HUMAN,
					 true,
					 null);

				if(closestObject != null)
				{
					// When the special pass was skipped, the current target was of the special
					// type and still reserved, so this release drops that reservation.
					MonsterClient.Instance.CreeplingManager.ClearCreeplingTarget(m_pGameObject);
					SetTargetObject(closestObject);
				}
				else
				{
					MonsterClient.Instance.CreeplingManager.ClearCreeplingTarget(m_pGameObject);
					FindMonster();
				}
			}
		}
		else
		{
			// With no target, a failed special claim leads straight to the monster search.
			FindMonster();
		}
	}
}
