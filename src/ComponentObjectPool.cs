using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Componect object pool
/// </summary>
/// <typeparam name="T"></typeparam>
/// <typeparam name="TD"></typeparam>
public class ComponentObjectPool<T, TD> where T : Component
{
	#region Accessors

	/// <summary>
	/// Instance of an object source.
	/// </summary>
	public class Item : System.IDisposable
	{
		public Item(ComponentObjectPool<T, TD> a_parent, GameObject a_prefab, GameObject a_host, ItemPool a_pool)
		{
			Parent = a_parent;
			Prefab = a_prefab;
			Host = a_host;
			m_pool = a_pool;

			GameObject go = null;

			while(a_pool.Queue.Count > 0 && go == null)
			{
				// We're going to reuse an existing object...
				++ a_pool.Reuses;

				Instance = a_pool.Queue.Dequeue();
				// T is a Component, so a destroyed entry compares equal to null here and is
				// skipped.
				if(Instance != null)
				{
					// Don't assume the instance is not null - it could have been destroyed by the
					// level
					var component = Instance as Component;
					go = component.gameObject;
					if(go == null)
					{
						MonoBehaviour.Destroy(go);
					}
				}
			}

			if(go == null)
			{
				// We have to create it...
				if(a_prefab == null)
				{
					// Null prefab: a bare object named after T, which gets T added below.
					go = new GameObject(typeof(T).Name);
				}
				else
				{
					go = MonoBehaviour.Instantiate(a_prefab) as GameObject;
				}
				++ a_pool.Created;
			}

			// reuse the created object
			if(go != null)
			{
				// Host wins over the parking object. Acquire never passes a null host, so parking
				// is used only by direct construction.
				var parent = (a_host != null) ? a_host : Parent.ParkingGameObject;
				go.transform.parent = (parent != null) ? parent.transform : null;
				go.transform.localPosition = Vector3.zero;

				Instance = go.GetComponent<T>();
				if(Instance == null)	// if there is no component (a null source, or a prefab without T)
				{
					Instance = go.AddComponent<T>();
				}
			}

			// Reached only if neither GetComponent nor AddComponent produced a T.
			if(Instance == null)
			{
				throw new System.Exception("No instance of " + typeof(T).Name + " was retrieved from the ComponentObjectPool");
			}

			// store the id so that it remains valid even after Free().  This allows us to track
			// the creation/destruction of objects.
			m_id = Instance.GetInstanceID();

			// Update counter
			++ a_pool.InUse ;
		}

		public T Instance { get; private set; }
		public ComponentObjectPool<T, TD> Parent { get; private set; }
		public GameObject Prefab { get; private set; }
		public GameObject Host { get; private set; }
		public TD UserData { get; set; }
		public int Id { get { return m_id; } }

		public void Free()
		{
			// Instance is cleared first, so a later Dispose finds it null and does not free again.
			-- m_pool.InUse;
			var instance = Instance;
			Instance = null;
			if(instance != null)
			{
				// The object goes back under the parking object and waits in its prefab's queue
				// for the next Acquire.
				instance.transform.parent = (Parent.ParkingGameObject != null) ? Parent.ParkingGameObject.transform : null;
				m_pool.Queue.Enqueue(instance);
			}
		}

		private readonly ItemPool m_pool;
		private readonly int m_id;

		#region IDisposable
		
		public void Dispose()
		{
			if(Instance != null)
			{
				Free();
			}
		}

		#endregion

		#region Object

		/// <summary>
		/// Built from the id captured at construction, so the hash stays the same after Free.
		/// </summary>
		public override int GetHashCode()
		{
			return m_id;
		}

		#endregion
	}

	/// <summary>
	/// Track information about objects
	/// </summary>
	public class ItemPool
	{
		public Queue<T> Queue = new Queue<T>();
		public int Reuses { get; set; }	// Number of reuses
		public int Created { get; set; }	// Number of objects that have been created
		public int InUse { get; set; }	// Number of objects that are being used
		/// <summary>
		/// Example: 5 created with 3 in use leaves 2 available.
		/// </summary>
		public int Available { get { return Created - InUse; } }	// Number of objects available for reuse

		public void Clear()
		{
			Queue.Clear();
		}
	};

	#endregion

    #region Internal Variables

    private readonly ItemPool m_sourceNullPool;
    /// <summary>
    /// One queue per prefab; objects are reused only for the prefab they were made from.
    /// </summary>
    private readonly Dictionary<GameObject, ItemPool> m_sourcePool;

    #endregion

	#region Constructor

	public ComponentObjectPool()
	{
		m_sourceNullPool = new ItemPool();
		m_sourcePool = new Dictionary<GameObject, ItemPool>();
	}

	#endregion

    #region Properties

    public GameObject ParkingGameObject { get; set; }

    #endregion

    #region Member Functions

    public Item Acquire(GameObject a_prefab, GameObject a_host)
	{
		if(a_host == null)
		{
			// Cannot acquire without a host
			return null;
		}

		ItemPool pool;
		if(a_prefab == null)
		{
			pool = m_sourceNullPool;
		}
		else if(!m_sourcePool.TryGetValue(a_prefab, out pool))
		{
			// Every prefab gets a pool entry; a copy of one that carries no T gets T added.
			pool = new ItemPool();
			m_sourcePool.Add(a_prefab, pool);
		}

		Item item = new Item(this, a_prefab, a_host, pool);
		return item;
	}

	/// <summary>
	/// Only drops the queued references; counters and prefab entries stay, and parked objects are
	/// not destroyed.
	/// </summary>
	public void Clear()
	{
		m_sourceNullPool.Clear();
		foreach(var pool in m_sourcePool.Values)
		{
			pool.Clear();
		}
	}

	#region Debugging

	/// <summary>
	/// Calls are compiled out unless DEBUG_OUT is defined.
	/// </summary>
	[Conditional("DEBUG_OUT")]
	public static void DebugWrite(string format, params object[] args)
	{
	}

	#endregion

	#endregion
}
