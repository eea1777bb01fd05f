using System;
using UnityEngine;


/// <summary>
/// A simple class which utilizes the extended logic system. The ability behavior will check to see if
/// it has any extended logic and will invoke it on the start of the ability.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class SpawnAbilityLogic : ExtendedAbilityLogic
{    
    protected int m_abilityID;          ///< id of ability to invoke
    protected AbilityBehavior m_abilityBehavior;      ///< The instance of the ability

    /// <summary>
    /// Default constructor
    /// </summary>
    public SpawnAbilityLogic()
    {
    }


    // function definitions ----------------------------------------------------

    /// <summary>
    /// Allows an ability to clone itself
    /// </summary>
    /// <returns>The new ability, which is a duplicate of the current ability</returns>
    public override ExtendedAbilityLogic Clone()
    {
        // There are no tunable settings besides RunOnce. Runtime state is filled in by StartLogic.
        SpawnAbilityLogic newLogic = new SpawnAbilityLogic();
        newLogic.m_bRunOnce = this.m_bRunOnce;
        return newLogic;
    }

    /// <summary>
    /// Invoked when parent ability starts
    /// </summary>
    public override void StartLogic(AbilityInstance a_parentInstance)
    {
        // init data and cdr
        if (a_parentInstance == null)
        {
            return;
        }
        
        m_parentInstance = a_parentInstance;
        if (!m_parentInstance.ParentBehavior)
        {
            return;
        }
        m_abilityBehavior = m_parentInstance.ParentBehavior;
        
        // what ability are we invoking on this spawn request?
        m_abilityID = m_parentInstance.Template.AbilityId;

        // The ability is invoked only after the CoreObject is added to the world. If it is already
        // there, it fires immediately. Otherwise the call waits on the ready queue.
        if (!IsParentReady())
        {
            // The invocation is deferred until the object is ready. StopLogic does not cancel this
            // queued callback.
            CoreObject.QueueCoreObjectReady(m_abilityBehavior.gameObject, OnCoreObjectReady);
        }
        else
        {
            OnCoreObjectReady(m_abilityBehavior.gameObject);
        }
    }

    /// <summary>
    /// Invoked when parent ability ends
    /// </summary>
    public override void StopLogic()
    {        
    }

    /// <summary>
    /// Do any tests to determine if the parent is ready to invoke the ability.
    /// </summary>
    /// <returns></returns>
    protected bool IsParentReady()
    {
        bool bReady = false;
        if (m_abilityBehavior != null && m_abilityBehavior.gameObject != null)
        {
            CoreObject coreObj = m_abilityBehavior.gameObject.GetComponent<CoreObject>();
            bReady = coreObj != null && coreObj.m_addedToWorld;   
        }
        return bReady;
    }

    /// <summary>
    /// The parent argument is ignored. The cached behavior decides whether the ability fires.
    /// </summary>
    protected void OnCoreObjectReady(GameObject a_parent)
    {
        if (m_abilityBehavior != null)
        {
            m_abilityBehavior.InvokeAbility(m_abilityID, false);
        }
    }

}
