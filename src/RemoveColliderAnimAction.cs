/*
 * Disables every Collider on the event owner and its children when the animation event plays. A
 * missing participant, event data or owner does nothing. The colliders are disabled rather than
 * destroyed.
 */
using System;

using UnityEngine;

[System.Serializable]
public class RemoveColliderAnimAction : AnimationAction
{
	public RemoveColliderAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null)
			return;

		MonsterAnimationEventData eventAction = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (eventAction == null)
			return;

		GameObject owner = eventAction.Owner;
		if (!owner)
			return;

		Collider[] components = owner.GetComponentsInChildren<Collider>();
		if (components.Length > 0)
		{
			foreach( Collider component in components )
			{
				component.enabled = false;
			}
		}
	}
}
