/*
 * Keeps a target through a nearest-distance search over the objects the agent reports in range,
 * filtering candidates with ValidateTarget and the hit list. UpdateTarget searches only when the
 * target is missing, untargetable or has no agent, trying enemy soldiers before buildings. Damage
 * events subscribed in RegisterDelegates feed the hit list and can force a retarget, and objects
 * entering an area of interest can take over the target.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

// Piranha Acquire Logic ignores objects that have already been hit by its attack.  When the current target is hit,
// it drops that target and looks for another one.  The hit list is cleared on death.
public class PiranhaAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	/// <summary>
	/// Can hold duplicates, since each hit is appended without a check; only membership is ever
	/// tested.
	/// </summary>
	protected List<GameObject>	 m_hitObjectsList = new List<GameObject>();
	
	public override void RegisterDelegates()
	{
		base.RegisterDelegates();
		EventManager participant = m_pGameObject.GetComponent<EventManager>();
		if(participant)
		{
			// Subscribes the event overload of OnHit, not the base one that takes an attacker and
			// damage.
			participant.RegisterForEvent(Events.EVENT_ON_HIT, OnHit);
		}
	}
	
	public override void OnDeath(GameObject a_attackingObject)
	{
		base.OnDeath (a_attackingObject);
		m_hitObjectsList.Clear();
	}
	
	protected void OnHit(EventParticipant a_participant, Events a_event) 
	{
		if (a_participant != null)
		{
			DamageData damageData = a_participant.GetDataByType<DamageData>();
			if (damageData == null)
			{
				return;
			}
			GameObject go = damageData.GetTargetObject();
			if (go)
			{
				m_hitObjectsList.Add(go);
			}
			
			// With no hit object and no current target, both sides compare equal, so a search
			// still runs.
			if (go == GetCurrentTarget())
			{
				SetTargetObject(null);
				// The next target is chosen within the same event, with the object just hit
				// already excluded.
				UpdateTarget();
			}
		}
	}
	
	public override void OnEnterAOI(GameObject a_gameObject)
	{
		base.OnEnterAOI (a_gameObject);
		if(a_gameObject && m_pParentBehavior)
		{
			GameObject defaultTarget = m_pParentBehavior.m_pCurrentTarget;
			if(!defaultTarget)
			{
				// If we enter an AOI and don't have a target, recalculate target.
				UpdateTarget();
			}
			else if(!m_hitObjectsList.Contains(a_gameObject) && ValidateTarget(a_gameObject, Constants.TAG_HUMAN))
			{
				m_pParentBehavior.SetTargetObject(a_gameObject, null, Direction.Invalid, null);
			}
		}
	}
	
	public override void UpdateTarget()
	{
		GameObject currentTarget = null;
		bool daMove = false;
		
		if(m_pParentBehavior)
		{
			currentTarget = GetCurrentTarget();
		}
		if(currentTarget == null)
		{
			daMove = true;
		} 
		else
		{
			DataCacheBehavior targetCache = GetCurrentTarget().GetComponent<DataCacheBehavior>();
			// A target without an AgentBehavior triggers a new search on every update.
			if(targetCache == null || AcquireTargetBehavior.TargetIsUnTargetable(currentTarget, false) || !targetCache.AgentBehavior)
				daMove = true;
		}
		
		if(daMove)
		{
			bool foundTarget = FindClosestTarget(Constants.TAG_HUMAN);
			// Buildings are considered only when no valid soldier is in range.
			if(!foundTarget)
				FindClosestTarget(Constants.TAG_BUILDING);
		}
	}
	
	// Animal chooses its target based on nearest target.
	protected bool FindClosestTarget(string a_targetTag)
	{
		if(m_pParentBehavior && m_pParentBehavior.m_myDataCacheBehavior && m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior)
		{
			Vector3 myPosition = m_pGameObject.transform.position;
			GameObject closestObject = null;
			// Unused until the first candidate, because closestObject == null forces that
			// candidate in.
			float closestDistanceSqr = 0f;
			
			List<GameObject> objectsInRange = m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior.GetObjectsInRange();
			foreach(GameObject go in objectsInRange)
			{
				if(!go || m_hitObjectsList.Contains(go))
					continue;
				
				if(!ValidateTarget(go, a_targetTag))
					continue;
				
				// Squared distances order the same way as distances and skip the square root. Ties
				// keep the earlier object in list order.
				float distanceSqr = (go.transform.position - myPosition).sqrMagnitude;
				if(closestObject == null || distanceSqr < closestDistanceSqr)
				{
					closestObject = go;
					closestDistanceSqr = distanceSqr;
				}
			}
			
			if(closestObject != null && m_pParentBehavior)
			{
				m_pParentBehavior.SetTargetObject(closestObject, null, Direction.Invalid, null);
				return true;
			}
		}
		
		return false;
	}
	
	protected bool ValidateTarget(GameObject a_target, string a_targetTag)
	{
		// A null or empty tag skips the tag check.
		if(!string.IsNullOrEmpty(a_targetTag) && !a_target.CompareTag(a_targetTag))
			return false;
		
		if(a_target.CompareTag(Constants.TAG_HUMAN))
		{
			ActorData targetActorData = a_target.GetComponent<ActorData>();
			// Humans count only when they are enemy soldiers; any other human type is rejected.
			if (!targetActorData || targetActorData.m_ActorType != ActorType.AT_Enemy_Soldier)
				return false;
		}
		
		// The team check is skipped when this unit has no TeamBehavior.
		if(m_pParentBehavior.m_myDataCacheBehavior.TeamBehavior && !AcquireTargetBehavior.IsEnemy(m_pParentBehavior.m_myDataCacheBehavior.TeamBehavior, a_target))
			return false;
		
		if( !a_target.activeInHierarchy || 
		   AcquireTargetBehavior.TargetIsUnTargetable(a_target, false) || 
		   AcquireTargetBehavior.TargetIsKnockedBack(a_target))
			return false;
		
		return true;
	}
}
