/*
 * Keeps a list of objects created by its owner and, if the template asks, destroys them when the
 * owner dies. OnAddToWorld reads the template and subscribes to the owner's create and death
 * events. Each created object is added once and watched for its own death, which removes it from
 * the list. OnRemoveFromWorld unsubscribes from the owner's create event and clears the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectTrackingBehavior : BehaviorInstance
{
	protected EventManager m_eventMgr;
	protected bool m_bDestroyOnDeath;
	protected List<GameObject> m_trackedObjects = new List<GameObject>();

	public override void OnAddToWorld()
	{
		base.OnAddToWorld();
			
		ObjectTrackingBehaviorTemplate behaviorTemplate = (ObjectTrackingBehaviorTemplate)m_pTemplate;
		if (behaviorTemplate)
		{		
			// Events are registered only when a template is present; without one, nothing is
			// tracked.
			m_bDestroyOnDeath = behaviorTemplate.m_bDestroyObjectsOnOwnerDeath;
			
			m_eventMgr = gameObject.GetComponentInChildren<EventManager>();
			if (m_eventMgr)
			{
				RegisterForEvents();
			}
		}
	}

	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();

		UnregisterForEvents();
		m_eventMgr = null;

		m_trackedObjects.Clear();
	}

	void OnEnable()
	{
	}

	void OnDisable()
	{	
	}

	protected void RegisterForEvents()
	{		
		if (m_eventMgr)
		{
			m_eventMgr.RegisterForEvent(Events.EVENT_ON_CREATE_OBJECT, OnCreateObject);
			m_eventMgr.RegisterForEvent(Events.EVENT_DEATH, OnOwnerDeath);
		}
	}

	protected void UnregisterForEvents()
	{
		if (m_eventMgr)
		{
			m_eventMgr.UnregisterEvent(Events.EVENT_ON_CREATE_OBJECT, OnCreateObject);
		}
	}

	protected bool RegisterForObjectEvents(GameObject a_object)
	{
		EventManager eventMgr = a_object.GetComponentInChildren<EventManager>();
		if (eventMgr)
		{
			eventMgr.RegisterForEvent(Events.EVENT_DEATH, OnObjectDeath);
			return true;
		}

		return false;
	}
	
	protected void UnregisterForEvents(GameObject a_object)
	{
		EventManager eventMgr = a_object.GetComponentInChildren<EventManager>();
		if (eventMgr)
		{
			eventMgr.UnregisterEvent(Events.EVENT_DEATH, OnObjectDeath);
		}
	}

	protected void OnCreateObject(EventParticipant a_participant, Events a_event)
	{
		if (a_participant != null)
		{
			ObjectData objectData = a_participant.GetDataByType<ObjectData>();
			if (objectData != null)
			{
				GameObject childObject = objectData.GetGameObject();
				if (childObject && (!m_trackedObjects.Contains(childObject)))
				{
					m_trackedObjects.Add(childObject);
					// The object stays tracked even when it has no EventManager, so it leaves the
					// list only on owner death or on removal from the world.
					RegisterForObjectEvents(childObject);
				}
			}
		}
	}

	protected void OnOwnerDeath(EventParticipant a_participant, Events a_event)
	{
		if (m_trackedObjects != null)
		{
			if (m_bDestroyOnDeath)
			{
				// With destruction off, tracked objects outlive the owner and are simply forgotten
				// when the list is cleared.
				foreach (GameObject obj in m_trackedObjects)
				{
					if (obj)
					{				
						DestroyObject(obj);
						UnregisterForEvents(obj);
					}
				}
			}

			m_trackedObjects.Clear();
		}
	}

	protected void DestroyObject(GameObject a_objectToDestroy)
	{
		// A cached actor is killed through the normal kill path. Otherwise its destroy behavior
		// self-destructs, and an object with no data cache goes back to the pool if it is pooled.
		// Anything else is left as it is.
		DataCacheBehavior objectCache = a_objectToDestroy.GetComponent<DataCacheBehavior>();
		if (objectCache)
		{
			if (objectCache.ActorData)
			{
				MonsterClientUtility.KillObject(gameObject, a_objectToDestroy, false, true);
			}
			else if (objectCache.DestroyObjectBehavior)
			{
				objectCache.DestroyObjectBehavior.SelfDestruct();
			}
		}
		else if (MonsterClient.Instance.PoolManager.IsPooledObject(a_objectToDestroy))
		{
			MonsterClient.Instance.PoolManager.ReturnObject(a_objectToDestroy);
		}
	}

	protected void OnObjectDeath(EventParticipant a_participant, Events a_event)
	{
		if (a_participant != null)
		{
			DeathData deathData = a_participant.GetDataByType<DeathData>();
			if (deathData != null)
			{
				// The dying object is taken from the death data's source, so the list entry
				// removed is whichever object that source names.
				GameObject childObject = deathData.GetSource();
				if (childObject)
				{
					UnregisterForEvents(childObject);

					if (m_trackedObjects.Contains(childObject))
					{
						m_trackedObjects.Remove(childObject);
					}
				}
			}
		}
	}
}


[System.Serializable]
public class ObjectTrackingBehaviorTemplate : BehaviorTemplate
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bDestroyObjectsOnOwnerDeath = true;

	public override string BehaviorName()
	{
		return "ObjectTrackingBehavior";
	}
}
