using System;
using System.Collections;
using System.Collections.Generic;
using Platform;
using Store;
using UnityEngine;

/// <summary>
/// Client specific utility functions.
/// </summary>
public static class MonsterClientUtility
{
	/// <summary>
	/// The sm_override low memory.
	/// </summary>
	private static bool? sm_overrideLowMemory;

	/// <summary>
	/// Determines a device has low memory.
	/// </summary>
	/// <returns>True if the device does not have much device memory to spare.</returns>
	public static bool LowMemoryDevice()
	{
		// The override, once set, always wins over the measured size; with no override, a device
		// reporting 512 MB or less counts as low memory.
		return sm_overrideLowMemory.HasValue ? sm_overrideLowMemory.Value : UnityEngine.SystemInfo.systemMemorySize <= 512;
	}

	/// <summary>
	/// Overrides the low memory for use in performance profiling and testing.
	/// </summary>
	/// <param name="a_lowMemory">If set to <c>true</c> a_low memory.</param>
	public static void SetOverrideLowMemory(bool a_lowMemory)
	{
		// There is no way to clear the override once set, so the measured size is never consulted
		// again for the rest of the session.
		sm_overrideLowMemory = a_lowMemory;
	}

	/// <summary>
	/// Coin toss, random true/false
	/// </summary>
	/// <returns></returns>
	public static bool RandomBoolean()
	{
		// A value of exactly 0.5 returns false, so the two outcomes are split at a strict
		// greater-than.
		if(UnityEngine.Random.value > 0.5f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Damage an GameObject.
	/// </summary>
	/// <param name="a_attacker">The game object attacking the target.</param>
	/// <param name="a_target">The target to attack.</param>
	/// <param name="a_damage">The amount of damage to inflict on the target.</param>
	/// <param name="a_damageFlags">The DamageFlags associated with the attack.</param>
	/// <param name="a_crit">Whether or not the attack is critical.</param>
	/// <param name="a_evisOverride">get an EVIS upgrade.</param>
	public static void DamageObject(UnityEngine.GameObject a_attacker, UnityEngine.GameObject a_target, int a_damage, DamageFlag a_damageFlags, bool a_crit = false, bool a_evisOverride = false)
	{
		// The attacker is recorded as both attacker and source, so this path cannot express damage
		// coming from a separate projectile or effect object.
		AttackData attackData = new AttackData();
		attackData.SetAttacker(a_attacker);
		attackData.SetSource(a_attacker);
		attackData.SetDamage(a_damage);
		attackData.SetDamageFlags(a_damageFlags);
		attackData.SetIsCritical(a_crit);
		attackData.SetEviscerate(a_evisOverride);

		EffectResultData resultData = new EffectResultData();
		resultData.SetEvent(Events.EVENT_ON_ATTACK);
		resultData.SetTarget(a_target);
		resultData.SetOriginator(a_attacker);
	
		// Damage is not applied here; it is routed as an attack event to the target, and whatever
		// listens there decides the outcome.
		EventManager.NotifyEvent(a_target, Events.EVENT_ON_ATTACK,  attackData,  resultData);
	}

	/// <summary>
	/// gets the 3D point based on a given 2D (x,y) input
	/// </summary>
	/// <param name="a_point">mouse point in screen space</param>
	/// <returns>the 3D point based on the mouse position</returns>
	public static UnityEngine.Vector3 GetPoint(UnityEngine.Vector2 a_point)
	{
		UnityEngine.RaycastHit hit;
		// The ray starts from the BaseClient game camera, so that singleton must already exist
		// when this is called.
		UnityEngine.Ray ray = MonoSingleton<BaseClient>.Instance.GameCamera.ScreenPointToRay(a_point);

		// The raycast result is ignored; on a miss the hit stays default, so the returned point is
		// Vector3.zero rather than null.
		UnityEngine.Physics.Raycast(ray, out hit, 1000.0f, (int)Constants.COLLIDER_MASK);
		UnityEngine.Vector3 point = hit.point;
		return point;
	}

	/// <summary>
	/// Gets the reflected angle of a_movingObject to a_staticObject
	/// </summary>
	/// <returns>Vector3 normalized reflected vector</returns>
	/// <param name="a_staticObject">A_static object.</param>
	/// <param name="a_movingObject">A_moving object.</param>
	/// <param name="a_bMaintainForwardVector"> True if we should maintain the forward vector, false for a full reflection off the surface.</param>
	/// <param name="a_bDrawDebug"> Draws the debug lines for the reflection.</param>
	public static Vector3? GetReflectedAngle(GameObject a_staticObject, GameObject a_movingObject, Vector3? a_vContactPoint, bool a_bMaintainForwardVector = false, bool a_bDrawDebug = false)
	{
		Vector3? returnVect = null;

		Vector3 moveObjectCenter = Vector3.zero;
		Vector3 staticObjectCenter = Vector3.zero;

		if (a_staticObject && a_movingObject)
		{
			Transform staticObjectTransform = a_staticObject.transform;
			Transform moveObjectTransform = a_movingObject.transform;

			// When the mover has a CharacterController, its center is converted through
			// TransformPoint, so rotation and scale are applied to the offset.
			var movingObjectdataCache = a_movingObject.gameObject.GetComponent<DataCacheBehavior>();
			if (movingObjectdataCache && movingObjectdataCache.CharacterController)
			{
				moveObjectCenter = moveObjectTransform.TransformPoint(movingObjectdataCache.CharacterController.center);
			}
			else
			{
				moveObjectCenter = moveObjectTransform.position;
			}

			// A center below ground is lifted to y = 1 so the ray toward the other object does not
			// start under the floor.
			if (moveObjectCenter.y < 0.0f)
			{
				moveObjectCenter.y = 1.0f;
			}

			var staticObjataCache = staticObjectTransform.gameObject.GetComponent<DataCacheBehavior>();
			if (staticObjataCache && staticObjataCache.CharacterController)
			{
				// The static center adds the controller offset in world space with no rotation or
				// scale, unlike the moving object above.
				staticObjectCenter = staticObjectTransform.position + staticObjataCache.CharacterController.center;
			}
			else
			{
				staticObjectCenter = staticObjectTransform.position;
			}

			if (staticObjectCenter.y < 0.0f)
			{
				staticObjectCenter.y = 1.0f;
			}

			Vector3 vDirVectWithContactToStatic = staticObjectCenter - moveObjectCenter;
			Vector3 vContactPoint = Vector3.zero;
			Vector3 vContactNormal = Vector3.zero;
			Vector3 vMoveForwardVect = moveObjectTransform.forward;
			Vector3 vReflectWithForwardVect = Vector3.zero;
			// The forward is already in world space, so it is used as the heading directly.
			Vector3 vMoveDirection = vMoveForwardVect;

			RaycastHit hit;
			// The raycast has no layer mask and a 100 unit limit, so any collider between the two
			// centers, including the mover's own, can become the contact.
			if (Physics.Raycast(moveObjectCenter, vDirVectWithContactToStatic, out hit, 100.0f))
			{
				vContactPoint = hit.point;
				vContactNormal = hit.normal;
			}
			else
			{
				// If we didn't get a contact point, just use the center point of the object (incase of calculation issues, etc)
				vContactPoint = staticObjectCenter;
				vContactNormal = vDirVectWithContactToStatic.normalized;
			}

			Vector3 vVectorFromContactToMoveCenter = vContactPoint - moveObjectCenter;

			// With a forward-preserving request and a mover heading away from the static object,
			// the result is the direction from the static center back toward the mover rather than
			// a reflection.
			if (a_bMaintainForwardVector && Vector3.Dot(vMoveDirection, vDirVectWithContactToStatic) < 0.0f)
			{
				vReflectWithForwardVect = vDirVectWithContactToStatic * -1.0f;
			}
			else
			{
				// This uses hit.normal, not vContactNormal, so when the raycast missed the normal
				// is Vector3.zero and the reflection returns the input direction unchanged.
				vReflectWithForwardVect = Vector3.Reflect(vVectorFromContactToMoveCenter.normalized, hit.normal); //Full reflection
			}

			float fMagnitude = vVectorFromContactToMoveCenter.magnitude;

			returnVect = vReflectWithForwardVect;

			// Debug Code
			if (a_bDrawDebug)
			{
				Vector3 vDirVect = vContactPoint + vContactNormal * fMagnitude;
				Vector3 vReflectVect = vReflectWithForwardVect * fMagnitude;

				DrawArrow.ForDebug(vContactPoint, vReflectVect, 5.0f, Color.cyan, 2.0f, 20.0f);
				DrawArrow.ForDebug(moveObjectCenter, vMoveForwardVect * fMagnitude, 5.0f, Color.yellow, 2.0f, 20.0f);
			}
		}

		// Null only when either object is missing; otherwise a vector is always returned.
		return returnVect;
	}

	/// <summary>
	/// Kill an GameObject.
	/// </summary>
	/// <param name="a_attacker">The game object attacking the target.</param>
	/// <param name="a_target">The target to attack.</param>
	/// <param name="a_countScore">Whether the damage counts toward the player's score.</param>
	/// <param name="a_evisOverride">Whether or not the skill get an EVIS upgrade.</param>
	public static void KillObject(UnityEngine.GameObject a_attacker, UnityEngine.GameObject a_target, bool a_countScore = false, bool a_evisOverride = false)
	{
        // Both branches send 99999999 damage that skips resistance and crits and is flagged as
        // damage over time; the only difference is the no-score flag.
        if (a_countScore)
        {
            DamageObject(a_attacker, a_target, 99999999, 
                DamageFlag.DF_DAMAGEOVERTIME | DamageFlag.DF_IGNORERESIST | DamageFlag.DF_NOCRIT, false, a_evisOverride);
        }
        else
        {
            DamageObject(a_attacker, a_target, 99999999,
                DamageFlag.DF_NOSCORE | DamageFlag.DF_DAMAGEOVERTIME |
                DamageFlag.DF_IGNORERESIST | DamageFlag.DF_NOCRIT, false, a_evisOverride);
        }
	}

	/// <summary>
	/// Revives the monster.
	/// Resets attributes, stops pending attacks, and inserts monster at starting location. 
	/// </summary>
	/// <param name="a_monster">A_monster.</param>
	public static void ReviveMonster(GameObject a_monster)
	{
		// Each guard below exits silently, so a monster missing a later component keeps the resets
		// already applied but skips the view update and the revive log.
		if (MonsterClient.Instance == null)
		{
			return;
		}

		if (a_monster == null)
		{
			return;
		}

		if (!a_monster.CompareTag(Constants.TAG_MONSTER))
		{
			return;
		}

		ActorData actorData = a_monster.GetComponent<ActorData>();
		if (actorData == null)
		{
			return;
		}

		// Health and state are reset, and the revive event is raised, only for a dead monster; a
		// live one still gets its cooldowns, movement and animation reset.
		if (actorData.IsDead)
		{
			actorData.Reset();
			EventManager.NotifyEvent(a_monster, Events.EVENT_ON_REVIVE);
		}

		AbilityBehavior abilityBehavior = a_monster.GetComponent<AbilityBehavior>();
		if (abilityBehavior == null)
		{
			return;
		}

		abilityBehavior.ResetAllCooldowns();

		MoveToBehavior moveToBehavior = a_monster.GetComponent<MoveToBehavior>();
		if (moveToBehavior == null)
		{
			return;
		}

		moveToBehavior.Reset();

		AnimationBehavior animBehavior = a_monster.GetComponent<AnimationBehavior>();
		if (animBehavior == null)
		{
			return;
		}

		animBehavior.ResetData();

		MonsterActorView view = MonsterClient.Instance.MonsterActorView;
		if (view)
		{
			view.OnMonsterRevived(a_monster);
		}

		MonsterClient.Instance.LogRevive(a_monster);
	}

	/// <summary>
	/// Revives the active monsters.  Usually called on logging back in, or initial loading
	/// </summary>
	public static void ReviveActiveMonsters()
	{
		// sanity check
		if (MonsterClient.Instance == null)
		{
			return; 
		}

		// Every entry in MonsterObjects is passed through, and ReviveMonster filters out null or
		// non-monster objects itself.
		foreach (GameObject monsterObject in MonsterClient.Instance.MonsterObjects)
		{
			ReviveMonster(monsterObject);
		}
	}

	/// <summary>
	/// Prevent interaction with an object by toggling all colliders.
	/// </summary>
	/// <param name="a_target">The <see cref="UnityEngine.GameObject"/> with collidable children.</param>
	/// <param name="a_bEnable">True to enable collisions, false to disable collisions.</param>
	public static void ToggleColliders(GameObject a_target, bool a_bEnable)
	{
		if (a_target)
		{
			Collider[] colliders = a_target.GetComponentsInChildren<Collider>();
			if (colliders.Length > 0)
			{
				foreach (Collider collider in colliders)
				{
					collider.enabled = a_bEnable;
				}
			}
		}
	}

    public static void DetachFromTilemap(GameObject a_target)
    {
        if (a_target)
        {
            TileOccupant tileOccupant = a_target.GetComponentInChildren<TileOccupant>();
            if (tileOccupant)
            {
                tileOccupant.UnblockTile();
            }
        }
    }

	/// <summary>
	/// Prevents interaction with an object by toggling all of the children renderers.
	/// </summary>
	/// <param name="a_target">The <see cref="UnityEngine.GameObject"/> with renderable children.</param>
	/// <param name="a_bEnabled">True to enable rendering, false to disable rendering.</param>
	public static void ToggleRendering(GameObject a_target, bool a_bEnabled)
	{
		if (a_target)
		{
			MeshRenderer[] renderers = a_target.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer renderer in renderers)
			{
				renderer.enabled = a_bEnabled;
			}
		}
	}

	/// <summary>
	/// Determines whether one GameObject has line of sight toward another
	/// </summary>
	/// <returns><c>true</c> if has line of sight the specified a_object a_target a_radius a_blockingTags a_blockingLayers; otherwise, <c>false</c>.</returns>
	/// <param name="a_object">A_object.</param>
	/// <param name="a_target">A_target.</param>
	/// <param name="a_radius">A_radius.</param>
	/// <param name="a_layerMask">A_layer mask.</param>
	/// <param name="a_blockingTags">A_blocking tags.</param>
	/// <param name="a_blockingLayers">A_blocking layers.</param>
	public static bool HasLineOfSight(GameObject a_object, GameObject a_target, float a_radius, int a_layerMask, string[] a_blockingTags, params int[] a_blockingLayers)
	{
		if (a_object != null && a_target != null)
		{
			Vector3 pos = a_object.transform.position;
			Vector3 dir = a_target.transform.position - pos;
			// The direction is flattened to the ground plane, so height differences never affect
			// line of sight.
			dir.y = 0.0f;

			return HasLineOfSight(a_object, a_target, dir, a_radius, a_layerMask, a_blockingTags, a_blockingLayers);
		}
		
		return false;
	}

	/// <summary>
	/// Determines whether a GameObject has line of sight in a specific direction
	/// </summary>
	/// <returns><c>true</c> if has line of sight the specified a_object a_target a_blockingTags a_blockingLayers; otherwise, <c>false</c>.</returns>
	/// <param name="a_object">A_object.</param>
	/// <param name="a_target">A_target.</param>
	/// <param name="a_blockingTags">A_blocking tags.</param>
	/// <param name="a_blockingLayers">A_blocking layers.</param>
	public static bool HasLineOfSight(GameObject a_object, GameObject a_target, Vector3 a_direction, float a_radius, int a_layerMask, string[] a_blockingTags, params int[] a_blockingLayers)
	{
		if (a_object != null && a_target != null)
		{
			Vector3 pos = a_object.transform.position;
			Vector3 dir = a_target.transform.position - pos;
			dir.y = 0.0f;

			// The distance is the flattened distance to the target, even when a different
			// direction is passed in.
			float losDist = dir.magnitude; // line of sight distance

			// The overlap check catches blockers already touching the start point, which a sphere
			// cast does not report.
			Collider[] overlaps = Physics.OverlapSphere(pos, a_radius);
			if (overlaps != null && overlaps.Length > 0)
			{
				// Overlaps have no hit point, so the nearest point of each overlap's bounds is used,
				// making any tagged or layered overlap closer than the target count as blocking.
				foreach (Collider overlap in overlaps)
				{
					Vector3 hitPoint = overlap.ClosestPointOnBounds(pos);
					if (BlocksLOS(overlap, a_object, a_target, losDist, hitPoint, a_blockingTags, a_blockingLayers))
					{
						return false;
					}
				}
			}

			// The cast uses the caller's direction but the distance to the target, so a direction
			// that does not point at the target checks the wrong line.
			RaycastHit[] hits = Physics.SphereCastAll(pos, a_radius, a_direction, losDist, a_layerMask);
			if (hits != null && hits.Length > 0)
			{
				foreach (RaycastHit hit in hits)
				{
					if (BlocksLOS(hit.collider, a_object, a_target, losDist, hit.point, a_blockingTags, a_blockingLayers))
					{
						return false;
					}
				}
			}
	
			return true;
		}
		
		return false;
	}

	private static bool BlocksLOS(Collider a_collider, GameObject a_object, GameObject a_target, float a_losDistance, Vector3 a_hitPoint, string[] a_blockingTags, int[] a_blockingLayers)
	{
		if (a_collider == null)
		{
			return false;
		}

		// Triggers, the viewer and the target itself never block sight.
		if (a_collider.isTrigger)
		{
			return false;
		}

		GameObject hitObject = a_collider.gameObject;
		if (hitObject == null)
		{
			return false;
		}

		if (hitObject == a_object)
		{
			return false;
		}

		if (hitObject == a_target)
		{
			return false;
		}

		Vector3 pos = a_object.transform.position;
		
		if (a_blockingTags != null)
		{
			foreach (string blockingTag in a_blockingTags)
			{
				if (hitObject.CompareTag(blockingTag))
				{
					Vector3 vecToTarget = a_hitPoint - pos;
					vecToTarget.y = 0.0f;
					
					// A blocker counts only when it lies strictly closer on the ground plane than
					// the target; one at or beyond the target's distance is ignored.
					if (vecToTarget.magnitude < a_losDistance)
					{
						return true;
					}
				}
			}
		}

		// A collider blocks if it matches either a blocking tag or a blocking layer; null lists
		// simply skip that test.
		if (a_blockingLayers != null)
		{
			foreach (int blockingLayer in a_blockingLayers)
			{
				if (hitObject.layer == blockingLayer)
				{
					Vector3 vecToTarget = a_hitPoint - pos;
					vecToTarget.y = 0.0f;
					
					if (vecToTarget.magnitude < a_losDistance)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	public class RaycastHitDistanceSort :
		IComparer<RaycastHit>
	{
		public RaycastHitDistanceSort()
		{
		}

		public int Compare(RaycastHit a_left, RaycastHit a_right)
		{
			// Ascending order, nearest hit first.
			return a_left.distance.CompareTo(a_right.distance);
		}
	}

	/// <summary>
	/// Sorts the raycast hits by distance.
	/// </summary>
	/// <param name="a_hits">A_hits.</param>
	public static void SortRaycastHitsByDistance(ref RaycastHit[] a_hits)
	{
		if (a_hits != null)
		{
			// Array.Sort is not stable, so hits at equal distance can come out in any order.
			Array.Sort<RaycastHit>(a_hits, new RaycastHitDistanceSort());
		}
	}

	/// <summary>
	/// Determines whether damage of a_flatDamage + a_damageModifier * a_damageMult will kill an actor
	/// </summary>
	/// <returns><c>true</c> if the damage with of a_flatDamage + a_damageModifier * a_damageMult will kill the target; otherwise, <c>false</c>.</returns>
	/// <param name="a_participant">A_participant.</param>
	/// <param name="a_ownerData">A_owner data.</param>
	/// <param name="a_targetData">A_target data.</param>
	/// <param name="a_flatDamage">A_flat damage.</param>
	/// <param name="a_damageModifier">A_damage modifier.</param>
	/// <param name="a_damageMult">A_damage mult.</param>
	/// <param name="a_damageFlags">A_damage flags.</param>
	public static bool WillDamageKillTarget(EventParticipant a_participant, DataCacheBehavior a_ownerData, DataCacheBehavior a_targetData, float a_flatDamage, float a_damageModifier, float a_damageMult, ref DamageFlag a_damageFlags)
	{
		if (a_ownerData == null || a_ownerData.ActorData == null || a_targetData == null || a_targetData.ActorData == null)
		{
			return false;
		}

		// Example: flat 10, multiplier 2, modifier 5 gives 20 before the target's own damage
		// adjustments.
		float attackDamage = a_flatDamage + a_damageMult * a_damageModifier;
		// This may change the damage flags through the ref parameter, so callers see the flags the
		// real hit would carry.
		float ttlDamage = a_targetData.DamageBehavior.GetActualDamageAmount(a_participant, a_ownerData.gameObject, attackDamage, ref a_damageFlags, false);

		// Exactly matching the remaining health counts as a kill.
		return (ttlDamage >= a_targetData.ActorData.Health);
	}

	/// <summary>
	/// Determines if an actor is dead
	/// </summary>
	/// <returns><c>true</c> if an actor is dead; otherwise, <c>false</c>.</returns>
	/// <param name="a_actor">A_actor.</param>
	public static bool ActorIsDead(GameObject a_actor)
	{
		if (a_actor)
		{
			ActorData actorData = a_actor.GetComponent<ActorData>();
			if (actorData)
			{
				return actorData.IsDead;
			}
		}
		return false;
	}

	/// <summary>
	/// Gets the currency icon based on resource type
	/// </summary>
	/// <returns>A NGUI Texture of the icon</returns>
	/// <param name="a_resourceType">Resource type as defined in PlayerDataManager</param>
	public static NGUITexture GetCurrencyIcon(PlayerDataManager.ResourceType a_resourceType)
	{
		// Only the two listed resource types map to an icon; any other type returns null.
		if(MonoSingleton<BaseClient>.HasInstance == false || MonsterClient.Instance.ClientConstants == null)
		{
			return null;
		}
		NGUITexture retVal = null;
		if(a_resourceType == PlayerDataManager.ResourceType.RESOURCE_BASIC)
		{
			retVal = MonsterClient.Instance.ClientConstants.m_basicCurrencyIcon;
		}
		else if(a_resourceType == PlayerDataManager.ResourceType.RESOURCE_PREMIUM)
		{
			retVal = MonsterClient.Instance.ClientConstants.m_premiumCurrencyIcon;
		}
		return retVal;
	}

	/// <summary>
	/// Gets the icon based on the monster's element
	/// </summary>
	/// <returns>The element icon, or null if none was found.</returns>
	/// <param name="a_monster">A_monster.</param>
	public static NGUITexture GetElementIcon(MonsterDataInstance a_monster)
	{
		if(a_monster == null)
		{
			return null;
		}
		return GetElementIcon(a_monster.MonsterDataTemp);
	}

	/// <summary>
	/// Gets the icon based on the monster's element
	/// </summary>
	/// <returns>The element icon, or null if none was found.</returns>
	/// <param name="a_monsterTemplate">A_monster template.</param>
	public static NGUITexture GetElementIcon(MonsterDataTemplate a_monsterTemplate)
	{
		// Elements other than fire, volt and ice return null.
		if(MonoSingleton<BaseClient>.HasInstance == false || MonsterClient.Instance.ClientConstants == null || a_monsterTemplate == null)
		{
			return null;
		}
		
		NGUITexture retVal = null;
		switch (a_monsterTemplate.m_elementType) 
		{
			case ElementType.ELEMENT_FIRE:
				retVal = MonsterClient.Instance.ClientConstants.ElementFireIcon;
				break;
			case ElementType.ELEMENT_VOLT:
				retVal = MonsterClient.Instance.ClientConstants.ElementVoltIcon;
				break;
			case ElementType.ELEMENT_ICE:
				retVal = MonsterClient.Instance.ClientConstants.ElementIceIcon;
				break;
		}
		return retVal;
	}

	/// <summary>
	/// Schedules a local notification when the app is closed
	/// </summary>
	/// <param name="a_iSecondsToNotification">A_i seconds to notification.</param>
	/// <param name="a_iTimerId">A_i timer identifier.</param>
	/// <param name="a_sTitle">A_s title.</param>
	/// <param name="a_sData">A_s data.</param>
	public static void ScheduleLocalNotification(int a_iSecondsToNotification, int a_iTimerId, string a_sTitle, string a_sData)
	{
		if (MonsterClient.Instance && MonsterClient.Instance.PushNotification)
        {
            KIClientPN push = MonsterClient.Instance.PushNotification;
            push.CreateLocalNotification(a_sTitle, a_sData, a_iSecondsToNotification, a_iTimerId, false);
		}
	}

	/// <summary>
	/// Cancels the local notification.
	/// </summary>
	/// <param name="a_iTimerId">A_i timer identifier.</param>
	public static void CancelLocalNotification(int a_iTimerId)
	{
		if (MonsterClient.Instance && MonsterClient.Instance.PushNotification)
		{
			MonsterClient.Instance.PushNotification.CancelLocalNotification(a_iTimerId);
        }
    }

	/// <summary>
	/// Determines if the current device supports shadows.
	/// </summary>
	public static bool DeviceSupportsShadows()
	{
		return UnityEngine.SystemInfo.supportsShadows;
	}

	/// <summary>
	/// Disables the shadows of an object.
	/// </summary>
	/// <param name="a_object">The object in question.</param>
	/// <param name="a_disableCasting">True if we should disable the shadow casting.</param>
	/// <param name="a_disabledReceiving">True if we should disable the shadow receiving.</param>
	public static void DisableShadows(GameObject a_object, bool a_disableCasting, bool a_disabledReceiving)
	{
		// Asking to disable neither casting nor receiving is a no-op.
		if (a_object == null || (!a_disableCasting && !a_disabledReceiving))
		{
			return;
		}

		Renderer[] renderers = a_object.GetComponentsInChildren<Renderer>();
		if (renderers != null && renderers.Length > 0)
		{
			foreach (Renderer render in renderers)
			{
				if (render != null)
				{
					if (a_disableCasting)
					{
						render.castShadows = false;
					}

					if (a_disabledReceiving)
					{
						render.receiveShadows = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Checks to see if the shadow is enabled on a given object
	/// </summary>
	/// <param name="a_object">The object in question.</param>
	/// <param name="a_checkCasting">True if we should check for shadow casting.</param>
	/// <param name="a_checkReceiving">True if we should check for shadow receiving.</param>
	public static bool ShadowsEnabled(GameObject a_object, bool a_checkCasting, bool a_checkReceiving)
	{
		// Returns true as soon as any single renderer has a checked shadow setting on, not only
		// when all do.
		if (a_object == null || (!a_checkCasting && !a_checkReceiving))
		{
			return false;
		}
		
		Renderer[] renderers = a_object.GetComponentsInChildren<Renderer>();
		if (renderers != null && renderers.Length > 0)
		{
			foreach (Renderer render in renderers)
			{
				if (render != null)
				{
					// && binds tighter than ||, so each flag is checked only against its own
					// request.
					if (a_checkCasting && render.castShadows || a_checkReceiving && render.receiveShadows)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Determines whether the current loaded scene is the cave.
	/// </summary>
	public static bool IsCaveScene()
	{
		if (!MonoSingleton<BaseClient>.HasInstance)
		{
			return false;
		}

		// String.Compare is culture-sensitive and case-sensitive here, so the names must match in
		// case.
		return string.Compare(Constants.CAVE, MonsterClient.Instance.LoadedLevelName) == 0;
	}

	/// <summary>
	/// Determines whether the specified scenename is the cave.
	/// </summary>
	public static bool IsCaveScene(string a_sceneName)
	{
		return string.Compare(Constants.CAVE, a_sceneName) == 0;
	}

	/// <summary>
	/// Determines whether the current loaded scene is the global map.
	/// </summary>
	public static bool IsMapScene()
	{
		if (!MonoSingleton<BaseClient>.HasInstance)
		{
			return false;
		}
		
		return string.Compare(Constants.GLOBAL_MAP, MonsterClient.Instance.LoadedLevelName) == 0;
	}
	
	/// <summary>
	/// Determines whether the specified scenename is the global map.
	/// </summary>
	public static bool IsMapScene(string a_sceneName)
	{
		return string.Compare(Constants.GLOBAL_MAP, a_sceneName) == 0;
	}

	/// <summary>
	/// Determines whether the specified scenename is a zone.
	/// </summary>
	public static bool IsZone(string a_sceneName)
	{
		// A scene counts as a zone only if it is a key in the sector data map; before player data
		// is loaded every name is reported as not a zone.
		return MonoSingleton<BaseClient>.HasInstance && 
			MonsterClient.Instance.PlayerDataManager != null && 
			MonsterClient.Instance.PlayerDataManager.SectorDataMap != null && 
			MonsterClient.Instance.PlayerDataManager.SectorDataMap.ContainsKey(a_sceneName);
	}

	/// <summary>
	/// Builds the game version text from the app version, revision and optional suffix.
	/// </summary>
	/// <returns>The game version text.</returns>
	public static string GetGameVersionText()
	{
		string appVersion = ClientConfig.Instance().Get<string>(Constants.CLIENT_CONFIG_APP_VERSION);
		string revision = ClientConfig.Instance().Get<string>(Constants.CLIENT_CONFIG_REVISION);
		// A missing suffix adds nothing, so the result ends in the revision with no trailing
		// brackets.
		string suffix = ClientConfig.Instance().Get<string>("TapJoySuffix");

		// Does the build have a revision suffix, such as "sp1" in the 1.0.0.0 rev14383sp1 case?
		suffix = !string.IsNullOrEmpty(suffix) ? " (" + suffix + ")" : string.Empty;

		// Concatenate the version, revision, and suffix together for a complete version string.
		return appVersion + " " + revision + suffix;
	}

	/// <summary>
	/// Gets if the popup should show the popup's tutorial.
	/// </summary>
	/// <returns></returns>
	public static bool ShouldShowTutorial()
	{
		bool showTutorial = false;
		// This scans every loaded popup controller; it is a scene-wide search each call.
		UIPopupController[] controllers = (UIPopupController[])UnityEngine.Object.FindObjectsOfType(typeof(UIPopupController));
		if (controllers != null && controllers.Length > 0)
		{
			foreach (UIPopupController controller in controllers)
			{
				if (controller.ShouldShowTutorial())
				{
					showTutorial = true;
					break;
				}
			}
		}
		return showTutorial; 
	}

	/// <summary>
	/// Gets a monster data template via a monster name.
	/// </summary>
	/// <returns>The monster data template.</returns>
	/// <param name="a_monsterName">A_monster name.</param>
	public static MonsterDataTemplate GetMonsterDataTemplate(string a_monsterName)
	{
		MonsterDataTemplate template = null;
		
		// Don't do any more validation here so that caller (IapUnityAdapter) can assert.
		if (!string.IsNullOrEmpty(a_monsterName))
		{
			// The shared monster data prefab is loaded on every call and searched linearly; the
			// first exact, case-sensitive name match wins.
			var prefabResource = AssetFactory.Instance().LoadAsset("Prefabs/Data/MonsterData/Shared_Monster_Data.prefab") as GameObject;
			SharedMonsterDataTemplate dataTemplate = (prefabResource == null) ? null : prefabResource.GetComponent<SharedMonsterDataTemplate>();
			
			if (dataTemplate != null)
			{
				for (var i = 0; i < dataTemplate.m_monsterData.Count; ++i)
				{
					var curTemplate = dataTemplate.m_monsterData[i];
					if (!string.IsNullOrEmpty(curTemplate.m_characterName) && string.Equals(curTemplate.m_characterName, a_monsterName, StringComparison.Ordinal))
					{
						template = curTemplate;
						break;
					}
				}
			}
		}
	
		return template;
	}

	/// <summary>
	/// Prints a secondary message of how much time has passed since the last call.
	/// </summary>
	/// <param name="a_subsystem">Logger subsystem</param>
	/// <param name="a_message">Message (achievement unlocked, action completed, etc).</param>
	/// <param name="a_startTime">The start time since the last gathered time (up to the caller to cache these)</param>
	public static void LogElapsed(string a_subsystem, string a_message, ref float a_startTime)
	{
		float currentTime = Time.realtimeSinceStartup;
		Platform.Logging.Logger.LogStatus(a_subsystem, string.Format("{0} (elapsed time = {1:F6} seconds)", a_message, currentTime - a_startTime));
		// The start time is advanced to now, so successive calls report the time between each
		// other.
		a_startTime = currentTime;
	}

	/// <summary>
	/// Logs the elapsed from a given start point
	/// </summary>
	/// <param name="a_subsystem">Logger subsystem</param>
	/// <param name="a_message">Message you want</param>
	/// <param name="a_startTime">The start time in real world space.</param>
	public static void LogElapsed(string a_subsystem, string a_message, float a_startTime)
	{
		float currentTime = Time.realtimeSinceStartup;
		Platform.Logging.Logger.LogStatus(a_subsystem, string.Format("{0} (elapsed time = {1:F6} seconds)", a_message, currentTime - a_startTime));
	}

	/// <summary>
	/// Waits for tutorials and dialogs to finish, then checks for pending purchases.
	/// </summary>
	/// <returns>An Object for coroutine use</returns>
	public static IEnumerator WaitForPurchaseCheck()
	{
		// Pause if tutorial is playing
		bool canPlayTutorial = MonsterClientUtility.ShouldShowTutorial();
		// When a tutorial is due, wait first for it to actually start, then for it and any dialog
		// to end; if it never starts this loop never exits.
		while (canPlayTutorial && !UIPopupController.TutorialActive())
		{
			yield return null;
		}
		
		while (UIPopupController.TutorialActive() || MonsterClient.Instance.DialogManager.IsDialogPlaying())
		{
			yield return null;
		}
		
		// One extra frame lets the end of the tutorial or dialog settle before checking for level
		// loading.
		yield return null;
		
		// Check if a level is loading, if it is, don't check for pending purchases.
		if (MonsterClient.Instance.LoadLevelProgress != null)
		{
			yield break;
		}
		
		Purchasing.GetPendingPurchases();
	}
}
