using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A data structure that will be populated for events that occur during mid-animation (frame events).
/// </summary>
public class MonsterAnimationEventData : EventData
{
    protected GameObject    m_owner;                    // The primary owner of this monster animation event
    protected GameObject    m_target;                   // The primary target of this monster animation event
    /// <summary>
    /// Protected so derived event data can fill it. The public setter only resets it to null, so
    /// readers of TargetList must handle null.
    /// </summary>
    protected List<GameObject> m_targetList;                // The target list of this monster animation event
    protected MonsterAnimationEventManager m_animEventManager; // The animation event manager of this monster animation event.  Useful for getting at related data.
    protected AbilityInstance   m_currentAbilityInstance;   // The current ability instance when this animation event was invoked.

    /// <summary>
    /// Leaves every reference null. The sender fills only what applies to the frame event.
    /// </summary>
    public MonsterAnimationEventData()
    {
    }

    // Accessors
    public AbilityInstance AbilityInstance { get { return m_currentAbilityInstance; } set { m_currentAbilityInstance = value; } }
    public GameObject Owner { get { return m_owner; } set { m_owner = value; } }
    public GameObject Target { get { return m_target; } set { m_target = value; } }
    public List<GameObject> TargetList { get { return m_targetList; } set { m_targetList = null; } } // don't let the outside set the target list, we'll populate it flag auto-set.
    public MonsterAnimationEventManager AnimationEventManager { get { return m_animEventManager; } set { m_animEventManager = value; } }
}
