/*
 * Pulls an event's target to the event's owner with a jump, then sends the target a zero-damage
 * DF_KILLHUMAN attack once the jump completes. RunResult validates the participants and starts the
 * jump with MovementDone as its callback. It can also cancel the target's ability use, and it
 * plays a random knockback animation. MovementDone relies on m_EffectOwner and m_targetObject,
 * which are set during RunResult.
 */
using UnityEngine;

[System.Serializable]
public class DrawToSourceResult : MonsterResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fArrivalTime         = 0.2f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fDrawHeight          = 0.0f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool  m_bCancelTargetAbility = false;

    protected GameObject m_EffectOwner = null;
    protected GameObject m_targetObject = null;

    public DrawToSourceResult()
        : base()
    {
    }

    public override MonsterResult Clone()
    {
        DrawToSourceResult result = new DrawToSourceResult();
        result.m_fArrivalTime = this.m_fArrivalTime;
        result.m_fDrawHeight = this.m_fDrawHeight;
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

        // Stored before the null checks, so a failed run still overwrites it.
        m_EffectOwner = ownerObject;

        if (ownerObject == null || targetObject == null)
            return false;

        if (ownerObject == targetObject)     // Cannot draw self
            return false;

        AgentBehavior targetAgent = targetObject.GetComponentInChildren<AgentBehavior>();
        
        // The target needs an agent, if it's not an agent we can throw it away.
        if (!targetAgent)
            return false;

        if (targetAgent != null)
        {
            // Arrival time and draw height tune the jump; MovementDone is what delivers the attack
            // once the jump completes.
            targetAgent.JumpToTarget(ownerObject, m_fArrivalTime, m_fDrawHeight, 0.0f, MovementDone);
        }

        if (m_bCancelTargetAbility)
        {
            // Cancel any abilities the target was doing.
            AbilityBehavior targetAbility = targetObject.GetComponentInChildren<AbilityBehavior>();
            // Abilities are cleared only while the target is invoking one; both active and passive
            // abilities are cleared before ForceEnd.
            if (targetAbility && targetAbility.IsInvokingAbility)
            {
                targetAbility.ClearActiveAbility(true);
                targetAbility.ClearPassiveAbilities(true);
                targetAbility.ForceEnd();
            }
        }

        // Play the animation.
        AnimationBehavior animator = targetAgent.GetComponentInChildren<AnimationBehavior>();
        // Integer Random.Range excludes its upper bound, so the knockback variant is 0, 1 or 2.
        int iType = Random.Range(0, 3);
        if (animator)
            animator.SetValue("Knockback", iType);

        // Set after the jump has started; MovementDone reads it as the recipient of the attack.
        m_targetObject = targetObject;

        return true;
    }

    /// <summary>
    /// The parameters are ignored; the attack always goes from the stored owner to the stored
    /// target.
    /// </summary>
    protected void MovementDone(bool newLocation=false, DamageActionTypes damageActionType = DamageActionTypes.DAT_DEATH)
    {
        // Crumble the target.
        AttackData attackData = new AttackData();
        attackData.SetSource(m_EffectOwner);
        attackData.SetDamage(0.0f);
        attackData.SetAttacker(m_EffectOwner);
        attackData.SetDamageFlags(DamageFlag.DF_KILLHUMAN);

        EventManager.NotifyEvent(m_targetObject, Events.EVENT_ON_ATTACK, attackData);
    }
}
