/*
 * Moves a pooled projectile toward a target point every frame and applies an effect when it hits.
 * With a live target it homes on that target; with none it flies straight and sweeps for
 * collisions. OnAddToWorld copies tuning from a ProjectileBehaviorTemplate. The caller then sets
 * Owner, Target or TargetLocation and calls FireProjectile, and LateUpdate does nothing until that
 * call sets the fired flag. HandleCollision decides whether each contact reflects, pierces or ends
 * the flight. Final hits and detonations pass through ApplyAOE and OnFinalCollision to
 * ApplyEffect, then DestroyProjectile returns the object to the pool or destroys its root.
 * OnDisable clears the per-flight state so a pooled instance can be fired again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Game/Behaviors/Instances/ProjectileBehavior")]
public class ProjectileBehavior : BehaviorInstance
{
	/// <summary>
	/// Set by FireProjectile and cleared by OnDisable and OnRemoveFromWorld; LateUpdate returns at
	/// once while it is false.
	/// </summary>
	protected bool m_bIsFired;
	protected Vector3 m_vTargetLocation;
	/// <summary>
	/// Serves two purposes: the arrival distance in LateUpdate and the sphere radius for the
	/// collision sweeps. OnAddToWorld overwrites it from the template.
	/// </summary>
	protected float m_fCollisionRadius = 1.0f;
	/// <summary>
	/// Units per second, scaled by Time.deltaTime in LateUpdate; at 10 and a 0.02 second frame the
	/// projectile moves 0.2 units. The template does not set it.
	/// </summary>
	protected float m_fVelocity = 10.0f;	
	protected bool m_onlyAttackEnemies;
	protected List<ActorType> m_pActorsToHit;
	protected bool m_bIsPiercing;
	/// <summary>
	/// UpdateCollisions sets this once the projectile rises above ground height. While it is set,
	/// dropping below ground detonates the projectile. FireProjectile clears it.
	/// </summary>
	protected bool m_bIsPrimed = false;
	protected List<ActorType> m_pActorsToPierce;
	/// <summary>
	/// A value of zero or less means unlimited pierces. ReachedMaxHits compares this with the
	/// number of objects in m_hitObjectList.
	/// </summary>
	protected int m_iMaxHits;
	protected float m_impactLifeTime = 1.0f;
	/// <summary>
	/// Objects already pierced, so each one receives the piercing effect only once. OnDisable and
	/// OnRemoveFromWorld set it to null and OnEnable allocates a new list.
	/// </summary>
	protected List<GameObject> m_hitObjectList = new List<GameObject>();

	protected MonsterEffect m_pEffect;
	protected GameObject m_target = null;
	protected GameObject m_owner = null;
	protected GameObject m_impactFXPrefab = null;
	protected SpecificSoundGroup m_impactSound = null;
	protected GameObject m_shakeCameraDataPrefab;
	protected ShakeCameraData m_shakeCameraData;

	/// <summary>
	/// Position before the last move. UpdateCollisions sweeps from here to the current position.
	/// </summary>
	protected Vector3 m_vPreviousPosition;

	protected int m_iCurrentHits;
	protected GameObject m_projPrefabObject;
	
	protected Transform m_thisTransform;
	protected Transform m_targetTransform;
	protected ActorData m_targetActorData;
	/// <summary>
	/// Captured at fire time. ReflectProjectile mirrors the flight around it when there is no live
	/// target to return to.
	/// </summary>
	protected Vector3 m_vStartPosition;
	/// <summary>
	/// The firer at launch. ApplyEffect credits this object rather than the current owner, so the
	/// credit survives reflections.
	/// </summary>
	protected GameObject m_startOwner = null;

	protected GameObject m_followFXPrefab;
	/// <summary>
	/// Non-null while a pooled trail is attached. CreateFollowFX then skips requesting another, and
	/// DestroyProjectile returns it to the pool.
	/// </summary>
	protected Transform m_followFXTrans = null;

	protected GameObject m_impactObjectPrefab;
	/// <summary>
	/// Radius of the area effect; zero or less makes ApplyAOE do nothing.
	/// </summary>
	protected float m_fAOE;
	protected float m_fGroundHeight;
	
	#region Properties

	public float Radius
	{
		get { return m_fCollisionRadius; }
		set { m_fCollisionRadius = value; }
	}
	
	public float Velocity
	{
		get { return m_fVelocity; }
		set { m_fVelocity = value; }
	}
	
	public Vector3 TargetLocation
	{
		get { return m_vTargetLocation; }
		set { m_vTargetLocation = value; }
	}

	public TeamManager.TeamNum OwnerTeam { get;  set; }
	
	public bool OnlyAttackEnemies
	{
		get { return m_onlyAttackEnemies; }
		set { m_onlyAttackEnemies = value; }
	}
	
	public List<ActorType> ActorsToHit
	{
		get { return m_pActorsToHit; }
		set { m_pActorsToHit = value; }
	}
	
	public bool Piercing
	{
		get { return m_bIsPiercing; }
		set { m_bIsPiercing = value; }
	}
	
	public List<ActorType> ActorsToPierce
	{
		get { return m_pActorsToPierce; }
		set { m_pActorsToPierce = value; }
	}

	public int MaxHits
	{
		get { return m_iMaxHits; }
		set { m_iMaxHits = value; }
	}
	
	public MonsterEffect Effect
	{
		get { return m_pEffect; }
		set { m_pEffect = value; }
	}
	
	public GameObject Target
	{
		get { return m_target; }
		set
		{
			// The aim point is the first transform, searched in the target and all its children
			// including inactive ones, whose name matches PROJECTILE_TARGET_TRANSFORM.
			m_targetTransform = null;
			
			m_target = value;

			if (m_target)
			{
				Transform[] transforms = m_target.GetComponentsInChildren<Transform>(true);
				foreach (Transform t in transforms)
				{
					if (t.name == Constants.PROJECTILE_TARGET_TRANSFORM)
					{
						m_targetTransform = t;
						break;
					}
				}

                // If there is no target transform, just default to the target itself
				if (m_targetTransform == null)
				{
                    m_targetTransform = m_target.transform;
				}
				
				// Setting Target replaces any earlier TargetLocation with the current aim point.
				m_vTargetLocation = m_targetTransform.position;
				m_targetActorData = m_target.GetComponentInChildren<ActorData>();
			}

			else
			{
				// m_vTargetLocation is left as it was, so the projectile keeps flying toward the
				// last aim point.
				m_targetTransform = null;
				m_targetActorData = null;
			}
		}
	}
	
	public GameObject Owner
	{
		get { return m_owner; }
		set	{ m_owner = value; }
	}

	public GameObject ImpactPrefab
	{
		get { return m_impactFXPrefab; }
		set { m_impactFXPrefab = value; }
	}

	public Transform TargetTransform
	{
		get { return m_targetTransform; }
		set	{ m_targetTransform = value; }
	}

	/// <summary>
	/// OnPiercingCollision sets this to the projectile's position. ApplyEffect prefers it over the
	/// target's position, and CreateImpactObject uses it when the projectile is below ground.
	/// </summary>
	public Vector3? ImpactPosition { get; set; }

    public AbilityInstance Ability { get; set; }

	/// <summary>
	/// Amount deducted from a ShieldBehavior's health when this projectile hits or reflects off a
	/// shield.
	/// </summary>
	public float Strength { get; set; }

	public bool Reflectable { get; set; }

	public bool Primed
	{
		get { return m_bIsPrimed; }
		set { m_bIsPrimed = value; }
	}
	
	#endregion

	#region Lifecycle

	/// <summary>
	/// The transform is cached before the template check, so it exists even without a template; in
	/// that case every other field keeps its default.
	/// </summary>
	public override void OnAddToWorld()
	{
		m_thisTransform = gameObject.transform;
		ProjectileBehaviorTemplate template = m_pTemplate as ProjectileBehaviorTemplate;
		if(!template)
		{
			return;
		}
		
		m_fCollisionRadius = template.m_fCollisionRadius;
		
		m_impactLifeTime = template.m_impactLifeTime;
		m_impactSound = template.m_impactSound;

		m_impactFXPrefab = template.m_impactFXPrefab;
		m_followFXPrefab = template.m_followFXPrefab;
		m_impactObjectPrefab = template.m_fImpactObject;
		m_shakeCameraDataPrefab = template.m_shakeCameraDataPrefab;

		Strength = template.m_fProjectileStrength;

		Reflectable = template.m_reflectable;

		m_fAOE = template.m_fImpactAOE;
		m_fGroundHeight = MonsterClient.Instance.GroundHeight;
	}
	
	/// <summary>
	/// The hit list is set to null here, and OnEnable allocates a fresh one.
	/// </summary>
	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();
		m_bIsFired = false;
		m_vTargetLocation = Vector3.zero;
		m_pEffect = null;
		m_target = null;
		m_owner = null;
		m_vPreviousPosition = Vector3.zero;
		m_projPrefabObject = null;
		m_hitObjectList = null;
		m_iCurrentHits = 0;
	}

	// Required because we initialize lists in the constructor
	public virtual void OnEnable()
	{
		// A new list is needed because OnDisable sets it to null, and ReachedMaxHits and
		// OnPiercingCollision read it.
		m_hitObjectList = new List<GameObject>();
		ImpactPosition = null;
	}
	
	/// <summary>
	/// Clears every per-flight field, including priming and the start owner. The trail transform is
	/// left for DestroyProjectile to return.
	/// </summary>
	public virtual void OnDisable()
	{
		m_bIsFired = false;
		m_bIsPrimed = false;
		m_vTargetLocation = Vector3.zero;
		m_pEffect = null;
		m_target = null;
		m_owner = null;
		ImpactPosition = null;
		m_startOwner = null;
		m_vPreviousPosition = Vector3.zero;
		m_vStartPosition = Vector3.zero;
		m_projPrefabObject = null;
		m_hitObjectList = null;
		m_iCurrentHits = 0;
	}
	
	#endregion
	
	#region Public Methods
	
	/// <summary>
	/// Without an owner it returns and the projectile never moves. Setting the previous position
	/// equal to the current one makes the first sweep in UpdateCollisions zero length, so only its
	/// overlap test applies.
	/// </summary>
	public virtual void FireProjectile()
	{
		if(!m_owner)
		{
			return;
		}

		m_thisTransform.LookAt(m_vTargetLocation);
		m_bIsFired = true;
		m_bIsPrimed = false;
		m_vPreviousPosition = m_thisTransform.position;
		m_vStartPosition = m_thisTransform.position;
		m_startOwner = m_owner;
		
		CreateFollowFX();
	}
	
	/// <summary>
	/// At most one trail per flight. It is placed at the projectile's current pose and its
	/// particles are restarted so a reused pooled object plays from the start.
	/// </summary>
	protected virtual void CreateFollowFX()
	{
		if (m_followFXTrans != null)
		{
			return;
		}
		
		if (m_followFXPrefab != null)
		{
			GameObject fx = MonsterClient.Instance.PoolManager.RequestObject(m_followFXPrefab);
			if (fx != null)
			{
				m_followFXTrans = fx.transform;
				m_followFXTrans.position = m_thisTransform.position;
				m_followFXTrans.rotation = m_thisTransform.rotation;
				
				PoolManager.RestartParticleSystems(m_followFXTrans.gameObject);
			}
		}
	}

	/// <summary>
	/// Spawns the impact object and keeps it from appearing below ground. Example with ground at 0
	/// and the projectile at y -0.5: an ImpactPosition at y 0.3 is used as the whole position;
	/// otherwise only y is raised to 0.
	/// </summary>
	protected virtual void CreateImpactObject()
	{
		if (!m_impactObjectPrefab)
		{
			return;
		}

		Vector3 position = m_thisTransform.position;

		// Modify the y position to be above the ground, if we are below it
		if (position.y < m_fGroundHeight)
		{
			if (ImpactPosition != null && ImpactPosition.Value.y > m_fGroundHeight)
			{
				position = ImpactPosition.Value;
			}
			else
			{
				position.y = m_fGroundHeight;
			}
		}

		GameObject impactObject = MonsterClient.Instance.PoolManager.RequestObject(m_impactObjectPrefab, null, position);
		if (!impactObject)
		{
			return;
		}

		impactObject.transform.position = position;
		PoolManager.RestartParticleSystems(impactObject);
	}
	
	#endregion

	#region Helpers

	public bool IsReflectingProjectiles(GameObject otherObject)
	{
		ActorData a = otherObject.GetComponent<ActorData>();
		return a != null && a.IsReflectingProjectiles;
	}
	
	/// <summary>
	/// A live target with a living owner sends the projectile back at the owner. Otherwise it
	/// mirrors the flight as current position plus (start minus old target): start (0,0,0), target
	/// (10,0,0), reflected at (8,0,0) gives (-2,0,0).
	/// </summary>
	public virtual void ReflectProjectile(GameObject reflector)
	{
		if (Target && m_owner && !MonsterClientUtility.ActorIsDead(m_owner))
		{
			Target = m_owner;
		}
		else
		{
			Target = null;
			TargetLocation = m_thisTransform.position + (m_vStartPosition - m_vTargetLocation);
		}

		// The reflector becomes the owner and the hit count and hit list are cleared, so objects
		// pierced earlier can be hit again. The team comes from the reflector's TeamBehavior, or
		// NONE if it has none.
		Owner = reflector;
		m_iCurrentHits = 0;

		if (m_hitObjectList != null)
		{
			m_hitObjectList.Clear();
		}

		var team = TeamManager.TeamNum.NONE;
		if (Owner != null)
		{
			var teamBehavior = Owner.GetComponent<TeamBehavior>();
			if (teamBehavior)
			{
				team = teamBehavior.m_teamNum;
			}
		}

		OwnerTeam = team;
		OnlyAttackEnemies = true;

		m_thisTransform.LookAt(m_vTargetLocation);
	}

	/// <summary>
	/// With a target, only arrival at that target is tested and UpdateCollisions is not run.
	/// Without a target, collisions are swept before each move, and a handled collision ends the
	/// frame.
	/// </summary>
	protected virtual void LateUpdate()
	{
		if (!m_bIsFired)
		{
			return;
		}

		// Update target and tracking location.
		// Custom projectile behaviors that need to not just track directly at a target
		// should override this LateUpdate
		if (m_target)
		{
			bool exclude = DoesAbilityExcludeEffect(m_target);
			if (m_targetActorData)
			{
				// A target that is dead, not attackable or excluded by the ability ends the flight
				// without an impact.
				if (m_targetActorData.IsDead || !m_targetActorData.IsAttackable || exclude)
				{
					DestroyProjectile();
					return;
				}
			}

			if (m_targetTransform && m_vTargetLocation != m_targetTransform.position)
			{
				m_vTargetLocation = m_targetTransform.position;
			}

            // don't turn towards exclude layer target, so going straight a last blink
            if (!exclude)
			    m_thisTransform.LookAt(m_vTargetLocation);
		}

		else if (UpdateCollisions())
		{
			return;
		}

		// Move at velocity
		Vector3 vDirection = m_thisTransform.forward;
		// Steps along the current facing; a reflection earlier in this frame only changes the
		// facing, which takes effect next frame.
		Vector3 vNewPosition = m_thisTransform.position + (vDirection * (Time.deltaTime * m_fVelocity));
		// If we've passed the target, snap to it (So we don't fly away from it every frame).
		float dot = Vector3.Dot (m_thisTransform.forward, (m_vTargetLocation - vNewPosition));
		// A dot product of zero or less means the step reaches or passes the target. Example:
		// forward (0,0,1), target z 5, step to z 5.2 gives -0.2, so the position snaps to z 5.
		if (dot <= 0f)
		{
			vNewPosition = m_vTargetLocation;
		}

		float distance = Vector3.Distance( vNewPosition, m_vTargetLocation);
		
		// Check for collider first
		if (dot <= 0f || distance <= m_fCollisionRadius)
		{
			// With no target, arriving at the location destroys the projectile without any impact
			// effect.
			bool bDestroyProjectile = true;
			if (m_target)
			{
				if(Reflectable && IsReflectingProjectiles(m_target))
				{
					ReflectProjectile(m_target);
					bDestroyProjectile = false;
				}
				else
				{
					PlayImpactEffect();
					CreateImpactObject();

					// When the area sphere already contained the target, ApplyAOE has applied the
					// effect to it, so OnFinalCollision and OnCollisionsComplete are not called
					// again.
					if (!ApplyAOE(m_target))
					{
						OnFinalCollision(m_target);
						OnCollisionsComplete();
					}
				}
			}
			
			if (bDestroyProjectile)
			{
				DestroyProjectile();
				return;
			}
		}

		// Recorded before moving so the next frame's sweep covers the segment just travelled.
		m_vPreviousPosition = m_thisTransform.position;
		m_thisTransform.position = vNewPosition;

		UpdateFollowFX();
	}

	public virtual void UpdateFollowFX()
	{
		if (m_followFXTrans != null)
		{
			m_followFXTrans.position = m_thisTransform.position;
			m_followFXTrans.rotation = m_thisTransform.rotation;
		}
	}

	/// <summary>
	/// Valid only when the object carries a DataCacheBehavior whose ActorData is attackable.
	/// </summary>
	protected virtual bool IsValidTarget(GameObject a_target)
	{
		DataCacheBehavior dcb = a_target.GetComponent<DataCacheBehavior>();
		if (dcb != null && dcb.ActorData != null && dcb.ActorData.IsAttackable)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Collects non-trigger colliders on the actor and fodder layers around the projectile and
	/// calls OnFinalCollision on each one's core object. An object with several colliders is
	/// therefore processed once per collider. Returns whether a_target was among them, and always
	/// returns false for a null target.
	/// </summary>
	private bool ApplyAOE(GameObject a_target)
	{
		bool hitTarget = false;
		if (m_fAOE > 0.0f)
		{
			Collider[] cols = Physics.OverlapSphere(m_thisTransform.position, m_fAOE,
				(int)Constants.ACTOR_MASK | (int)Constants.FODDER_MASK);
			foreach (Collider col in cols)
			{
				if (col.isTrigger)
					continue;

				GameObject hitObject = CoreObject.GetCoreObject(col.gameObject);
				if (a_target != null && a_target == hitObject)
				{
					hitTarget = true;
				}

				OnFinalCollision(hitObject);
			}
		}

		return hitTarget;
	}

	/// <summary>
	/// Returns true only after the projectile has been detonated or destroyed, which tells
	/// LateUpdate to stop. The first collision that returns true ends the checks.
	/// </summary>
	public virtual bool UpdateCollisions()
	{
		// Collision checks
		Vector3 dir = m_thisTransform.position - m_vPreviousPosition;
		dir.Normalize();

		float dist = Vector3.Distance(m_vPreviousPosition, m_thisTransform.position);

		// mark that this grenade has risen above ground and can now explode upon contact with ground
		if (m_thisTransform.position.y > m_fGroundHeight)
		{
			m_bIsPrimed = true;
		}

		// if grenade (primed to explode from ground contact) falls below ground level
		if (m_thisTransform.position.y < m_fGroundHeight && m_bIsPrimed)
		{
			DetonateProjectile();
			return true;
		}

		int layerMask = (int)Constants.ACTOR_MASK | (int)Constants.OBSTACLE_MASK;
		// Overlaps at the previous position are kept in a list so the sweep below can skip
		// colliders already handled here.
		List<Collider> overlaps = new List<Collider>(Physics.OverlapSphere(m_vPreviousPosition, m_fCollisionRadius, layerMask));
		foreach (Collider collider in overlaps)
		{
			if (HandleCollision(collider))
			{
				return true;
			}
		}

		RaycastHit[] hits = Physics.SphereCastAll(m_vPreviousPosition, m_fCollisionRadius, dir, dist, layerMask);
		foreach (RaycastHit hit in hits)
		{
			if(overlaps.Contains(hit.collider))
				continue;
		
			if (HandleCollision(hit.collider, hit.point))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Checks run in this order: triggers are ignored, obstacles detonate the projectile,
	/// non-actors may redirect through a shield to its owner, and the owner and target are skipped.
	/// Then the projectile reflects, pierces, or makes its final hit. It returns true only when the
	/// projectile was destroyed.
	/// </summary>
	protected virtual bool HandleCollision(Collider a_collider, Vector3? a_vHitPoint = null)
	{
		if (a_collider == null
		    || a_collider.gameObject == null
		    || a_collider.isTrigger)
		{
			return false;
		}

		ShieldBehavior shield = null;
		GameObject collidedObj = CoreObject.GetCoreObject(a_collider.gameObject);

		// if this projectile hits an obstacle layer, it will just destroy itself where it is instead of continuing on
		if (a_collider.gameObject.layer == Constants.OBSTACLE_LAYER)
		{
			DetonateProjectile();
			return true;
		}

		// Skip if we haven't hit an actor or shield
		if (!IsValidTarget(collidedObj))
		{
			// A shield with a valid owner redirects the hit to that owner. The shield is kept so a
			// final hit damages the shield instead of applying the effect.
			shield = collidedObj.GetComponent<ShieldBehavior>();
			if (shield != null && shield.Owner)
			{
				if (!IsValidTarget(shield.Owner))
				{
					return false;
				}
				else
				{
					collidedObj = shield.Owner;
				}
			}
			else
			{
				return false;
			}
		}

		// Skip self-collisions with the projectile or our owner or target
		if (collidedObj == gameObject || collidedObj == m_owner || collidedObj == m_target)
		{
			return false;
		}

		// Check if we've hit the projectile while reflecting them
		if (Reflectable && IsReflectingProjectiles(collidedObj))
		{
			if (shield)
			{
				// A reflecting owner behind a shield still costs the shield Strength health.
				shield.DecrementHealth(Strength, true, a_vHitPoint);
			}

			ReflectProjectile(collidedObj);
		}

		// Check if we pierce this actor type
		else if (ShouldPierce(collidedObj))
		{
			OnPiercingCollision(collidedObj);
		}

		//Apply the projectile damage or AOE if it should impact on this actor type
		else if (ShouldHit(collidedObj))
		{
			PlayImpactEffect();
			CreateImpactObject();

			// A shield absorbs the hit: only its health drops, and no area effect or effect on the
			// owner is applied.
			if(shield)
			{
				shield.DecrementHealth(Strength, true, a_vHitPoint);
			}
			else if (!ApplyAOE(collidedObj))
			{
				OnFinalCollision(collidedObj);
			}

			OnCollisionsComplete();

			DestroyProjectile();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Applies the effect once per object. The projectile's position is recorded so ApplyEffect
	/// uses it as the target position.
	/// </summary>
	protected virtual void OnPiercingCollision(GameObject a_collidedObj)
	{
		if (!a_collidedObj || m_hitObjectList.Contains(a_collidedObj))
		{
			return;
		}

		if (m_thisTransform)
		{
			ImpactPosition = m_thisTransform.position;
		}
		m_hitObjectList.Add(a_collidedObj);
		ApplyEffect(a_collidedObj);
		m_iCurrentHits++;
	}

	/// <summary>
	/// The FX is placed at the target's aim transform if there is one, else at the projectile, else
	/// at the target location. The pooled FX is returned after m_impactLifeTime, and the camera
	/// shake is read from the prefab on each call.
	/// </summary>
	protected virtual void PlayImpactEffect()
	{
		if (m_impactFXPrefab != null)
		{
			Vector3 impactPosition = m_vTargetLocation;

			if (m_targetTransform)
			{
				impactPosition = m_targetTransform.position;
			}
			
			else if (m_thisTransform)
			{
				impactPosition = m_thisTransform.position;
			}

			GameObject impactFX = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_impactFXPrefab);
			if (impactFX != null)
			{
				Transform impactFXTransform = impactFX.transform;
				impactFXTransform.position = impactPosition;
				impactFXTransform.rotation = Quaternion.identity;
				PoolManager.RestartParticleSystems(impactFX);
				new PoolManager.TimedReturnObject(impactFX, m_impactLifeTime);
			}
		}

		if (m_shakeCameraDataPrefab != null)
		{
			m_shakeCameraData = m_shakeCameraDataPrefab.GetComponent<ShakeCameraData>();
			if (m_shakeCameraData != null)
			{
				MonsterClient.Instance.MonsterActorView.PlayCameraShake(m_shakeCameraData);
			}
		}

		AudioManager.Instance().Play(this, m_impactSound.m_soundGroup, m_impactSound.m_soundBank);
	}

	/// <summary>
	/// Empty hook, called after a final hit resolves and before destruction.
	/// </summary>
	protected virtual void OnCollisionsComplete()
	{

	}

	/// <summary>
	/// Applies the effect only when the owner, the effect and the hit object are all present.
	/// </summary>
	protected virtual void OnFinalCollision(GameObject a_collidedObj, float a_fEffectDelay = 0.0f)
	{
		if(m_owner != null && m_pEffect != null && a_collidedObj != null)
		{
			ApplyEffect(a_collidedObj, a_fEffectDelay);
		}
	}
	
	/// <summary>
	/// Needs an EffectBehavior in the object's children, otherwise nothing happens. The effect is
	/// cloned so each target receives its own copy. The target position is ImpactPosition if set,
	/// else the object's position; a positive delay schedules the effect instead of applying it at
	/// once.
	/// </summary>
	protected virtual void ApplyEffect(GameObject a_pTargetObject, float a_fEffectDelay = 0.0f)
	{
		if (!a_pTargetObject)
		{
			return;
		}

		EffectBehavior eB = a_pTargetObject.gameObject.GetComponentInChildren< EffectBehavior >();
		if (eB)
		{
			MonsterEffect clonedEffect = m_pEffect.Clone();

			EventParticipant participant = new EventParticipant();
			var effectEventData = new EffectEventData();

			// The original firer gets the credit, even after a reflection has changed m_owner.
			effectEventData.SetOwner(m_startOwner != null ? m_startOwner : m_owner);
			effectEventData.SetOriginationPos(effectEventData.GetOwner().transform.position);
			effectEventData.SetTarget(a_pTargetObject);
            if (ImpactPosition != null)
            {
                effectEventData.SetTargetPosition(ImpactPosition.Value);
            }
            else
            {
                effectEventData.SetTargetPosition(a_pTargetObject.transform.position);
            }
			effectEventData.SetEffect(clonedEffect);
			participant.AddData(effectEventData);

            // We may not have ability data if this projectile wasn't invoked by an Ability (all non-attacks or capture pts, for example)
            if (Ability != null)
		    {
                var abilityData = new AbilityData();
		        abilityData.Instance = Ability;
                abilityData.SetAbilityId(Ability.Template.AbilityId);
                participant.AddData(abilityData);
            }

			if (a_fEffectDelay > 0.0f)
			{
				eB.ApplyDelayedEffect(participant, clonedEffect, a_fEffectDelay);
			}
			else
			{
				eB.ApplyEffect(participant, clonedEffect);
			}

            // Show death FX, destroy projectile and target, and return
            if (m_startOwner != m_owner && a_pTargetObject == m_startOwner)
            {
				MonsterClientUtility.KillObject(m_owner, m_startOwner);
            }
		}
	}

	/// <summary>
	/// Piercing requires piercing enabled, the hit limit not yet reached, no ability exclusion, and
	/// the object's actor type in the pierce list. With OnlyAttackEnemies and a known OwnerTeam,
	/// objects on the owner's team are rejected; objects without a TeamBehavior pass.
	/// </summary>
	protected bool ShouldPierce(GameObject a_pObject)
	{
		if (!m_bIsPiercing || ReachedMaxHits() || DoesAbilityExcludeEffect(a_pObject))
		{
			return false;
		}

		ActorData actorData = a_pObject.GetComponent<ActorData>();
		if (actorData != null && m_pActorsToPierce != null && m_pActorsToPierce.Contains(actorData.m_ActorType))
		{
			if (OnlyAttackEnemies && OwnerTeam != TeamManager.TeamNum.NONE)
			{
				var teamBehavior = a_pObject.GetComponent<TeamBehavior>();
				return teamBehavior == null
				    || teamBehavior.GetTeamNum() != OwnerTeam;
			}

			return true;
		}

		return false;
	}

	protected bool ShouldHit(GameObject a_pObject)
	{
		// pierce priority over hit
		if (m_bIsPiercing && ShouldPierce(a_pObject) && ReachedMaxHits())
		{
			return true;
		}

		// HandleCollision tests piercing first, so this is reached only for objects that will not
		// be pierced. The actor-type and team rules here match ShouldPierce but use the hit list.
		if (DoesAbilityExcludeEffect(a_pObject))
		{
			return false;
		}

		ActorData actorData = a_pObject.GetComponent<ActorData>();
		if (actorData != null && m_pActorsToHit != null && m_pActorsToHit.Contains(actorData.m_ActorType))
		{
			if (OnlyAttackEnemies && OwnerTeam != TeamManager.TeamNum.NONE)
			{
				var teamBehavior = a_pObject.GetComponent<TeamBehavior>();
				return teamBehavior == null
				       || teamBehavior.GetTeamNum() != OwnerTeam;
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Excludes an object only when the ability is movement-layer restricted and the object's
	/// MoveToBehavior is on a layer the ability cannot impact; objects without MoveToBehavior are
	/// never excluded.
	/// </summary>
	protected bool DoesAbilityExcludeEffect(GameObject a_pObject)
	{
		if (Ability != null && Ability.Template != null && a_pObject != null)
		{
			AbilityTemplate template = Ability.Template;
			if (template.IsMovementLayerRestricted)
			{
				MoveToBehavior moveTo = a_pObject.GetComponent<MoveToBehavior>();
				if (moveTo && !template.CanImpact(moveTo.ActiveMovementLayer))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// With MaxHits 3, this becomes true once three distinct objects have been pierced.
	/// </summary>
	protected bool ReachedMaxHits()
	{
		if (m_iMaxHits <= 0)
			return false;

		if (m_hitObjectList.Count >= m_iMaxHits)
			return true;
		
		return false;
	}	

	/// <summary>
	/// Walks up to the topmost parent; a null input returns null.
	/// </summary>
	protected GameObject GetRoot(GameObject a_object)
	{
		Transform tran = null;
		while( true )
		{
			if (a_object == null)
				break;
			
			tran = a_object.transform;
			if (tran == null || tran.parent == null)
				break;
			
			a_object = tran.parent.gameObject;
		}
		
		return a_object;
	}

	protected void DetonateProjectile()
	{
		// A null target sends OnFinalCollision to every object in the area radius.
		ApplyAOE(null);
		PlayImpactEffect();
		CreateImpactObject();
		DestroyProjectile();
	}
	
	/// <summary>
	/// A pooled projectile returns itself and its trail to the pool. Otherwise the trail is
	/// returned and the whole hierarchy root is destroyed. Clearing m_followFXTrans prevents the
	/// trail from being returned twice.
	/// </summary>
	protected void DestroyProjectile()
	{
		if (MonoSingleton<BaseClient>.Instance != null && MonoSingleton<BaseClient>.Instance.PoolManager.IsPooledObject(gameObject))
		{
			if (m_followFXTrans != null)
			{
				MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_followFXTrans.gameObject);
				m_followFXTrans = null;
			}
			
			MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(gameObject);
		}
		else
		{
			if (m_followFXTrans != null)
			{
				MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_followFXTrans.gameObject);
				m_followFXTrans = null;
			}
			
			Destroy(GetRoot(gameObject));
		}
	}
	
	#endregion
	
	#region Static Helper Methods
	
	/// <summary>
	/// Uses the same aim-point lookup as the Target setter but changes no state; a null input
	/// returns null.
	/// </summary>
	public static Transform GetImpactTransform( GameObject a_object )
	{
		Transform targetTran = null;
		if (a_object != null)
		{
			Transform[] transforms = a_object.GetComponentsInChildren<Transform>(true);
			foreach (Transform t in transforms)
			{
				if (t.name == Constants.PROJECTILE_TARGET_TRANSFORM)
				{
					targetTran = t;
					break;
				}
			}
			
			// If there is no target transform, just default to the target itself
			if (targetTran == null)
				targetTran = a_object.transform;
		}
		
		return targetTran;
	}
	
	#endregion
	
	#region Editor Only
	
	/// <summary>
	/// Draws the collision sphere, the target point, the facing as a magenta arrow and the last
	/// movement direction as a yellow arrow.
	/// </summary>
	protected virtual void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere( m_thisTransform.position, m_fCollisionRadius );
		Gizmos.DrawSphere( m_vTargetLocation, 1.0f );
		DrawArrow.ForGizmo(m_thisTransform.position, m_thisTransform.forward, Color.magenta, 0.25f, 20.0f);
		Vector3 dir = m_thisTransform.position - m_vPreviousPosition;
		dir.Normalize();
		DrawArrow.ForGizmo(m_vPreviousPosition, dir, Color.yellow, 0.25f, 20.0f);
	}
	
	#endregion
}
