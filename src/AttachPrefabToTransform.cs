using System;
using UnityEngine;

using Platform.Logging;

/// <summary>
/// This class attached a prefab to this game object.  This prefab is taken from the pool and is returned at the end of its lifespan.
/// </summary>
public class AttachPrefabToTransform : MonoBehaviour
{
	/////////////////////////////////////////
	// PUBLIC
	/////////////////////////////////////////
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_prefab;

	/// <summary>
	/// Name of a child transform to attach to; empty or unmatched names fall back to this object's
	/// transform.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_transform = string.Empty;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_removeOnDeath = true;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_disableForDynamicShadows = true;

	/////////////////////////////////////////
	// PROTECTED
	/////////////////////////////////////////
	
	protected EventManager m_eventManager;

	protected GameObject AttachedPrefab
	{
		get;
		set;
	}

	
	/// <summary>
	/// Cached transform of the monster
	/// </summary>
	[NonSerialized]
	protected Transform m_myTransform;
	/// <summary>
	/// Set when shadows are drawn by dynamic shadows instead, which blocks every later attach.
	/// </summary>
	protected bool m_usingDynamicShadows = false;
	protected bool m_started = false;

	/////////////////////////////////////////
	// METHODS
	/////////////////////////////////////////
	
#region unity methods
	
	void Start()
    {
		// Must be set before AttachPrefab, which refuses to run until Start has happened; OnEnable
		// fires before Start.
		m_started = true;
		
		if(m_disableForDynamicShadows)
		{
			// On low memory devices the component disables itself, and AttachPrefab also refuses
			// there.
			if(MonsterClientUtility.LowMemoryDevice())
			{
				//we don't need shadows at all
				MonsterClientUtility.DisableShadows(gameObject, true, false);
				
				//disable this component
				this.enabled = false;
			}
			else
			{
				if(!MonsterClientUtility.DeviceSupportsShadows() || MonsterClientUtility.IsCaveScene())
				{
					//we don't need shadows since the device doesnt support them
					MonsterClientUtility.DisableShadows(gameObject, true, false);
				}
				else if(MonsterClientUtility.ShadowsEnabled(gameObject, true, false))
				{
					//handling it outside
					m_usingDynamicShadows = true;
					
					//disable this component
					this.enabled = false;
					return;
				}
			}
		}
		
		// Events and the attach point are tied to the nearest ancestor tagged as a monster, else
		// to this object.
		m_myTransform = GetMonsterTransform(transform);
		if(m_myTransform == null)
		{
			m_myTransform = transform;
		}
		
		RegisterEvents();
		
		AttachPrefab();
    }
	
	protected virtual void RegisterEvents()
	{
		if(m_eventManager == null)
		{
			m_eventManager = m_myTransform.gameObject.GetComponent<EventManager>();
		}
		if(MonoSingleton<BaseClient>.HasInstance && IsMonster(m_myTransform))
		{
			MonsterClient.Teleporter_RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, OnMonsterSwap);
		}
		if(m_eventManager != null)
		{
			m_eventManager.RegisterForEvent(Events.EVENT_DEATH, OnDeath);
		}
	}
	
	protected virtual void UnregisterEvents()
	{
		if(MonoSingleton<BaseClient>.HasInstance && IsMonster(m_myTransform))
		{
			MonsterClient.Teleporter_UnregisterEvent(Events.EVENT_ON_MONSTER_SWAP, OnMonsterSwap);
		}
		if(m_eventManager != null)
		{
			m_eventManager.UnregisterEvent(Events.EVENT_DEATH, OnDeath);
		}
	}
	
	void OnEnable()
	{
		AttachPrefab();
	}
	
	void OnDestroy()
    {
		UnregisterEvents();
		DetachPrefab();
    }

	void OnReturnToPool()
	{
		DetachPrefab();
	}
	
	/// <summary>
	/// This event fires for every pooled object, so only a return of one of the attached prefab's
	/// ancestors detaches it.
	/// </summary>
	void OnObjectReturnedToPool(object a_object)
	{
		//This is an IMPORTANT take, as everything being returned to the pool fires this event
		//so we have to weed out everything except the object this script is attached to 
		//(since when that object is returned, we don't have to forcibly return this prefab)
		
		if(a_object == null)
		{
			return;
		}
		if(AttachedPrefab == null)
		{
			return;
		}
		
		GameObject go = a_object as GameObject;
		if(go == null)
		{
			return;
		}

		Transform t = go.transform;
		if(t == null)
		{
			return;
		}
		
		// if attachedprefab was parented to go, we want to detach to prevent dangling object
		Transform parent = AttachedPrefab.transform.parent;
		// Walks all ancestors, so returning any owner up the chain releases the prefab instead of
		// leaving it parented to a pooled object.
		while(parent != null)
		{
			if(parent == t)
			{
				DetachPrefab();
				break;	
			}
			parent = parent.parent;
		}
	}

	/// <summary>
	/// A skin change rebuilds everything: events are dropped, the prefab goes back to the pool, and
	/// Start runs again.
	/// </summary>
	private void OnSkinAttached()
	{
		UnregisterEvents();
		DetachPrefab();
		Start();
	}
#endregion
	
	private void AttachPrefab()
	{
		// Also called from OnEnable, which fires before Start, so the m_started check stops an
		// early attach.
		if(!m_started || m_usingDynamicShadows || (MonsterClientUtility.LowMemoryDevice() && m_disableForDynamicShadows))
			return;
		
		// A monster that is not the active one gets no prefab; a later swap attaches it when it
		// becomes active.
		if(IsMonster(m_myTransform) && MonoSingleton<BaseClient>.HasInstance && MonsterClient.Instance.CurrentMonster != null && MonsterClient.Instance.CurrentMonster.gameObject != m_myTransform.gameObject)
		{
			return;
		}
		
        // Only one instance exists at a time; repeated calls while attached do nothing.
        if(AttachedPrefab == null)
        {
			if(m_prefab == null)
			{
				Logger.LogWarning("AttachPrefabToTransform", "Invalid prefab");
				return;
			}
			Transform t = GetTransform();
			var instance = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_prefab);
			if(instance == null)
			{
				return;
			}
			var instanceTransform = instance.transform;
			instanceTransform.position = t.position;
			PoolManager.SetObjectParent(instanceTransform, t);
			// Pooled instances are reused, so their particle systems are restarted to play from
			// the beginning.
			PoolManager.RestartParticleSystems(instance);
			AttachedPrefab = instance;
			
			OnPrefabAttached();
        }
    }

	protected Transform GetTransform()
	{
		Transform retVal = null;
		if(!string.IsNullOrEmpty(m_transform))
		{
			retVal = gameObject.GetComponentWithName<Transform>(m_transform);
			if(retVal == null)
			{
				Logger.LogWarning("AttachPrefabToTransform", string.Format("Failed to find transform: {0}", m_transform));
			}
		}
		if(retVal == null)
		{
			retVal = gameObject.transform;
		}
		
		return retVal;
	}

	private void DetachPrefab()
	{
        if(AttachedPrefab != null)
		{
			GameObject goAttachedPrefab = AttachedPrefab;
			// Cleared before the pool return so a pool callback reaching here again finds nothing
			// to detach.
			AttachedPrefab = null;
			
			// During shutdown the client or pool may already be gone; the instance is then dropped
			// without returning it.
			if(MonoSingleton<BaseClient>.HasInstance && MonoSingleton<BaseClient>.Instance.PoolManager != null)
				MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(goAttachedPrefab);
			
			OnPrefabDetached(goAttachedPrefab);
		}
	}
	
	protected virtual void OnPrefabAttached()
	{
	}
	
	protected virtual void OnPrefabDetached(GameObject a_instance)
	{	
	}
	
	protected virtual void OnDeath(EventParticipant a_participant, Events a_event)
	{
		if(m_removeOnDeath)
		{
			DetachPrefab();
		}
	}
	
	protected virtual void OnMonsterSwap(EventParticipant a_participant, Events a_event)
	{
		//handle monster swap
		if(a_participant == null)
		{
			Logger.LogError("AttachPrefabToTransform", "OnMonsterSwap called with invalid parameters");
			return;
		}
		
		MonsterSwapData data = a_participant.GetDataByType<MonsterSwapData>();
		if(data == null)
		{
			Logger.LogError("AttachPrefabToTransform", "MonsterSwapData is invalid");
			return;
		}
		// Only the new active monster keeps its prefab; every other monster releases its instance.
		if(data.NewMonster == m_myTransform.gameObject)
		{
			AttachPrefab();
		}
		else
		{
			DetachPrefab();
		}
	}
	
	//////////////////////////////////////
	
	static bool IsMonster(Transform a_transform)
	{
		return GetMonsterTransform(a_transform) != null;
	}
	
	//returns the closest parent with tag Constants.TAG_MONSTER
	static Transform GetMonsterTransform(Transform a_transform)
	{
		// Checks the given transform itself first, so a tagged object returns itself; null means
		// no tagged ancestor.
		Transform t = a_transform;
		while(t != null)
		{
			if(t.CompareTag(Constants.TAG_MONSTER))
			break;
			t = t.parent;
		}
		return t;
	}
}
