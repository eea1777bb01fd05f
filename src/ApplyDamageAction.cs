using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

/// <summary>
/// Base of the actions that wrap their result in one single-target effect (CreateEffect) and apply a
/// clone of it to every target of the context; also holds the effect building and per-target apply
/// that the area and animation-event actions share.
/// </summary>
[HideInInspector]
public abstract class ApplyTargetEffectAction : KeyFrameAction
{
	/// <summary>
	/// The effect to clone for each target, built on every run.
	/// </summary>
	protected abstract MonsterEffect CreateEffect();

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

		MonsterEffect effect = CreateEffect();
		foreach (GameObject target in targets)
		{
			ApplyToTarget(target, a_pContext.SourceGameObject, effect, a_pContext);
		}
		return true;
	}

	/// <summary>
	/// A single-target effect holding a_result, lasting a_fDuration seconds when that is above zero,
	/// else of duration type a_eNoDuration.
	/// </summary>
	public static MonsterEffect NewSingleTargetEffect(MonsterResult a_result, float a_fDuration, MonsterEffect.DurationType a_eNoDuration)
	{
		MonsterEffect effect = new MonsterEffect();
		effect.AddResult(a_result);
		effect.Duration = a_fDuration;
		effect.m_eEffectType = MonsterEffect.EffectType.ET_SINGLE_TARGET;
		effect.m_eDurationType = a_fDuration > 0.0f ? MonsterEffect.DurationType.DT_LIMITED : a_eNoDuration;
		return effect;
	}

	/// <summary>
	/// Applies a clone of a_effect (so no target shares the effect's owner, target or result state)
	/// from a_owner to a_target, with the context's ability; a missing target or one without an
	/// EffectBehavior is passed over.
	/// </summary>
	public static void ApplyToTarget(GameObject a_target, GameObject a_owner, MonsterEffect a_effect, GameActionContext a_pContext)
	{
		if (!a_target)
		{
			return;
		}
		EffectBehavior effectBehavior = a_target.GetComponentInChildren<EffectBehavior>();
		if (!effectBehavior)
		{
			return;
		}

		MonsterEffect targetEffect = a_effect.Clone();
		EventParticipant participant = NewEffectParticipant(a_owner, a_target, targetEffect, a_pContext.GetDataByType<AbilityInstanceActionData>());
		effectBehavior.ApplyEffect(participant, targetEffect, true);
	}

	/// <summary>
	/// What the effect system reads when a_effect goes from a_owner to a_target: the ability of
	/// a_abilityData when there is one, and the effect with its owner and target.
	/// </summary>
	public static EventParticipant NewEffectParticipant(GameObject a_owner, GameObject a_target, MonsterEffect a_effect, AbilityInstanceActionData a_abilityData)
	{
		EventParticipant participant = new EventParticipant();
		if (a_abilityData != null)
		{
			AbilityData abilityIdData = new AbilityData();
			abilityIdData.SetAbilityId(a_abilityData.GetInstance().Template.AbilityId);
			abilityIdData.Instance = a_abilityData.GetInstance();
			participant.AddData(abilityIdData);
		}
		EffectEventData eventData = new EffectEventData();
		eventData.SetOwner(a_owner);
		eventData.SetTarget(a_target);
		eventData.SetEffect(a_effect);
		participant.AddData(eventData);
		return participant;
	}
}

/// <summary>
/// Applies m_pDamageResult to every target of the context, wrapped in one effect per target: an
/// instant effect when m_fDuration is zero or less, otherwise one that lasts m_fDuration seconds.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ApplyDamageAction : ApplyTargetEffectAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fDuration;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ApplyDamageResult m_pDamageResult = new ApplyDamageResult();

	public ApplyDamageAction()
	{
	}

	protected override MonsterEffect CreateEffect()
	{
		return NewSingleTargetEffect(m_pDamageResult, m_fDuration, MonsterEffect.DurationType.DT_INSTANT);
	}
}
