using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// Description
/// </summary>
[Serializable, PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqIsImmuneToElement : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsImmuneToElement"/> object using default values.
	/// </summary>
	public ReqIsImmuneToElement()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsImmuneToElement"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsImmuneToElement(ReqIsImmuneToElement a_copy)
		: base(a_copy)
	{
		this.m_immuneType = a_copy.m_immuneType;
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsImmuneToElement(this);
	}

	public override bool TestRequirement(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			return false;
		}

		EffectEventData a_effectEvent = a_participant.GetDataByType<EffectEventData>();

		if (a_effectEvent == null)
		{
			return false;
		}

		GameObject a_target = a_effectEvent.GetTarget();
		if (a_target)
		{
			ActorData a_actorData = a_target.GetComponent<ActorData>();
			if(a_actorData)
			{
				// An actor may carry several immunity data entries; one match in any of them is
				// enough.
				List<ElementalImmunityData> elementImmunityDataList = a_actorData.GetAllDataByType<ElementalImmunityData>();
				foreach(ElementalImmunityData elementalImmunityData in elementImmunityDataList)
				{
					// Null entries in the list are skipped rather than ending the search.
					if (elementalImmunityData != null)
					{
						if (elementalImmunityData.m_immunityList.Contains(m_immuneType))
						{
							return true;
						}
					}
				}
			}
		} 
		return false;
    }

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ElementType m_immuneType;
}
