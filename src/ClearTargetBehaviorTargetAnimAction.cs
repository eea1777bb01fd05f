/*
 * Clears the target held by the owner's AcquireTargetBehavior by passing null objects and
 * Direction.Invalid to it.
 */
using UnityEngine;

//This action will clear the target set in AcquireTargetBehavior

[PropertyFlagsAttribute(PropertyFlags.PF_PUBLIC)]
public class ClearTargetBehaviorTargetAnimAction : AnimationAction
{
	public override void Play(EventParticipant a_participant)
	{
		if(a_participant == null) {return;}
		MonsterAnimationEventData animEventData = a_participant.GetDataByType<MonsterAnimationEventData>();

		if(animEventData == null) {return;}

		GameObject ownerGO = animEventData.Owner;

		// Unity's implicit bool conversion makes this return for a destroyed owner as well as a
		// null one.
		if(ownerGO == false) { return;}

		if(ownerGO)
		{
			AcquireTargetBehavior acquireTarget = ownerGO.GetComponent<AcquireTargetBehavior>();
			if(acquireTarget)
			{
				acquireTarget.SetTargetObject(null,null,Direction.Invalid);
			}
		}
	}
}
