/*
 * Turret targeting that keeps its target until the target is gone, inactive, dead, out of range or
 * out of sight. It then retargets in priority order: the nearest visible building, then the
 * nearest visible human, then the nearest visible building from the template's ignored list,
 * marked as low priority. While it holds a low-priority target, each update still looks for a
 * visible human and switches if it finds one. FindClosestLOSTarget records the priority of every
 * successful pick in m_targetIsLowPriority, and UpdateTarget reads it.
 */
using UnityEngine;
using System.Collections.Generic;

//GoopTurret retargeting should only occur if...
//	- Target is dead
//	- Target leaves it's attack range
//	- Target loses line of sight
public class GoopTurretAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	/// <summary>
	/// True when the current target came from the ignored-building list. It is written only on a
	/// successful pick, so it keeps its old value when a search fails.
	/// </summary>
	private bool m_targetIsLowPriority = false;

	public override void OnDeath(GameObject a_attackingObject)
	{
		base.OnDeath(a_attackingObject);
	}

	public override void OnHit(GameObject a_attackingObject, float a_damage)
	{
		base.OnHit(a_attackingObject, a_damage);
	}

	public override void RegisterDelegates()
	{
		base.RegisterDelegates();
	}

	public override void UpdateTarget()
	{
		GameObject currentTarget = GetCurrentTarget();
		bool needsNewTarget = false;
		// The checks short-circuit in this order, so the null and inactive tests run before the
		// line-of-sight test and the parent's range check.
		if(currentTarget == null || !currentTarget.activeInHierarchy || m_pParentBehavior.TargetIsDead() || !HasLineOfSight(currentTarget) || !m_pParentBehavior.TargetInRange())
		{
			needsNewTarget = true;
		}

		if(needsNewTarget)
		{
			if(FindClosestLOSTarget(Constants.TAG_BUILDING))
				return;

			if(FindClosestLOSTarget(Constants.TAG_HUMAN))
				return;

			// Last resort: buildings named in the template's ignore list, which the first two
			// searches exclude.
			FindClosestLOSTarget(Constants.TAG_BUILDING, true);
		}
		else if(m_targetIsLowPriority)
		{
			// A visible human replaces the low-priority building. A visible regular building does
			// not, because only humans are searched here.
			FindClosestLOSTarget(Constants.TAG_HUMAN);
		}
	}

	public bool FindClosestLOSTarget(string a_targetTag, bool a_lowPriority = false)
	{
		if(m_pParentBehavior != null && m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior != null)
		{
			List<GameObject> objectsInRange = m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior.GetObjectsInRange();
			List<GameObject> objectsToFindClosestIn = new List<GameObject>();
			foreach(GameObject go in objectsInRange)
			{
				if(go == null)
					continue;
				
				AcquireTargetBehavior targetBehavior = go.GetComponent<AcquireTargetBehavior>();
				// Same-logic-type units are skipped, so turrets never target one another.
				if(targetBehavior && targetBehavior.m_LogicType == m_pParentBehavior.m_LogicType)
					continue;

				// A candidate passes only if its priority class matches the request. Normal
				// searches drop ignored buildings, and low-priority searches keep nothing but
				// them.
				if(HasLineOfSight(go) && a_lowPriority == IsLowPriorityTarget(go))
					objectsToFindClosestIn.Add(go);
			}

			GameObject closestObject = AcquireTargetBehavior.FindClosestTarget(
				m_pParentBehavior.m_myDataCacheBehavior.Transform,
				m_pParentBehavior.m_myDataCacheBehavior.TeamBehavior,
				objectsToFindClosestIn,
				a_targetTag,
				true,
				null);

			if(closestObject != null)
			{
				SetTargetObject(closestObject);
				m_targetIsLowPriority = a_lowPriority;
				return true;
			}
		}

		return false;
	}

	private bool HasLineOfSight(GameObject a_target)
	{
		// Sight is checked against actor, collider and obstacle layers combined into one mask.
		return MonsterClientUtility.HasLineOfSight(m_pParentBehavior.gameObject, a_target, 3f, (int)Constants.ACTOR_MASK | (int)Constants.COLLIDER_MASK | (int)Constants.OBSTACLE_MASK, new string[] { Constants.TAG_BUILDING }, new int[] { Constants.OBSTACLE_LAYER });
	}

	private bool IsLowPriorityTarget(GameObject a_target)
	{
		AcquireTargetBehaviorTemplate template = (AcquireTargetBehaviorTemplate)m_pParentBehavior.m_pTemplate;
		if(!template)
			return false;

		List<AssetRef> ignoredBuildings = template.m_ignoredBuildingsRef;
		// Non-buildings count as normal priority, and so does every target when the template has
		// no ignore list.
		if(ignoredBuildings == null || ignoredBuildings.Count == 0 || !a_target.CompareTag(Constants.TAG_BUILDING))
			return false;

		for(int i = 0; i < ignoredBuildings.Count; i++)
		{
			AssetRef ignoreBuildingRef = ignoredBuildings[i];
			if(ignoreBuildingRef == null)
				continue;

			GameObject ignoreBuilding = ignoreBuildingRef.GetObject() as GameObject;
			// Matching is by template ID, so any instance built from an ignored building's
			// template counts, not just the referenced object.
			if(ignoreBuilding && CoreObject.GetTemplateID(ignoreBuilding) == CoreObject.GetTemplateID(a_target))
				return true;
		}
		
		return false;
	}
}
