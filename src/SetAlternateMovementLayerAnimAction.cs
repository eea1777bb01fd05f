/*
 * Calls SwitchMovementLayer on the MoveToBehavior found on the ability context's source object or
 * its children. Any missing link between the participant and that behavior makes the call do
 * nothing.
 */
using System;

using UnityEngine;
using Platform.Logging;

[System.Serializable]
public class SetAlternateMovementLayerAnimAction : AnimationAction
{
	public SetAlternateMovementLayerAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null)
			return;

		MonsterAnimationEventData eventData = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (eventData == null)
			return;

		if (eventData.AbilityInstance == null)
			return;

		GameActionContext context = eventData.AbilityInstance.Context;
		if (context == null)
			return;

		GameObject owner = context.SourceGameObject;
		if (owner == null)
			return;

		MoveToBehavior moveBehavior = owner.GetComponentInChildren<MoveToBehavior>();
		if (moveBehavior)
		{
			moveBehavior.SwitchMovementLayer();
		}
	}
}
