/*
 * Fires configured AnimationEvents from animator float parameters. Awake initializes each event
 * with this object as owner, and Start finds the Animator in children. Each Update, once Validate
 * has dropped events whose parameter is not curve-controlled, compares every parameter value with
 * its event's threshold. An event raises when the value comes within ANIMATION_EPSILON of the
 * threshold. It stops once the value falls below the threshold by more than
 * ANIMATION_EVENT_CLEAR_EPSILON, so it fires once per crossing rather than every frame. PlayEvents
 * raises a one-off event outside this tracking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationEventManager : MonoBehaviour
{
    public delegate void AnimationEventHandler();
    public List<AnimationEvent> m_eventInfoList = new List<AnimationEvent>();
    protected Dictionary<string, float> m_parameterDictionary = new Dictionary<string, float>();
    protected Dictionary<string, AnimationEventHandler> m_eventHandlerDictionary = new Dictionary<string, AnimationEventHandler>();
    protected Animator m_animator = null;

    /// <summary>
    /// Set after the first pruning pass; from then on Validate returns true without checking again.
    /// </summary>
    protected bool Validated { get; set; }

    #region UNITY_FUNCTIONALITY
    public virtual void Awake()
    {
        foreach (AnimationEvent animEvent in m_eventInfoList)
        {
            animEvent.Initialize(gameObject);
        }
    }

    public virtual void Start()
    {
        m_animator = gameObject.GetComponentInChildren<Animator>();
    }

    public virtual void Update()
    {
        // Pruning in Validate can empty the list, after which this returns early every frame.
        if ((!m_animator) || (m_eventInfoList == null) || (m_eventInfoList.Count <= 0) || (!Validate()))
        {
            return;
        }

        foreach (AnimationEvent eventInfo in m_eventInfoList)
        {
            float animatorValue = m_animator.GetFloat(eventInfo.Parameter);

            // If the event has not been raised, check to see if it should be.
            if (!eventInfo.Raised)
            {
                // Do the events threshold check, if we are equal to it, then raise the event
                if (Math.Abs(animatorValue - eventInfo.Threshold) <= Constants.ANIMATION_EPSILON)
                {
                    eventInfo.RaiseEvent(GetParticipant());
                }
            }

            // If the event has been raised, then check to see if we should stop it.
            // since we are going backwards, we only need to check in the negative direction.
            else if (animatorValue < eventInfo.Threshold &&
                     Math.Abs(animatorValue - eventInfo.Threshold) > Constants.ANIMATION_EVENT_CLEAR_EPSILON)
            {
                // Example: threshold 1, raised at 1.0. The value must drop below 1 by more than
                // the clear epsilon before the event stops and can fire again; rising past 1 never
                // stops it.
                eventInfo.StopEvent(GetParticipant());
            }
        }
    }

    /// <summary>
    /// Builds and initializes a fresh AnimationEvent per call, so no raised state is kept between
    /// calls and the template is initialized each time.
    /// </summary>
    public virtual void PlayEvents(GameObject a_eventObject)
    {
        if (a_eventObject)
        {
            AnimationEvent evt = new AnimationEvent(a_eventObject);
            evt.Initialize(gameObject);
            evt.RaiseEvent(GetParticipant());
            evt = null;
        }
    }
    #endregion

    /// <summary>
    /// Each call returns a new participant whose only data is an AnimationEventData naming this
    /// object as owner.
    /// </summary>
    protected virtual EventParticipant GetParticipant()
    {
        EventParticipant participant = new EventParticipant();
        AnimationEventData data = new AnimationEventData();
        data.Owner = gameObject;
        participant.AddData(data);
        return participant;
    }

    protected bool Validate()
    {
        if (Validated || (m_animator == null))
        {
            return Validated;
        }

        // Removal happens in a second loop because removing from m_eventInfoList while enumerating
        // it would throw.
        List<AnimationEvent> toRemove = new List<AnimationEvent>();
        foreach (AnimationEvent eventInfo in m_eventInfoList)
        {
            if ((m_animator != null) &&
                (!m_animator.IsParameterControlledByCurve(eventInfo.Parameter)))
            {
                toRemove.Add(eventInfo);
            }
        }
        foreach( AnimationEvent eventInfo in toRemove )
        {
            m_eventInfoList.Remove(eventInfo);
        }
        // Set even when every event was removed, so the pass never repeats.
        Validated = true;
        return Validated;
    }
}
