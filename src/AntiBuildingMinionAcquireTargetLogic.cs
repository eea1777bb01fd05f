using UnityEngine;

/// <summary>
/// A demolisher creepling goes after buildings: it keeps a building target while it stands,
/// otherwise takes the closest enemy building it can reach a tile beside; with none it falls back
/// to the closest human, then to the monster, as other creeplings do.
/// </summary>
public class AntiBuildingMinionAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	public AntiBuildingMinionAcquireTargetLogic() : base()
	{
	}

	public override void UpdateTarget()
	{
		GameObject currentTarget = GetCurrentTarget();
		if (currentTarget != null && currentTarget.CompareTag(Constants.TAG_BUILDING))
		{
			return;
		}

		if (FindBuilding())
		{
			return;
		}

		if (currentTarget == null || currentTarget.CompareTag(Constants.TAG_MONSTER))
		{
			if (!FindClosestTarget(Constants.TAG_HUMAN))
			{
				FindMonster();
			}
		}
	}

	/// <summary>
	/// The closest enemy building in range with a reachable tile beside it becomes the target,
	/// with that tile as the place to attack from.
	/// </summary>
	protected bool FindBuilding()
	{
		if (m_pParentBehavior == null || m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior == null)
		{
			return false;
		}
		AcquireTargetBehaviorTemplate template = (AcquireTargetBehaviorTemplate)m_pParentBehavior.m_pTemplate;
		GameObject building = AcquireTargetBehavior.FindClosestTarget(
			m_pParentBehavior.m_myDataCacheBehavior.Transform,
			m_pParentBehavior.m_myDataCacheBehavior.TeamBehavior,
			m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior.GetObjectsInRange(),
			Constants.TAG_BUILDING,
			true,
			template ? template.m_ignoredBuildingsRef : null);
		if (building == null)
		{
			return false;
		}
		Vector3? attackPosition = GetAdjacentAttackPosition(m_pGameObject, building);
		if (attackPosition == null)
		{
			return false;
		}
		m_pParentBehavior.SetTargetObject(building, attackPosition);
		return true;
	}
}
