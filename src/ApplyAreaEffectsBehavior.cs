/*
 * Creates one child trigger-sphere object per AreaEffects entry, each run by an
 * AreaEffectsHandler, and tears them down again. On OnAddToWorld, and on OnEnable once a template
 * is assigned, it builds a handler for every non-null entry in the template list. On removal or
 * disable it kills pending timers, strips effects from each handler's targets and destroys the
 * child objects. The owner override, originating ability and ignore list set here are pushed into
 * the handlers, and the ignore list is shared by reference.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Game/Behaviors/Instances/ApplyAreaEffectsBehavior")]
public class ApplyAreaEffectsBehavior : BehaviorInstance
{
	/// <summary>
	/// Cast from the base template in OnAddToWorld; it is null when the template is another type,
	/// and then no effects are created.
	/// </summary>
	protected ApplyAreaEffectsBehaviorTemplate m_template;

	protected float m_startTime;

	protected GameObject m_ownerOverride;

	/// <summary>
	/// Keyed by the AreaEffects definition, so one definition has at most one live handler at a
	/// time.
	/// </summary>
	protected Dictionary<AreaEffects, AreaEffectsHandler> m_effectHandlers = new Dictionary<AreaEffects, AreaEffectsHandler>();

	/// <summary>
	/// Ids of expiry timers from CreateAreaEffect; OnTimerExpire drops its own id and
	/// OnRemoveFromWorld kills whatever remains.
	/// </summary>
	protected List<int> m_timerIdList = new List<int>();

	/// <summary>
	/// Handed to every handler by reference, so AddObjectToIgnore and RemoveObjectToIgnore also
	/// affect handlers that already exist.
	/// </summary>
	protected List<GameObject> m_objectsToIgnore = new List<GameObject>();

	public GameObject OwnerOverride
	{
		get
		{
			return m_ownerOverride;
		}
		set
		{
			// Setting the override reassigns it on every existing handler whose effect does not
			// set m_bIgnoreOwnerOverride.
			m_ownerOverride = value;
			UpdateEffectOwners();
		}
	}

	protected Transform MyTransform
	{
		get;
		set;
	}

	public override void OnAddToWorld()
	{
		base.OnAddToWorld();
		m_startTime = Time.timeSinceLevelLoad;
		m_template = (base.m_pTemplate as ApplyAreaEffectsBehaviorTemplate);
		if (m_template == null)
		{
			return;
		}
		// Cached once; every effect object is parented to this transform at local origin.
		if (MyTransform == null)
		{
			MyTransform = base.gameObject.transform;
		}
		using (List<AreaEffects>.Enumerator enumerator = this.m_template.m_areaEffects.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				AreaEffects current = enumerator.Current;
				if (current == null)
				{
					continue;
				}
				CreateAreaEffect(current);
			}
		}
	}

	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();
		if (TimerWheel.sm_Instance != null)
		{
			using (List<int>.Enumerator enumerator = this.m_timerIdList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int current = enumerator.Current;
					TimerWheel.sm_Instance.KillTimer(current);
				}
			}
		}
		// Keys are copied first because DestroyAreaEffect removes entries, and the dictionary
		// cannot change while it is being enumerated.
		List<AreaEffects> list = new List<AreaEffects>();
		using (Dictionary<AreaEffects, AreaEffectsHandler>.Enumerator enumerator2 = this.m_effectHandlers.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				KeyValuePair<AreaEffects, AreaEffectsHandler> current2 = enumerator2.Current;
				current2.Value.ClearInRange();
				list.Add(current2.Key);
			}
		}
		using (List<AreaEffects>.Enumerator enumerator3 = list.GetEnumerator())
		{
			while (enumerator3.MoveNext())
			{
				AreaEffects current3 = enumerator3.Current;
				DestroyAreaEffect(current3);
			}
		}
		list.Clear();
		this.m_effectHandlers.Clear();
		// Goes through the property, but the dictionary is already empty, so only the stored
		// override is reset.
		OwnerOverride = null;
	}

	public void OnEnable()
	{
		if (base.m_pTemplate != null)
		{
			OnAddToWorld();
		}
	}

	public void OnDisable()
	{
		OnRemoveFromWorld();
	}

	/// <summary>
	/// Returns false only for a definition that fails ValidateAreaEffect, and true if a handler
	/// already exists or one is built. The sphere starts at m_radius, and the handler may grow it
	/// to m_maxRadius.
	/// </summary>
	public bool CreateAreaEffect(AreaEffects a_effect, float a_fEffectTime = 0f, AbilityInstance a_OriginatingAbility = null, GameObject a_OwnerOverride = null)
	{
		if (!ValidateAreaEffect(a_effect))
		{
			return false;
		}
		if (m_effectHandlers.ContainsKey(a_effect))
		{
			return true;
		}
		GameObject gameObject = new GameObject();
		if (a_effect.m_overrideCollisionLayer)
		{
			gameObject.layer = a_effect.m_overridingLayer;
		}
		AreaEffectsHandler areaEffectsHandler = gameObject.AddComponent<AreaEffectsHandler>();
		SphereCollider sphereCollider = gameObject.AddComponent<SphereCollider>();
		// A kinematic, gravity-free rigidbody lets the trigger report contacts without the object
		// being moved by physics.
		if (a_effect.m_bAddRigidBody)
		{
			Rigidbody rigidbody = gameObject.AddComponent<Rigidbody>();
			rigidbody.useGravity = false;
			rigidbody.isKinematic = true;
		}
		sphereCollider.radius = a_effect.m_radius;
		sphereCollider.isTrigger = true;
		areaEffectsHandler.Effects = a_effect;
		areaEffectsHandler.RemoveEffectsOnExitAOE = a_effect.m_bRemoveEffectOnExitAOE;
		areaEffectsHandler.OriginatingAbility = a_OriginatingAbility;
		areaEffectsHandler.SphereCollider = sphereCollider;
		areaEffectsHandler.ParentBehavior = this;
		areaEffectsHandler.HandlerEnabled = true;
		areaEffectsHandler.StartTime = Time.timeSinceLevelLoad;
		areaEffectsHandler.MinRadius = a_effect.m_radius;
		areaEffectsHandler.MaxRadius = a_effect.m_maxRadius;
		areaEffectsHandler.GrowthTime = a_effect.m_radiusGrowthTime;
		areaEffectsHandler.CycleRadius = a_effect.m_bCycleRadius;
		areaEffectsHandler.CyclePauseTime = a_effect.m_fCyclePauseTime;
		Transform transform = gameObject.transform;
		transform.parent = MyTransform;
		transform.localPosition = Vector3.zero;
		gameObject.name = "AreaEffectObject";
		// The argument takes precedence over this behavior's OwnerOverride; the effect's
		// m_bIgnoreOwnerOverride flag blocks both.
		if (a_OwnerOverride != null && !a_effect.m_bIgnoreOwnerOverride)
		{
			areaEffectsHandler.OwnerOverride = a_OwnerOverride;
		}
		else if (OwnerOverride && !a_effect.m_bIgnoreOwnerOverride)
		{
			areaEffectsHandler.OwnerOverride = OwnerOverride;
		}
		areaEffectsHandler.ObjectsToIgnore = this.m_objectsToIgnore;
		m_effectHandlers[a_effect] = areaEffectsHandler;
		// Initialize reads the radius, growth and Effects values assigned above, so it must come
		// after them.
		areaEffectsHandler.Initialize();
		// A time of 0 or less keeps the effect until removal; a positive time schedules a timer
		// carrying the definition, whose expiry destroys it.
		if (a_fEffectTime > 0f && TimerWheel.sm_Instance != null)
		{
			m_timerIdList.Add(TimerWheel.sm_Instance.AddTimer(a_fEffectTime, false, false, OnTimerExpire, a_effect));
		}
		return true;
	}

	protected void OnTimerExpire(TimerWheel.Timer a_timer)
	{
		m_timerIdList.Remove(a_timer.m_nTimerID);
		AreaEffects areaEffects = (AreaEffects)a_timer.m_dataObject;
		if (areaEffects != null)
		{
			DestroyAreaEffect(areaEffects);
		}
	}

	/// <summary>
	/// Returns false for an unknown definition. Destroying the object runs the handler's OnDestroy,
	/// which strips effects from its targets when RemoveEffectsOnExitAOE is set.
	/// </summary>
	public bool DestroyAreaEffect(AreaEffects a_effect)
	{
		AreaEffectsHandler value = null;
		if (m_effectHandlers.TryGetValue(a_effect, out value))
		{
			GameObject gameObject = value.gameObject;
			m_effectHandlers.Remove(a_effect);
			Object.Destroy(gameObject);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only updates existing handlers; later ones take the ability passed to CreateAreaEffect.
	/// </summary>
	public void SetOriginatingAbility(AbilityInstance a_instance)
	{
		using (Dictionary<AreaEffects, AreaEffectsHandler>.Enumerator enumerator = m_effectHandlers.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<AreaEffects, AreaEffectsHandler> current = enumerator.Current;
				current.Value.OriginatingAbility = a_instance;
			}
		}
	}

	protected void UpdateEffectOwners()
	{
		using (Dictionary<AreaEffects, AreaEffectsHandler>.Enumerator enumerator = m_effectHandlers.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<AreaEffects, AreaEffectsHandler> current = enumerator.Current;
				if (current.Value != null && current.Key != null && !current.Key.m_bIgnoreOwnerOverride)
				{
					current.Value.OwnerOverride = m_ownerOverride;
				}
			}
		}
	}

	/// <summary>
	/// A definition needs a positive radius and at least one apply effect; for example, radius 0 is
	/// rejected. The active-effects list is not checked.
	/// </summary>
	protected bool ValidateAreaEffect(AreaEffects a_effect)
	{
		if (a_effect == null)
		{
			return false;
		}
		if (a_effect.m_radius <= 0f)
		{
			return false;
		}
		if (a_effect.m_applyEffects == null || a_effect.m_applyEffects.Count == 0)
		{
			return false;
		}
		return true;
	}

	public void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		using (Dictionary<AreaEffects, AreaEffectsHandler>.Enumerator enumerator = m_effectHandlers.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<AreaEffects, AreaEffectsHandler> current = enumerator.Current;
				current.Value.DrawSphere();
			}
		}
	}

	/// <summary>
	/// Keeps the list free of duplicates; Remove on a missing object does nothing.
	/// </summary>
	public void AddObjectToIgnore(GameObject a_object)
	{
		if (!m_objectsToIgnore.Contains(a_object))
		{
			m_objectsToIgnore.Add(a_object);
		}
	}

	public void RemoveObjectToIgnore(GameObject a_object)
	{
		m_objectsToIgnore.Remove(a_object);
	}
}
