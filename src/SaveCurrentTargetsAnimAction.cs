/*
 * Copies the current ability's command targets into a SavedTargetData on the owner's ActorData,
 * creating that data on first use, so a later step can read them back.
 */
using System.Collections.Generic;

using UnityEngine;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class SaveCurrentTargetsAnimAction : AnimationAction
{
	public SaveCurrentTargetsAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null)
			return;

		MonsterAnimationEventData eventAction = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (eventAction == null)
			return;

		if (eventAction.AbilityInstance == null)
			return;

		GameActionContext context = eventAction.AbilityInstance.Context;
		if (context == null)
			return;

		GameObject owner = eventAction.Owner;
		if (!owner)
			return;

		CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
		if (targetData == null)
			return;

		List<GameObject> targetList = targetData.GetTargets();
		// A missing or empty target list returns early, so any set saved earlier is kept rather
		// than wiped.
		if (targetList == null || targetList.Count == 0)
			return;

		ActorData actorData = owner.GetComponentInChildren<ActorData>();
		if (actorData)
		{
			SavedTargetData savedTarget = actorData.GetDataByType<SavedTargetData>();
			if (savedTarget != null)
			{
				// Earlier saved targets are replaced, not appended to.
				savedTarget.Targets.Clear();
			}
			else
			{
				savedTarget = new SavedTargetData();
				actorData.AddData(savedTarget);
			}

			savedTarget.Targets.AddRange(targetList);
		}
	}
}
