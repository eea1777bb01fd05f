/*
 * Applies the saved knockback result to the source object as an instant, single-target effect.
 * When the context carries an ability instance, ability data is packaged with the effect.
 */
using UnityEngine;

public class TestActionKnockback : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public KnockBackResult m_KnockBackResult = new KnockBackResult();

	public TestActionKnockback()
		: base()
	{
	}

	public override bool RunCommand(GameActionContext a_context)
	{
		GameObject sourceGameObject = a_context.SourceGameObject;
		MonsterEffect monsterEffect = new MonsterEffect();
		monsterEffect.AddResult(m_KnockBackResult);
		monsterEffect.m_eEffectType = MonsterEffect.EffectType.ET_SINGLE_TARGET;
		monsterEffect.m_eDurationType = MonsterEffect.DurationType.DT_INSTANT;
		AbilityInstanceActionData dataByType = a_context.GetDataByType<AbilityInstanceActionData>();
		EffectBehavior componentInChildren = sourceGameObject.GetComponentInChildren<EffectBehavior>();
		if (componentInChildren != null)
		{
			// A clone of the built effect is what gets stored in the event data and passed to
			// ApplyEffect.
			MonsterEffect effect = monsterEffect.Clone();
			EventParticipant eventParticipant = new EventParticipant();
			// Ability data is attached only when the context has an ability instance; without it
			// the event carries just the effect data.
			if (dataByType != null)
			{
				AbilityData abilityData = new AbilityData();
				abilityData.SetAbilityId(dataByType.GetInstance().Template.AbilityId);
				abilityData.Instance = dataByType.GetInstance();
				eventParticipant.AddData(abilityData);
			}
			EffectEventData effectEventData = new EffectEventData();
			// Owner and target are both the source object, so the knockback lands on the actor
			// running the action.
			effectEventData.SetOwner(a_context.SourceGameObject);
			effectEventData.SetTarget(sourceGameObject);
			effectEventData.SetEffect(effect);
			eventParticipant.AddData(effectEventData);
			componentInChildren.ApplyEffect(eventParticipant, effect, true);
		}
		return true;
	}
}
