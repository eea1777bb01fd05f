using UnityEngine;

/// <summary>
/// Animal control goes after the monster's creeplings: it keeps a creepling target while that one
/// stays valid, otherwise picks the closest creepling in range, and only without one turns to the
/// monster.
/// </summary>
public class AnimalControlAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	private float m_lastTargetTime;

	public AnimalControlAcquireTargetLogic() : base()
	{
	}

	public override void UpdateTarget()
	{
		GameObject currentTarget = GetCurrentTarget();
		if (currentTarget != null && currentTarget.CompareTag(Constants.TAG_MINION) && currentTarget.activeInHierarchy && !AcquireTargetBehavior.TargetIsKnockedBack(currentTarget))
		{
			return;
		}

		// Retargeting away from a monster is throttled by the acquire delay.
		if (currentTarget != null && AcquireDelay != 0 && Time.timeSinceLevelLoad - m_lastTargetTime <= AcquireDelay)
		{
			return;
		}
		m_lastTargetTime = Time.timeSinceLevelLoad;

		if (!FindClosestTarget(Constants.TAG_MINION))
		{
			FindMonster();
		}
	}
}
