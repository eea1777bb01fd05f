/*
 * Per-object event hub: handlers registered under an Events key are combined into one multicast
 * delegate that NotifyEvent invokes synchronously. Enabled instances join a static list that
 * NotifyEventAll broadcasts to, and disabling leaves the list and drops all forwarded listeners.
 * Forwarding keeps, per event, a list of GameObjects and registers OnForwardEvent once when that
 * list is created. It unregisters the handler when the last listener of that event is removed.
 * OnDestroy nulls both tables, after which registering, unregistering and forwarding calls return
 * without effect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EventManager : MonoBehaviour
{
    public delegate void EventHandler(EventParticipant a_participant, Events a_event);
    /// <summary>
    /// Shared by all instances and locked on every access.
    /// </summary>
    private static List<EventManager>   m_globalList        = new List<EventManager>();

    protected Dictionary<Events, EventHandler> EventTable = new Dictionary<Events, EventHandler>();
    protected Dictionary<Events, List<GameObject>> m_forwardDictionary = new Dictionary<Events, List<GameObject>>();

    public void OnEnable()
    {
        lock(m_globalList)
        {
            EventManager.m_globalList.Add(this);
        }
    }

    public void OnDisable()
    {
        lock(m_globalList)
        {
            EventManager.m_globalList.Remove(this);
            // Only forwarded listeners are dropped; handlers registered directly in EventTable
            // survive a disable/enable cycle.
            RemoveAllListeners();
        }
    }

    private void OnDestroy()
    {
        if (m_forwardDictionary != null)
        {
            RemoveAllListeners();
            m_forwardDictionary = null;
        }
        if (EventTable != null)
        {
            EventTable.Clear();
            EventTable = null;
        }
    }

    #region NOTIFICATIONS
    public virtual void RegisterForEvent(Events a_event, EventHandler a_handler)
    {
        if (EventTable == null)
        {
            return;
        }

        if (EventTable.ContainsKey(a_event))
        {
            // Combine keeps duplicates, so a handler registered twice runs twice per notification.
            EventTable[a_event] = (EventHandler)Delegate.Combine(EventTable[a_event], a_handler);
        }
        else
        {
            EventTable.Add(a_event, a_handler);
        }
    }

    public virtual void UnregisterEvent(Events a_event, EventHandler a_handler)
    {
        if (EventTable == null)
        {
            return;
        }

        if (!EventTable.ContainsKey(a_event))
        {
            return;
        }

        // Remove drops the last matching occurrence. When the invocation list empties the result
        // is null and the key is deleted, which keeps ContainsEvent accurate.
        EventTable[a_event] = (EventHandler)Delegate.Remove(EventTable[a_event], a_handler);
        if (EventTable[a_event] == null)
        {
            EventTable.Remove(a_event);
        }
    }

    public virtual void NotifyEvent(Events a_event, EventParticipant a_participant = null)
    {
        EventHandler handler = null;
        if (EventTable.TryGetValue(a_event, out handler))
        {
            if (handler != null)
            {
                handler(a_participant, a_event);
            }
        }
    }

    public bool ContainsEvent(Events a_eventId)
    {
        EventHandler handler = null;
        if (EventTable.TryGetValue(a_eventId, out handler))
        {
            return handler != null;
        }
        return false;
    }

    /// <summary>
    /// Searches the actor and its children for an EventManager, unlike the overload below, which
    /// checks only the actor itself. Null data entries are skipped, and the participant is still
    /// sent when empty.
    /// </summary>
    public static void NotifyEvent(GameObject a_actorToNotify, Events a_event, params EventData[] a_dataList)
    {
        if (a_actorToNotify)
        {
            EventManager em = a_actorToNotify.GetComponentInChildren<EventManager>();
            if (em)
            {
                EventParticipant participant = new EventParticipant();
                foreach (EventData data in a_dataList)
                {
                    if (data != null)
                    {
                        participant.AddData(data);
                    }
                }
                em.NotifyEvent(a_event, participant);
            }
        }
    }

    public static void NotifyEvent(GameObject a_actorToNotify, Events a_event, EventParticipant a_participant)
    {
        if (a_actorToNotify)
        {
            EventManager em = a_actorToNotify.GetComponent<EventManager>();
            if (em)
            {
                em.NotifyEvent(a_event, a_participant);
            }
        }
    }

    public static void NotifyEventAll(Events a_event, EventParticipant a_participant)
    {
        lock(m_globalList)
        {
            // Iterating a snapshot keeps handlers that enable or disable managers from changing
            // the list mid-loop. The lock is reentrant on the same thread, so such handlers would
            // otherwise throw here.
            foreach (EventManager em in m_globalList.ToArray())
            {
                em.NotifyEvent(a_event, a_participant);
            }
        }
    }
    #endregion

    public virtual void AddForwardedListener(Events a_event, GameObject a_listener)
    {
        if (m_forwardDictionary != null)
        {
            List<GameObject> list;
            
            if (m_forwardDictionary.ContainsKey(a_event))
            {
                 list = m_forwardDictionary[a_event];
                if (list.Contains(a_listener))
                {
                    // A listener already present for this event is not added twice.
                    return;//entry already exists.
                }
            }
            else
            {
                list = new List<GameObject>();
                m_forwardDictionary.Add(a_event, list);
                // The forwarding handler is registered once per event, when its listener list is
                // first created.
                RegisterForEvent(a_event, new EventHandler(OnForwardEvent));
            }
                        
            list.Add(a_listener);
        }
    }

    public virtual void RemoveForwardedListener(Events a_event, GameObject a_listener)
    {
        if (m_forwardDictionary != null && m_forwardDictionary.Count > 0)
        {
            List<GameObject> list;
            if (m_forwardDictionary.TryGetValue(a_event, out list))
            {
                list.Remove(a_listener);
                if (list.Count <= 0)
                {
                    m_forwardDictionary.Remove(a_event);
                    // A fresh delegate for the same method and target compares equal, so this
                    // removes the handler added in AddForwardedListener.
                    UnregisterEvent(a_event, new EventHandler(OnForwardEvent));
                }
            }
        }
    }

    public virtual void RemoveFowardedListener(GameObject a_listener)
    {
        if (a_listener && m_forwardDictionary != null && m_forwardDictionary.Count > 0)
        {
            // Emptied keys are collected and deleted after the loop, because the dictionary cannot
            // change while it is being enumerated.
            List<Events> empty = new List<Events>();
            foreach (KeyValuePair<Events, List<GameObject>> entry in m_forwardDictionary)
            {
                List<GameObject> list = entry.Value;
                list.Remove(a_listener);
                if (list.Count <= 0)
                {
                    empty.Add(entry.Key);
                    UnregisterEvent(entry.Key, new EventHandler(OnForwardEvent));
                }   
            }
            if (empty.Count > 0)
            {
                foreach(Events evt in empty)
                {
                    m_forwardDictionary.Remove(evt);
                }
            }            
        }
    }

    public virtual void RemoveAllListeners()
    {
        if (m_forwardDictionary != null && m_forwardDictionary.Count > 0)
        {
            foreach (KeyValuePair<Events, List<GameObject>> entry in m_forwardDictionary)
            {
                entry.Value.Clear();
                // Only EventTable is changed here, so enumerating m_forwardDictionary stays valid
                // until the Clear below.
                UnregisterEvent(entry.Key, new EventHandler(OnForwardEvent));
            }
            m_forwardDictionary.Clear();
        }
    }
    #region HANDLERS
    /// <summary>
    /// Relays through the GetComponent overload, so each listener must carry its own EventManager
    /// directly on that GameObject.
    /// </summary>
    public virtual void OnForwardEvent(EventParticipant a_participant, Events a_event)
    {
        List<GameObject> list;
        if (m_forwardDictionary != null && m_forwardDictionary.TryGetValue(a_event, out list) && list != null && list.Count > 0)
        {
            foreach (GameObject go in list)
            {
                // Destroyed listeners are skipped but remain in the list until removed.
                if (go)
                {
                    NotifyEvent(go, a_event, a_participant);
                }
            }
        }
    }
    #endregion
}
