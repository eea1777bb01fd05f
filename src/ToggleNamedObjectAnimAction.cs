using UnityEngine;

public class ToggleNamedObjectAnimAction : AnimationAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bEnabled = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sObjectName = string.Empty;

	public ToggleNamedObjectAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null)
			return;

		// Get the owner.
		MonsterAnimationEventData eventAction = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (eventAction == null)
			return;

		GameObject owner = eventAction.Owner;
		if (!owner)
			return;

		// Search all the transforms on the owner and try and
		// match the names.
		Transform model = owner.GetComponentWithName<Transform>(m_sObjectName, true);
		if (model)
			model.gameObject.SetActive(m_bEnabled);
	}
}
