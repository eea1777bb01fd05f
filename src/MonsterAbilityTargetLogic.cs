/*
 * Targets whatever monster MonsterClient currently holds, ignoring the ability instance and flags;
 * the list is empty when there is none.
 */
using UnityEngine;
using System.Collections.Generic;


public class MonsterAbilityTargetLogic : AbilityTargetLogic
{
	/// <summary>
	/// Forwards to the two-argument overload, dropping the value override.
	/// </summary>
	public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, float a_fValueOverride, bool a_bUseSourceLocation = false)
	{
		return GetTargets(a_abilityInstance, a_bUseSourceLocation);
	}

	// Get Monster target
	public override List<GameObject> GetTargets(AbilityInstance a_abilityInstance, bool a_bUseSourceLocation = false)
	{
		List<GameObject> returnList = new List<GameObject>();

		if (MonsterClient.Instance.CurrentMonster != null)
		{
			returnList.Add(MonsterClient.Instance.CurrentMonster.gameObject);
		}

		return returnList;
	}
}
