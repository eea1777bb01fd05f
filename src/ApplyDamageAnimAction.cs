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

		MonsterEffect effect = ApplyTargetEffectAction.NewSingleTargetEffect(m_pDamageResult, m_fDuration, MonsterEffect.DurationType.DT_INSTANT);
		effect.GenId(false);
		foreach (GameObject target in targets)
		{
			ApplyTargetEffectAction.ApplyToTarget(target, owner, effect, context);
		}
	}
}
