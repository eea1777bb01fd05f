using System;
using UnityEngine;

/// <summary>
/// This is an ability logic which will schedule when its parent ability will get invoked. I.e. this script is useful
/// for periodic effects that fire off automatically during the game
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ScheduledAbilityLogic : ExtendedAbilityLogic
{    
    // members -----------------------------------------------------------------
    public float m_fStartupTimer              =  5.0f;   ///< how long until we can invoke ability
    /// <summary>
    /// Seconds between repeated invocations once the startup delay has passed. It can be replaced
    /// per scene by an occupant override in StartLogic.
    /// </summary>
    public float m_fWaitAfterAbility          =  5.0f;   ///< How long to wait after an ability has been invoked before invoking another one
    /// <summary>
    /// A value of zero or less turns the proximity check off, so the ability fires on every tick. A
    /// positive value needs the current monster to be strictly inside this distance.
    /// </summary>
    public float m_fConsiderationRange        =    0.0f;   ///< How far away a target must be before this ability is invoked
    
    // protected ---------------------------------------------------------------
    protected int                  m_abilityID;           ///< id of ability to invoke
    /// <summary>
    /// Zero means no timer is active. StopLogic relies on this to avoid killing a timer twice.
    /// </summary>
    protected int                  m_timerID;             ///< ID for timer function
    protected bool                 m_bStartupDone;        ///< using pregame flag?
    protected AbilityBehavior      m_abilityBehavior;       ///< the ability behavior this logic is running for
    protected AcquireTargetBehavior m_acquireTargetBehavior;

    // properties
    protected Transform MyTransform { get; set; }


    /// <summary>
    /// Default constructor
    /// </summary>
    public ScheduledAbilityLogic()
    {
    }

    /// <summary>
    /// Only the repeat interval is set here. The startup delay and range keep their field defaults.
    /// </summary>
    public ScheduledAbilityLogic(float a_fWaitAfterAbility)
    {
        m_fWaitAfterAbility = a_fWaitAfterAbility;
    }


    // function definitions ----------------------------------------------------

    /// <summary>
    /// Allows an ability to clone itself
    /// </summary>
    /// <returns>The new ability, which is a duplicate of the current ability</returns>
    public override ExtendedAbilityLogic Clone()
    {
        // Only the tunable settings are copied. The runtime state (parent, timer, behavior) stays
        // empty until StartLogic binds the clone to an instance.
        ScheduledAbilityLogic newLogic = new ScheduledAbilityLogic();
        newLogic.m_fStartupTimer = this.m_fStartupTimer;
        newLogic.m_fWaitAfterAbility = this.m_fWaitAfterAbility;
        newLogic.m_fConsiderationRange = this.m_fConsiderationRange;
        newLogic.m_bRunOnce = this.m_bRunOnce;
        return newLogic;
    }

    /// <summary>
    /// Invoked when parent ability starts
    /// </summary>
    public override void StartLogic(AbilityInstance a_parentInstance)
    {
        /// init data and cdr
        if (a_parentInstance == null)
        {
            return;
        }
        
        // The behavior and transform are looked up again only when the parent changes. A restart
        // with the same parent reuses the cached references.
        if (m_parentInstance != a_parentInstance || !m_abilityBehavior)
        {
            m_parentInstance = a_parentInstance;
            // Returning here leaves m_parentInstance set but m_abilityBehavior unset. A later call
            // with the same parent then looks the behavior up again.
            if (!m_parentInstance.ParentBehavior)
            {
                return;
            }

            m_abilityBehavior = m_parentInstance.ParentBehavior;
        
            if (m_abilityBehavior.gameObject != null)
                MyTransform = m_abilityBehavior.gameObject.transform;
        }

        /// Scheduled Ability Overrides
        if (MonsterClient.Instance.SceneData != null &&
            MonsterClient.Instance.SceneData.m_occupantData != null)
        { // try to override the time with one found in the scheduler
            // Overrides are matched by TemplateID. Every matching occupant entry applies, so when
            // duplicates exist the last one in the list wins.
            TemplateID templateID = m_abilityBehavior.gameObject.GetComponent<TemplateID>();
            if (templateID != null)
            {
                foreach (SceneOccupantData occupantData in MonsterClient.Instance.SceneData.m_occupantData)
                {
                    if (occupantData.m_prefab != null)
                    {
                        TemplateID monsterTemplateID = occupantData.m_prefab.GetComponent<TemplateID>();
                        // Both sides are cast to int, so the comparison is by ID value rather than
                        // by component reference.
                        if (monsterTemplateID != null && (int)monsterTemplateID == (int)templateID)
                        {
                            if (occupantData.m_fWaitAfterAbilityEnabled)
                            {
                                m_fWaitAfterAbility = occupantData.m_fWaitAfterAbilityOverride;
                            }

                            if (occupantData.m_fConsiderationRangeEnabled)
                            {
                                m_fConsiderationRange = occupantData.m_fConsiderationRangeOverride;
                            }
                        }
                    }
                }
            }
        }//end overrides

        // what ability are we invoking on this timer?
        m_abilityID = m_parentInstance.Template.AbilityId;
        m_bStartupDone = false;
        // Only the one-shot startup timer is armed here. The repeating interval starts in
        // PregameTimerFinish, so the first firing comes after startup plus one interval. For
        // example, 5 + 5 gives 10 seconds.
        m_timerID = TimerWheel.sm_Instance.AddTimer(m_fStartupTimer, false, false, PregameTimerFinish, null, false);
        m_enabled = true;
    }

    /// <summary>
    /// Invoked when parent ability ends
    /// </summary>
    public override void StopLogic()
    {
        m_enabled = false;
        // kill the timer here
        if (m_timerID > 0)
        {
            // The ID is reset after the kill so a second StopLogic does not kill a reused timer
            // ID.
            TimerWheel.sm_Instance.KillTimer(m_timerID);
            m_timerID = 0;
        }
    }

    /// <summary>
    /// Called when the startup timer fires. The guard makes it arm the repeating timer at most once
    /// per StartLogic.
    /// </summary>
    protected void PregameTimerFinish(TimerWheel.Timer a_timer)
    {
        // pregame timer went off
        if (!m_bStartupDone)
        {
            m_bStartupDone = true;
            // This overwrites m_timerID with the repeating timer, so StopLogic now kills the
            // interval timer.
            m_timerID = TimerWheel.sm_Instance.AddTimer(m_fWaitAfterAbility, true, false, InvokeAbility, null, false);
            // The target behavior is cached here rather than in StartLogic. The data cache may not
            // exist until the startup delay has passed.
            if (m_abilityBehavior && m_parentInstance.ParentBehavior.DataCacheBehavior && m_parentInstance.ParentBehavior.DataCacheBehavior.AcquireTargetBehavior)
            {
                m_acquireTargetBehavior = m_parentInstance.ParentBehavior.DataCacheBehavior.AcquireTargetBehavior;
            }
        }
    }

    /// <summary>
    /// This gets called every time the ability interval goes off. It will invoke the parent ability
    /// if it is allowed to, or stop the logic if the ability behavior is gone.
    /// </summary>
    /// <param name="a_timer"></param>
    protected void InvokeAbility(TimerWheel.Timer a_timer)
    {
        // If the behavior has been destroyed, the timer is stopped instead of firing into a dead
        // object.
        if (m_abilityBehavior != null)
        {
            if (m_acquireTargetBehavior)
            {
                // The target is refreshed before the check so the invoked ability sees the current
                // target.
                m_acquireTargetBehavior.UpdateTarget();
            }

            if (CanInvokeAbility())
            {
                m_abilityBehavior.InvokeAbility(m_abilityID, false);
            }
        }
        else
        {
            StopLogic();
        }
    }

    protected bool CanInvokeAbility()
    {
        if (m_abilityBehavior == null || m_abilityBehavior.gameObject == null)
            return false;

        // Range checks are skipped for zero or negative ranges. This avoids comparing against 0
        // squared, which no target could pass.
        if (m_fConsiderationRange <= 0.0f)
        {
            return true;
        }

        if (MyTransform == null || MonsterClient.Instance == null 
            || MonsterClient.Instance.CurrentMonster == null)
        {
            return false;
        }

        Transform sceneMonster = MonsterClient.Instance.CurrentMonster.transform;
        // Squared distances avoid a square root. For example, a range of 10 passes while the
        // squared distance is below 100.
        return sceneMonster != null &&
               Vector3.SqrMagnitude(sceneMonster.position - MyTransform.position) <
               (m_fConsiderationRange * m_fConsiderationRange);
    }
}
