/*
 * Chooses a target for a unit that prefers humans. It keeps a human target it already has;
 * otherwise it looks for the closest human among nearby objects, and only when none is found does
 * it fall back to the base creepling-or-monster search. Whether a human ended up targeted is
 * passed to the ability component as the alternate-basic-ability switch, which needs
 * RegisterDelegates to have cached that component first.
 */
using UnityEngine;
using System.Collections.Generic;

public class DrillSergeantAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	/// <summary>
	/// Cached in RegisterDelegates. It stays null when there is no game object or no such
	/// component, and UpdateTarget then skips the ability switch.
	/// </summary>
	protected AbilityBehavior MyAbilityBehavior { get; set; }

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
		if(m_pGameObject != null)
			MyAbilityBehavior = m_pGameObject.GetComponent<AbilityBehavior>();
	}

	public override void UpdateTarget()
	{
		GameObject currentTarget = GetCurrentTarget();
		// A human target is kept as is, without rechecking its distance or whether it is alive.
		bool daMove = currentTarget != null && currentTarget.CompareTag(Constants.TAG_HUMAN);
		if(!daMove)
		{
			// Passes false, so humans on any team qualify, unlike the enemy-only default.
			daMove = FindClosestTarget(Constants.TAG_HUMAN, false);
		}
		
		if(!daMove)
		{
			// The result is ignored, so daMove stays false and the alternate ability is turned off
			// even when a creepling or monster gets targeted.
			FindClosestCreeplingOrMonster();
		}
		
		if(MyAbilityBehavior != null)
		{
			MyAbilityBehavior.UseAlternateBasicAbility = daMove;
		}
	}
	
	public override bool FindClosestTarget(string a_targetTag, bool a_enemyOnly = true)
	{
		if(m_pParentBehavior != null && m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior != null)
		{
			List<GameObject> objectsInRange = m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior.GetObjectsInRange();
			List<GameObject> objectsToFindClosestIn = new List<GameObject>();
			foreach(GameObject go in objectsInRange)
			{
				if(go == null)
					continue;
				
				// Objects driven by the same acquire-target logic type as this unit are dropped,
				// so units of this kind never pick each other. Objects without the component stay
				// in.
				bool AddToList = true;
				AcquireTargetBehavior targetBehavior = go.GetComponent<AcquireTargetBehavior>();
				if(targetBehavior)
					AddToList = targetBehavior.m_LogicType != m_pParentBehavior.m_LogicType;
				
				if(AddToList)
					objectsToFindClosestIn.Add(go);
			}

			AcquireTargetBehaviorTemplate template = (AcquireTargetBehaviorTemplate)m_pParentBehavior.m_pTemplate;
			// Without a template, no ignore list is passed to the static search.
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

			// The target is only replaced on success. On failure the previous target is left
			// untouched and false is returned.
			if(closestObject != null)
			{
				SetTargetObject(closestObject);
				return true;
			}
		}

		return false;
	}
}
