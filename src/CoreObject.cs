using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The runtime root of an actor made by CoreObjectFactory: it owns the object's BehaviorInstances
/// and tells them when the object enters and leaves the world. Code that must wait until every
/// behaviour has been added to the world queues a callback with QueueCoreObjectReady.
/// </summary>
public class CoreObject : MonoBehaviour
{
	public delegate void GameObjectReadyDelegate(GameObject a_object);
	public delegate void CoreObjectReadyDelegate(ulong a_globalID);

	private static ulong sm_nextGlobalID = 1;
	private static Dictionary<ulong, CoreObject> sm_coreObjects = new Dictionary<ulong, CoreObject>();
	private static Dictionary<GameObject, GameObjectReadyDelegate> sm_objectReadyQueue = new Dictionary<GameObject, GameObjectReadyDelegate>();
	private static Dictionary<ulong, CoreObjectReadyDelegate> sm_idReadyQueue = new Dictionary<ulong, CoreObjectReadyDelegate>();

	/// <summary>
	/// True from the end of OnAddToWorld until OnRemoveFromWorld.
	/// </summary>
	public bool m_addedToWorld = false;

	/// <summary>
	/// Unique for the run; given by the factory when the object is made.
	/// </summary>
	public ulong m_globalID = 0;

	private List<BehaviorInstance> m_behaviors = new List<BehaviorInstance>();

	/// <summary>
	/// Takes the next free global ID unless this object already holds its own; a copy made by
	/// Instantiate carries its original's ID and gets a new one here.
	/// </summary>
	public void AssignGlobalID()
	{
		CoreObject holder;
		if (m_globalID != 0 && sm_coreObjects.TryGetValue(m_globalID, out holder) && holder == this)
		{
			return;
		}
		m_globalID = sm_nextGlobalID++;
		sm_coreObjects[m_globalID] = this;
	}

	/// <summary>
	/// Forgets the instances, before the factory adds them again; a copy made by Instantiate must
	/// not share its original's list.
	/// </summary>
	public void ClearBehaviors()
	{
		m_behaviors = new List<BehaviorInstance>();
	}

	public void AddBehavior(BehaviorInstance a_behavior)
	{
		if (a_behavior != null && !m_behaviors.Contains(a_behavior))
		{
			a_behavior.m_pCoreObject = this;
			m_behaviors.Add(a_behavior);
		}
	}

	/// <summary>
	/// Runs OnAddToWorld then PostOnAddToWorld on every instance, marks the object as added and
	/// then runs the ready callbacks queued for it. Pooled objects are added again each time they
	/// are taken from the pool.
	/// </summary>
	public void OnAddToWorld()
	{
		m_addedToWorld = false;

		// Copied so an instance that adds another behaviour does not break the loop.
		BehaviorInstance[] behaviors = m_behaviors.ToArray();
		foreach (BehaviorInstance behavior in behaviors)
		{
			if (behavior != null)
			{
				behavior.OnAddToWorld();
			}
		}
		foreach (BehaviorInstance behavior in behaviors)
		{
			if (behavior != null)
			{
				behavior.PostOnAddToWorld();
			}
		}

		m_addedToWorld = true;
		RunReadyCallbacks();
	}

	public void OnRemoveFromWorld()
	{
		if (!m_addedToWorld)
		{
			return;
		}
		m_addedToWorld = false;

		foreach (BehaviorInstance behavior in m_behaviors.ToArray())
		{
			if (behavior != null)
			{
				behavior.OnRemoveFromWorld();
			}
		}
	}

	private void OnDestroy()
	{
		OnRemoveFromWorld();
		sm_objectReadyQueue.Remove(gameObject);
		sm_idReadyQueue.Remove(m_globalID);
		CoreObject holder;
		if (sm_coreObjects.TryGetValue(m_globalID, out holder) && holder == this)
		{
			sm_coreObjects.Remove(m_globalID);
		}
	}

	private void RunReadyCallbacks()
	{
		GameObjectReadyDelegate objectCallbacks;
		if (sm_objectReadyQueue.TryGetValue(gameObject, out objectCallbacks))
		{
			sm_objectReadyQueue.Remove(gameObject);
		}
		CoreObjectReadyDelegate idCallbacks;
		if (sm_idReadyQueue.TryGetValue(m_globalID, out idCallbacks))
		{
			sm_idReadyQueue.Remove(m_globalID);
		}

		if (objectCallbacks != null)
		{
			objectCallbacks(gameObject);
		}
		if (idCallbacks != null)
		{
			idCallbacks(m_globalID);
		}
	}

	/// <summary>
	/// Calls a_callback once the core object on a_object has been added to the world: at once when
	/// it already is, else at the end of its next OnAddToWorld.
	/// </summary>
	public static void QueueCoreObjectReady(GameObject a_object, GameObjectReadyDelegate a_callback)
	{
		if (a_object == null || a_callback == null)
		{
			return;
		}

		CoreObject coreObject = a_object.GetComponent<CoreObject>();
		if (coreObject != null && coreObject.m_addedToWorld)
		{
			a_callback(a_object);
			return;
		}

		GameObjectReadyDelegate queued;
		sm_objectReadyQueue.TryGetValue(a_object, out queued);
		sm_objectReadyQueue[a_object] = queued + a_callback;
	}

	/// <summary>
	/// As the GameObject overload, for the core object with the given global ID.
	/// </summary>
	public static void QueueCoreObjectReady(ulong a_globalID, CoreObjectReadyDelegate a_callback)
	{
		if (a_callback == null)
		{
			return;
		}

		CoreObject coreObject = FindByGlobalID(a_globalID);
		if (coreObject != null && coreObject.m_addedToWorld)
		{
			a_callback(a_globalID);
			return;
		}

		CoreObjectReadyDelegate queued;
		sm_idReadyQueue.TryGetValue(a_globalID, out queued);
		sm_idReadyQueue[a_globalID] = queued + a_callback;
	}

	private static CoreObject FindByGlobalID(ulong a_globalID)
	{
		CoreObject coreObject;
		sm_coreObjects.TryGetValue(a_globalID, out coreObject);
		return coreObject;
	}

	/// <summary>
	/// The object that carries the CoreObject for a_object: itself or the nearest parent, or null
	/// when it is not part of a core object (a collider child, for example).
	/// </summary>
	public static GameObject GetCoreObject(GameObject a_object)
	{
		if (a_object == null)
		{
			return null;
		}
		CoreObject coreObject = a_object.GetComponentInParent<CoreObject>();
		return coreObject != null ? coreObject.gameObject : null;
	}

	/// <summary>
	/// The TemplateID value of a prefab or instance; clones share their prefab's value. Zero when
	/// the object has none.
	/// </summary>
	public static uint GetTemplateID(GameObject a_object)
	{
		if (a_object == null)
		{
			return 0;
		}
		return (uint)a_object.GetComponentInChildren<TemplateID>(true);
	}
}
