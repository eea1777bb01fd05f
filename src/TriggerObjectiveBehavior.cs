/*
 * Trigger volume that reacts when a monster actor enters it. It marks every TriggerObjective in
 * the tracker as triggered and sets the End flag on an Animator found on this object or its
 * children.
 */
using UnityEngine;

public class TriggerObjectiveBehavior : BehaviorInstance
{
    public TriggerObjectiveBehavior()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnDestroy()
    {

    }

    public void OnTriggerEnter(Collider a_other)
    {
        if(a_other == null || a_other.gameObject == null)
        {
            return;
        }

        ActorData actor = a_other.GetComponent<ActorData>();

        // Non-monster actors and colliders without ActorData are ignored. Every monster entry
        // triggers all TriggerObjectives again.
        if(actor != null && actor.m_ActorType == ActorType.AT_Monster)
        {
            foreach(BaseObjective objective in MonsterClient.Instance.ObjectiveTracker.m_objectiveInstanceList)
            {
                if(objective is TriggerObjective)
                {
                    TriggerObjective triggerObj = (TriggerObjective)objective;
                    triggerObj.SetIsTriggered(true);
                }
            }

            Animator animator = this.gameObject.GetComponentInChildren<Animator>();
            if(animator != null)
            {
                animator.SetBool("End", true);
            }
        }
    }
}
