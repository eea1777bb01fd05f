/*
 * Enables or disables a configured set of abilities, matched by the AbilityId on each entry's
 * template. It acts either on the ability's source object alone or on every command target.
 * Entries with no object, no template or no matching ability on a target are skipped.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Platform.Logging;

[System.Serializable]
public class ToggleAbilitiesAnimAction : AnimationAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ToggleAbilitiesAction.ToggleType m_toggleType;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<ToggleAbilitiesAction.AbilityEntry> m_AbilityList = new List<ToggleAbilitiesAction.AbilityEntry>();

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bUpdateOwner = true;

	public ToggleAbilitiesAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null)
			return;

		MonsterAnimationEventData eventData = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (eventData == null)
			return;

		if (eventData.AbilityInstance == null)
			return;

		GameActionContext context = eventData.AbilityInstance.Context;
		if (context == null)
			return;

		GameObject owner = context.SourceGameObject;
		if (!owner)
			return;

		List<GameObject> targetList = null;
		if (m_bUpdateOwner)
		{
			// Only grab the SourceGameObject instance.
			targetList = new List<GameObject>();
			targetList.Add(owner);
		}
		else
		{
			CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
			if (targetData == null)
				return;

			// Get the targets.
			targetList = targetData.GetTargets();
			if (targetList == null || targetList.Count == 0)
				return;
		}

		foreach (GameObject target in targetList)
		{
			if (target)
			{
				AbilityBehavior behavior = target.GetComponentInChildren<AbilityBehavior>();
				if (behavior)
				{
					foreach (ToggleAbilitiesAction.AbilityEntry entry in m_AbilityList)
					{
						if (entry != null && entry.m_abilityObject)
						{
							AbilityTemplate template = entry.m_abilityObject.GetComponent<AbilityTemplate>();
							if (template)
							{
								AbilityInstance abilityInstance = behavior.GetAbilityById(template.AbilityId);
								if (abilityInstance != null)
								{
									// For example, with TT_DISABLE and two entries whose abilities
									// both exist on a target, both abilities on that target end up
									// disabled.
									if (m_toggleType == ToggleAbilitiesAction.ToggleType.TT_DISABLE)
									{
										abilityInstance.Enabled = false;
									}
									else
									{
										abilityInstance.Enabled = true;
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
