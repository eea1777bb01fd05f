using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Raises the area effect m_AreaEffect around the owner (m_applyToOwner) and/or around each target
/// of the context (m_applyToTarget), through an effect holding an ApplyAoeResult. The area lasts
/// m_fDuration seconds, or as long as its holder when m_fDuration is zero or less. The effect is
/// built in InitializeAction, so subclasses may adjust m_aoeEffect before RunCommand.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ApplyAoeAction : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AreaEffects m_AreaEffect = new AreaEffects();

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fDuration;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_applyToOwner = true;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_applyToTarget = false;

	protected MonsterEffect m_aoeEffect;

	public ApplyAoeAction()
	{
	}

	public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
	{
		base.InitializeAction(a_owner, a_parent);

		ApplyAoeResult aoeResult = new ApplyAoeResult();
		aoeResult.m_AreaEffect = m_AreaEffect;
		m_aoeEffect = ApplyTargetEffectAction.NewSingleTargetEffect(aoeResult, m_fDuration, MonsterEffect.DurationType.DT_CONSTANT);
	}

	public override bool RunCommand(GameActionContext a_pContext)
	{
		if (a_pContext == null || m_aoeEffect == null)
		{
			return true;
		}

		GameObject owner = a_pContext.SourceGameObject;
		if (m_applyToOwner && owner)
		{
			ApplyTargetEffectAction.ApplyToTarget(owner, owner, m_aoeEffect, a_pContext);
		}

		if (m_applyToTarget)
		{
			CommandTargetData targetData = a_pContext.GetDataByType<CommandTargetData>();
			List<GameObject> targets = targetData != null ? targetData.GetTargets() : null;
			if (targets != null)
			{
				foreach (GameObject target in targets)
				{
					ApplyTargetEffectAction.ApplyToTarget(target, owner, m_aoeEffect, a_pContext);
				}
			}
		}
		return true;
	}
}
