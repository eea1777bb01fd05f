/*
 * Sets the weight of a named animation layer on the caster's AnimationBehavior, where the caster
 * is the ability context's source object. It does nothing when any link in that chain is missing.
 */
using System;

using UnityEngine;
using Platform.Logging;

[System.Serializable]
public class SetAnimationLayerWeightAnimAction : AnimationAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_layerName;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_weight;

	public SetAnimationLayerWeightAnimAction()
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

		GameObject caster = context.SourceGameObject;
		if (!caster)
			return;

		AnimationBehavior animBehavior = caster.GetComponentInChildren<AnimationBehavior>();
		if (!animBehavior)
			return;

        animBehavior.SetLayerWeightByName(m_layerName, m_weight);
	}
}
