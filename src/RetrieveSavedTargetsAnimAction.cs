/*
 * Moves the targets stored in the owner's SavedTargetData into the current ability's command
 * target list and then empties the store, so a saved set is handed out once.
 */
using System.Collections.Generic;

using UnityEngine;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class RetrieveSavedTargetsAnimAction : AnimationAction
{
	public RetrieveSavedTargetsAnimAction()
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

		ActorData actorData = owner.GetComponentInChildren<ActorData>();
		if (actorData)
		{
			SavedTargetData savedTarget = actorData.GetDataByType<SavedTargetData>();
			if (savedTarget != null)
			{
				if (savedTarget.Targets != null)
				{
					// An empty store leaves the current command targets untouched.
					if (savedTarget.Targets.Count > 0)
					{
						// A copy goes to SetList before Clear runs, so clearing the saved list
						// does not empty the new targets.
						targetData.SetList(new List<GameObject>(savedTarget.Targets));
						savedTarget.Targets.Clear();
					}
				}
			}
		}
	}
}
