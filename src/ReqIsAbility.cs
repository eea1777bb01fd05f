using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable]
public class ReqIsAbility : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsAbility"/> object using default values.
	/// </summary>
	public ReqIsAbility()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsAbility"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsAbility(ReqIsAbility a_copy)
		: base(a_copy)
	{
		this.m_abilityObject = a_copy.m_abilityObject;
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsAbility(this);
	}


	/// <see cref="Requirement.TestRequirement"/>
	public override bool TestRequirement(EventParticipant a_participant)
	{
		// Matches by ability id against the AbilityTemplate on the linked object; with no object
		// or no template it always fails.
		if (a_participant != null)
		{
			AbilityData a_abilityData = a_participant.GetDataByType<AbilityData>();
			if (a_abilityData != null)
			{
				if (m_abilityObject)
				{
					AbilityTemplate a_template = m_abilityObject.GetComponent<AbilityTemplate>();
					if (a_template != null && a_abilityData.GetAbilityId() == a_template.AbilityId)
					{
						return true;
					}
				}
					
			}
			
		}
		return false;
	}

	/// <summary>
	/// This field has no PF_SAVE flag, unlike the saved fields on the other checks.
	/// </summary>
	public GameObject m_abilityObject;
}
