/*
 * Kills an event's target either at once or after m_fKillDelay seconds, optionally spawning a
 * pooled kill effect at its position first. Initialize turns the kill-effect prefab into a
 * template id that DoKill later uses to request the effect. RunResult either calls DoKill directly
 * or arms a timer carrying the participant, which KillTarget unpacks before calling DoKill.
 * UndoResult only cancels a pending timer.
 */
using UnityEngine;


[System.Serializable]
public class DelayedKillResult : MonsterResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fKillDelay           = 0.0f;

    /// <summary>
    /// Seconds passed to the kill effect's timed return; 0 or less spawns no effect.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fKillEffectLifetime  = 5.0f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_killEffect      = null;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bBypassDeathAction    = false;

    protected int m_iTimerId            = 0;
    /// <summary>
    /// Filled only by Initialize; it stays 0 when there is no kill effect or the effect has no
    /// TemplateID, and 0 disables the effect in DoKill.
    /// </summary>
    protected int m_killEffectTemplateId = 0;

    public DelayedKillResult()
        : base()
    {
    }

    public override void Initialize(MonsterEffect a_parentEffect)
    {
        base.Initialize(a_parentEffect);

        // Get the template id from the kill effect prefab
        if (m_killEffect)
        {
            TemplateID templateId = m_killEffect.GetComponent<TemplateID>();

            if (templateId != null)
            {
                m_killEffectTemplateId = (int)templateId;
            }
        }


    }

    public override MonsterResult Clone()
    {
        // The template id is not copied, so the clone has it only after its own Initialize runs.
        DelayedKillResult result = new DelayedKillResult();
        result.m_fKillDelay = this.m_fKillDelay;
        result.m_fKillEffectLifetime = this.m_fKillEffectLifetime;
        result.m_killEffect = this.m_killEffect;
        result.m_bBypassDeathAction = this.m_bBypassDeathAction;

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

        // For example, a delay of 2.5 defers the kill by 2.5 seconds, while 0 or a negative value
        // kills now; with no TimerWheel, a positive delay kills nothing yet still returns true.
        if (m_fKillDelay > 0.0f)
        {
            if (TimerWheel.sm_Instance != null)
                m_iTimerId = TimerWheel.sm_Instance.AddTimer(m_fKillDelay, false, false, KillTarget, a_participant);
        }
        else
        {
            EffectEventData data = a_participant.GetDataByType<EffectEventData>();

            // The effect data may be missing, so check for null.
            if (data == null)
                return false;

            GameObject ownerObject  = data.GetOwner();
            GameObject targetObject = data.GetTarget();

            DoKill(targetObject, ownerObject);
        }

        return true;
    }

    // ---------------------------------------------------------
    // KillTarget
    // ---------------------------------------------------------
    protected void KillTarget(TimerWheel.Timer a_timer)
    {
        // The participant stored as timer data in RunResult is cast back here.
        EventParticipant participant = (EventParticipant)a_timer.m_dataObject;

        if (participant != null)
        {
            EffectEventData data = participant.GetDataByType<EffectEventData>();
            if (data == null)
            {
                return;
            }

            GameObject ownerObject = data.GetOwner();
            GameObject targetObject = data.GetTarget();

            DoKill (targetObject, ownerObject);

            m_iTimerId = 0;
        }
    }

    protected void DoKill(GameObject a_targetObject, GameObject a_ownerObject)
    {
        // The effect is requested at the target's position and handed to a
        // PoolManager.TimedReturnObject together with the lifetime; the returned object is not
        // kept.
        if (a_targetObject && m_killEffectTemplateId > 0 && m_fKillEffectLifetime > 0.0f)
        {
            GameObject killEffectObject = MonsterClient.Instance.PoolManager.RequestObject((uint) m_killEffectTemplateId, null, a_targetObject.transform.position);
            if( killEffectObject )
            {
                PoolManager.RestartParticleSystems(killEffectObject);
                new PoolManager.TimedReturnObject( killEffectObject, m_fKillEffectLifetime);
            }
        }

        if (a_targetObject)
        {
            m_iTimerId = 0;

            // The bypass flag is set on the target's root DamageBehavior before KillObject runs,
            // so it is already in place during the kill.
            if (m_bBypassDeathAction)
            {
                DamageBehavior targetDamage = a_targetObject.GetComponent<DamageBehavior>();

                if (targetDamage)
                    targetDamage.BypassDeathAction = true;
            }

            MonsterClientUtility.KillObject(a_ownerObject, a_targetObject, true);
        }
    }

    public override bool UndoResult()
    {
        // If we have a timer waiting to kill, stop it.
        if (m_iTimerId > 0)
        {
            if (TimerWheel.sm_Instance != null)
                TimerWheel.sm_Instance.KillTimer(m_iTimerId);
        }

        return true;      // No UndoResult legit for this!
    }
}
