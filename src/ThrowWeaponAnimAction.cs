/*
 * Throws one pooled projectile from a named node on the caster at an ability target, then raises
 * the weapon-throw event. Initialize must run first to turn the prefab into the template ID used
 * as the pool key. For a multi-state ability, the projectile records the current inner instance as
 * its ability, while the caster and targets still come from the outer instance's context.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ThrowWeaponAnimAction : AnimationAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_ProjectilePrefab = null;
    /// <summary>
    /// Zero until Initialize runs, and also zero when the prefab yields no template ID.
    /// </summary>
    protected uint m_projectileTemplateId = 0;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public MonsterEffect m_ImpactEffect = new MonsterEffect();
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fVelocity = 30.0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_firingNode = "Weapon_Node";

    public ThrowWeaponAnimAction( )
    {}

    public override void Initialize(GameObject a_owner)
    {
        base.Initialize(a_owner);
        
        m_projectileTemplateId = CoreObject.GetTemplateID( m_ProjectilePrefab );
		if( 0 == m_projectileTemplateId )
		{
			return;
		}
    }

    public override void Play(EventParticipant a_participant)
    {
        if (a_participant == null)
            return;

        MonsterAnimationEventData eventAction = a_participant.GetDataByType<MonsterAnimationEventData>();
        if (eventAction == null)
            return;

        if (eventAction.AbilityInstance == null)
            return;

		// If we have a multi state, then get the current instance instead.
		AbilityInstance abilityInstance = null;
		// The comparison checks the exact type, so a subclass of MultiStateAbilityInstance is not
		// unwrapped and is used as is.
		if( eventAction.AbilityInstance.GetType() == typeof( MultiStateAbilityInstance ))
		{
			MultiStateAbilityInstance inst = (MultiStateAbilityInstance)eventAction.AbilityInstance;
			abilityInstance = inst.CurrentInstance;
		}else{
			abilityInstance = eventAction.AbilityInstance;
		}

        GameActionContext context = eventAction.AbilityInstance.Context;
        if (context == null)
            return;

		GameObject caster = context.SourceGameObject;
		if( !caster )
			return;

        DataCacheBehavior cacheBehavior = caster.GetComponentInChildren<DataCacheBehavior>();
        if (!cacheBehavior)
            return;

        Transform firingNodeTransform = cacheBehavior.GetTransform(m_firingNode);
        // There is no fallback spawn point here: a missing firing node stops the throw.
        if (!firingNodeTransform)
            return;

        CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
        if (targetData == null)
            return;

        System.Collections.Generic.List<GameObject> targetList = targetData.GetTargets();
        if (targetList == null || targetList.Count == 0)
            return;

        // At most one projectile is fired. The first projectile that has a ProjectileBehavior ends
        // the method, a failed pool request or a missing CoreObject also returns, and a projectile
        // without a ProjectileBehavior moves on to the next target. For example, with targets A
        // and B, A is hit and B is ignored.
        foreach (GameObject target in targetList)
        {
            GameObject projectile = MonsterClient.Instance.PoolManager.RequestObject(m_projectileTemplateId);
			if( !projectile )
				return;

			Transform projectileTransform = projectile.transform;
			CoreObject coreObject = projectile.GetComponent<CoreObject>();
			if( !coreObject )
				return;

			coreObject.OnAddToWorld();

			projectileTransform.position = firingNodeTransform.position;
			// Only the forward direction is copied from the firing node, not its full rotation.
			projectileTransform.forward = firingNodeTransform.forward;

			ProjectileBehavior behavior = projectile.GetComponent<ProjectileBehavior>();
			if( behavior )
			{
				behavior.Target = target;
				behavior.Owner = caster;
				behavior.Effect = m_ImpactEffect;
				behavior.Velocity = m_fVelocity;
				behavior.Ability = abilityInstance;

				behavior.FireProjectile();

				// Let anyone who wants to know that they threw their weapon.
                EventManager.NotifyEvent(caster, Events.EVENT_ON_WEAPON_THROW);

				return;
			}
        }
    }
}
