/*
 * Binds an animator float parameter and a threshold to a GameObject whose AnimationEventTemplate
 * holds the actions to run. Initialize must come before raising or stopping. It finds the template
 * on the event object, prepares it, and hands the owner to each of its actions. RaiseEvent and
 * StopEvent forward to the template only while a template exists and the event is enabled. Each
 * also flips the raised flag that AnimationEventManager reads to choose between raising and
 * stopping.
 */
using System;
using UnityEngine;

[Serializable]
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class AnimationEvent
{
    public GameObject m_animationEventObject;
    /// <summary>
    /// Stays null until Initialize finds the component or the EventTemplate setter assigns one.
    /// While null, raising and stopping do nothing.
    /// </summary>
    protected AnimationEventTemplate m_template;
    /// <summary>
    /// Changes only when a template is present and the event is enabled, so a disabled event keeps
    /// its last raised state.
    /// </summary>
    protected bool m_bEventRaised = false;
    public string m_sEventName = string.Empty;
    public string m_sParameterName = string.Empty;
    public float m_fEventThreshold = 1;
    public bool m_bEnabled = true;

    public AnimationEvent()
    {
    }

    public AnimationEvent(GameObject a_eventObject)
    {
        m_animationEventObject = a_eventObject;
    }

    public virtual void Initialize(GameObject a_owner)
    {
        // A missing or destroyed event object skips the lookup, leaving any template already
        // assigned in place.
        if (m_animationEventObject)
        {
            m_template = m_animationEventObject.GetComponent<AnimationEventTemplate>();
        }
        if (m_template != null)
        {
            m_template.Initialize();
            // Every action in the template's list receives the same owner object.
            foreach (AnimationAction action in m_template.ActionList)
            {
                action.Initialize(a_owner);
            }
        }
    }

    public virtual void RaiseEvent(EventParticipant a_participant)
    {
        if ((m_template) && (m_bEnabled))
        {
            m_bEventRaised = true;
            m_template.Raise(a_participant);
        }
    }

    public virtual void StopEvent(EventParticipant a_participant)
    {
        if ((m_template) && (m_bEnabled))
        {
            m_bEventRaised = false;
            m_template.StopEvent(a_participant);
        }
    }

    public string Name
    {
        get { return m_sEventName; }
        set { m_sEventName = value; }
    }

    public string Parameter
    {
        get { return m_sParameterName; }
        set { m_sParameterName = value; }
    }

    public float Threshold
    {
        get { return m_fEventThreshold; }
        set { m_fEventThreshold = value; }
    }

    public bool Enabled
    {
        get { return m_bEnabled; }
    }

    public GameObject EventObject
    {
        get { return m_animationEventObject; }
        set { m_animationEventObject = value; }
    }

    public AnimationEventTemplate EventTemplate
    {
        get { return m_template; }
        set { m_template = value; }
    }

    public bool Raised
    {
        get { return m_bEventRaised; }
    }
}
