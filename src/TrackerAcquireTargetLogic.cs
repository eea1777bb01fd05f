/*
 * Picks targets for a tracker that starts on its alternate basic ability, aiming only at monsters.
 * Once BasicAttack.NumUses is above zero it switches to the basic ability and targets the closest
 * creepling or monster.
 */
using UnityEngine;

public class TrackerAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic
{
	public TrackerAcquireTargetLogic() : base()
	{
	}

	protected Transform MyTransform { get; set; }
	protected AbilityBehavior MyAbilityBehavior { get; set; }
	protected bool UseAlternateAbility { get; set; }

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

		MyTransform = m_pGameObject.transform;
		MyAbilityBehavior = m_pGameObject.GetComponent<AbilityBehavior>();
		// Only an actor with an AbilityBehavior starts in alternate mode.
		this.UseAlternateAbility = (MyAbilityBehavior != null);
	}

	public override void UpdateTarget()
	{
		if (MyAbilityBehavior != null)
		{
			if (UseAlternateAbility)
			{
				// Use their alternate ability first as it has a max number of uses
				MyAbilityBehavior.UseAlternateBasicAbility = true;

				// If they have no charges left, use their basic ability
				if (MyAbilityBehavior.BasicAttack.NumUses > 0)
				{
					// Only RegisterDelegates sets UseAlternateAbility back to true, so this switch
					// lasts for the rest of the logic's use.
					UseAlternateAbility = false;
					MyAbilityBehavior.UseAlternateBasicAbility = false;
				}
			}
		}

		GameObject currentTarget = this.GetCurrentTarget();

		if (UseAlternateAbility && currentTarget == null)
		{
			this.FindMonster();
		}
		else if (!UseAlternateAbility)
		{
			// In basic mode a search runs when there is no target or the target is tagged as a
			// monster, so a monster target can give way to a closer creepling.
			if (currentTarget == null || currentTarget.CompareTag(Constants.TAG_MONSTER))
			{
				this.FindClosestCreeplingOrMonster();
			}
		}

		if (MyAbilityBehavior != null)
		{
			MyAbilityBehavior.UseAlternateBasicAbility = UseAlternateAbility;
		}
	}
}
