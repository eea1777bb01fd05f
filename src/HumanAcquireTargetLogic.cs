/*
 * Chooses what a human agent attacks. A priority target entering its area of interest takes over
 * unless one is already held, and a hit turns it on the attacker under the same condition.
 * Periodic updates try a priority target before falling back to the closest creepling or monster.
 * RegisterDelegates must run first, since it caches the transform and the AgentBehavior that OnHit
 * relies on.
 */
using UnityEngine;


public class HumanAcquireTargetLogic : AcquireTargetBehavior.AcquireTargetLogic 
{
    private AgentBehavior m_pAgentBehavior;
    private float m_lastTargetTime = 0.0f;

    protected Transform MyTransform { get; set; }

    public override void OnEnterAOI(GameObject a_gameObject)
    {
        base.OnEnterAOI (a_gameObject);
        // A newly seen priority target replaces the current one only when the current target is
        // not itself a priority target, so one priority target never displaces another here.
        if(a_gameObject && !IsPriorityTarget(GetCurrentTarget()) && IsPriorityTarget(a_gameObject)){
            if(a_gameObject.CompareTag(Constants.TAG_BUILDING)){
                SetBuildingTarget(a_gameObject);
            }else{
                SetTargetObject(a_gameObject);
            }
        }
    }

    public override void OnDeath(GameObject a_attackingObject)
    {
        base.OnDeath (a_attackingObject);
    }

    public override void OnHit(GameObject a_attackingObject,float a_fDamage)
    {
        if(IsPriorityTarget(GetCurrentTarget())){
            return;
        }

        // Hits from buildings never redirect the agent, and nothing is retargeted until
        // RegisterDelegates has found an AgentBehavior.
        if(m_pAgentBehavior != null && !a_attackingObject.CompareTag(Constants.TAG_BUILDING)){
            SetTargetObject(a_attackingObject);
        }
    }

    public override void RegisterDelegates()
    {
        base.RegisterDelegates ();

        this.MyTransform = m_pGameObject.transform;

        m_pAgentBehavior = m_pGameObject.GetComponentInChildren<AgentBehavior>();
    }

    protected bool SetBuildingTarget(GameObject a_buildingObject)
    {
        bool bRtn = false;

        if(a_buildingObject && a_buildingObject.CompareTag(Constants.TAG_BUILDING)){
            // A null result means no attack position next to the building was found, so the
            // building is not targeted and false is returned.
            Vector3? attackPosition = GetAdjacentAttackPosition(m_pGameObject,a_buildingObject);
            if(attackPosition != null){
                //set move position and target to attack
                m_pParentBehavior.SetTargetObject(a_buildingObject, attackPosition);
                return true;
            }else{
                return false;
            }
        }
        return bRtn;
    }

    public override void UpdateTarget()
    {
        // only re-acquire after the delay if I already have a target
        if (GetCurrentTarget() != null && AcquireDelay != 0f) 
        {
            // Example: with AcquireDelay 2 and the last acquisition at 10s, calls up to 12s return
            // here, and the timestamp resets only once past this check.
            if (Time.timeSinceLevelLoad - m_lastTargetTime <= AcquireDelay)
                return;
        }

        m_lastTargetTime = Time.timeSinceLevelLoad;

        if(IsPriorityTarget(GetCurrentTarget())){
            return;
        }

        GameObject priorityTarget = GetPriorityTarget();
        if(priorityTarget){
            if(priorityTarget.CompareTag(Constants.TAG_BUILDING)){
                // When no attack position is found, control falls through to the closest-target
                // search instead of returning.
                if(SetBuildingTarget(priorityTarget)){
                    return;
                }
            }else{
                SetTargetObject(priorityTarget);
                return;
            }
        }
        //find closest target to attack
        this.FindClosestCreeplingOrMonster();
    }
}   
