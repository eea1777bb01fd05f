using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Picks the one object the source's AcquireTargetBehavior is locked onto, then keeps it only if
/// the template accepts it and it sits inside the ability's range band.
/// </summary>
public class SingleUnitTargetLogic : AbilityTargetLogic
{
	// Get single target
	public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, float a_fValueOverride, bool a_bUseSourceLocation = false)
	{
		// The value override plays no part in picking a single target, so both overloads share one
		// path.
		return GetTargets(a_abilityInstance, a_bUseSourceLocation);
	}

	// Get single target
	public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
	{
		List<GameObject> returnList = new List<GameObject>();

		if(a_abilityInstance == null || a_abilityInstance.Source == null || a_abilityInstance.Template == null)
		{
			return returnList;
		}

		AcquireTargetBehavior acquirer = a_abilityInstance.Source.GetComponent<AcquireTargetBehavior>();

        if (acquirer == null)
        {
            return returnList;
        }

        // Refresh the acquirer first so the range check below uses this frame's target, not a
        // stale one.
        acquirer.UpdateTarget();

		GameObject targetObject = acquirer.TargetObject;

        if (targetObject == null)
        {
            // Nothing acquired, so report it and return an empty list.
            a_abilityInstance.DisplayNotification(AbilityNotificationType.AN_NO_TARGET);
            return returnList;
        }

		// The acquirer is configured to find targets that the ability can't use.
		// Maybe there is a Gold Mine in the way, or an ally hero.
		if (a_abilityInstance.Template.ValidateTarget(a_abilityInstance.ParentBehavior.gameObject, targetObject))
		{
			// An explicit target location, when the acquirer has one, takes precedence over the
			// target's transform.
			Vector3 targetPosition = acquirer.TargetLocation.HasValue ? acquirer.TargetLocation.Value : targetObject.transform.position;
			float targetRadius = AcquireTargetBehavior.CalculateRadius(targetObject);
			float abilityOwnerRadius = AcquireTargetBehavior.CalculateRadius(a_abilityInstance.Source);
			float distanceFromTargetToOwner = Vector3.Distance(targetPosition, a_abilityInstance.Source.gameObject.transform.position);
			// With bounds checking included, the boundary of the target object's footprint can be used to acquire
			// an ability target inside the ability's range.  Otherwise, the target must be within range of the target's center.
			if ((a_abilityInstance.Range == 0.0f && a_abilityInstance.MinimumRange == 0.0f) || (distanceFromTargetToOwner < (a_abilityInstance.Range + targetRadius + abilityOwnerRadius) && distanceFromTargetToOwner > (a_abilityInstance.MinimumRange - targetRadius - abilityOwnerRadius)))
			{
				returnList.Add(targetObject);
			}
		}
		else
		{
			a_abilityInstance.DisplayNotification(AbilityNotificationType.AN_INVALID_TARGET);
		}

		// Empty when the target was valid but out of range; in that case no notification is shown.
		return returnList;
	}
}
