/*
 * Gathers targets like the base action, but passes m_fOverrideValue as a distance to the ability
 * instance's target query. The list is stored on the command's target data, then optionally
 * culled.
 */
using System.Collections.Generic;
using UnityEngine;

public class GatherTargetsOverrideDistanceAnimAction : GatherTargetsAnimAction
{
	/// <summary>
	/// Distance handed to GetTargets, 20 by default.
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fOverrideValue = 20.0f;
	
	public GatherTargetsOverrideDistanceAnimAction()
	{
	}
	
	public override void Play(EventParticipant a_participant)
	{
		if(a_participant == null) 				{	return; }
        MonsterAnimationEventData animData = a_participant.GetDataByType<MonsterAnimationEventData>();
        if(animData == null)					{	return; }
        if(animData.AbilityInstance == null)	{	return; }
		GameActionContext context 		   = animData.AbilityInstance.Context;
		if(context == null)						{	return; }
		
		CommandTargetData targetData = context.GetRequiredDataByType<CommandTargetData>();
		if(targetData == null)					{	return; }
		
		AbilityInstanceActionData actionData = context.GetDataByType<AbilityInstanceActionData>();
		if(actionData == null)					{	return; }
		
		AbilityInstance 		abilityInst = actionData.GetInstance();
		if(abilityInst == null)					{	return; }
		
		List<GameObject> targets = abilityInst.GetTargets(m_fOverrideValue, false);
		targetData.SetList(targets);
		
		// Culling runs after SetList on the same list reference and keeps entries up to and
		// including the first non-fodder building, so [unit, building, tree] becomes [unit,
		// building].
		if(m_bOnlyIncludeClosestBuilding)
			CullBuildings(ref targets);
	}
}
