using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

public class DamageWeaponAnimAction : AnimationAction
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_applyToTarget;								//If TRUE, this action will damage all targets attached to the command action data
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fDamageAmount = 1.0f;						//How much damage does this action deal to the targeted items weapons
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool	 m_applyToOwner = true;							//If TRUE, this action will damage the weilder's weapon
	

	//
	//NOTE: Normal C# constructors do NOT get called when a class is loaded.
	//		Instead this constructor gets called to initialize the properties 
	//		of a sub-class.
	//		DO NOT use it to assign values on this class
	//
	public DamageWeaponAnimAction()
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

		GameObject owner = animData.Owner;
		if(!owner)								{	return;}

		if(m_applyToOwner)
		{
			// The owner's weapon is damaged before any target check, so it is still damaged when
			// no targets exist.
			DamageWeapon.DamageWeaponOnActor(owner, m_fDamageAmount);	
		}

		if(m_applyToTarget)
		{
			CommandTargetData commandData = context.GetDataByType<CommandTargetData>(null);
			if(commandData == null)				{	return;}
		
			List<GameObject> targets = commandData.GetTargets();
			if(targets == null || targets.Count == 0) {return;}

			//Apply damage weapon to targets
			foreach(GameObject go in targets)
			{
				// Targets are not checked for null here, so destroyed entries go straight to
				// DamageWeaponOnActor.
				DamageWeapon.DamageWeaponOnActor(go, m_fDamageAmount);
			}
		}
	}
}
