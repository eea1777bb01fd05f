/*
 * Puts the ability's source object on the Unity layer given by m_layer.
 */
using UnityEngine;

public class SetLayerAnimAction : AnimationAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ValidLayers m_layer;

	public SetLayerAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null)
			return;

		MonsterAnimationEventData eventAction = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (eventAction == null || eventAction.AbilityInstance == null || eventAction.AbilityInstance.Context == null)
			return;

		GameActionContext context = eventAction.AbilityInstance.Context;
		if (context == null || context.SourceGameObject == null)
			return;

        // The enum value is used directly as the layer index, and only the root object's layer
        // changes, not its children's.
        context.SourceGameObject.layer = (int)m_layer;
	}
}
