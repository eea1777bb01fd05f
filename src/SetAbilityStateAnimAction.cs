using System;

using UnityEngine;
using Platform.Logging;

[System.Serializable]
public class SetAbilityStateAnimAction : AnimationAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sNewStateName = string.Empty;

	public SetAbilityStateAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null)
			return;

		if (string.IsNullOrEmpty(m_sNewStateName))
			return;

		MonsterAnimationEventData eventData = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (eventData == null)
			return;

		if (eventData.AbilityInstance == null)
			return;

		// The cast yields null if the instance is not a MultiStateAbilityInstance. The null
		// check after it returns in that case.
		MultiStateAbilityInstance inst = eventData.AbilityInstance as MultiStateAbilityInstance;
		if (inst == null)
			return;
		inst.SetNextState(m_sNewStateName);
	}
}
