/*
 * Each update targets a monster through FindMonster and clears the target when FindMonster returns
 * false; the other overrides only pass through to the base logic.
 */
using UnityEngine;

public class TargetMonsterAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	public TargetMonsterAcquireTargetLogic() : base()
	{
	}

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
		if (!this.FindMonster())
		{
			this.SetTargetObject(null);
		}
	}
}
