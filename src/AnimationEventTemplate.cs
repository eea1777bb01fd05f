using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the actions of one event; Initialize copies them into a list kept sorted by priority.
/// </summary>
[Serializable]
public class AnimationEventTemplate : BehaviorTemplate
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)] public SerializedList m_ActionList = new SerializedList(typeof(AnimationAction));
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)] protected List<AnimationAction> m_animActionList = new List<AnimationAction>();

    public List<AnimationAction> ActionList
    {
        get { return m_animActionList; }
    }

    public virtual void Initialize()
    {
        // Each Initialize call appends to the action list again, so repeated calls leave duplicate
        // entries.
        m_ActionList.SetListType(typeof(AnimationAction));

        bool alreadyInOrder = true;
        AnimationAction previousAction = null;
        // The stable copy order is kept when priorities already ascend; a sort is done only when
        // they do not.
        foreach (AnimationAction action in m_ActionList)
        {
            //Nulls can be added to the serialized list, so if we run across any, just skip
            if (action == null)
            {
                continue;
            }
            if ((previousAction != null) &&
                 (previousAction.Priority > action.Priority))
            {
                alreadyInOrder = false;
            }
            m_animActionList.Add(action);
            previousAction = action;
        }

        if (!alreadyInOrder)
        {
            SortActions();
        }
    }

    public virtual void Raise(EventParticipant a_participant)
    {
        if (a_participant == null)
        {
            return;
        }

        // Raise and StopEvent walk the serialized list in stored order, not the priority-sorted
        // copy.
        foreach (AnimationAction action in m_ActionList)
        {
            //Nulls can be added to the serialized list, so if we run across any, just skip
            if (action == null)
            {
                continue;
            }
            action.Play(a_participant);
        }
    }

    public virtual void StopEvent(EventParticipant a_participant)
    {
        foreach (AnimationAction action in m_ActionList)
        {
            //Nulls can be added to the serialized list, so if we run across any, just skip
            if (action == null)
            {
                continue;
            }
            action.Stop(a_participant);
        }
    }

    #region UTILITY
    private void SortActions()
    {
        // List.Sort is not stable, so actions with equal priority may swap order.
        m_animActionList.Sort(delegate(AnimationAction M1, AnimationAction M2)
        {
            return M1.Priority.CompareTo(M2.Priority);
        }
        );
    }
    #endregion
}
