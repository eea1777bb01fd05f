using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Hands out copies of prefabs and takes them back for reuse instead of destroying them. Free
/// copies wait, inactive, under a persistent "PoolManager" object. A copy of an actor is made a
/// core object when it is first made (not added to the world: the caller does that once it is
/// placed) and is removed from the world when it comes back. A pool filled by PreloadObject is
/// capped at that size unless the request ignores the limit.
/// </summary>
public class PoolManager
{
	private const string SUB_SYSTEM = "PoolManager";

	public static bool m_enableSoftParticleKill = true;

	private class Pool
	{
		public GameObject m_prefab;
		public readonly List<GameObject> m_free = new List<GameObject>();
		public readonly HashSet<GameObject> m_inUse = new HashSet<GameObject>();
		public int m_limit;

		public void Prune()
		{
			m_free.RemoveAll(go => go == null);
			m_inUse.RemoveWhere(go => go == null);
		}
	}

	/// <summary>
	/// Returns a_object to the pool after a_seconds (unless it came back earlier).
	/// </summary>
	public class TimedReturnObject
	{
		private readonly GameObject m_object;
		private readonly float m_seconds;

		public TimedReturnObject(GameObject a_object, float a_seconds)
		{
			m_object = a_object;
			m_seconds = a_seconds;
			PoolManager manager = BaseClient.HasInstance ? BaseClient.Instance.PoolManager : null;
			if (manager == null || a_object == null)
			{
				return;
			}
			manager.Runner.StartCoroutine(WaitAndReturn(manager));
		}

		private IEnumerator WaitAndReturn(PoolManager a_manager)
		{
			GameObject handedOut = m_object;
			yield return new WaitForSeconds(m_seconds);
			if (handedOut != null && !a_manager.IsCurrentlyInPool(handedOut))
			{
				a_manager.ReturnObject(handedOut);
			}
		}
	}

	/// <summary>
	/// The persistent object free copies wait under; it also runs the timed returns.
	/// </summary>
	public class PoolRoot : MonoBehaviour
	{
	}

	private readonly Dictionary<GameObject, Pool> m_pools = new Dictionary<GameObject, Pool>();
	private readonly Dictionary<GameObject, Pool> m_poolOfObject = new Dictionary<GameObject, Pool>();
	private readonly List<IPoolManagerListener> m_listeners = new List<IPoolManagerListener>();
	private GameObject m_root;
	private bool m_preloading;

	private Transform Root
	{
		get
		{
			if (m_root == null)
			{
				m_root = new GameObject("PoolManager");
				Object.DontDestroyOnLoad(m_root);
				m_root.AddComponent<PoolRoot>();
			}
			return m_root.transform;
		}
	}

	private MonoBehaviour Runner
	{
		get { return Root.GetComponent<PoolRoot>(); }
	}

	public void AddListener(IPoolManagerListener a_listener)
	{
		if (a_listener != null && !m_listeners.Contains(a_listener))
		{
			m_listeners.Add(a_listener);
		}
	}

	public void RemoveListener(IPoolManagerListener a_listener)
	{
		m_listeners.Remove(a_listener);
	}

	public GameObject RequestObject(uint a_templateID, Transform parent = null, Vector3? position = null, bool precache = false, bool ignoreLimit = false, Quaternion? rotation = null, Vector3? localScale = null)
	{
		return RequestObject((int)a_templateID, parent, position, precache, ignoreLimit, rotation, localScale);
	}

	public GameObject RequestObject(int a_templateID, Transform parent = null, Vector3? position = null, bool precache = false, bool ignoreLimit = false, Quaternion? rotation = null, Vector3? localScale = null)
	{
		GameObject prefab = a_templateID != 0 ? AssetFactory.Instance().LoadAssetByID(a_templateID) as GameObject : null;
		if (prefab == null)
		{
			Logger.LogError(SUB_SYSTEM, "No prefab for template ID " + a_templateID);
			return null;
		}
		return RequestObject(prefab, parent, position, precache, ignoreLimit, rotation, localScale);
	}

	/// <summary>
	/// A free copy of a_prefab (a new one when none is free), active, under parent, at position.
	/// With precache the copy is only made and stays in the pool (null is returned). Null when the
	/// pool is at its limit.
	/// </summary>
	public GameObject RequestObject(GameObject a_prefab, Transform parent = null, Vector3? position = null, bool precache = false, bool ignoreLimit = false, Quaternion? rotation = null, Vector3? localScale = null)
	{
		if (a_prefab == null)
		{
			return null;
		}
		Pool pool = GetPool(a_prefab);
		if (precache)
		{
			pool.m_free.Add(CreateCopy(pool));
			return null;
		}
		if (pool.m_free.Count == 0 && pool.m_limit > 0 && pool.m_inUse.Count >= pool.m_limit && !ignoreLimit)
		{
			return null;
		}

		GameObject copy;
		if (pool.m_free.Count > 0)
		{
			copy = pool.m_free[pool.m_free.Count - 1];
			pool.m_free.RemoveAt(pool.m_free.Count - 1);
		}
		else
		{
			copy = CreateCopy(pool);
		}
		pool.m_inUse.Add(copy);

		Transform copyTransform = copy.transform;
		SetObjectParent(copyTransform, parent);
		copyTransform.localPosition = a_prefab.transform.localPosition;
		copyTransform.localRotation = a_prefab.transform.localRotation;
		copyTransform.localScale = localScale ?? a_prefab.transform.localScale;
		if (position.HasValue)
		{
			copyTransform.position = position.Value;
		}
		if (rotation.HasValue)
		{
			copyTransform.rotation = rotation.Value;
		}
		copy.SetActive(true);

		foreach (IPoolManagerListener listener in m_listeners.ToArray())
		{
			listener.OnPoolObjectRequested(copy);
		}
		return copy;
	}

	private Pool GetPool(GameObject a_prefab)
	{
		Pool pool;
		if (!m_pools.TryGetValue(a_prefab, out pool))
		{
			pool = new Pool { m_prefab = a_prefab };
			m_pools[a_prefab] = pool;
		}
		pool.Prune();
		return pool;
	}

	/// <summary>
	/// A new inactive copy, parked under the pool object; an actor copy becomes a core object.
	/// </summary>
	private GameObject CreateCopy(Pool a_pool)
	{
		GameObject copy = (GameObject)Object.Instantiate(a_pool.m_prefab);
		copy.name = a_pool.m_prefab.name;
		copy.SetActive(false);
		copy.transform.parent = Root;
		if (copy.GetComponent<BehaviorTemplate>() != null || copy.GetComponent<CoreObject>() != null || copy.GetComponent<CoreObjectTemplate>() != null)
		{
			CoreObjectFactory.cofSingleton.CreateCoreObject(copy, false);
		}
		m_poolOfObject[copy] = a_pool;
		return copy;
	}

	/// <summary>
	/// Takes a_object back: removed from the world, made inactive and parked. An object the pool
	/// did not make is destroyed.
	/// </summary>
	public void ReturnObject(GameObject a_object)
	{
		if (a_object == null)
		{
			return;
		}
		Pool pool;
		if (!m_poolOfObject.TryGetValue(a_object, out pool))
		{
			Object.Destroy(a_object);
			return;
		}
		if (!pool.m_inUse.Remove(a_object))
		{
			return;
		}
		CoreObject coreObject = a_object.GetComponent<CoreObject>();
		if (coreObject != null && coreObject.m_addedToWorld)
		{
			coreObject.OnRemoveFromWorld();
		}
		foreach (IPoolManagerListener listener in m_listeners.ToArray())
		{
			listener.OnPoolObjectRemoved(a_object);
		}
		a_object.SetActive(false);
		a_object.transform.parent = Root;
		pool.m_free.Add(a_object);
	}

	public bool IsPooledObject(GameObject a_object)
	{
		return a_object != null && m_poolOfObject.ContainsKey(a_object);
	}

	/// <summary>
	/// The prefab a_object was copied from; null for an object the pool did not make.
	/// </summary>
	public GameObject GetPrefab(GameObject a_object)
	{
		Pool pool;
		return a_object != null && m_poolOfObject.TryGetValue(a_object, out pool) ? pool.m_prefab : null;
	}

	public bool IsCurrentlyInPool(GameObject a_object)
	{
		Pool pool;
		return a_object != null && m_poolOfObject.TryGetValue(a_object, out pool) && pool.m_free.Contains(a_object);
	}

	/// <summary>
	/// How many more copies of a_prefab can be handed out (without limit: as many as asked).
	/// </summary>
	public int ObjectsAvailable(GameObject a_prefab)
	{
		if (a_prefab == null)
		{
			return 0;
		}
		Pool pool = GetPool(a_prefab);
		if (pool.m_limit <= 0)
		{
			return int.MaxValue;
		}
		return Mathf.Max(pool.m_free.Count, pool.m_limit - pool.m_inUse.Count);
	}

	public int ObjectsAvailable(uint a_templateID)
	{
		return ObjectsAvailable(AssetFactory.Instance().LoadAssetByID((int)a_templateID) as GameObject);
	}

	public void PreloadBegin()
	{
		m_preloading = true;
	}

	/// <summary>
	/// Makes copies of a_prefab until a_count exist and caps the pool at a_count.
	/// </summary>
	public void PreloadObject(GameObject a_prefab, uint a_count)
	{
		if (a_prefab == null)
		{
			return;
		}
		Pool pool = GetPool(a_prefab);
		pool.m_limit = Mathf.Max(pool.m_limit, (int)a_count);
		while (pool.m_free.Count + pool.m_inUse.Count < (int)a_count)
		{
			pool.m_free.Add(CreateCopy(pool));
		}
	}

	public void PreloadComplete()
	{
		if (m_preloading)
		{
			m_preloading = false;
			Logger.LogStatus(SUB_SYSTEM, "Preload complete, " + m_poolOfObject.Count + " pooled objects");
		}
	}

	public static void SetObjectParent(Transform a_child, Transform a_parent)
	{
		if (a_child != null)
		{
			a_child.parent = a_parent;
		}
	}

	/// <summary>
	/// Stops and starts every particle system under a_object so each plays from the beginning.
	/// </summary>
	public static void RestartParticleSystems(GameObject a_object)
	{
		if (a_object == null)
		{
			return;
		}
		foreach (ParticleSystem system in a_object.GetComponentsInChildren<ParticleSystem>(true))
		{
			system.Stop();
			system.time = 0f;
			system.Play();
		}
	}
}
