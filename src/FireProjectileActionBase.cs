/*
 * Provides the shared firing path for projectile key-frame actions. InitializeAction caches the
 * prefab's TemplateID and initializes the impact effect. RunCommand then requests a pooled
 * instance by that id, places it at a cached transform (falling back to the owner), activates it
 * and calls OnAddToWorld. It lets the overridable InitializeProjectile configure the
 * ProjectileBehavior and then fires it. Timer ids registered with AddTimer are killed when Stop
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

public abstract class FireProjectileActionBase : KeyFrameAction
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GameObject m_pProjectilePrefab;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public MonsterEffect m_pImpactEffect = new MonsterEffect();

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_fVelocity = 20.0f;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public string m_sTransformId = string.Empty;

    /// <summary>
    /// Set only by InitializeAction. It stays null when there is no prefab or the prefab has no
    /// TemplateID, and RunCommand then refuses to fire.
    /// </summary>
    protected TemplateID m_projectileTemplateID;

    /// <summary>
    /// Created on the first AddTimer. Null means no timer has been registered.
    /// </summary>
    protected List<int> m_runningTimers;

    public override bool RunCommand(GameActionContext a_pContext)
    {
        // Every exit in this method returns true, including the error exits, so a failure is
        // reported only through the log.
        if (!CanFireProjectile(a_pContext))
        {
            return true;
        }

        if(m_pProjectilePrefab == null)
        {
            LogAction(a_pContext, LogLevel.Error, "No Projectile Prefab Set!");
            return true;
        }

        GameObject owner = a_pContext.SourceGameObject;
        if (!owner)
        {
            return true;
        }

        DataCacheBehavior cache = owner.GetComponentInChildren<DataCacheBehavior>();
        if (cache == null)
        {
            LogAction(a_pContext, LogLevel.Error, "Unable to find Data Cache behavior on owner " + owner.name);
            return true;
        }

        Transform spawnPos = cache.GetTransform(m_sTransformId);
        if (!spawnPos)
        {
            spawnPos = owner.transform;
        }

        if (m_projectileTemplateID == null)
        {
            LogAction(a_pContext, LogLevel.Error, "Core Template not found on projectile " + m_pProjectilePrefab.name);
            return true;
        }

	    if (m_projectileTemplateID.IsNull())
	    {
	        LogAction(a_pContext, LogLevel.Error, "No template id found on projectile " + m_pProjectilePrefab.name);
	        return true;
	    }

        PoolManager poolMgr = BaseClient.Instance.PoolManager;
        if (poolMgr == null)
        {
            LogAction(a_pContext, LogLevel.Error, "No pool manager found");
            return true;
        }

        GameObject go = null;

        // The cached TemplateID is converted to the uint key the pool uses. If the pool has no
        // object available, the method returns without logging.
        go = poolMgr.RequestObject((uint)m_projectileTemplateID, null);
        
        if (!go)
        {
            return true;
        }

        // Position and rotation are copied before SetActive, so the object is already at the spawn
        // point when it becomes active.
        go.transform.position = spawnPos.position;
        go.transform.rotation = spawnPos.rotation;

        if (!go)
        {
            LogAction(a_pContext, LogLevel.Error, "Error Creating Projectile Object");
            return true;
        }

        go.SetActive(true);

        CoreObject coreObj = go.GetComponent<CoreObject>();
        if (coreObj)
        {
            // OnAddToWorld runs before InitializeProjectile, so the projectile is in the world
            // before subclasses configure it.
            coreObj.OnAddToWorld();
        }
        else
        {
            LogAction(a_pContext, LogLevel.Error, "No Core Object found on projectile " + go.name);
            return true;
        }

        ProjectileBehavior behavior = go.GetComponentInChildren<ProjectileBehavior>();

        if (!behavior)
        {
            LogAction(a_pContext, LogLevel.Error, "No projectile behavior found on object " + go.name);
            return true;
        }

        // The projectile is not fired when a subclass reports a failed setup, for example a
        // homing shot with no target.
        if (!InitializeProjectile(behavior, a_pContext))
        {
            LogAction(a_pContext, LogLevel.Error, "Projectile setup failed on object " + go.name);
            // A failed setup sends the instance back to the pool instead of leaving it active and
            // unfired.
            poolMgr.ReturnObject(go);
            return true;
        }

        behavior.FireProjectile();

        // Particle systems restart after firing, so a reused pooled object plays its effects again
        // from the beginning.
        PoolManager.RestartParticleSystems(go);

        return true;
    }

    public void AddTimer(int a_timerID)
    {
        if (m_runningTimers == null)
        {
            m_runningTimers = new List<int>();
        }
        // Duplicate ids are kept. RemoveTimer removes one occurrence at a time, because
        // List.Remove drops only the first match.
        m_runningTimers.Add(a_timerID);
    }

    public void RemoveTimer(int a_timerID)
    {
        if (m_runningTimers == null)
        {
            return;
        }

        if (m_runningTimers.Contains(a_timerID))
        {
            m_runningTimers.Remove(a_timerID);
        }
    }

    public override void Stop(GameActionContext a_pContext)
    {
        if (m_runningTimers != null && m_runningTimers.Count > 0)
        {
            foreach (var t in m_runningTimers)
            {
                int timerId = t;
                // Only positive ids are killed, but the whole list is cleared afterwards.
                if (timerId > 0)
                {
                    TimerWheel.sm_Instance.KillTimer(timerId);
                }
            }

        m_runningTimers.Clear();
        }
    }

    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);

        if (m_pProjectilePrefab != null)
        {
            // A prefab without a TemplateID leaves the cached id null.
            m_projectileTemplateID = m_pProjectilePrefab.GetComponent<TemplateID>();
        }

        if (m_pImpactEffect != null)
        {
            m_pImpactEffect.Initialize();
        }
    }

    public virtual bool CanFireProjectile(GameActionContext context)
    {
        // By default firing is always allowed. Subclasses can return false to skip the shot, and
        // RunCommand still returns true.
        return true;
    }

    public virtual bool InitializeProjectile(ProjectileBehavior behavior, GameActionContext context)
    {
        // A false result here makes RunCommand return the pooled object without firing. Overrides
        // check this result before doing their own setup.
        if (context == null || !context.SourceGameObject)
        {
            return false;
        }

        GameObject owner = context.SourceGameObject;

        behavior.Owner = owner;
        behavior.Velocity = m_fVelocity;
        behavior.Effect = m_pImpactEffect;

        AbilityInstanceActionData data = context.GetDataByType<AbilityInstanceActionData>();
        // Ability is assigned only when an instance exists. Otherwise the behavior keeps the value
        // it already had.
        if (data != null && data.GetInstance() != null)
        {
            behavior.Ability = data.GetInstance();
        }

        return true;
    }
}
