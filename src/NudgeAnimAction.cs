using UnityEngine;

[PropertyFlagsAttribute(PropertyFlags.PF_PUBLIC)]
public class NudgeAnimAction : AnimationAction
{
	//
	//NOTE: Normal C# constructors do NOT get called when a class is loaded.
	//		Instead this constructor gets called to initialize the properties 
	//		of a sub-class.
	//		DO NOT use it to assign values on this class
	//
	public NudgeAnimAction()
	{
	}

	public override void Play(EventParticipant a_participant)
	{
		if(a_participant == null) {return;}
		MonsterAnimationEventData animEventData = a_participant.GetDataByType<MonsterAnimationEventData>();

		if(animEventData == null) {return;}

		GameObject ownerGO = animEventData.Owner;

		// The comparison uses Unity's bool conversion, so a destroyed owner also returns here.
		if(ownerGO == false) { return;}

		// Adding Vector3.zero leaves the position unchanged, though the transform setter is still
		// called.
		a_participant.GetDataByType<MonsterAnimationEventData>().Owner.transform.position += Vector3.zero;
	}
}
