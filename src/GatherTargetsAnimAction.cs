using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GatherTargetsAnimAction : AnimationAction
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool 		m_bOnlyIncludeClosestBuilding; //If only the closest building to the monster should be included in the list

	//
	//NOTE: Normal C# constructors do NOT get called when a class is loaded.
	//		Instead this constructor gets called to initialize the properties 
	//		of a sub-class.
	//		DO NOT use it to assign values on this class
	//
	public GatherTargetsAnimAction()
	{
	}

	public override void Play(EventParticipant a_participant)
	{
		if(a_participant == null) {return;}
        MonsterAnimationEventData animData = a_participant.GetDataByType<MonsterAnimationEventData>();
        if(animData == null)
			return;
        if(animData.AbilityInstance == null)
			return;
		GameActionContext context      = animData.AbilityInstance.Context;
		if(context == null)
			return;
		
		CommandTargetData targetData = context.GetRequiredDataByType<CommandTargetData>();
		if(targetData == null)
			return;
		
		AbilityInstanceActionData actionData = context.GetDataByType<AbilityInstanceActionData>();
		if(actionData == null)
			return;
		
		AbilityInstance abilityInst = actionData.GetInstance();
		if(abilityInst == null)
			return;
		
		List<GameObject> targets = abilityInst.GetTargets(false);
		// The list is stored before culling, and CullBuildings changes that same list object, so
		// the stored list ends up culled too.
		targetData.SetList(targets);
		
		if(m_bOnlyIncludeClosestBuilding)
			CullBuildings(ref targets);
	}

	/// <summary>
	/// The targets are cut down to everything up to and including the first non-fodder building.
	/// For example, [unit, building, unit] becomes [unit, building]. Lists with 0 or 1 entries are
	/// left as they are.
	/// </summary>
	protected void CullBuildings(ref List<GameObject> a_targetList)
	{
		//Whittle the list of targets down to the first building we run into
		//by removing every target that comes after it
		if(a_targetList != null && a_targetList.Count > 1)
		{
			bool foundClosestBuilding = false;
			List<GameObject> removeList = new List<GameObject>();
			
			foreach(GameObject target in a_targetList)
			{
				if(foundClosestBuilding)
					removeList.Add(target);
				else if(target.CompareTag(Constants.TAG_BUILDING) && target.layer != Constants.FODDER_LAYER)
					foundClosestBuilding = true;
			}
			
			if(removeList.Count > 0)
				foreach(GameObject remove in removeList)
					a_targetList.Remove(remove);
		}
	}
}
