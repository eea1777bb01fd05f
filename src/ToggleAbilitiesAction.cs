/*
 * Enables or disables listed abilities on either the source object or the command's targets, and
 * reverses that change in Stop. For each target that has an ability behaviour, every listed
 * template is resolved to the instance data for the target's level, and the matching ability's
 * Enabled flag is set. RunCommand applies m_toggleType and Stop applies the opposite value. Both
 * methods repeat the same target selection and lookups, so a change to one must be mirrored in the
 * other.
 */
using System.Collections.Generic;
using Platform.Logging;
using UnityEngine;

public class ToggleAbilitiesAction : KeyFrameAction
{
	/// <summary>
	/// TT_DISABLE turns abilities off on run and back on at stop; TT_ENABLE does the reverse.
	/// </summary>
	public enum ToggleType
	{
		TT_DISABLE,
		TT_ENABLE
	}

	/// <summary>
	/// Holds one ability template object for the saved list.
	/// </summary>
	public class AbilityEntry
	{
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public GameObject m_abilityObject;
	}

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ToggleType m_toggleType;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<AbilityEntry> m_AbilityList = new List<AbilityEntry>();

	/// <summary>
	/// When true, the source object is the only target and command target data is not read.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bUpdateOwner = true;

	public ToggleAbilitiesAction()
		: base()
	{
	}

	public override bool RunCommand(GameActionContext a_pContext)
	{
		if (a_pContext == null)
		{
			return true;
		}
		GameObject sourceGameObject = a_pContext.SourceGameObject;
		if (!sourceGameObject)
		{
			return true;
		}
		List<GameObject> list = null;
		if (m_bUpdateOwner)
		{
			list = new List<GameObject>();
			list.Add(sourceGameObject);
		}
		else
		{
			CommandTargetData dataByType = a_pContext.GetDataByType<CommandTargetData>();
			if (dataByType == null)
			{
				LogAction(a_pContext, LogLevel.Error, "No target data found in context");
				return true;
			}
			list = dataByType.GetTargets();
			// An absent or empty target list ends the action with nothing changed.
			if (list == null || list.Count == 0)
			{
				return true;
			}
		}
		foreach (GameObject item in list)
		{
			if (!item)
			{
				continue;
			}
			AbilityBehavior componentInChildren = item.GetComponentInChildren<AbilityBehavior>();
			if (!componentInChildren)
			{
				continue;
			}
			foreach (AbilityEntry mAbility in m_AbilityList)
			{
				// Null entries, entries without an object, and objects without an ability template
				// are skipped rather than logged.
				if (mAbility == null || !mAbility.m_abilityObject)
				{
					continue;
				}
				AbilityDataTemplate component = mAbility.m_abilityObject.GetComponent<AbilityDataTemplate>();
				if (!component)
				{
					continue;
				}
				// Level defaults to 1 when the target has no data cache or leveling behaviour. The
				// level selects which instance data, and so which ability ID, is looked up.
				int a_iLevel = 1;
				if (!(componentInChildren.DataCacheBehavior == null) && !(componentInChildren.DataCacheBehavior.MonsterLevelingBehavior == null))
				{
					a_iLevel = componentInChildren.DataCacheBehavior.MonsterLevelingBehavior.Level;
				}
				AbilityInstanceData abilityForLevel = component.GetAbilityForLevel(a_iLevel);
				if (abilityForLevel != null)
				{
					// Only abilities the target already has are toggled; an ID the target lacks is
					// skipped.
					AbilityInstance abilityById = componentInChildren.GetAbilityById(abilityForLevel.m_ability.AbilityId);
					if (abilityById != null)
					{
						if (m_toggleType == ToggleType.TT_DISABLE)
						{
							abilityById.Enabled = false;
						}
						else
						{
							abilityById.Enabled = true;
						}
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Uses the same selection and lookup as RunCommand but sets Enabled outright to the opposite
	/// value instead of restoring the earlier one. An ability already disabled before a TT_DISABLE
	/// action therefore ends up enabled.
	/// </summary>
	public override void Stop(GameActionContext a_pContext)
	{
		if (a_pContext == null)
		{
			return;
		}
		GameObject sourceGameObject = a_pContext.SourceGameObject;
		if (!sourceGameObject)
		{
			return;
		}
		List<GameObject> list = null;
		if (m_bUpdateOwner)
		{
			list = new List<GameObject>();
			list.Add(sourceGameObject);
		}
		else
		{
			CommandTargetData dataByType = a_pContext.GetDataByType<CommandTargetData>();
			if (dataByType == null)
			{
				LogAction(a_pContext, LogLevel.Error, "No target data found in context");
				return;
			}
			list = dataByType.GetTargets();
			if (list == null || list.Count == 0)
			{
				return;
			}
		}
		foreach (GameObject item in list)
		{
			if (!item)
			{
				continue;
			}
			AbilityBehavior componentInChildren = item.GetComponentInChildren<AbilityBehavior>();
			if (!componentInChildren)
			{
				continue;
			}
			foreach (AbilityEntry mAbility in m_AbilityList)
			{
				if (mAbility == null || !mAbility.m_abilityObject)
				{
					continue;
				}
				AbilityDataTemplate component = mAbility.m_abilityObject.GetComponent<AbilityDataTemplate>();
				if (!component)
				{
					continue;
				}
				int a_iLevel = 1;
				if (!(componentInChildren.DataCacheBehavior == null) && !(componentInChildren.DataCacheBehavior.MonsterLevelingBehavior == null))
				{
					a_iLevel = componentInChildren.DataCacheBehavior.MonsterLevelingBehavior.Level;
				}
				AbilityInstanceData abilityForLevel = component.GetAbilityForLevel(a_iLevel);
				if (abilityForLevel != null)
				{
					AbilityInstance abilityById = componentInChildren.GetAbilityById(abilityForLevel.m_ability.AbilityId);
					if (abilityById != null)
					{
						if (m_toggleType == ToggleType.TT_DISABLE)
						{
							abilityById.Enabled = true;
						}
						else
						{
							abilityById.Enabled = false;
						}
					}
				}
			}
		}
	}
}
