using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;
	
[System.Serializable]
public class PostEventAnimAction : AnimationAction
{

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public Events m_eEvent;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool   m_bPostToTarget                   = false;    // If the animation should send the event to the animation target

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool   m_bPostSingleEventToOwner         = false;    // If the animaiton should only send one event to
																// the owner, instead of one for every target found.

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool   m_bPostToOwner                    = true;     // If the animation should send the event to the owner


	//
	//NOTE: Normal C# constructors do NOT get called when a class is loaded.
	//		Instead this constructor gets called to initialize the properties 
	//		of a sub-class.
	//		DO NOT use it to assign values on this class
	//
	public PostEventAnimAction()
	{
	}
	
	public override void Play(EventParticipant a_participant)
	{
		// With both posting flags off there is no recipient, so the method exits before any
		// lookups.
		if( m_bPostToTarget == false && m_bPostToOwner == false)
			return;

		if(a_participant == null)
			return;

		MonsterAnimationEventData animData = a_participant.GetDataByType<MonsterAnimationEventData>();
		if(animData == null)                     return;
		if(animData.AbilityInstance == null)    return;
		GameActionContext context = animData.AbilityInstance.Context;
		if(context == null)                     return;
		CommandTargetData commandData = context.GetDataByType<CommandTargetData>(null);
		if(commandData == null)                 return;
		List<GameObject> targets = commandData.GetTargets();

		GameObject owner    = animData.Owner;

		// In single-event mode the owner gets one event with a null target, even when the target
		// list is empty.
		if(m_bPostToOwner && m_bPostSingleEventToOwner)
		{
			PostEvent(owner, owner, null);
		}

		if(targets != null && targets.Count > 0)
		{
			foreach(GameObject target in targets)
			{
				if(!target)
					continue;

				if(m_bPostToTarget)
				{
					PostEvent(target, owner, target);
				}
				// In per-target mode the owner gets one event for each live target. With no
				// targets it gets none.
				if( m_bPostToOwner && m_bPostSingleEventToOwner == false )
				{
					PostEvent(owner, owner, target);
				}
			}
		}
	}

	/// <summary>
	/// The owner fills the originator, attacker and source fields. The target may be null.
	/// </summary>
	public void PostEvent(GameObject a_recipient, GameObject a_owner, GameObject a_target)
	{
		EffectResultData effectDataPacket = new EffectResultData();
		effectDataPacket.SetOriginator(a_owner);
		effectDataPacket.SetTarget(a_target);
		effectDataPacket.SetEvent(m_eEvent);
		AttackData attackData = new AttackData();
		attackData.SetAttacker(a_owner);
		attackData.SetSource(a_owner);

		EventManager.NotifyEvent(a_recipient, m_eEvent, effectDataPacket, attackData);
	}
}
