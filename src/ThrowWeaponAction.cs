/*
 * Spawns a pooled projectile at a named firing node on the source object and fires it toward a
 * point at fixed range, handing over the saved hit, pierce and impact-effect settings.
 * InitializeAction must run first to resolve the prefab to the template ID used for the pool
 * request. RunCommand walks a chain of lookups (ability data, source, data cache, firing node,
 * target data, pooled object, core component) and returns true at the first one that is missing.
 * On success it raises the weapon-throw event.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThrowWeaponAction : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_ProjectilePrefab;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_range = 50;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public MonsterEffect m_ImpactEffect = new MonsterEffect();

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fVelocity = 30f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_firingNode = "Weapon_Node";

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bOnlyAttackEnemies = true;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<ActorType> m_pActorsToHit = new List<ActorType>();

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bPiercingProjectile;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<ActorType> m_pActorsToPierce = new List<ActorType>();

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_iMaxHits;

	/// <summary>
	/// Template ID of the projectile prefab, resolved in InitializeAction and used to request
	/// instances from the pool.
	/// </summary>
	protected uint m_projectileTemplateId;

	public ThrowWeaponAction()
		: base()
	{
	}

	public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
	{
		base.InitializeAction(a_owner, a_parent);
		m_projectileTemplateId = CoreObject.GetTemplateID(m_ProjectilePrefab);
	}

	public override bool RunCommand(GameActionContext a_context)
	{
		if (a_context == null)
		{
			return true;
		}
		AbilityInstanceActionData dataByType = a_context.GetDataByType<AbilityInstanceActionData>();
		if (dataByType == null)
		{
			return true;
		}
		GameObject sourceGameObject = a_context.SourceGameObject;
		if (!sourceGameObject)
		{
			return true;
		}
		DataCacheBehavior componentInChildren = sourceGameObject.GetComponentInChildren<DataCacheBehavior>();
		if (!componentInChildren)
		{
			return true;
		}
		Transform transform = componentInChildren.GetTransform(m_firingNode);
		if (!transform)
		{
			return true;
		}
		CommandTargetData dataByType2 = a_context.GetDataByType<CommandTargetData>();
		if (dataByType2 == null)
		{
			return true;
		}
		GameObject gameObject = MonsterClient.Instance.PoolManager.RequestObject(m_projectileTemplateId);
		if (!gameObject)
		{
			return true;
		}
		Transform transform2 = gameObject.transform;
		CoreObject component = gameObject.GetComponent<CoreObject>();
		if (!component)
		{
			return true;
		}
		// The pooled object is added to the world before it is positioned and fired.
		component.OnAddToWorld();
		CommandPositionData dataByType3 = a_context.GetDataByType<CommandPositionData>();
		Vector3 zero = Vector3.zero;
		// Aim priority is the first listed target, then the context's target position, then the
		// firing node's forward direction. Each gives a unit direction scaled by m_range; for
		// example, a target 3 units east with range 50 gives an offset of 50 units east.
		List<GameObject> targets = dataByType2.GetTargets();
		if (targets.Count > 0)
		{
			Vector3 vector = targets[0].transform.position - transform.position;
			zero = vector.normalized * m_range;
		}
		else if (dataByType3 != null)
		{
			Vector3 vector2 = dataByType3.TargetPosition - transform.position;
			zero = vector2.normalized * m_range;
		}
		else
		{
			Vector3 vector3 = transform.forward;
			zero = vector3.normalized * m_range;
		}
		// The projectile starts at the firing node, facing the node's forward direction, whichever
		// aim source was chosen.
		transform2.position = transform.position;
		transform2.forward = transform.forward;
		ProjectileBehavior component2 = gameObject.GetComponent<ProjectileBehavior>();
		if ((bool)component2)
		{
			// The target point is flattened to the firing node's height, so the aim point is level
			// with the node whatever the height of the target.
			Vector3 targetLocation = transform.position + zero;
			targetLocation.y = transform.position.y;
			// Target is cleared; the projectile is given only a location.
			component2.Target = null;
			component2.OnlyAttackEnemies = m_bOnlyAttackEnemies;
			component2.ActorsToHit = m_pActorsToHit;
			component2.Piercing = m_bPiercingProjectile;
			component2.ActorsToPierce = m_pActorsToPierce;
			component2.MaxHits = m_iMaxHits;
			component2.Owner = sourceGameObject;
			component2.Effect = m_ImpactEffect;
			component2.Velocity = m_fVelocity;
			component2.Ability = dataByType.Instance;
			component2.TargetLocation = targetLocation;
			component2.FireProjectile();
			EventManager.NotifyEvent(sourceGameObject, Events.EVENT_ON_WEAPON_THROW);
			return true;
		}
		return true;
	}
}
