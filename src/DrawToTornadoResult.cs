/*
 * Hands an event's target to the TornadoBehavior on the event's owner. It first checks that the
 * target has a root DataCacheBehavior and the owner has a root TornadoBehavior. Along the way it
 * can cancel the target's ability use, and it plays a random knockback animation through the
 * cache's AnimationBehavior. No attack or damage is sent here.
 */
using UnityEngine;

public class DrawToTornadoResult : MonsterResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bCancelTargetAbility = false;

    protected GameObject m_EffectOwner = null;
    protected GameObject m_targetObject = null;

    public DrawToTornadoResult()
        : base()
    {
    }

    public override MonsterResult Clone()
    {
        DrawToTornadoResult result = new DrawToTornadoResult();
        result.m_bCancelTargetAbility = this.m_bCancelTargetAbility;

        if (m_ResultRequirements != null)
        {
            result.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
        }

        return result;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        if (a_participant == null)
            return false;

        if (TestConditions(a_participant) == false)
            return false;

        EffectEventData data = a_participant.GetDataByType<EffectEventData>();

        if (data == null)
            return false; 

        GameObject ownerObject  = data.GetOwner();
        GameObject targetObject = data.GetTarget();

        // Stored before the null checks and read back below to find the TornadoBehavior.
        m_EffectOwner = ownerObject;

        if (ownerObject == null || targetObject == null)
            return false;

        if (ownerObject == targetObject)     // Cannot draw self
            return false;

        DataCacheBehavior targetCache = targetObject.GetComponent<DataCacheBehavior>();
        
        // the target needs to have a data cache so that we can do the damage behavior.
        if (!targetCache)
            return false;

        // get an instance of the damage behavior
        TornadoBehavior tornadoDamageBehavior = m_EffectOwner.GetComponent<TornadoBehavior>();
        
        // A missing tornado behavior fails before any ability is cancelled or animation played, so
        // a rejected target is left untouched.
        if (!tornadoDamageBehavior)
            return false;

        if (m_bCancelTargetAbility)
        {
            // Cancel any abilities the target was doing.
            AbilityBehavior targetAbility = targetObject.GetComponentInChildren<AbilityBehavior>();
            // The cancel runs only while the target is invoking an ability.
            if (targetAbility && targetAbility.IsInvokingAbility)
            {
                targetAbility.ClearActiveAbility(true);
                targetAbility.ClearPassiveAbilities(true);
                targetAbility.ForceEnd();
            }
        }

        // Play the animation.
        if( targetCache.AnimationBehavior != null )
        {
            // The knockback variant is 0, 1 or 2, since integer Random.Range excludes its upper
            // bound.
            int iType = Random.Range(0, 3);
            targetCache.AnimationBehavior.SetValue("Knockback", iType);
        }

        // sucks the object into the tornado
        tornadoDamageBehavior.AddObject(targetObject);

        return true;
    }
}
