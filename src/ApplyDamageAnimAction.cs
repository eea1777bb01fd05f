using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The animation-event form of ApplyDamageAction: on its key frame, m_pDamageResult is applied to
/// every target of the playing ability, instant when m_fDuration is zero or less, otherwise
/// lasting m_fDuration seconds.
/// </summary>
public class ApplyDamageAnimAction : AnimationAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fDuration;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ApplyDamageResult m_pDamageResult = new ApplyDamageResult();

	public ApplyDamageAnimAction()
	{
	}

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			return;
		}
		MonsterAnimationEventData animationData = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (animationData == null || animationData.AbilityInstance == null)
		{
			return;
		}
		GameActionContext context = animationData.AbilityInstance.Context;
		if (context == null)
		{
			return;
		}
		GameObject owner = context.SourceGameObject;
		if (!owner)
		{
			return;
		}
		CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
		if (targetData == null)
		{
			return;
		}
		List<GameObject> targets = targetData.GetTargets();
		if (targets == null || targets.Count == 0)
		{
			return;
		}

		MonsterEffect effect = new MonsterEffect();
		effect.AddResult(m_pDamageResult);
		effect.Duration = m_fDuration;
		effect.GenId(false);
		effect.m_eEffectType = MonsterEffect.EffectType.ET_SINGLE_TARGET;
		effect.m_eDurationType = m_fDuration > 0.0f ? MonsterEffect.DurationType.DT_LIMITED : MonsterEffect.DurationType.DT_INSTANT;

		AbilityInstanceActionData abilityData = context.GetDataByType<AbilityInstanceActionData>();
		foreach (GameObject target in targets)
		{
			if (!target)
			{
				continue;
			}
			EffectBehavior targetEffectBehavior = target.GetComponentInChildren<EffectBehavior>();
			if (targetEffectBehavior == null)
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
			eventData.SetOwner(owner);
			eventData.SetTarget(target);
			eventData.SetEffect(targetEffect);
			participant.AddData(eventData);

			targetEffectBehavior.ApplyEffect(participant, targetEffect, true);
		}
	}
}
