using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

/// <summary>
/// Gives every target of the context the damage modifiers of m_DamageModifiers, on the damage it
/// receives or deals as m_applyType says, through an ApplyDamageModifierResult effect that lasts
/// m_duration seconds (for good when m_duration is zero or less).
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ApplyDamageModifierAction : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SerializedList m_DamageModifiers = new SerializedList(typeof(DamageModifier));

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ApplyDamageModifierResult.ApplyDamageType m_applyType = ApplyDamageModifierResult.ApplyDamageType.ADT_DAMAGE_RECEIVED;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_duration;

	public ApplyDamageModifierAction()
	{
	}

	public override bool RunCommand(GameActionContext a_pContext)
	{
		if (a_pContext == null)
		{
			return true;
		}
		CommandTargetData commandData = a_pContext.GetDataByType<CommandTargetData>();
		if (commandData == null)
		{
			LogAction(a_pContext, LogLevel.Error, "No target data found in context");
			return true;
		}
		List<GameObject> targets = commandData.GetTargets();
		if (targets == null || targets.Count == 0)
		{
			return true;
		}

		ApplyDamageModifierResult result = new ApplyDamageModifierResult();
		result.m_DamageModifiers = m_DamageModifiers;
		result.m_applyType = m_applyType;

		MonsterEffect effect = new MonsterEffect();
		effect.AddResult(result);
		effect.Duration = m_duration;
		effect.m_eEffectType = MonsterEffect.EffectType.ET_SINGLE_TARGET;
		effect.m_eDurationType = m_duration > 0 ? MonsterEffect.DurationType.DT_LIMITED : MonsterEffect.DurationType.DT_CONSTANT;

		AbilityInstanceActionData abilityData = a_pContext.GetDataByType<AbilityInstanceActionData>();
		foreach (GameObject target in targets)
		{
			if (!target)
			{
				continue;
			}
			EffectBehavior effectBehavior = target.GetComponentInChildren<EffectBehavior>();
			if (!effectBehavior)
			{
				continue;
			}

			MonsterEffect targetEffect = effect.Clone();
			EventParticipant participant = new EventParticipant();
			if (abilityData != null)
			{
				AbilityData abilityIdData = new AbilityData();
				abilityIdData.SetAbilityId(abilityData.GetInstance().Template.AbilityId);
				abilityIdData.Instance = abilityData.GetInstance();
				participant.AddData(abilityIdData);
			}
			EffectEventData eventData = new EffectEventData();
			eventData.SetOwner(a_pContext.SourceGameObject);
			eventData.SetTarget(target);
			eventData.SetEffect(targetEffect);
			participant.AddData(eventData);

			effectBehavior.ApplyEffect(participant, targetEffect, true);
		}
		return true;
	}
}
