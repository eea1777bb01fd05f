/*
 * Polls a sphere around the listener object at a fixed rate and tells IRadarListener components
 * when colliders enter or leave it. Awake collects listeners from the listener object, and
 * OnEnable schedules CheckRadar repeatedly. m_InRange maps each tracked collider to whether the
 * latest poll found it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class RadarTrigger : MonoBehaviour
{
	private GameObject m_pListenerObject;
	private float m_fCheckRate = 1f;
	private int m_nCheckMask = (int)(Constants.ACTOR_MASK | Constants.AERIAL_MASK | Constants.UNDERGROUND_MASK);
	private float m_fRange = 1f;
	private List<IRadarListener> m_Listeners = new List<IRadarListener>();
	private Dictionary<Collider, bool> m_InRange = new Dictionary<Collider, bool>();
	
	public void Awake()
	{
		if(m_pListenerObject == null)
		{
			m_pListenerObject = gameObject;
		}
		
		MonoBehaviour[] components = m_pListenerObject.GetComponents<MonoBehaviour>();
		foreach(var component in components)
		{
			if(component is IRadarListener)
			{
				m_Listeners.Add(component as IRadarListener);
			}
		}
	}
	
	public void OnDisable()
	{
		CancelInvoke("CheckRadar");
	}
	
	public void OnEnable()
	{
		// The random first delay, in the range 0 to m_fCheckRate, keeps many radars from all
		// polling on the same frame.
		InvokeRepeating("CheckRadar", UnityEngine.Random.Range(0f, m_fCheckRate), m_fCheckRate);
	}
	
	public void SetRange(float a_fRange)
	{
		m_fRange = a_fRange;
	}
	
	public void AddListener(IRadarListener	listenerBehavior)
	{
		m_Listeners.Add(listenerBehavior);
	}
	
	public void RemoveListener(IRadarListener	listenerBehavior)
	{
		m_Listeners.Remove(listenerBehavior);
	}
	
	public void CheckRadar()
	{
		// With no listeners, it returns without touching m_InRange, so the tracking goes stale
		// until a listener is added.
		if(m_Listeners == null || m_Listeners.Count <= 0)
		{
			return;
		}
		
		// The entries are copied first so their values can be reset without changing the
		// dictionary while enumerating it.
		List<KeyValuePair<Collider, bool>> inRange = new List<KeyValuePair<Collider, bool>>();
		
		foreach(KeyValuePair<Collider, bool> entry in m_InRange)
		{
			inRange.Add(entry);
		}
		
		foreach(KeyValuePair<Collider, bool> entry in inRange)
		{
			m_InRange[entry.Key] = false;
		}
		
		Collider[] possibleColliders = Physics.OverlapSphere(m_pListenerObject.transform.position, m_fRange, m_nCheckMask);
		foreach(Collider collider in possibleColliders)
		{
			// Skips colliders on the listener object itself.
			if(m_pListenerObject == collider.gameObject)
			{
				continue;
			}
			
			bool bPreviouslyContained = m_InRange.ContainsKey(collider);
			m_InRange[collider] = true;
			
			// Enter fires only for colliders that were not tracked before this poll.
			if(!bPreviouslyContained)
			{
				foreach(IRadarListener listenerBehavior in m_Listeners)
				{
					listenerBehavior.OnRadarEnter(collider, this);
				}
			}
		}
		
		List<Collider> removedColliders = null;
		
		foreach(KeyValuePair<Collider, bool> entry in m_InRange)
		{
			// An entry that is still false was not found by this poll, so listeners get an exit
			// event and the collider is queued for removal after the loop.
			if(!entry.Value )
			{
				if(removedColliders == null)
				{
					removedColliders = new List<Collider>();
				}
				removedColliders.Add(entry.Key);
				
				foreach(IRadarListener listenerBehavior in m_Listeners)
				{
					listenerBehavior.OnRadarExit(entry.Key, this);
				}
			}
		}
		
		if(removedColliders != null)
		{
			foreach(Collider rc in removedColliders)
			{
				m_InRange.Remove(rc);
			}
		}
	}
	
	public void Clear()
	{
		// Forgets tracked colliders without sending exit events, so the next poll reports every
		// nearby collider as entering again.
		m_InRange.Clear();
	}
}
