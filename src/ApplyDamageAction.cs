using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

/// <summary>
/// Applies m_pDamageResult to every target of the context, wrapped in one effect per target: an
/// instant effect when m_fDuration is zero or less, otherwise one that lasts m_fDuration seconds.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ApplyDamageAction : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fDuration;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ApplyDamageResult m_pDamageResult = new ApplyDamageResult();

	public ApplyDamageAction()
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

		MonsterEffect effect = new MonsterEffect();
		effect.AddResult(m_pDamageResult);
		effect.Duration = m_fDuration;
		effect.m_eEffectType = MonsterEffect.EffectType.ET_SINGLE_TARGET;
		effect.m_eDurationType = m_fDuration > 0 ? MonsterEffect.DurationType.DT_LIMITED : MonsterEffect.DurationType.DT_INSTANT;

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

			// A clone per target, so no target shares the effect's owner, target or result state.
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
