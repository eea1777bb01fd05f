/*
 * Keeps attacking the current target until it lacks a data cache or actor data, is dead, is
 * knocked back, is a monster, or is no longer an enemy. It then targets the closest enemy human,
 * falling back to the base monster search when no human is found.
 */
using UnityEngine;

public class HumanMindControlAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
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
		if(GetCurrentTarget()) 
		{
			DataCacheBehavior currentTargetCache = GetCurrentTarget().GetComponent<DataCacheBehavior>();
			if(currentTargetCache == null || 
			   currentTargetCache.ActorData == null || 
			   currentTargetCache.ActorData.IsDead ||
			   (currentTargetCache.AgentBehavior != null && currentTargetCache.AgentBehavior.CurrentState == AgentState.KnockedBack) ||
			   (currentTargetCache.ActorData.IsMonster || !m_pParentBehavior.TargetIsEnemy(currentTargetCache.gameObject)))
			{
				FindNewTarget();
			}
		}
		else
		{
			FindNewTarget();
		}
	}

	private void FindNewTarget()
	{
		if(!FindClosestTarget(Constants.TAG_HUMAN))
			FindMonster();
	}
}
