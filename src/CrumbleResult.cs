/*
 * Sends a zero-damage attack carrying the DF_KILLHUMAN flag from an event's owner to the event's
 * target. RunResult checks the event data and rejects a target that is its own owner or has no
 * AgentBehavior in its hierarchy. Otherwise it raises EVENT_ON_ATTACK on the target at once.
 */
using UnityEngine;

[System.Serializable]
public class CrumbleResult : MonsterResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fCrumbleForce = 0.0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fCrumbleHeight = 0.0f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fCrumbleTime = 0.2f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool  m_bCancelTargetAbility = false;

    private GameObject m_EffectOwner = null;
    private GameObject m_targetObject = null;

    public CrumbleResult() : base()
    {
    }

    public override MonsterResult Clone()
    {
        CrumbleResult result = new CrumbleResult();

        result.m_fCrumbleForce = this.m_fCrumbleForce;
        result.m_fCrumbleTime = this.m_fCrumbleTime;
        result.m_fCrumbleHeight = this.m_fCrumbleHeight;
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

        // The owner is stored before the null checks, so a run that fails still replaces the
        // previously stored owner.
        m_EffectOwner = ownerObject;

        if (ownerObject == null || targetObject == null)
            return false;

        if (ownerObject == targetObject)     // Cannot draw self
            return false;

        AgentBehavior targetAgent = targetObject.GetComponentInChildren<AgentBehavior>();
        
        // The target needs an agent, if it's not an agent we can throw it away.
        if (!targetAgent)
            return false;

        // The target is stored only after every check has passed.
        m_targetObject = targetObject;

        // Crumble the target.
        AttackData attackData = new AttackData();
        attackData.SetSource(m_EffectOwner);
        // With damage at 0, the DF_KILLHUMAN flag is all the attack carries besides source and
        // attacker, and both of those are the owner.
        attackData.SetDamage(0.0f);
        attackData.SetAttacker(m_EffectOwner);
        attackData.SetDamageFlags(DamageFlag.DF_KILLHUMAN);

        EventManager.NotifyEvent(m_targetObject, Events.EVENT_ON_ATTACK, attackData);

        return true;
    }
}
