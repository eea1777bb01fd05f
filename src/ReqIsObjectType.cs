using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Description
/// </summary>
[Serializable]
public class ReqIsObjectType : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsObjectType"/> object using default values.
	/// </summary>
	public ReqIsObjectType()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsObjectType"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsObjectType(ReqIsObjectType a_copy)
		: base(a_copy)
	{
		// The list reference is shared, not copied, so changing it on one instance changes it on
		// the copy too.
		this.m_buildingList = a_copy.m_buildingList;
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsObjectType(this);
	}


	/// <see cref="Requirement.TestRequirement"/>
	public override bool TestRequirement(EventParticipant a_participant)
	{
		// An empty or null list matches nothing.
		if (a_participant == null ||
			m_buildingList == null ||
			m_buildingList.Count <= 0)
		{
			return false;
		}

		EffectEventData a_effectEvent = a_participant.GetDataByType<EffectEventData>();

		if (a_effectEvent == null)
		{
			return false;
		}

		GameObject a_target = a_effectEvent.GetTarget();
		if (a_target == null)
		{
			return false;
		}

		foreach (AssetRef buildingAssetRef in m_buildingList)
		{
			if (buildingAssetRef == null)
			{
				continue;
			}

			// One asset that is not available makes the whole check fail, even if a later entry
			// would have matched.
			if (AssetFactory.Instance().IsAssetAvailableByRefID(buildingAssetRef.ID) == false)
			{
				return false;
			}

			GameObject templateGO = buildingAssetRef.GetObject() as GameObject;
			
			// The comparison is by template id, so any instance built from a listed template
			// matches.
			if (templateGO != null && 
				CoreObject.GetTemplateID(templateGO) == CoreObject.GetTemplateID(a_target))
			{				
				return true;
			}
		}
		return false;
	}
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<AssetRef> m_buildingList = new List<AssetRef>();
}
