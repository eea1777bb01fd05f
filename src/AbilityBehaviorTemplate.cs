/*
 * Template that names its behavior "AbilityBehavior" and hands out its list of ability data
 * templates as the same list, not a copy.
 */
using UnityEngine;
using System.Collections.Generic;


public class AbilityBehaviorTemplate : BehaviorTemplate
{
	public List<AbilityDataTemplate> m_abilityDataList = new List<AbilityDataTemplate>();

	public override string BehaviorName()
	{
		return "AbilityBehavior";
	}

	public List<AbilityDataTemplate> GetAbilityDataList()
	{
		return m_abilityDataList;
	}
}
