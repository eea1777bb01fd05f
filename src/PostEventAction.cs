/*
 * Sends the configured event through EventManager to the context's owner, its targets, or both.
 * RunCommand chooses the recipients from three flags, and PostEvent builds the payload for each
 * one. The payload holds an EffectResultData with originator, target and event, an AbilityData
 * filled from any ability instance, and an AttackData built only when command attack data is
 * present.
 */
using System.Collections.Generic;
using UnityEngine;

public class PostEventAction : KeyFrameAction
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public Events m_eEvent;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bPostToTarget;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bPostSingleEventToOwner;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bPostToOwner = true;
    public override bool RunCommand(GameActionContext a_abilityContext)
    {
        // With both recipient flags off, nothing is posted.
        if (!m_bPostToTarget && !m_bPostToOwner)
        {
            return true;
        }
        CommandTargetData targetData = a_abilityContext.GetDataByType<CommandTargetData>();

        List<GameObject> targets = new List<GameObject>();
        if (targetData != null)
        {
            targets = targetData.GetTargets();
        }

        GameObject owner = a_abilityContext.SourceGameObject;
        if (owner == null)
        {
            return true;
        }

        // post the event a single time to the owner if this option is set
        if (m_bPostToOwner && m_bPostSingleEventToOwner)
        {
            // The single post to the owner passes a null target. With 3 targets and both flags on,
            // this gives one owner post plus 3 target posts, instead of 3 owner posts and 3 target
            // posts.
            PostEvent(owner, owner, null, a_abilityContext);
        }

        // now do individual posts to target and/or owner
        if (targetData != null && targets.Count > 0)
        {
            GameObject target;
            foreach (var t in targets)
            {
                target = t;
                // Null or destroyed targets are skipped for both kinds of post.
                if (target)
                {
                    if (m_bPostToTarget)
                    {
                        PostEvent(target, owner, target, a_abilityContext);
                    }
                    // Per-target owner posts happen only when the single-post option is off, so
                    // the owner is never notified twice for the same target.
                    if (m_bPostToOwner && !m_bPostSingleEventToOwner)
                    {
                        PostEvent(owner, owner, target, a_abilityContext);
                    }
                }
            }
        }
        return true;
    }

    public void PostEvent(GameObject a_recipient, GameObject a_owner, GameObject a_target, GameActionContext a_context)
    {
        EffectResultData res = new EffectResultData();
        res.SetOriginator(a_owner);
        res.SetTarget(a_target);
        res.SetEvent(m_eEvent);

        AbilityInstanceActionData ability = a_context.GetDataByType<AbilityInstanceActionData>();
        AbilityData data = new AbilityData();
        if (ability != null)
        {
            // The ability id comes from the instance's template. The instance itself travels with
            // the data as well.
            data.SetAbilityId(ability.GetInstance().Template.AbilityId);
            data.Instance = ability.GetInstance();
        }

        CommandAttackData attackActionData = a_context.GetDataByType<CommandAttackData>();
        AttackData attackData = null;

        if (attackActionData != null)
        {
            attackData = new AttackData();
            attackData.SetAttacker(attackActionData.GetAttacker());
            attackData.SetSource(attackActionData.GetSourceAttacker());
            attackData.SetDamageDirection(attackActionData.GetAttackDirection());
        }

        // The array always has three entries in this order. The attack entry is null when the
        // context has no attack data.
        EventManager.NotifyEvent(a_recipient, m_eEvent, new[]
                    {
                        (EventData) res,
                        (EventData) data,
                        (EventData) attackData
                    });
    }
}
