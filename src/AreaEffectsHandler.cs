/*
 * Runs one trigger sphere that applies cloned MonsterEffects to actors inside it and removes them
 * when they leave, die or are swapped out. ApplyAreaEffectsBehavior assigns the properties and
 * calls Initialize. Unity then calls Start to register swap and owner-death events, Update to grow
 * the radius, and the trigger callbacks. m_inRange maps each target to the clones applied for it.
 * m_activeEffects holds clones from the definition's active list, applied when the area goes from
 * empty to occupied and removed when it empties. A pooled visual prefab is requested for the first
 * target, or at Initialize when always applied, and returned when the area empties unless always
 * applied.
 */
using Platform.Logging;
using System.Collections.Generic;
using UnityEngine;

public class AreaEffectsHandler : MonoBehaviour
{
	/// <summary>
	/// The pooled visual instance, or null when none is shown.
	/// </summary>
	protected GameObject m_effectObject;

	/// <summary>
	/// Also marks targets as already counted, because IsValidTarget rejects keys that are present.
	/// </summary>
	protected Dictionary<GameObject, List<MonsterEffect>> m_inRange = new Dictionary<GameObject, List<MonsterEffect>>();

	protected List<MonsterEffect> m_activeEffects = new List<MonsterEffect>();

	private static readonly string SUBSYSTEM = "AreaEffectsHandler";

	public AreaEffects Effects
	{
		get;
		set;
	}

	/// <summary>
	/// Defaults to true. When false, RemoveEffects returns at once, so effects stay on targets
	/// after they leave.
	/// </summary>
	public bool RemoveEffectsOnExitAOE
	{
		get;
		set;
	}

	public AbilityInstance OriginatingAbility
	{
		get;
		set;
	}

	public SphereCollider SphereCollider
	{
		get;
		set;
	}

	public GameObject OwnerOverride
	{
		get;
		set;
	}

	public bool HandlerEnabled
	{
		get;
		set;
	}

	protected Transform MyTransform
	{
		get;
		set;
	}

	public List<GameObject> ObjectsToIgnore
	{
		get;
		set;
	}

	public ApplyAreaEffectsBehavior ParentBehavior
	{
		get;
		set;
	}

	public float StartTime
	{
		get;
		set;
	}

	public float MinRadius
	{
		get;
		set;
	}

	public float MaxRadius
	{
		get;
		set;
	}

	public float GrowthTime
	{
		get;
		set;
	}

	public float CyclePauseTime
	{
		get;
		set;
	}

	public bool CycleRadius
	{
		get;
		set;
	}

	/// <summary>
	/// Set by Initialize only when MinRadius &lt; MaxRadius and GrowthTime &gt; 0; Update does
	/// nothing while it is false.
	/// </summary>
	protected bool Expanding
	{
		get;
		set;
	}

	public AreaEffectsHandler()
	{
		this.RemoveEffectsOnExitAOE = true;
		this.OriginatingAbility = null;
		this.OwnerOverride = null;
	}

	/// <summary>
	/// Undoes Initialize's stun registrations and returns the visual to the pool; this runs when
	/// the parent destroys the object.
	/// </summary>
	private void OnDestroy()
	{
		if (this.RemoveEffectsOnExitAOE)
		{
			this.ClearInRange();
		}
		if (this.Effects.m_bDisableOnStun && ParentBehavior)
		{
			EventManager component = ParentBehavior.gameObject.GetComponent<EventManager>();
			if (component)
			{
				component.UnregisterEvent(Events.EVENT_ON_STUN, OnOwnerStun);
				component.UnregisterEvent(Events.EVENT_ON_STUN_CLEAR, OnOwnerStunClear);
			}
		}
		if (BaseClient.HasInstance && BaseClient.Instance.PoolManager != null)
		{
			BaseClient.Instance.PoolManager.ReturnObject(this.m_effectObject);
		}
		this.m_effectObject = null;
		this.ParentBehavior = null;
	}

	/// <summary>
	/// RegisterEvents reads transform.parent, so it waits until Start, after the parent behavior
	/// has attached this object.
	/// </summary>
	private void Start()
	{
		RegisterEvents();
	}

	private void Update()
	{
		if (!this.Expanding || !this.HandlerEnabled)
		{
			return;
		}
		// Fraction of the growth period elapsed. With MinRadius 1, MaxRadius 5 and GrowthTime 2,
		// one second gives 0.5 and a radius of 3. Once past 1, the radius either restarts through
		// ResetAOE or stays at the last value set.
		float num = (Time.timeSinceLevelLoad - this.StartTime) / this.GrowthTime;
		if (num <= 1f)
		{
			this.SphereCollider.radius = Mathf.Lerp(this.MinRadius, this.MaxRadius, num);
			SphereCollider.transform.position += Vector3.zero;
		}
		else if (this.CycleRadius)
		{
			ResetAOE();
		}
		else
		{
			this.Expanding = false;
		}
	}

	/// <summary>
	/// Trigger enter does not fire again for colliders that were already overlapping, and m_inRange
	/// was emptied while stunned. Every overlapping collider is therefore sent through
	/// OnTriggerEnter, and IsValidTarget filters it.
	/// </summary>
	protected void CheckInRange()
	{
		Collider[] array = Physics.OverlapSphere(SphereCollider.transform.position, SphereCollider.radius);
		if (array != null && array.Length > 0)
		{
			foreach (Collider other in array)
			{
				OnTriggerEnter(other);
			}
		}
	}

	/// <summary>
	/// Used on owner stun. It strips all effects, stops growth and applying, and hides the visual
	/// instead of returning it to the pool.
	/// </summary>
	protected void DisableAOE()
	{
		SphereCollider.radius = MinRadius;
		RemoveActiveEffects();
		ClearInRange();
		this.Expanding = false;
		this.HandlerEnabled = false;
		if (this.m_effectObject)
		{
			this.m_effectObject.SetActive(false);
		}
	}

	/// <summary>
	/// Ends one growth cycle. A pause of 0 or less restarts at once; otherwise the handler stays
	/// idle until a CyclePauseTime timer calls StartAOE.
	/// </summary>
	protected void ResetAOE()
	{
		SphereCollider.radius = MinRadius;
		RemoveActiveEffects();
		ClearInRange();
		if (this.CyclePauseTime <= 0f)
		{
			StartAOE();
			return;
		}
		this.Expanding = false;
		this.HandlerEnabled = false;
		TimerWheel.sm_Instance.AddTimer(this.CyclePauseTime, false, false, OnCyclePauseEnd);
	}

	protected void StartAOE()
	{
		// Resetting the start time makes Update's growth fraction begin again at 0.
		this.StartTime = Time.timeSinceLevelLoad;
		this.Expanding = true;
		this.HandlerEnabled = true;
		if (this.Effects.m_bResetEffectPrefabOnPulse)
		{
			ResetVisualEffect();
		}
	}

	protected void OnCyclePauseEnd(TimerWheel.Timer a_timer)
	{
		StartAOE();
	}

	/// <summary>
	/// Must run after the properties are set; CreateAreaEffect calls it last.
	/// </summary>
	public void Initialize()
	{
		if (this.MinRadius < this.MaxRadius && this.GrowthTime > 0f)
		{
			this.Expanding = true;
		}
		if (this.Effects.m_bAlwaysApplyEffectPrefab)
		{
			ApplyVisualEffect();
		}
		if (this.Effects.m_bDisableOnStun && ParentBehavior)
		{
			EventManager component = ParentBehavior.gameObject.GetComponent<EventManager>();
			if (component)
			{
				component.RegisterForEvent(Events.EVENT_ON_STUN, OnOwnerStun);
				component.RegisterForEvent(Events.EVENT_ON_STUN_CLEAR, OnOwnerStunClear);
			}
		}
	}

	protected void OnOwnerStun(EventParticipant a_participant, Events a_event)
	{
		DisableAOE();
	}

	protected void OnOwnerStunClear(EventParticipant a_participant, Events a_event)
	{
		StartAOE();
		CheckInRange();
	}

	public void OnTriggerEnter(Collider a_other)
	{
		GameObject gameObject = a_other.gameObject;
		if (IsValidTarget(gameObject))
		{
			// The first target into an empty area also triggers the active list, before its own
			// entry is made.
			if (this.m_inRange.Count == 0)
			{
				ApplyEffects(gameObject, a_other, true);
			}
			this.m_inRange[gameObject] = new List<MonsterEffect>();
			ApplyEffects(gameObject, a_other);
			// The visual appears only for the first target, unless it already exists.
			if (!this.m_effectObject && this.m_inRange.Count == 1 && this.Effects.m_effectPrefab != null)
			{
				ApplyVisualEffect();
			}
		}
	}

	private void OnTriggerExit(Collider a_other)
	{
		GameObject gameObject = a_other.gameObject;
		// Only targets that were accepted on entry are handled. The last one out also removes
		// active effects and returns a visual that is not always applied.
		if (gameObject != null && this.m_inRange.ContainsKey(gameObject))
		{
			RemoveEffects(gameObject);
			this.m_inRange.Remove(gameObject);
			if (this.m_inRange.Count == 0)
			{
				RemoveActiveEffects();
			}
			if (this.m_effectObject && !this.Effects.m_bAlwaysApplyEffectPrefab && this.m_inRange.Count == 0)
			{
				BaseClient.Instance.PoolManager.ReturnObject(this.m_effectObject);
				this.m_effectObject = null;
			}
		}
	}

	/// <summary>
	/// Does nothing while the handler is disabled. When a_activeEffects is true it uses the active
	/// list; otherwise it uses the apply list.
	/// </summary>
	public void ApplyEffects(GameObject a_object, Collider a_collider, bool a_activeEffects = false)
	{
		if (!HandlerEnabled)
		{
			return;
		}
		if (MyTransform == null)
		{
			MyTransform = base.gameObject.transform;
		}
		List<MonsterEffect> list;
		if (a_activeEffects)
		{
			list = Effects.m_activeEffects;
		}
		else
		{
			list = Effects.m_applyEffects;
		}
		using (List<MonsterEffect>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				MonsterEffect current = enumerator.Current;
				if (current == null)
				{
					continue;
				}
				GameObject gameObject = null;
				// The override owns only apply effects; active effects are always owned by this
				// object's parent, the behavior's object.
				if (this.OwnerOverride && !a_activeEffects)
				{
					gameObject = this.OwnerOverride;
				}
				else
				{
					gameObject = MyTransform.parent.gameObject;
				}
				EffectBehavior effectBehavior = null;
				GameObject gameObject2;
				// VT_CASTER effects land on the owner, and every other effect lands on a_object. A
				// recipient without an EffectBehavior in its children is skipped.
				if (current.ValidTargetType == MonsterEffect.ValidTarget.VT_CASTER)
				{
					gameObject2 = gameObject;
				}
				else
				{
					gameObject2 = a_object;
				}
				effectBehavior = gameObject2.GetComponentInChildren<EffectBehavior>();
				if (effectBehavior == null)
				{
					continue;
				}
				// Each recipient gets its own initialized clone, so that exact instance can be
				// removed later.
				MonsterEffect monsterEffect = current.Clone();
				monsterEffect.Initialize();
				EventParticipant eventParticipant = new EventParticipant();
				EffectEventData effectData = new EffectEventData();
				effectData.SetOwner(gameObject);
				effectData.SetTarget(a_object);
				effectData.SetEffect(monsterEffect);
				effectData.SetTargetPosition(base.gameObject.transform.position);
				eventParticipant.AddData(effectData);
				if (a_collider)
				{
					CollisionEventData cd = new CollisionEventData();
					cd.Collider = a_collider;
					// Collision point is the closest point on the target's bounds to the area
					// centre.
					Vector3 value = a_collider.ClosestPointOnBounds(MyTransform.position);
					cd.CollisionPoint = value;
					eventParticipant.AddData(cd);
				}
				if (this.OriginatingAbility != null)
				{
					AbilityData abilityData = new AbilityData();
					abilityData.Instance = this.OriginatingAbility;
					abilityData.SetAbilityId(this.OriginatingAbility.Template.AbilityId);
					eventParticipant.AddData(abilityData);
				}
				EventManager component = gameObject2.GetComponent<EventManager>();
				if (component != null)
				{
					component.RegisterForEvent(Events.EVENT_DEATH, OnTargetDeath);
				}
				// Clones aimed at the caster are filed under the owner's key, which is added to
				// m_inRange if absent.
				if (a_activeEffects)
				{
					this.m_activeEffects.Add(monsterEffect);
				}
				else if (!this.m_inRange.ContainsKey(gameObject2))
				{
					List<MonsterEffect> list2 = new List<MonsterEffect>();
					list2.Add(monsterEffect);
					this.m_inRange.Add(gameObject2, list2);
				}
				else
				{
					this.m_inRange[gameObject2].Add(monsterEffect);
				}
				effectBehavior.ApplyEffect(eventParticipant, monsterEffect, true);
			}
		}
	}

	/// <summary>
	/// Requests a pooled copy only when none exists, then places and parents it here so it follows
	/// the area.
	/// </summary>
	protected void ApplyVisualEffect()
	{
		if (!this.m_effectObject && this.Effects.m_effectPrefab)
		{
			m_effectObject = BaseClient.Instance.PoolManager.RequestObject(this.Effects.m_effectPrefab);
			if (m_effectObject != null)
			{
				m_effectObject.transform.position = base.gameObject.transform.position;
				PoolManager.SetObjectParent(m_effectObject.transform, base.gameObject.transform);
				ResetVisualEffect();
			}
		}
	}

	/// <summary>
	/// Restarts the particle systems and replays every current clip on layer 0 from time 0.
	/// </summary>
	protected void ResetVisualEffect()
	{
		if (this.m_effectObject)
		{
			PoolManager.RestartParticleSystems(m_effectObject);
			Animator component = m_effectObject.GetComponent<Animator>();
			if (component)
			{
				component.enabled = true;
				AnimationInfo[] currentAnimationClipState = component.GetCurrentAnimationClipState(0);
				if (currentAnimationClipState != null && currentAnimationClipState.Length > 0)
				{
					for (int i = 0; i < currentAnimationClipState.Length; i++)
					{
						component.Play(currentAnimationClipState[i].clip.name, -1, 0f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Active clones were applied to the parent, so they are removed from the parent's
	/// EffectBehavior. The list is cleared only when that component exists.
	/// </summary>
	public void RemoveActiveEffects()
	{
		if (MyTransform == null || MyTransform.parent == null)
		{
			return;
		}
		GameObject gameObject = MyTransform.parent.gameObject;
		if (!gameObject)
		{
			return;
		}
		EffectBehavior effectBehavior = null;
		effectBehavior = gameObject.GetComponent<EffectBehavior>();
		if (effectBehavior != null)
		{
			using (List<MonsterEffect>.Enumerator enumerator = this.m_activeEffects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MonsterEffect current = enumerator.Current;
					effectBehavior.RemoveEffect(current);
				}
			}
			this.m_activeEffects.Clear();
		}
	}

	/// <summary>
	/// Empties the target's list but leaves its key; callers remove the key themselves.
	/// </summary>
	public void RemoveEffects(GameObject a_object)
	{
		if (a_object == null || !this.RemoveEffectsOnExitAOE)
		{
			return;
		}
		if (!this.m_inRange.ContainsKey(a_object))
		{
			return;
		}
		EffectBehavior effectBehavior = a_object.GetComponent<EffectBehavior>();
		if (effectBehavior == null)
		{
			return;
		}
		List<MonsterEffect> list = this.m_inRange[a_object];
		using (List<MonsterEffect>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				MonsterEffect current = enumerator.Current;
				effectBehavior.RemoveEffect(current);
			}
		}
		list.Clear();
	}

	public void ClearInRange()
	{
		using (Dictionary<GameObject, List<MonsterEffect>>.Enumerator enumerator = this.m_inRange.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<GameObject, List<MonsterEffect>> current = enumerator.Current;
				RemoveEffects(current.Key);
			}
		}
		this.m_inRange.Clear();
	}

	/// <summary>
	/// Rejects null, already-counted, ignored, non-actor and dead objects. With no actor types and
	/// no requirements, any remaining actor passes. Otherwise a listed type must match, then the
	/// requirement is tested with the parent behavior as owner; with an empty type list, only the
	/// requirement decides.
	/// </summary>
	protected bool IsValidTarget(GameObject a_object)
	{
		bool flag = true;
		bool flag2 = true;
		if (this.Effects != null && a_object != null && !this.m_inRange.ContainsKey(a_object))
		{
			if (ObjectsToIgnore != null && ObjectsToIgnore.Contains(a_object))
			{
				return false;
			}
			ActorData component = a_object.GetComponent<ActorData>();
			if (!component || component.IsDead)
			{
				return false;
			}
			if (this.Effects.m_targetActors.Count <= 0 && this.Effects.m_targetActorRequirement.GetRequirements().Count <= 0)
			{
				return true;
			}
			if (this.Effects.m_targetActors.Count > 0)
			{
				flag = this.Effects.m_targetActors.Contains(component.m_ActorType);
			}
			if (flag)
			{
				EventParticipant eventParticipant = new EventParticipant();
				EffectEventData data = new EffectEventData();
				data.SetOwner(ParentBehavior.gameObject);
				data.SetTarget(a_object);
				eventParticipant.AddData(data);
				flag2 = this.Effects.m_targetActorRequirement.TestRequirement(eventParticipant);
			}
		}
		else
		{
			return false;
		}
		return flag && flag2;
	}

	/// <summary>
	/// Registers only when a MonsterClient with a teleporter exists; owner death is then read from
	/// the parent's EventManager.
	/// </summary>
	protected void RegisterEvents()
	{
		if (MonsterClient.Instance && MonsterClient.Instance.MonsterTeleporter)
		{
			MonsterClient.Instance.MonsterTeleporter.GetComponentInChildren<EventManager>().RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, OnMonsterSwap);
			EventManager componentInChildren = base.gameObject.transform.parent.gameObject.GetComponentInChildren<EventManager>();
			if (componentInChildren == null)
			{
				Logger.LogError(SUBSYSTEM, "ApplyAreaEffect can not find an EventManager on its parent gameobject.");
			}
			else
			{
				componentInChildren.RegisterForEvent(Events.EVENT_DEATH, OnDeath);
			}
		}
	}

	/// <summary>
	/// Owner death: strips and forgets all targets, returns the visual, and asks the parent to
	/// destroy this handler's object.
	/// </summary>
	protected void OnDeath(EventParticipant a_participant, Events a_event)
	{
		using (Dictionary<GameObject, List<MonsterEffect>>.KeyCollection.Enumerator enumerator = this.m_inRange.Keys.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GameObject current = enumerator.Current;
				RemoveEffects(current);
			}
		}
		this.OriginatingAbility = null;
		this.OwnerOverride = null;
		this.m_inRange.Clear();
		BaseClient.Instance.PoolManager.ReturnObject(this.m_effectObject);
		this.m_effectObject = null;
		if (ParentBehavior)
		{
			ParentBehavior.DestroyAreaEffect(Effects);
		}
	}

	protected void OnTargetDeath(EventParticipant a_participant, Events a_event)
	{
		if (a_participant == null)
		{
			Logger.LogError(SUBSYSTEM, "OnTargetDeath called with invalid parameters");
			return;
		}
		// The dead object is taken from DeathData's source, and nothing happens unless it is a
		// counted target.
		DeathData dataByType = a_participant.GetDataByType<DeathData>();
		if (dataByType == null)
		{
			Logger.LogError(SUBSYSTEM, "DeathData is invalid");
			return;
		}
		GameObject source = dataByType.GetSource();
		if (source != null && this.m_inRange.ContainsKey(source))
		{
			RemoveEffects(source);
			this.m_inRange.Remove(source);
			if (this.m_inRange.Count == 0)
			{
				RemoveActiveEffects();
			}
			if (!this.Effects.m_bAlwaysApplyEffectPrefab && this.m_inRange.Count == 0 && this.m_effectObject != null)
			{
				BaseClient.Instance.PoolManager.ReturnObject(this.m_effectObject);
				this.m_effectObject = null;
			}
		}
	}

	protected void OnMonsterSwap(EventParticipant a_participant, Events a_event)
	{
		if (a_participant == null)
		{
			Logger.LogError(SUBSYSTEM, "OnMonsterSwap called with invalid parameters");
			return;
		}
		MonsterSwapData dataByType = a_participant.GetDataByType<MonsterSwapData>();
		if (dataByType == null)
		{
			Logger.LogError(SUBSYSTEM, "MonsterSwapData is invalid");
			return;
		}
		// The swapped-out monster is dropped the same way as a target that exits.
		if (this.m_inRange.ContainsKey(dataByType.PreviousMonster))
		{
			RemoveEffects(dataByType.PreviousMonster);
			this.m_inRange.Remove(dataByType.PreviousMonster);
			if (this.m_inRange.Count == 0)
			{
				RemoveActiveEffects();
			}
			if (this.m_inRange.Count == 0 && this.m_effectObject != null && !this.Effects.m_bAlwaysApplyEffectPrefab)
			{
				BaseClient.Instance.PoolManager.ReturnObject(this.m_effectObject);
				this.m_effectObject = null;
			}
		}
	}

	public void DrawSphere()
	{
		// Drawn at the parent's position with the current, possibly grown, radius.
		if (ParentBehavior && SphereCollider)
		{
			Gizmos.DrawWireSphere(ParentBehavior.gameObject.transform.position, SphereCollider.radius);
		}
	}
}
