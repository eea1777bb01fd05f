using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

[System.Serializable]
public class CrumbleAnimAction : AnimationAction
{
	/// <summary>
	/// This field has no PF_SAVE flag, unlike KnockBackAnimAction's result field.
	/// </summary>
	public 	CrumbleResult		m_CrumbleResult = new CrumbleResult();
	
	//
	//NOTE: Normal C# constructors do NOT get called when a class is loaded.
	//		Instead this constructor gets called to initialize the properties 
	//		of a sub-class.
	//		DO NOT use it to assign values on this class
	//
	public CrumbleAnimAction()
	{
	}
	
	public override void Play(EventParticipant a_participant)
	{
		if(a_participant == null) 				{	return;}
		MonsterAnimationEventData animData = a_participant.GetDataByType<MonsterAnimationEventData>();
		if(animData == null)					{	return;}
		if(animData.AbilityInstance == null)	{	return;}
		
		GameActionContext context = animData.AbilityInstance.Context;
		if(context == null)						{	return;}
		
		CommandTargetData commandData = context.GetDataByType<CommandTargetData>(null);
		if(commandData == null)					{	return;}
		
		List<GameObject> targets = commandData.GetTargets();
		if(targets == null || targets.Count == 0) {return;}
		
		// One template effect is built, and each target gets its own clone so that targets never
		// share effect state.
		MonsterEffect effect = new MonsterEffect();														//Create a new effect that is a crumble result
		effect.AddResult(m_CrumbleResult);																//and set it to the desired crumble result
		effect.m_eEffectType = MonsterEffect.EffectType.ET_SINGLE_TARGET;
		effect.m_eDurationType = MonsterEffect.DurationType.DT_INSTANT;
		
		AbilityInstanceActionData instanceActionData = context.GetDataByType<AbilityInstanceActionData>();		
		
		foreach(GameObject target in targets)
		{
			if(!target) {continue;}
		
			EffectBehavior effectRef = target.GetComponentInChildren<EffectBehavior>();
			if(!effectRef) { continue;}
			
			MonsterEffect clonedEffect = effect.Clone();
			
			EventParticipant participant = new EventParticipant();
			if(instanceActionData != null)
			{
				AbilityData actData = new AbilityData();
				// This assumes GetInstance() and its Template are non-null whenever
				// AbilityInstanceActionData is present.
				actData.SetAbilityId(instanceActionData.GetInstance().Template.AbilityId);
				actData.Instance = instanceActionData.GetInstance();
				participant.AddData(actData);
			}
			
			EffectEventData effectData = new EffectEventData();
			effectData.SetOwner(context.SourceGameObject);
			effectData.SetTarget(target);
			effectData.SetEffect(clonedEffect);
			participant.AddData(effectData);
			
			effectRef.ApplyEffect(participant, clonedEffect);
		}
	}
}
