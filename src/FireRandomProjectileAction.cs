/*
 * Fires a random number of pooled projectiles from an owner's attach point at randomly chosen
 * valid actors in range, and can top up with shots at random ground points. RunCommand checks the
 * setup, draws the count with GetNumProjectiles and the targets with GetTargets (which filters
 * through ValidateTarget and ValidateLOS), then hands both to FireShot, which spawns each
 * projectile through DoProjectile. Unstaggered, a single FireShot call does all the work.
 * Staggered, the first shot fires at once and a timer calls FireShot on each tick, each call
 * firing at most one shot and shrinking the shared target list and count until
 * KillStaggerTimerSoon stops the timer.
 */
using Platform.Logging;
using System.Collections.Generic;
using UnityEngine;

public class FireRandomProjectileAction : FireProjectileActionBase
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_iMinProjectiles = 1;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_iMaxProjectiles = 1;

    /// <summary>
    /// These two ranges also set the radius of the OverlapSphere in GetTargets and the bounds of
    /// random shot distance. ValidateTarget only accepts actors strictly farther than the minimum,
    /// and ValidateLOS rejects paths longer than twice the maximum.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fMinTargetRange = 0f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fMaxTargetRange = 0f;

    /// <summary>
    /// Seconds between staggered shots; KillStaggerTimerSoon waits a fifth of this, e.g. 0.2 s
    /// gives 0.04 s.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fDelayBetweenStaggeredShots = 0.2f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bRequireLineOfSight = true;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bStaggerShots = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bStopShotsWhenFinished = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bUseStaggeredEffect = false;

    /// <summary>
    /// When set, projectiles left over after every target has been shot go to random points around
    /// the attach point, and RunCommand carries on even when no target was found.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bFireAllProjectiles = false;

    /// <summary>
    /// Actor types that ValidateTarget accepts; with an empty list no actor passes, so only
    /// m_bFireAllProjectiles shots can fire.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<ActorType> m_targetActorTypes = new List<ActorType>();

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<StaggeredDelay> m_delayList = new List<StaggeredDelay>();

    /// <summary>
    /// Id of the stagger timer started by the latest staggered RunCommand; KillStaggerTimerSoon
    /// reads it when its delayed callback runs and then resets it to 0.
    /// </summary>
    private int m_staggerTimer;

    /// <summary>
    /// Every exit returns true, including each setup failure, and a failed check fires nothing.
    /// </summary>
    public override bool RunCommand(GameActionContext a_context)
    {
        bool success = this.CanFireProjectile(a_context);
        if (!success)
            return true;

        if (m_pProjectilePrefab == null)
        {
            LogAction(a_context, LogLevel.Error, "No Projectile Prefab Set!");
            return true;
        }

        GameObject owner = a_context.SourceGameObject;
        if (!owner)
        {
            return true;
        }

        //find the attach point
        DataCacheBehavior dataCache = owner.GetComponentInChildren<DataCacheBehavior>();
        if (dataCache == null)
        {
            LogAction(a_context, LogLevel.Error, "Unable to find Data Cache behavior on owner " + owner.name);
            return true;
        }

        // A missing transform id falls back to the owner's own transform rather than failing.
        Transform attachTransform = dataCache.GetTransform(m_sTransformId);
        if (!attachTransform)
        {
            attachTransform = owner.transform;
        }

        if (m_projectileTemplateID == null)
        {
            LogAction(a_context, LogLevel.Error, "Core Template not found on projectile " + m_pProjectilePrefab.name);
            return true;
        }

        if (m_projectileTemplateID.IsNull())
        {
            LogAction(a_context, LogLevel.Error, "No template id found on projectile " + m_pProjectilePrefab.name);
            return true;
        }

        //get the pool manager
        PoolManager poolManager = MonoSingleton<BaseClient>.Instance.PoolManager;
        if (poolManager == null)
        {
            LogAction(a_context, LogLevel.Error, "No pool manager found");
            return true;
        }

        // Drawn before targeting and passed on as the target cap, so GetTargets returns at most
        // this many actors; e.g. a count of 3 with only 2 valid actors yields 2 targets and leaves
        // 1 projectile for random points.
        int numProjectiles = this.GetNumProjectiles();
        List<GameObject> targetObjects = this.GetTargets(attachTransform.position, owner, numProjectiles);
        if (targetObjects.Count <= 0 && !m_bFireAllProjectiles)
            return true;

        if (!m_bStaggerShots)
        {
            this.FireShot(targetObjects, ref numProjectiles, poolManager, attachTransform, a_context);
        }
        else
        {
            // The first staggered shot fires right away. numProjectiles and targetObjects are
            // captured by the timer delegate, so each later tick passes the same variable by ref
            // and the same list, and both shrink across ticks.
            this.FireShot(targetObjects, ref numProjectiles, poolManager, attachTransform, a_context, true);
            m_staggerTimer = TimerWheel.sm_Instance.AddTimer(m_fDelayBetweenStaggeredShots,
            true, false,
            delegate (TimerWheel.Timer timer)
            {
                this.FireShot(targetObjects, ref numProjectiles, poolManager, attachTransform, a_context, true);
            }, null, false);

            // Hands the timer id to the inherited AddTimer; KillStaggerTimerSoon undoes this with
            // RemoveTimer before killing the timer.
            if (m_bStopShotsWhenFinished)
            {
                this.AddTimer(m_staggerTimer);
            }
        }

        return true;
    }

    /// <summary>
    /// In immediate mode (a_onTimer false) it fires at every live target, then at random points for
    /// what remains of a_numProjectiles when m_bFireAllProjectiles is set. In timer mode it fires
    /// at most one projectile per call: the first live target, which it removes from the list, or
    /// else one random point. It schedules the timer's end once nothing is left. Each shot
    /// decrements a_numProjectiles, so the caller's count tracks what remains.
    /// </summary>
    protected void FireShot(List<GameObject> a_targetObjects, ref int a_numProjectiles, PoolManager a_poolManager, Transform a_attachTransform, GameActionContext a_context, bool a_onTimer = false)
    {
        foreach (GameObject targetObject in a_targetObjects)
        {
            // Destroyed targets are skipped without using up a projectile.
            if (!targetObject)
                continue;

            this.DoProjectile(a_poolManager, a_attachTransform, a_context, targetObject, null);
            a_numProjectiles--;
            // Removing the target and returning at once consumes it for later ticks. It also ends
            // the foreach before the modified list is enumerated again, which List<T> would reject
            // with an exception.
            if (a_onTimer)
            {
                a_targetObjects.Remove(targetObject);
                return;
            }
        }

        // With no target left to shoot and nothing more to fire at random points, the repeating
        // timer is killed on the same short delay used below.
        if (a_onTimer && (!m_bFireAllProjectiles || a_numProjectiles <= 0))
        {
            KillStaggerTimerSoon();
            return;
        }

        // For random-point shots, a null position (no reachable point found) skips the shot, but
        // in timer mode it still uses up a projectile.
        if (m_bFireAllProjectiles && a_numProjectiles > 0)
        {
            for (int i = 0; i < a_numProjectiles; ++i)
            {
                Vector3? randomPos = GetRandomTargetPosition(a_attachTransform.position, m_fMinTargetRange, m_fMaxTargetRange);
                if (randomPos.HasValue && randomPos != null)
                {
                    this.DoProjectile(a_poolManager, a_attachTransform, a_context, null, randomPos);
                }

                // Only one random shot is made per tick. E.g. 3 projectiles and 1 target: the
                // immediate first call hits the target (count 2), then two ticks fire at random
                // points (count 1, then 0, which schedules the kill).
                if (a_onTimer)
                {
                    a_numProjectiles--;
                    if (a_numProjectiles == 0)
                    {
                        KillStaggerTimerSoon();
                    }

                    return;
                }
            }
        }
    }

    /// <summary>
    /// Stops the stagger timer through a one-shot timer set to a fifth of the stagger delay rather
    /// than directly. The callback reads m_staggerTimer only when it runs, so a call made from
    /// RunCommand's first shot, before the id is stored, still acts on the stored id.
    /// </summary>
    private void KillStaggerTimerSoon()
    {
        TimerWheel.sm_Instance.AddTimer(m_fDelayBetweenStaggeredShots / 5.0f, false, false, delegate (TimerWheel.Timer timer)
        {
            this.RemoveTimer(m_staggerTimer);
            TimerWheel.sm_Instance.KillTimer(m_staggerTimer);
            m_staggerTimer = 0;
        }, null, false);
    }

    /// <summary>
    /// Takes a projectile from the pool by template id, places it at the attach point, activates
    /// it, runs InitializeProjectile and aims it at a_targetObject or else a_targetPoint before
    /// firing. A failed InitializeProjectile or a missing aim sends the object back to the pool.
    /// </summary>
    protected void DoProjectile(PoolManager a_poolManager, Transform a_attachTransform, GameActionContext a_context, GameObject a_targetObject, Vector3? a_targetPoint)
    {
        GameObject projectileObj = null;
        //request the object from the pool manager
        projectileObj = a_poolManager.RequestObject((uint)m_projectileTemplateID, null, null, false, false);

        //if the projectile was null then something went wrong while looking up the object
        if (!projectileObj)
            return;

        //move the object to the start
        //everything's starting on the ground, so just move it up a bit to account for the dummy attach point being on the ground
        Vector3 projStartPos = a_attachTransform.position;
        // Start heights at or below ground are lifted to 0.1 above it; e.g. with ground at 0 and
        // an attach point at y 0, the projectile starts at y 0.1.
        if (projStartPos.y <= MonsterClient.Instance.GroundHeight)
            projStartPos.y = MonsterClient.Instance.GroundHeight + 0.1f;
        projectileObj.transform.position = projStartPos;
        projectileObj.transform.rotation = a_attachTransform.rotation;

        //tell the projectile it's available
        projectileObj.SetActive(true);

        //call the added to world function
        CoreObject coreObj = projectileObj.GetComponent<CoreObject>();
        if (coreObj)
        {
            coreObj.OnAddToWorld();
        }
        else
        {
            LogAction(a_context, LogLevel.Error, "No Core Object found on projectile " + projectileObj.name);
            return;
        }

        //tell the projectile it's ready to fire
        ProjectileBehavior behavior = projectileObj.GetComponentInChildren<ProjectileBehavior>();
        if (!behavior)
        {
            LogAction(a_context, LogLevel.Error, "No projectile behavior found on object " + projectileObj.name);
            return;
        }

        if (!this.InitializeProjectile(behavior, a_context))
        {
            a_poolManager.ReturnObject(projectileObj);
            return;
        }

        ArcProjectileBehavior arcBehavior = behavior as ArcProjectileBehavior;
        if (arcBehavior)
        {
            arcBehavior.UseStaggeredEffect = m_bUseStaggeredEffect;
        }


        // An object target wins over a point, and a point equal to Vector3.zero counts as no
        // point.
        if (a_targetObject)
        {
            behavior.Target = a_targetObject;
        }
        else if (a_targetPoint != null && a_targetPoint.Value != Vector3.zero)
        {
            behavior.TargetLocation = a_targetPoint.Value;
        }
        else
        {
            a_poolManager.ReturnObject(projectileObj);
            return;
        }

        behavior.FireProjectile();

        PoolManager.RestartParticleSystems(projectileObj);
    }

    /// <summary>
    /// Collects valid actors whose non-trigger colliders overlap a sphere of radius
    /// m_fMaxTargetRange around a_vPosition. It then picks up to a_iMaxTargets of them at random
    /// without repeats.
    /// </summary>
    private List<GameObject> GetTargets(Vector3 a_vPosition, GameObject a_owner, int a_iMaxTargets)
    {
        List<GameObject> potentialTargetObjects = new List<GameObject>();
        List<GameObject> returnObjects = new List<GameObject>();

        Collider[] colliders = Physics.OverlapSphere(a_vPosition, m_fMaxTargetRange);
        if (colliders.Length > 0)
        {
            foreach (Collider coll in colliders)
            {
                if (coll.gameObject == null || coll.isTrigger) { continue; }
                GameObject targetObject = coll.gameObject;
                if (targetObject == a_owner)
                    continue;

                // An actor with several colliders shows up once per collider, so repeats are
                // dropped here.
                if (potentialTargetObjects.Contains(targetObject))
                    continue;

                bool validTarget = this.ValidateTarget(targetObject, a_owner);
                if (validTarget)
                {
                    potentialTargetObjects.Add(targetObject);

                    //register targets of the special attack type with the creepling manager
                    ActorData targetActorData = targetObject.GetComponent<ActorData>();
                    AcquireTargetBehavior targetAcquire = targetObject.GetComponent<AcquireTargetBehavior>();
                    // Every candidate that passes validation is registered, including ones the
                    // random draw below does not pick.
                    if (targetActorData && targetAcquire)
                    {
                        AcquireTargetBehaviorTemplate targetAcquireTemplate = (AcquireTargetBehaviorTemplate)targetAcquire.m_pTemplate;
                        if (targetActorData && targetAcquireTemplate && targetActorData.m_ActorType == targetAcquireTemplate.m_specialAttackActorType)
                        {
                            MonsterClient.Instance.CreeplingManager.AddCreeplingTarget(a_owner, targetObject,
                                targetAcquireTemplate.m_specialAttackActorType, targetAcquireTemplate.m_specialAttackRadius);
                        }
                    }
                }
            }
        }

        //check to see if there are any enemies within the sphere
        if (potentialTargetObjects.Count > 0)
        {
            //based on the max target count, select random targets
            for (int i = 0; i < a_iMaxTargets; ++i)
            {
                if (potentialTargetObjects.Count <= 0)
                    break;

                // Random.Range with int arguments excludes the upper bound, so the index stays
                // inside the list, and removing each pick prevents drawing it twice. E.g. 5
                // candidates with a cap of 3 give 3 distinct targets, while 2 candidates give
                // both.
                int randomIndex = UnityEngine.Random.Range(0, potentialTargetObjects.Count);
                GameObject targetObject = potentialTargetObjects[randomIndex];
                potentialTargetObjects.Remove(targetObject);
                returnObjects.Add(targetObject);
            }
        }

        return returnObjects;
    }

    /// <summary>
    /// Builds a point by normalizing a random vector whose y is the ground height, scaling it by a
    /// random distance between m_fMinTargetRange and m_fMaxTargetRange, and adding it to a_center.
    /// It redraws while ValidateLOS rejects the point.
    /// </summary>
    protected Vector3? GetRandomTargetPosition(Vector3 a_center, float a_minRange, float a_maxRange)
    {
        Vector3 newPosition = new Vector3(UnityEngine.Random.Range(-1000f, 1000f), MonsterClient.Instance.GroundHeight, UnityEngine.Random.Range(-1000f, 1000f));
        newPosition = newPosition.normalized * (UnityEngine.Random.Range(m_fMinTargetRange, m_fMaxTargetRange)) + a_center;

        int tries = 0;
        int maxTry = 15;
        while (!ValidateLOS(a_center, newPosition) && tries < maxTry)
        {
            tries++;
            newPosition = new Vector3(UnityEngine.Random.Range(-1000f, 1000f), MonsterClient.Instance.GroundHeight, UnityEngine.Random.Range(-1000f, 1000f));
            newPosition = newPosition.normalized * (UnityEngine.Random.Range(m_fMinTargetRange, m_fMaxTargetRange)) + a_center;
        }

        // Once 15 redraws have been used the result is null, and FireShot then skips that shot.
        if (tries == maxTry)
        {
            return null;
        }

        return newPosition;
    }

    /// <summary>
    /// Accepts a live, non-owner actor whose type is in m_targetActorTypes and that passes
    /// ValidateLOS when m_bRequireLineOfSight is set. The actor must also lie strictly farther from
    /// the owner than m_fMinTargetRange. An actor of its template's special-attack type is rejected
    /// when the creepling manager reports it as already targeted.
    /// </summary>
    protected bool ValidateTarget(GameObject a_targetObject, GameObject a_owner)
    {
        //if the target object is valid and isn't the owner then determine whether it's valid
        if (a_targetObject && a_targetObject != a_owner)
        {
            ActorData targetActorData = a_targetObject.GetComponent<ActorData>();
            if (targetActorData && !targetActorData.IsDead && m_targetActorTypes.Contains(targetActorData.m_ActorType))
            {
                //skip targets of the special attack type that are already targeted by another enemy
                AcquireTargetBehavior targetAcquire = a_targetObject.GetComponent<AcquireTargetBehavior>();
                if (targetAcquire)
                {
                    AcquireTargetBehaviorTemplate targetAcquireTemplate = (AcquireTargetBehaviorTemplate)targetAcquire.m_pTemplate;
                    if (targetActorData && targetAcquireTemplate && targetActorData.m_ActorType == targetAcquireTemplate.m_specialAttackActorType &&
                        MonsterClient.Instance.CreeplingManager.IsEnemyTargeted(a_owner, a_targetObject, targetActorData.m_ActorType))
                    {
                        return false;
                    }
                }

                if (m_bRequireLineOfSight && !ValidateLOS(a_owner.transform.position, a_targetObject.transform.position))
                    return false;

                // Measured from the owner, while GetTargets searches around the attach point; e.g.
                // with a minimum of 2, an actor exactly 2 away is rejected.
                float distance = Vector3.Distance(a_targetObject.transform.position, a_owner.transform.position);
                if (distance > m_fMinTargetRange)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tests reachability on the aerial navigation quad tree. The path must be valid and no longer
    /// than twice m_fMaxTargetRange, e.g. 20 for a range of 10. With no tile map every position
    /// passes.
    /// </summary>
    protected bool ValidateLOS(Vector3 a_startPos, Vector3 a_endPos)
    {
        //make sure we can fire to the position at all
        GameTileMap map = MonsterClient.Instance.TileMap;
        if (map)
        {
            QuadNavTree nav = map.GetQuad(MoveToBehaviorTemplate.MovementLayer.Aerial);
            MoveToBehavior.Path path = new MoveToBehavior.Path();
            path.FindPath(nav, a_startPos, a_endPos, false);
            if (!path.PathValid())
                return false;
            if (path.GetPathDistance() > m_fMaxTargetRange * 2.0f)
                return false;
        }

        return true;
    }

    /// <summary>
    /// int Random.Range excludes its maximum, hence the +1; e.g. min 1 and max 3 draws 1, 2 or 3.
    /// </summary>
    protected int GetNumProjectiles()
    {
        int numProjectiles = UnityEngine.Random.Range(m_iMinProjectiles, m_iMaxProjectiles + 1);
        return numProjectiles;
    }
}
