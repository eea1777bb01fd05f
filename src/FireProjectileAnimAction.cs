/*
 * Spawns a pooled projectile when an animation event plays, places it at an aim transform on the
 * owner and fires it with this action's velocity and impact effect. Initialize must run before
 * Play, because it resolves the prefab's TemplateID, which Play uses as the pool key. Play runs
 * CanFireProjectile, then the pool request, activation and OnAddToWorld, and then the virtual
 * InitializeProjectile, which subclasses override to add targeting. The projectile is fired and
 * its particle systems restarted only when that setup succeeds.
 */
using System;
using UnityEngine;
using Platform;
using Platform.Logging;

public class FireProjectileAnimAction : AnimationAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_projectilePrefab = null;
    /// <summary>
    /// Cached TemplateID component of the prefab, filled by Initialize; it is null before
    /// Initialize runs or when the prefab has none.
    /// </summary>
    protected TemplateID m_projectileTemplateID = null;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public MonsterEffect m_impactEffect = new MonsterEffect();
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_velocity = 20.0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_transformId = string.Empty;

    /// <summary>
    /// Checks if the projectile can be fired
    /// </summary>
    /// <param name="a_participant">Event participant</param>
    /// <returns>Status</returns>
    public virtual bool CanFireProjectile(EventParticipant a_participant)
    {
        // The base version never blocks; an override can return false to skip the whole firing
        // sequence before any object is taken from the pool.
        return true;
    }

    /// <summary>
    /// Initializes the projectile
    /// </summary>
    /// <param name="a_behavior">Projectile behavior</param>
    /// <param name="a_participant">Event participant</param>
    /// <returns>Status</returns>
    public virtual bool InitializeProjectile(ProjectileBehavior a_behavior, EventParticipant a_participant)
    {
        if (a_behavior == null)
        {
            Logger.LogError("FireProjectileAnimAction", "a_behavior is invalid");
            return false;
        }

        if (a_participant == null)
        {
            Logger.LogError("FireProjectileAnimAction", "a_participant is invalid");
            return false;
        }

        MonsterAnimationEventData data = a_participant.GetDataByType<MonsterAnimationEventData>();
        if (data == null)
        {
            Logger.LogError("FireProjectileAnimAction", "No MonsterAnimationEventData found");
            return false;
        }

        GameObject owner = data.Owner;
        if (owner == null)
        {
            Logger.LogError("FireProjectileAnimAction", "Owner is invalid");
            return false;
        }

        // Owner, velocity and effect are assigned only after every check passes, so a failed call
        // makes no changes to the behavior here.
        a_behavior.Owner = owner;
        a_behavior.Velocity = m_velocity;
        a_behavior.Effect = m_impactEffect;
        return true;
    }

    public override void Initialize(GameObject a_owner)
    {
        // Resolves the ID only once; later calls keep the cached component.
        if (m_projectileTemplateID == null && m_projectilePrefab != null)
        {
            m_projectileTemplateID = m_projectilePrefab.GetComponent<TemplateID>();
        }

        if (m_impactEffect != null)
        {
            m_impactEffect.Initialize();
        }
    }

    public override void Play(EventParticipant a_participant)
    {
        base.Play(a_participant);

        if (!CanFireProjectile(a_participant))
        {
            return;
        }

        if (a_participant == null)
        {
            Logger.LogError("FireProjectileAnimAction", "a_participant is invalid");
            return;
        }

        MonsterAnimationEventData data = a_participant.GetDataByType<MonsterAnimationEventData>();
        if (data == null)
        {
            Logger.LogError("FireProjectileAnimAction", "No MonsterAnimationEventData found");
            return;
        }

        GameObject owner = data.Owner;
        if (owner == null)
        {
            Logger.LogError("FireProjectileAnimAction", "Owner is invalid");
            return;
        }

        DataCacheBehavior cacheBehavior = owner.GetComponentInChildren<DataCacheBehavior>();
        if (cacheBehavior == null)
        {
            Logger.LogError("FireProjectileAnimAction", string.Format("Unable to find DataCacheBehavior on owner {0}", owner.name));
            return;
        }

        Transform aimTransform = cacheBehavior.GetTransform(m_transformId);
        if (aimTransform == null)
        {
            aimTransform = owner.transform;
        }

        // If Initialize never ran, or the prefab lacks a TemplateID, nothing is spawned.
        if (m_projectileTemplateID == null)
        {
            Logger.LogError("FireProjectileAnimAction", string.Format("Core Template not found on projectile {0}", m_projectilePrefab.name));
            return;
        }

        if (m_projectileTemplateID.IsNull())
        {
            Logger.LogError("FireProjectileAnimAction", string.Format("No template id found on projectile {0}", m_projectilePrefab.name));
            return;
        }

        PoolManager poolManager = MonoSingleton<BaseClient>.Instance.PoolManager;
        if (poolManager == null)
        {
            Logger.LogError("FireProjectileAnimAction", "No pool manager found");
            return;
        }

        // The TemplateID is converted to uint to serve as the pool key.
        GameObject projectileObject = poolManager.RequestObject((uint)m_projectileTemplateID);
        if (projectileObject == null)
        {
            Logger.LogError("FireProjectileAnimAction", "projectileObject is null!");
            return;
        }

        // Position and rotation are set before SetActive, so the object becomes active at the aim
        // point.
        projectileObject.transform.position = aimTransform.position;
        projectileObject.transform.rotation = aimTransform.rotation;

        if (projectileObject == null)
        {
            Logger.LogError("FireProjectileAnimAction", "Error Creating Projectile Object");
            return;
        }

        projectileObject.SetActive(true);

        CoreObject coreObject = projectileObject.GetComponent<CoreObject>();
        if (coreObject != null)
        {
            // The projectile is added to the world before InitializeProjectile runs, so subclass
            // setup sees an object that is already live.
            coreObject.OnAddToWorld();
        }
        else
        {
            Logger.LogError("FireProjectileAnimAction", "No CoreObject found on projectile " + projectileObject.name);
            return;
        }

        ProjectileBehavior behavior = projectileObject.GetComponentInChildren<ProjectileBehavior>();
        if (!behavior)
        {
            Logger.LogError("FireProjectileAnimAction", "No ProjectileBehavior found on object " + projectileObject.name);
            return;
        }

        // The projectile is not fired when a subclass reports a failed setup.
        if (!InitializeProjectile(behavior, a_participant))
        {
            Logger.LogError("FireProjectileAnimAction", "Projectile setup failed on object " + projectileObject.name);
            // A failed setup hands the already activated object back to the pool instead of
            // leaving it in the world unfired.
            poolManager.ReturnObject(projectileObject);
            return;
        }

        behavior.FireProjectile();

        // Runs last, and only after FireProjectile; any earlier return skips it.
        PoolManager.RestartParticleSystems(projectileObject);
    }
}
