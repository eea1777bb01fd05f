using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

/** Class Name:  KnockBackAction
 *  Description: This class applies a knockback effect on it's targets.
 */
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class KnockBackAction : KeyFrameAction
{
    /**
     * @var KnockBackResult     m_KnockBackResult
     * @brief   This stores the result data that will be used to apply the effect.
     */
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public KnockBackResult		m_KnockBackResult = new KnockBackResult() ;

    public KnockBackAction()
    {
    }

    /**
     * @fn              RunCommand
     * @brief           This function is used to execute the action.
     * @param           a_pContext      Game Action Context to run the command.
     * @return          BOOL
     */
    public override bool RunCommand( GameActionContext a_pContext )
    {
        // Validate our Ability Context
        CommandTargetData targetData = a_pContext.GetDataByType<CommandTargetData>(null);
        // Unlike most actions, a null context is not checked here and would throw.
        if (targetData == null) return true;

        // Check for targets
        List<GameObject> lstTargets = targetData.GetTargets();
        if (lstTargets == null || lstTargets.Count == 0) return true;

        // Build our effect.
        MonsterEffect effect = new MonsterEffect();
        // One instant single-target template, cloned per target so each application gets its own
        // effect instance.
        effect.AddResult( m_KnockBackResult );
        effect.m_eEffectType = MonsterEffect.EffectType.ET_SINGLE_TARGET;
        effect.m_eDurationType = MonsterEffect.DurationType.DT_INSTANT;

        // Acquire our ability data, if any.
        AbilityInstanceActionData abilityData = a_pContext.GetDataByType<AbilityInstanceActionData>(null);

        //For each target, apply our effect.
        foreach(GameObject i_target in lstTargets)
        {
            // Not a valid target?
            if (!i_target) continue;

            // Check and make sure we can be applied the effect.
            EffectBehavior effectBehavior = i_target.GetComponentInChildren<EffectBehavior>();
            if (!effectBehavior) continue;

            // Build a new event and effect context.
            MonsterEffect runtimeEffect = effect.Clone();

            // Build our target participant data.
            EventParticipant effectContext = new EventParticipant();

            // Only use this if we have ability data.
            if (abilityData != null)
            {
                // Attaches the ability id and instance to the effect's participant data when the
                // action runs inside an ability.
                AbilityData triggerAbilityData = new AbilityData();
                triggerAbilityData.SetAbilityId( abilityData.GetInstance().Template.AbilityId);
                triggerAbilityData.Instance = abilityData.GetInstance();

                effectContext.AddData(triggerAbilityData);
            }

            EffectEventData runtimeEffectData = new EffectEventData();
            runtimeEffectData.SetOwner(a_pContext.SourceGameObject);
            runtimeEffectData.SetTarget(i_target);
            runtimeEffectData.SetEffect(runtimeEffect);

            effectContext.AddData(runtimeEffectData);

            // Apply the effect.
            effectBehavior.ApplyEffect(effectContext, runtimeEffect, true );
        }

        return true;
    }
}
