/*
 * Holds one unit's current target and the checks built on it: whether the target is in range, is
 * an enemy, can be attacked or is dead, plus shader highlighting of what is targeted. OnAddToWorld
 * caches components and this unit's radius, builds a pluggable logic object from the template's
 * logic type through SetAcquireTargetLogic, and registers damage, death, AOI and teleporter
 * handlers that forward to that logic. The logic decides what to target and calls back into
 * SetTargetObject. SetTargetObject swaps the highlight, keeps each target's list of who targets it
 * in step, caches the target radius and raises EVENT_ON_TARGET_SET. The range and radius helpers
 * then read the target, location, direction and radius fields this stores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Game/Behaviors/Instances/AcquireTargetBehavior")]
public class AcquireTargetBehavior : BehaviorInstance
{
	/// <summary>
	/// Recorded by SetAcquireTargetLogic. The switch there has no case for NO_LOGIC, so that value
	/// leaves m_pAcquireLogic as it was.
	/// </summary>
	public AcquireTargetBehaviorTemplate.AcquireTargetLogicType m_LogicType = AcquireTargetBehaviorTemplate.AcquireTargetLogicType.NO_LOGIC;
	public bool m_bMonitorProximityOnly = false;
	public GameObject m_pCurrentTarget;
	/// <summary>
	/// Optional point override for the target. When null, the range checks use the target
	/// transform's position instead.
	/// </summary>
	private Vector3? m_pCurrentTargetLocation = null;
	public DataCacheBehavior m_myDataCacheBehavior;
	/// <summary>
	/// DataCacheBehavior of the current target, set alongside it in SetTargetObject and cleared in
	/// Reset; TargetIsDead prefers its ActorData.
	/// </summary>
	private DataCacheBehavior m_targetCacheBehavior;
	/// <summary>
	/// Radius of the current target, recomputed only when SetTargetObject picks a non-null target.
	/// TargetRadius(obj) returns this cached value for the current target instead of recalculating.
	/// </summary>
	public float m_fTargetRadius;
	/// <summary>
	/// This unit's own radius, set once in OnAddToWorld and added to the target's radius in every
	/// edge-to-edge range check.
	/// </summary>
	public float m_fMyRadius;
	public int m_acquireDelay;
	protected MoveToBehavior.MoveDoneDelegate m_AggroMoveDoneDelegate;
	/// <summary>
	/// Position source for all range and distance checks, assigned in OnAddToWorld, so those checks
	/// need OnAddToWorld to have run.
	/// </summary>
	private Transform m_pMyTransform;
	public AcquireTargetBehavior.AcquireTargetLogic m_pAcquireLogic;
	
	/// <summary>
	/// Direction.Invalid means "no facing constraint" to the direction-aware TargetInRange.
	/// </summary>
	private Direction m_currentTargetDirection = Direction.Invalid;

	/// <summary>
	/// For each highlighted object, the original shader of each renderer that HighlightTarget
	/// swapped out, so UnHighlightTarget can put it back.
	/// </summary>
	private Dictionary<GameObject, Dictionary<Renderer, Shader>> m_previousTargetShaders = new Dictionary<GameObject, Dictionary<Renderer, Shader>>();
	private Shader m_selectedShader;
	private Shader m_chainShader;

	[PropertyFlagsAttribute((PropertyFlags)9)]
	private HashSet<GameObject> m_TargetingList = new HashSet<GameObject>();
	
	public  GameObject TargetObject
	{ 
		get { return m_pCurrentTarget;}
	}
	
	public  DataCacheBehavior TargetCache
	{ 
		get { return m_targetCacheBehavior;}
	}
	
	public  Vector3? TargetLocation
	{ 
		get { return m_pCurrentTargetLocation;}
	}
	
	public  Direction TargetDirection
	{
		get { return m_currentTargetDirection;}
	}
		
	public Transform TargetTransform
	{
		// Prefers the transform of the target's CharacterController and falls back to the target's
		// own transform; returns null with no target.
		get
		{
			if (m_pCurrentTarget == null)
			{
				return null;
			}
			CharacterController motor = m_pCurrentTarget.GetComponent<CharacterController>();
			Transform targetTransform = (motor != null) ? motor.transform : m_pCurrentTarget.transform;
			return targetTransform;
		}
	}

	/// <summary>
	/// Returns the live set rather than a copy, so callers that modify it change this component's
	/// state.
	/// </summary>
	public HashSet<GameObject> GetTargetingList()
	{
		return m_TargetingList;
	}
	
	/// <summary>
	/// Being a HashSet, adding an object that is already present is a no-op, so repeated targeting
	/// by the same object is stored once.
	/// </summary>
	public void AddTargetingObject( GameObject a_object )
	{
		if (a_object == null)
		{
			return;
		}
		m_TargetingList.Add(a_object);
	}

	/// <summary>
	/// Fallback order: the cached CharacterController radius, then a direct CharacterController
	/// lookup only while the cache is not yet initialized, then half the tile size. Example: tile
	/// size 10 gives 5. With no client or tile map template the result is a fixed 5. An initialized
	/// cache without a controller skips straight to the tile-based value.
	/// </summary>
	public static float CalculateRadius(GameObject a_pObject)
	{
		DataCacheBehavior dcb = a_pObject != null ? a_pObject.GetComponent<DataCacheBehavior>() : null;
		if (dcb && dcb.CharacterController)
		{
			return dcb.CharacterController.radius;
		}
		if (dcb && dcb.Initialized == false)
		{
			CharacterController motor = a_pObject.GetComponent<CharacterController>();
			if (motor != null)
			{
				return motor.radius;
			}
		}
		
		return (BaseClient.HasInstance && MonsterClient.Instance.TileMap && MonsterClient.Instance.TileMap.Template) ? MonsterClient.Instance.TileMap.Template.m_tileSize / 2f : 5f;
	}

	/// <summary>
	/// Adds this object to the target's targeting list; objects without an AcquireTargetBehavior
	/// are skipped silently.
	/// </summary>
	public void NotifyAddTargetingObject( GameObject a_object )
	{
		if (a_object == null)
		{
			return;
		}
		
		AcquireTargetBehavior targetAcquisition = a_object.GetComponent<AcquireTargetBehavior>();
		if (!targetAcquisition)
		{
			return;
		}

		targetAcquisition.AddTargetingObject(this.gameObject);
	}
	
	/// <summary>
	/// Unhighlights first, then removes this object from the target's targeting list; the
	/// unhighlight happens even when the target has no AcquireTargetBehavior.
	/// </summary>
	public void NotifyRemoveTargetingObject( GameObject a_object )
	{
		if (a_object == null)
		{
			return;
		}

		UnHighlightTarget(a_object);

		AcquireTargetBehavior targetAcquisition = a_object.GetComponent<AcquireTargetBehavior>();
		if (!targetAcquisition)
		{
			return;
		}

		targetAcquisition.RemoveTargetingObject(this.gameObject);
	}

	public void HighlightTarget(GameObject a_gameObject, bool a_isChainMarker)
	{
		// The permission check is made for the owner (gameObject), not for the object being
		// highlighted.
		if (TargetMarker.CanPlaceTargetMarker(gameObject))
		{
			Renderer[] renderers = GetRenderers(a_gameObject);
			if ( renderers == null || renderers.Length == 0)
			{
				return;
			}
			
			Shader selectedShader = m_selectedShader;
			if (a_isChainMarker)
			{
				selectedShader = m_chainShader;
			}
			
			Dictionary<Renderer, Shader> renderShader = new Dictionary<Renderer, Shader>();

			bool canSetPreviousShader = true;

			foreach (Renderer r in renderers)
			{
				if (TargetMarker.IsTargetMarker(r.gameObject))
				{
					continue;
				}

				// Reading Renderer.material gives this renderer its own material instance, so the
				// shader change applies to this object only.
				Material mat = r.material;
				
				// Only the two opaque shaders are swapped and remembered. A renderer already on a
				// silhouette shader is just switched between the selected and chain variants.
				if ( mat.shader.name == "KI/Environment - Diffuse Opaque" || mat.shader.name == "KI/Character - Diffuse Opaque" )
				{
					renderShader[r] = mat.shader;
					mat.shader = selectedShader;
				}
				else if ( mat.shader.name == "Outline/DiffuseSilhouette" || mat.shader.name == "Outline/DiffuseSilhouette2" )
				{
					// A renderer already on a silhouette means the object was highlighted earlier.
					// The new map would then be incomplete, so the earlier record of originals is
					// kept instead of being overwritten.
					canSetPreviousShader = false;
					mat.shader = selectedShader;
				}
			}
			
			if (renderShader.Keys.Count > 0 )
			{
				if(canSetPreviousShader)
				{
					m_previousTargetShaders[a_gameObject] = renderShader;
				}
			}
		}
	}

	/// <summary>
	/// Restores only renderers currently on a silhouette shader that have a recorded original. The
	/// record is dropped only if at least one renderer was actually restored, otherwise it stays
	/// for a later call.
	/// </summary>
	public void UnHighlightTarget(GameObject a_gameObject)
	{
		if( a_gameObject != null && TargetMarker.CanPlaceTargetMarker(gameObject))
		{
			Renderer[] renderers = GetRenderers(a_gameObject);
			
			
			if ( m_previousTargetShaders.ContainsKey(a_gameObject) && renderers != null && renderers.Length > 0 )
			{
				bool canRemovePreviousShader = false;
				foreach (Renderer r in renderers)
				{
					if (TargetMarker.IsTargetMarker(r.gameObject))
					{
						continue;
					}
					
					if(r.material.shader.name == "Outline/DiffuseSilhouette" || r.material.shader.name == "Outline/DiffuseSilhouette2")
					{
						Shader oldShader;
						if(m_previousTargetShaders[a_gameObject].TryGetValue(r, out oldShader))
						{
							canRemovePreviousShader = true;
							r.material.shader = oldShader;
						}				
					}
				}
				
				if (canRemovePreviousShader)
				{
					m_previousTargetShaders.Remove(a_gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Existing chain markers are cleared before placing new ones. Placement needs a TileOccupant
	/// on the object because the marker pattern comes from its template.
	/// </summary>
	public void PlaceChainMarkers(GameObject a_gameObject, Vector3? a_location, Direction a_direction, Material a_material = null)
	{
		if (TargetMarker.CanPlaceTargetMarker(this.gameObject))
		{
			TileOccupant occupant = a_gameObject.GetComponent<TileOccupant>();
			TargetMarker.RemoveChainMarkers();
			
			if (occupant)
			{
				TargetMarker.PlaceChainMarkers(a_gameObject, a_location, a_direction, occupant.Template.m_indicatorPatternObject, 0, a_material);
			}
		}
	}
	
	/// <summary>
	/// Clears all chain markers through TargetMarker when the owner may place markers; the given
	/// object does not narrow what is removed.
	/// </summary>
	public void RemoveTargetMarker(GameObject a_gameObject)
	{
		if (TargetMarker.CanPlaceTargetMarker(this.gameObject))
		{
			TargetMarker.RemoveChainMarkers();
		}
	}
	
	public override void OnAddToWorld()
	{
		m_myDataCacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
		m_pMyTransform = gameObject.transform;
		// Computed through TargetRadius, which falls through to CalculateRadius here because this
		// object is not its own current target.
		m_fMyRadius = TargetRadius(gameObject);
		// Both outline shaders must be looked up before any HighlightTarget call, since
		// highlighting assigns them directly.
		m_selectedShader = Shader.Find("Outline/DiffuseSilhouette");
		m_chainShader = Shader.Find("Outline/DiffuseSilhouette2");

		CharacterController motor = gameObject.GetComponent<CharacterController>();
		if (motor != null)
		{
			m_pMyTransform = motor.transform;
		}

		AcquireTargetBehaviorTemplate acTemplate = (AcquireTargetBehaviorTemplate)m_pTemplate;
		if (acTemplate != null)
		{
			// For MONSTER_LOGIC the delay is also set inside SetAcquireTargetLogic; for every
			// other type this line is where the template delay is applied, after Initialize and
			// RegisterDelegates have already run.
			SetAcquireTargetLogic(acTemplate.GetLogicType());			
			if (m_pAcquireLogic != null)
			{	
				m_pAcquireLogic.AcquireDelay = acTemplate.GetAcquireDelay();
			}
		}

		// Registered after the logic object exists, so forwarded events reach it from the first
		// callback.
		RegisterEventHandlers();
	}

	/// <summary>
	/// Each call builds a fresh logic instance for the given type. The parent behavior and game
	/// object are then set before Initialize and RegisterDelegates, so both references are in place
	/// when those run.
	/// </summary>
	public void SetAcquireTargetLogic( AcquireTargetBehaviorTemplate.AcquireTargetLogicType a_logicType )
	{
		m_LogicType = a_logicType;
		switch (m_LogicType)
		{
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.MONSTER_LOGIC:
			{
				m_pAcquireLogic = new MonsterAcquireTargetLogic();
				AcquireTargetBehaviorTemplate acTemplate = (AcquireTargetBehaviorTemplate)m_pTemplate;
				if (acTemplate != null)
				{	
					m_pAcquireLogic.AcquireDelay = acTemplate.GetAcquireDelay();
				}
				break;			
			}
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.GOOP_TURRET_LOGIC:
				m_pAcquireLogic = new GoopTurretAcquireTargetLogic();
				break;			
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.HUMAN_LOGIC:
				m_pAcquireLogic = new HumanAcquireTargetLogic();
				break;			
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.MINION_LOGIC:
				m_pAcquireLogic = new MinionAcquireTargetLogic();
				break;			
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.DRILL_SERGEANT_LOGIC:
				m_pAcquireLogic = new DrillSergeantAcquireTargetLogic();
				break;			
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.TECHNICIAN_LOGIC:
				m_pAcquireLogic = new TechnicianAcquireTargetLogic();
				break;			
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.REPAIRMAN_LOGIC:
				m_pAcquireLogic = new RepairmanAcquireTargetLogic();
				break;
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.TRACKER_LOGIC:
				m_pAcquireLogic = new TrackerAcquireTargetLogic();
				break;			
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.ANIMAL_CONTROL_LOGIC:
				m_pAcquireLogic = new AnimalControlAcquireTargetLogic();
				break;
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.DEMOLISHER_LOGIC:
				m_pAcquireLogic = new AntiBuildingMinionAcquireTargetLogic();
				break;
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.TARGET_MONSTER_LOGIC:
				m_pAcquireLogic = new TargetMonsterAcquireTargetLogic();
				break;
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.HUMAN_MIND_CONTROL_LOGIC:
				m_pAcquireLogic = new HumanMindControlAcquireTargetLogic();
				break;
			case AcquireTargetBehaviorTemplate.AcquireTargetLogicType.PIRANHA_LOGIC:
				m_pAcquireLogic = new PiranhaAcquireTargetLogic();
				break;
		}

		if (m_pAcquireLogic != null)
		{
			m_pAcquireLogic.SetAcquireTargetBehavior(this);
			m_pAcquireLogic.SetGameObject(gameObject);
			m_pAcquireLogic.Initialize();
			m_pAcquireLogic.RegisterDelegates();
		}
	}
	
	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();

		UnregisterEventHandlers();
	}
	
	/// <summary>
	/// Damage and death come through the object's EventManager, and AOI enter/exit through its
	/// AgentBehavior; each is skipped when that component is missing.
	/// </summary>
	protected void RegisterEventHandlers()
	{
		AgentBehavior agent = gameObject.GetComponent<AgentBehavior>();

		EventManager eventManager = gameObject.GetComponent<EventManager>();

		//register for Move Done events.
		if (eventManager)
		{
			eventManager.RegisterForEvent(Events.EVENT_ON_DAMAGE, new EventManager.EventHandler(DamageEvent));
			eventManager.RegisterForEvent(Events.EVENT_DEATH, new EventManager.EventHandler(OnDeath));
		}

		if (agent)
		{
			//register for enter/exit AOI events
			agent.RegisterEnterAOIDelegate(OnEnterAOI);
			agent.RegisterExitAOIDelegate(OnExitAOI);
		}

		// Monster swap and layer change are both routed to OnCancelEvent, which drops the target
		// when it is the affected monster.
		MonsterClient.Teleporter_RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, OnCancelEvent);
		MonsterClient.Teleporter_RegisterForEvent(Events.EVENT_ON_MONSTER_CHANGE_LAYER, OnCancelEvent);
	}

	protected void UnregisterEventHandlers()
	{
		// Unregistration goes through the data cache's EventMgr rather than a fresh component
		// lookup, so it is skipped when the cache was never found.
		if(m_myDataCacheBehavior != null && m_myDataCacheBehavior.EventMgr != null)
		{
			m_myDataCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_ON_DAMAGE, new EventManager.EventHandler(DamageEvent));
			m_myDataCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_DEATH, new EventManager.EventHandler(OnDeath));
		}
		
		MonsterClient.Teleporter_UnregisterEvent(Events.EVENT_ON_MONSTER_SWAP, OnCancelEvent);
		MonsterClient.Teleporter_UnregisterEvent(Events.EVENT_ON_MONSTER_CHANGE_LAYER, OnCancelEvent);
	}

	/// <summary>
	/// Pulls AttackData out of the participant and hands the attacker and damage to the logic's
	/// OnHit; events without AttackData are ignored.
	/// </summary>
	public void DamageEvent(EventParticipant a_participant, Events a_event)
	{
		if (a_participant == null)
		{
			return;
		}
		AttackData attackData = a_participant.GetDataByType<AttackData>();
		if (attackData == null)
			return;

		float damage = attackData.GetDamage();
		GameObject attacker = attackData.GetAttacker();

		if (m_pAcquireLogic != null)
		{
			m_pAcquireLogic.OnHit(attacker, damage);
		}
	}
	
	/// <summary>
	/// Runs when this object dies. Its own logic hears the death source. The killer, if it also has
	/// this behavior, gets OnKilled with that source. The target state is then reset.
	/// </summary>
	public void OnDeath( EventParticipant a_participant, Events a_event )
	{
		DeathData deathData = a_participant.GetDataByType<DeathData>();
		if (deathData == null)
		{
			return;
		}

		if (m_pAcquireLogic != null && deathData.GetSource())
		{
			m_pAcquireLogic.OnDeath(deathData.GetSource());
		}

		if (deathData.GetKiller() && deathData.GetKiller().GetComponent<AcquireTargetBehavior>() && deathData.GetSource())
		{
			deathData.GetKiller().GetComponent<AcquireTargetBehavior>().OnKilled(deathData.GetSource());
		}

		// Reset runs after the logic's OnDeath, which nulls its priority list; the logic's Reset
		// recreates an empty one.
		Reset();
	}
	
	/// <summary>
	/// Only m_pCurrentTarget is cleared here; location, direction, target cache and highlight keep
	/// their values.
	/// </summary>
	public void OnCancelEvent( EventParticipant a_participant, Events a_event )
	{
		MonsterSwapData monsterSwapData = a_participant.GetDataByType<MonsterSwapData>();
		if (monsterSwapData != null && monsterSwapData.PreviousMonster == m_pCurrentTarget)
		{
			m_pCurrentTarget = null;
		}

		MonsterChangeLayer monsterSwitchData = a_participant.GetDataByType<MonsterChangeLayer>();
		if (monsterSwitchData != null && monsterSwitchData.Monster == m_pCurrentTarget)
		{
			m_pCurrentTarget = null;
		}
	}
	
	public void OnEnterAOI( GameObject a_enteringObject )
	{
		if (m_pAcquireLogic != null)
		{
			m_pAcquireLogic.OnEnterAOI(a_enteringObject);
		}
	}
	
	public void OnExitAOI( GameObject a_exitingObject)
	{
		if (m_pAcquireLogic != null)
		{
			m_pAcquireLogic.OnExitAOI(a_exitingObject);
		}
	}
	
	public void OnHit(GameObject a_attackingObject, float a_fDamage)
	{
		if (m_pAcquireLogic != null)
		{
			m_pAcquireLogic.OnHit(a_attackingObject, a_fDamage);
		}
	}
	
	public void OnKilled( GameObject a_killedObject )
	{
		if (m_pAcquireLogic != null)
		{
			m_pAcquireLogic.OnKilled(a_killedObject);
		}
	}
	
	/// <summary>
	/// Called from the targeting object's NotifyRemoveTargetingObject. The logic is also told so it
	/// can drop the object from its priority list.
	/// </summary>
	public void RemoveTargetingObject( GameObject a_object )
	{
		if (a_object == null)
		{
			return;
		}
		m_TargetingList.Remove(a_object);

		if (m_pAcquireLogic != null)
		{
			m_pAcquireLogic.OnRemoveTarget(a_object);
		}
	}

	/// <summary>
	/// Clears the target and its cache, but leaves the stored location, direction and radius. The
	/// logic's Reset empties, or recreates, its priority list.
	/// </summary>
	public virtual void Reset()
	{

		m_pCurrentTarget = null;
		m_targetCacheBehavior = null;

		if ( m_pAcquireLogic != null )
		{
			m_pAcquireLogic.Reset();
		}
	}

	protected void PoolManagerReset()
	{
		Reset();
	}

	public virtual void SetTargetObject(GameObject a_object = null, Vector3? a_objectLocation = null, Direction a_direction = Direction.Invalid, Vector3? a_attackPosition = null)
	{
		// Runs only when the object or the direction changes. Example: same target with a new
		// direction gives newTarget false, yet the remove, add, highlight and event steps all run
		// again.
		if (m_pCurrentTarget != a_object || m_currentTargetDirection != a_direction)
		{
			bool newTarget = (m_pCurrentTarget != a_object) ? true : false;

			// The old target is unlisted and unhighlighted before the pointer is overwritten,
			// since NotifyRemoveTargetingObject needs the old object.
			if (m_pCurrentTarget)
			{
				NotifyRemoveTargetingObject(m_pCurrentTarget);
			}
			m_pCurrentTarget = a_object;
			m_pCurrentTargetLocation = a_objectLocation;

			m_currentTargetDirection = a_direction;

			if (a_object)
			{
				m_targetCacheBehavior = a_object.GetComponent<DataCacheBehavior>();
			}
			else
			{
				m_targetCacheBehavior = null;
			}

			if (m_pCurrentTarget)
			{
				NotifyAddTargetingObject(m_pCurrentTarget);
				
				HighlightTarget(m_pCurrentTarget, false);
			}

			// Prefers the core object cached on the target's DataCacheBehavior and falls back to a
			// direct component lookup.
			CoreObject coreObj = null;
			if (m_targetCacheBehavior != null)
			{
				coreObj = m_targetCacheBehavior.m_pCoreObject;
			}
			if (coreObj == null && m_pCurrentTarget != null)
			{
				coreObj = m_pCurrentTarget.GetComponent<CoreObject>();
			}

			// The EVENT_ON_TARGET_SET event is raised only when this unit has an event manager; a
			// null target is still reported, signalling that targeting was cleared.
			if (m_myDataCacheBehavior != null && m_myDataCacheBehavior.EventMgr != null)
			{
				ObjectData objectData = new ObjectData();
				objectData.SetGameObject(m_pCurrentTarget);
				objectData.SetCoreObject(coreObj);

				TargetingData targetingData = new TargetingData();
				targetingData.Target = m_pCurrentTarget;
				targetingData.NewTarget = newTarget;
				targetingData.TargetDirection = m_currentTargetDirection;
				targetingData.TargetLocation = m_pCurrentTargetLocation;

				EventParticipant participant = new EventParticipant();
				participant.AddData(objectData);
				participant.AddData(targetingData);

				EffectResultData effectResultData = new EffectResultData();
				effectResultData.SetEvent(Events.EVENT_ON_TARGET_SET);
				effectResultData.SetOriginator(gameObject);
				effectResultData.SetOriginator(m_pCurrentTarget);
				participant.AddData(effectResultData);

				m_myDataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_TARGET_SET, participant);
			}

			// Runs after the event, so handlers of EVENT_ON_TARGET_SET still get the previous
			// radius from TargetRadius for the new target. Clearing the target keeps the old
			// radius.
			if (m_pCurrentTarget != null)
			{
				m_fTargetRadius = CalculateRadius(m_pCurrentTarget);
			}
		}
	}

	public void SetGroundTargetLocation(Vector3 location)
	{
		TargetMarker.AddGroundTargetMarker(location);
	}

	public void RemoveGroundTargetLocation(bool animate)
	{
		TargetMarker.RemoveGroundTargetMarker(animate);
	}

	/// <summary>
	/// Skinned renderers are preferred; mesh renderers are used only when there are none. Returns
	/// null instead of an empty array, which the highlight methods test for.
	/// </summary>
	public static Renderer[] GetRenderers(GameObject a_object)
	{
		if (a_object == null)
		{
			return null;
		}

		Renderer[] renderers = a_object.GetComponentsInChildren<SkinnedMeshRenderer>();
		if (renderers == null || renderers.Length == 0)
		{
			renderers = a_object.GetComponentsInChildren<MeshRenderer>();
			if (renderers == null || renderers.Length == 0)
			{
				return null;
			}
		}

		return renderers;
	}

	/// <summary>
	/// Compares the horizontal edge-to-edge gap with the basic attack range, or with 5 when there
	/// is no AbilityBehavior. Example: target 8 units away on the ground plane, radii 1 and 1.5,
	/// range 5 gives 8 - 2.5 = 5.5 &gt; 5, so false. An AbilityBehavior with no basic attack always
	/// yields false.
	/// </summary>
	public bool TargetInRange(GameObject a_object, Vector3? a_objectLocation, Direction a_direction = Direction.Invalid)
	{
		if (a_object == null)
		{
			return false;
		}

		Transform objectTransform = a_object.transform;
		if (objectTransform == null)
		{
			return false;
		}

		Vector3 vec = a_objectLocation ?? objectTransform.position;

		if (a_direction != Direction.Invalid)
		{
			// A direction constraint needs the tile map's direction from the target point to this
			// unit to match a_direction exactly; without a tile map the check fails.
			GameTileMap tileMap = MonsterClient.Instance.TileMap;
			if (tileMap == null || a_direction != tileMap.GetDirection(vec, m_pMyTransform.position))
			{
				return false;
			}
		}

		Vector3 vDisplacement = m_pMyTransform.position - vec;
		// Height is dropped so vertical separation never affects range.
		vDisplacement.y = 0f;

		float radius = TargetRadius(a_object) + m_fMyRadius;

		float range = 5f;
		//check against basic attack range
		if (m_myDataCacheBehavior.AbilityBehavior != null)
		{
			AbilityInstance basicAttack = m_myDataCacheBehavior.AbilityBehavior.GetBasicAttack();

			if (basicAttack == null)
			{
				return false;
			}

			range = basicAttack.Range;
		}

		return vDisplacement.magnitude - radius <= range;
	}

	public bool TargetInRange()
	{
		return TargetInRange(m_pCurrentTarget, m_pCurrentTargetLocation, m_currentTargetDirection);
	}

	/// <summary>
	/// Uses the stored target and location, shifted by the follow offset, against a caller-supplied
	/// range instead of the basic attack range.
	/// </summary>
	public bool TargetInRange(Vector3 a_followOffset, float a_range)
	{
		return TargetInRange(m_pCurrentTarget, m_pCurrentTargetLocation, a_followOffset, a_range);
	}

	public bool TargetInRange(GameObject a_object, Vector3? a_objectLocation, float a_range)
	{
		return TargetInRange(a_object, a_objectLocation, null, a_range);
	}

	/// <summary>
	/// The offset moves the point being measured. Example: target at (10,0,0) with offset (-4,0,0)
	/// measures to (6,0,0). The radii of both units are subtracted before comparing with a_range.
	/// </summary>
	public bool TargetInRange(GameObject a_object, Vector3? a_objectLocation, Vector3? a_offset, float a_range)
	{
		if (a_object == null)
		{
			return false;
		}

		Transform objectTransform = a_object.transform;
		if (objectTransform == null)
		{
			return false;
		}

		Vector3 vec = (a_objectLocation ?? objectTransform.position) + (a_offset ?? Vector3.zero);

		Vector3 vDisplacement = m_pMyTransform.position - vec;
		vDisplacement.y = 0f;

		float radius = TargetRadius(a_object) + m_fMyRadius;

		return vDisplacement.magnitude - radius <= a_range;
	}

	/// <summary>
	/// Pure point test with no radii, compared in squared form. Example: a point 2 across and 2
	/// along gives 8 &lt;= 9 for range 3, so true.
	/// </summary>
	public bool PointInRange(Vector3 a_vLocation, float a_range)
	{
		Vector3 vDisplacement = m_pMyTransform.position - a_vLocation;
		vDisplacement.y = 0f;
		return  vDisplacement.sqrMagnitude <= a_range * a_range;
	}

	public bool TargetIsEnemy(GameObject a_object) 
	{
		return IsEnemy(m_myDataCacheBehavior.TeamBehavior, a_object);
	}
	
	public bool TargetIsEnemy()
	{
		return TargetIsEnemy(m_pCurrentTarget);
	}

	/// <summary>
	/// A missing other object is never an enemy. A missing team on either side counts as an enemy.
	/// Otherwise team numbers decide: teams 1 and 2 are enemies, 1 and 1 are not.
	/// </summary>
	public static bool IsEnemy(TeamBehavior a_myTeam, GameObject a_otherObject)
	{
		if (a_otherObject == null)
		{
			return false;
		}

		if (a_myTeam == null)
		{
			return true;
		}

		TeamBehavior otherTeam = a_otherObject.GetComponent<TeamBehavior>();
		if (otherTeam == null)
		{
			return true;
		}

		return (a_myTeam.GetTeamNum() != otherTeam.GetTeamNum());
	}

	/// <summary>
	/// Rejects objects that opt out of basic attacks. When the template restricts movement layers,
	/// it also rejects targets whose active layer the template cannot target. Objects without a
	/// MoveToBehavior pass the layer test.
	/// </summary>
	public bool TargetIsAttackable( GameObject a_pObject )
	{
		if (a_pObject == null)
		{
			return false;
		}

		PushableBehaviorTemplate pushableTemplate = a_pObject.GetComponent<PushableBehaviorTemplate>();
		if (pushableTemplate != null && !pushableTemplate.m_canBeBasicAttacked)
		{
			return false;
		}

		AcquireTargetBehaviorTemplate acquireTemplate = (AcquireTargetBehaviorTemplate)m_pTemplate;
		if (acquireTemplate.IsMovementLayerRestricted)
		{
			MoveToBehavior target_mtb = a_pObject.GetComponent<MoveToBehavior>();
			if (target_mtb != null && !acquireTemplate.CanTarget(target_mtb.ActiveMovementLayer))
			{
				return false;
			}
		}

		return true;
	}
	
	public bool TargetIsAttackable()
	{
		return TargetIsAttackable(m_pCurrentTarget);
	}
	
	/// <summary>
	/// A null object counts as knocked back, so FindClosestTarget skips it.
	/// </summary>
	public static bool TargetIsKnockedBack(GameObject a_pObject)
	{
		if (a_pObject == null)
		{
			return true;
		}
		
		AgentBehavior agent = a_pObject.GetComponent<AgentBehavior>();
		if (agent != null && agent.CurrentState == AgentState.KnockedBack)
		{
			return true;
		}
		return false;
	}	
	
	public bool TargetIsKnockedBack()
	{
		return TargetIsKnockedBack(m_pCurrentTarget);
	}

	/// <summary>
	/// By default only death makes an object untargetable; passing false also treats a
	/// non-attackable actor as untargetable. Null counts as untargetable.
	/// </summary>
	public static bool TargetIsUnTargetable( GameObject a_pObject, bool a_ignoreAttackable = true )
	{
		if (a_pObject == null)
		{
			return true;
		}

		ActorData actorData = a_pObject.GetComponent<ActorData>();
		if (actorData != null && actorData.IsDead)
		{
			return true;
		}
		if (!a_ignoreAttackable && actorData != null && !actorData.IsAttackable)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Uses the cached target's ActorData when available; otherwise falls back to
	/// TargetIsUnTargetable, which reports a missing target as dead.
	/// </summary>
	public bool TargetIsDead()
	{
		if (TargetCache && TargetCache.ActorData)
		{
			return TargetCache.ActorData.IsDead;
		}

		return TargetIsUnTargetable(m_pCurrentTarget);
	}

	/// <summary>
	/// Null gives 0; the current target gets the cached radius; any other object is measured fresh.
	/// </summary>
	public float TargetRadius(GameObject a_pObject)
	{
		if (a_pObject == null)
		{
			return 0f;
		}
		if (a_pObject == m_pCurrentTarget)
		{
			return m_fTargetRadius;
		}

		return CalculateRadius(a_pObject);
	}

	public float TargetRadius()
	{
		return m_fTargetRadius;
	}
	
	public bool TargetIsHuman()
	{
		if (!m_pCurrentTarget)
		{
			return false;
		}
		return m_pCurrentTarget.CompareTag(Constants.TAG_HUMAN);
	}

	/// <summary>
	/// Filters candidates in order: null and tag, enemy, inactive, untargetable including
	/// non-attackable, knocked back, then ignored building templates. An empty tag disables tag
	/// filtering. Distance is full 3D, unlike the flat range checks. The strict comparison keeps
	/// the earlier candidate on ties. Returns null when nothing survives.
	/// </summary>
	public static GameObject FindClosestTarget(Transform a_myTransform, TeamBehavior a_myTeam, List<GameObject> a_targets, string a_targetTag, bool a_enemyOnly, List<AssetRef> a_IgnoredBuildings = null)
	{
		Vector3 vOwnerLocation = a_myTransform.position;
		bool useTag = !string.IsNullOrEmpty(a_targetTag);
		GameObject best = null;
		float bestDistanceSqr = 0;
		if (a_targets != null && a_targets.Count > 0 )
		{
			for (int targetIndex = 0; targetIndex < a_targets.Count; targetIndex++)
			{
				GameObject candidate = a_targets[targetIndex];
				if (candidate == null || (useTag && !candidate.CompareTag(a_targetTag)))
				{
					continue;
				}

				if (a_enemyOnly && !IsEnemy(a_myTeam, candidate))
				{
					continue;
				}

				if (!candidate.activeInHierarchy || TargetIsUnTargetable(candidate, false) || TargetIsKnockedBack(candidate))
				{	
					continue;
				}
				
				// If we are supposed to ignore this building, then ignore
				if( a_IgnoredBuildings != null && a_IgnoredBuildings.Count > 0 && candidate.CompareTag( Constants.TAG_BUILDING ))
				{
					bool ignoreBuilding = false;
					for(int index = 0; index < a_IgnoredBuildings.Count; ++index )
					{
						AssetRef ignoredBuilding = a_IgnoredBuildings[index];
						if( ignoredBuilding == null )
						{
							continue;
						}
						
						GameObject ignoredBuildingObj = ignoredBuilding.GetObject() as GameObject;
						if( ignoredBuildingObj != null && CoreObject.GetTemplateID( ignoredBuildingObj ) == CoreObject.GetTemplateID( candidate ))
						{
							ignoreBuilding = true;
							break;							
						}
					}
					
					if( ignoreBuilding )
					{
						continue;
					}					
				}
				
				float squaredDistance = (candidate.transform.position - vOwnerLocation).sqrMagnitude;
				
				if (best == null || squaredDistance < bestDistanceSqr) 
				{
					best = candidate;
					bestDistanceSqr = squaredDistance;
				}
			}
		}

		return best;
	}

	/// <summary>
	/// A dead target is dropped and a moving agent is stopped before the logic picks again. The
	/// return value reports whether an active target exists after the logic ran.
	/// </summary>
	public bool UpdateTarget()
	{
		if (m_pCurrentTarget != null && TargetIsDead())
		{
			SetTargetObject(null);
			if (m_myDataCacheBehavior.AgentBehavior != null && m_myDataCacheBehavior.AgentBehavior.CurrentState == AgentState.Moving)
			{
				m_myDataCacheBehavior.AgentBehavior.StopMoving();
			}
		}

		if (m_pAcquireLogic != null)
		{
			m_pAcquireLogic.UpdateTarget();
		}

		return (m_pCurrentTarget != null && m_pCurrentTarget.activeInHierarchy);
	}
	

	public void CancelAbilitiesTargettingMe()
	{
		HashSet<GameObject> targetingList = GetTargetingList();
		if (targetingList.Count > 0)
		{
			// Cancelling can lead back through SetTargetObject and RemoveTargetingObject, which
			// edit the set, so the loop runs over a snapshot.
			GameObject[] check = new GameObject[targetingList.Count];							//  to remove the possibility of a colliding action
			targetingList.CopyTo(check);
			foreach (GameObject gameObject in check)
			{
				if (gameObject)
				{
					AbilityBehavior ability = gameObject.GetComponent<AbilityBehavior>();
					if (ability && ability.CurrentInvokedAbility != null)
					{
						// Only abilities that require a target are cancelled; other in-progress
						// abilities continue.
						if (ability.CurrentInvokedAbility.RequiresTarget)
						{
							ability.CurrentInvokedAbility.Cancel(true, new CommandActionData[0]);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Base strategy for choosing targets; subclasses override the virtual hooks. This base keeps a
	/// priority target list fed by AOI, kill and removal events, and offers path and closest-target
	/// searches that end in the parent's SetTargetObject.
	/// </summary>
	public class AcquireTargetLogic
	{
		protected AcquireTargetBehavior m_pParentBehavior;
		protected GameObject m_pGameObject;
		protected GameObject m_pCurrentWaypoint;

		/// <summary>
		/// Set from the template by the parent behavior; nothing in this base class reads it.
		/// </summary>
		public float	AcquireDelay
		{
			get;
			set;
		}

		/// <summary>
		/// Null after OnDeath until Reset recreates it, which is why each user checks for null
		/// first.
		/// </summary>
		public List<GameObject>	PriorityTargetList
		{
			get;
			set;
		}

		/// <summary>
		/// True only when both objects exist, a tile map is loaded and the ground navigation tree
		/// connects their positions.
		/// </summary>
		protected bool CanPathToTarget( GameObject a_attacker, GameObject a_target )
		{
			if (a_attacker && a_target)
			{
                GameTileMap tileMap = MonsterClient.Instance.TileMap;

				Vector3 attackerPos = a_attacker.transform.position;
				Vector3 targetPos = a_target.transform.position;

				if (tileMap != null)
				{
					return tileMap.CanNavigateBetween(tileMap.GroundNavTree, attackerPos, targetPos);
				}
			}
			return false;
		}

		/// <summary>
		/// Tries the eight neighbouring tiles of the target's occupied tile in enum order 0 to 7.
		/// It returns the first tile centre the attacker can reach on the ground nav tree, or null
		/// when none is reachable or the target has no tile coordinate.
		/// </summary>
		protected Vector3? GetAdjacentAttackPosition( GameObject a_attacker, GameObject a_target)
		{
			Vector3? attackPosition = null;

			if (a_target && a_attacker)
			{
                GameTileMap tileMap = MonsterClient.Instance.TileMap;

				Vector3 adjacentPos = Vector3.zero;
				Transform t = a_attacker.transform;
				Vector3 attackerPos = t.position;

				bool foundPos = false;

				if (tileMap != null)
				{
					TileOccupant occupant = a_target.GetComponent<TileOccupant>();
					if (occupant != null && occupant.Coord != null)
					{
						for (int i = 0; i < 8; i++)
						{
							TileCoord attackCoord = tileMap.GetAdjacent(occupant.Coord, (Direction)i);
							adjacentPos = tileMap.Template.GetTileCenter(attackCoord);
							if (tileMap.CanNavigateBetween(tileMap.GroundNavTree, attackerPos, adjacentPos))
							{
								foundPos = true;
								break;
							}
						}

						if (foundPos)
						{
							attackPosition = adjacentPos;
						}
					}
				}
			}
			return attackPosition;
		}

		/// <summary>
		/// Hides a target that exists but is marked not attackable, even though the parent still
		/// holds it.
		/// </summary>
		public GameObject GetCurrentTarget()
		{
			if(m_pParentBehavior == null || m_pParentBehavior.m_pCurrentTarget == null)
			{
				return null;
			}
			
			ActorData actorData = m_pParentBehavior.m_pCurrentTarget.GetComponent<ActorData>();
			if(actorData && !actorData.IsAttackable)
			{
				return null;
			}
			
			return m_pParentBehavior.m_pCurrentTarget;
		}

		/// <summary>
		/// Takes the first reachable entry in list order. Buildings need a reachable adjacent tile;
		/// anything else needs a direct path. It only reports the object and does not set it as the
		/// target.
		/// </summary>
		public virtual GameObject GetPriorityTarget()
		{
			GameObject priorityTarget = null;

			if (PriorityTargetList != null && PriorityTargetList.Count > 0)
			{
				foreach(GameObject potentialTarget in PriorityTargetList)
				{
					if (potentialTarget.CompareTag(Constants.TAG_BUILDING))
					{
						if (GetAdjacentAttackPosition(m_pGameObject, potentialTarget) != null)
						{
							priorityTarget = potentialTarget;
							break;
						}
					}
					else if (CanPathToTarget(m_pGameObject, potentialTarget))
					{
						priorityTarget= potentialTarget;
						break;
					}
				}
			}

			return priorityTarget;
		}

		public bool IsEnemy(GameObject a_object)
		{
			if (!m_pParentBehavior)
			{
				return false;
			}
			return m_pParentBehavior.TargetIsEnemy(a_object);
		}
		
		/// <summary>
		/// True when the object is already listed, or when its PriorityTargetData names this unit's
		/// tag or actor type.
		/// </summary>
		public bool IsPriorityTarget(GameObject a_gameObject)
		{
			if (a_gameObject)
			{
				if (PriorityTargetList != null && PriorityTargetList.Contains(a_gameObject))
				{
					return true;
				}
				
				DataCacheBehavior dcb = a_gameObject.GetComponent<DataCacheBehavior>();
				if(dcb && dcb.ActorData)
				{
					PriorityTargetData ptd = dcb.ActorData.GetDataByType<PriorityTargetData>();
					if (ptd != null)
					{
						if (ptd.m_PriorityTags.Count > 0 && ptd.m_PriorityTags.Contains(m_pParentBehavior.gameObject.tag))
						{
							return true;
						}

						if (ptd.m_PriorityActorTypes.Count > 0)
						{
							ActorData ad = m_pParentBehavior.gameObject.GetComponent<ActorData>();
							if (ad && ptd.m_PriorityActorTypes.Contains(ad.m_ActorType))
							{
								return true;
							}
						}
					}
				}
			}
			
			return false;
		}

		public virtual void Initialize()
		{
			PriorityTargetList = new List <GameObject>();
		}

		/// <summary>
		/// Discards the list entirely; the parent's Reset, which follows in
		/// AcquireTargetBehavior.OnDeath, builds a new one.
		/// </summary>
		public virtual void OnDeath(GameObject a_attackingObject)
		{
			if (PriorityTargetList != null)
			{
				PriorityTargetList.Clear();
				PriorityTargetList = null;
			}
		}

		public virtual void OnHit(GameObject a_attackingObject, float a_fDamage)
		{
			return;
		}

		/// <summary>
		/// Called on the killer's logic, so a priority target it just killed leaves its list.
		/// </summary>
		public virtual void OnKilled(GameObject a_killedObject)
		{
			if (a_killedObject && IsPriorityTarget(a_killedObject))
			{
				RemovePriorityTarget(a_killedObject);
			}
		}
		
		/// <summary>
		/// Objects entering the area of interest are added only if they qualify as priority targets
		/// and the list exists.
		/// </summary>
		public virtual void OnEnterAOI( GameObject a_gameObject )
		{
			if (a_gameObject)
			{
				if (PriorityTargetList != null && IsPriorityTarget(a_gameObject))
				{
					PriorityTargetList.Add(a_gameObject);
				}
			}
		}
		
		public virtual void OnExitAOI( GameObject a_gameObject )
		{
			if (PriorityTargetList != null && IsPriorityTarget(a_gameObject))
			{
				RemovePriorityTarget(a_gameObject);
			}
		}
		
		public virtual void OnRemoveTarget( GameObject a_removedObject )
		{
			if (a_removedObject)
			{
				if (PriorityTargetList != null && IsPriorityTarget(a_removedObject))
				{
					RemovePriorityTarget(a_removedObject);
				}
			}
		}

		public virtual void OnStayAOI( GameObject a_gameObject )
		{
			return;
		}

		public void SetAcquireTargetBehavior(AcquireTargetBehavior a_pBehavior)
		{
			m_pParentBehavior = a_pBehavior;
		}

		public void SetGameObject(GameObject a_pObject)
		{
			m_pGameObject = a_pObject;
		}

		/// <summary>
		/// Forwards with default location and direction, so targets set this way carry
		/// Direction.Invalid and no location override.
		/// </summary>
		public void SetTargetObject(GameObject a_object)
		{
			if (m_pParentBehavior != null)
			{
				m_pParentBehavior.SetTargetObject(a_object);
			}	
		}

		public virtual void RegisterDelegates()
		{
		}

		public virtual void RemovePriorityTarget(GameObject a_targetObject)
		{
			if (PriorityTargetList != null )
			{
				PriorityTargetList.Remove(a_targetObject);
			}
		}

		public virtual void Reset()
		{
			if (PriorityTargetList == null)
			{
				PriorityTargetList = new List<GameObject>();
			}
			else
			{
				PriorityTargetList.Clear();
			}
		}

		public virtual void UpdateTarget()
		{

		}

		/// <summary>
		/// Squared distance from a point to segment AB. Example: A=(0,0,0), B=(10,0,0), P=(4,3,0)
		/// gives t=0.4, projection (4,0,0), result 9. For P=(-2,1,0), t=-0.2 clamps to A, giving 5.
		/// A zero-length segment is measured to A.
		/// </summary>
		public static float DistanceToLineSqr(Vector3 a_vPoint, Vector3 a_vA, Vector3 a_vB)
		{
			Vector3 vAB = (a_vB - a_vA);
			float distSqr = vAB.sqrMagnitude;
			float t; 
			if (distSqr == 0)
			{
				Vector3 vDist =(a_vA - a_vPoint);
				return vDist.sqrMagnitude;
			}
			t = Vector3.Dot(a_vPoint - a_vA, vAB) / distSqr;
			if (t < 0)
			{
				// beyond the 'v_prev' end of the segment
				Vector3 vDist =(a_vA - a_vPoint);
				return vDist.sqrMagnitude;
			}
			else if (t >= 1)
			{
				Vector3 vDist =(a_vB - a_vPoint);
				return vDist.sqrMagnitude;
			}
			
			Vector3 vProjection = a_vA + t * vAB;
			return (vProjection - a_vPoint).sqrMagnitude;

		}

		public bool FindMonster()
		{
			GameObject monster = (GameObject)MonsterClient.Instance.CurrentMonster;
			if (monster)
			{
				ActorData monsterActorData = null;
				// When a target cache exists its ActorData is used for the dead check; otherwise
				// the monster's own ActorData.
				if (m_pParentBehavior.TargetCache && m_pParentBehavior.TargetCache.ActorData)
				{
					monsterActorData = m_pParentBehavior.TargetCache.ActorData;
				}
				else
				{
					monsterActorData = monster.GetComponent<ActorData>();
				}
				
				bool inLayer = true;
				if (m_pParentBehavior != null)
				{
					AcquireTargetBehaviorTemplate acquireTemplate = (AcquireTargetBehaviorTemplate)m_pParentBehavior.m_pTemplate;
					if (acquireTemplate.IsMovementLayerRestricted)
					{
						MoveToBehavior target_mtb = monster.GetComponent<MoveToBehavior>();
						if (target_mtb != null && !acquireTemplate.CanTarget(target_mtb.ActiveMovementLayer))
						{
							inLayer = false;
						}
					}
				}

				// The monster becomes the target only when it has ActorData, is alive and sits on
				// a movement layer this unit may target.
				if (monsterActorData && !monsterActorData.IsDead)
				{
					if (inLayer)
					{
						m_pParentBehavior.SetTargetObject(monster);
						return true;			
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Keeps a current minion or human while it is alive, attackable and not knocked back.
		/// Targets with other tags are kept too. A monster target is always re-evaluated, so
		/// minions, then humans, take precedence over it. Returns true when a target is held at the
		/// end.
		/// </summary>
		public bool FindClosestCreeplingOrMonster()
		{
			GameObject curTarget = GetCurrentTarget();
			bool bPickNewTarget = false;
			if (curTarget == null || !curTarget.activeInHierarchy || curTarget.CompareTag(Constants.TAG_MONSTER))
			{
				bPickNewTarget = true;
			}
			else if (curTarget.CompareTag(Constants.TAG_MINION) || curTarget.CompareTag(Constants.TAG_HUMAN))
			{
				DataCacheBehavior dcb = curTarget.GetComponent<DataCacheBehavior>();
				bPickNewTarget = (dcb == null || dcb.ActorData == null || dcb.ActorData.IsDead || !dcb.ActorData.IsAttackable || dcb.AgentBehavior == null || dcb.AgentBehavior.CurrentState == AgentState.KnockedBack);
			}

			if (bPickNewTarget)
			{
				if (!FindClosestTarget(Constants.TAG_MINION) && !FindClosestTarget(Constants.TAG_HUMAN))
				{
					// then find monster
					bPickNewTarget = !FindMonster();
				}
			}

			return !bPickNewTarget;
		}

		/// <summary>
		/// Candidates come from the agent's objects in range, so a unit without an AgentBehavior
		/// never finds one. Buildings ignored by the template are passed through to the static
		/// search.
		/// </summary>
		public virtual bool FindClosestTarget(string a_targetTag, bool a_enemyOnly = true)
		{
			if (m_pParentBehavior != null && m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior != null)
			{
				AcquireTargetBehaviorTemplate template = (AcquireTargetBehaviorTemplate)m_pParentBehavior.m_pTemplate;
				List<AssetRef> ignoredBuildingRef = null;
				if (template)
				{
					ignoredBuildingRef = template.m_ignoredBuildingsRef;
				}
				GameObject bestTarget = AcquireTargetBehavior.FindClosestTarget(m_pParentBehavior.m_pMyTransform, m_pParentBehavior.m_myDataCacheBehavior.TeamBehavior, m_pParentBehavior.m_myDataCacheBehavior.AgentBehavior.GetObjectsInRange(), a_targetTag, a_enemyOnly, ignoredBuildingRef);
				
				if (bestTarget != null)
				{
					SetTargetObject(bestTarget);
					return true;
				}
			}
			return false;
		}
	}
}
