/*
 * Moves a fired projectile along a Bezier curve from its current position to a ground-level
 * target, then resolves an area hit on arrival. FireProjectile builds a quadratic curve whose
 * control point sits midway at YDisplacement height, or at a randomized spot, and sets the flight
 * time to distance over velocity. LateUpdate advances elapsed time, normalizes it into the curve
 * parameter and places the projectile on the curve. Impact happens when a straight step along the
 * forward vector reaches the target's collision radius or drops below ground height; the
 * projectile then damages colliders in the AOE sphere and is destroyed. GetDelay staggers
 * per-target effects by distance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This behavior behaves the same as the base projectile with a few flairs........
/// 1. The Arc Projectile is wrapped in the aspect of a parabola
/// </summary>
public class ArcProjectileBehavior : ProjectileBehavior
{
    /// <summary>
    /// Absolute world height given to the curve's control point; when AdjustCP is on, it is also
    /// the upper bound for the random sideways offset and the random height.
    /// </summary>
    protected float m_fYDisplacement = 0;
    protected bool m_bAdjustCP = false;     // used for randomizing how the arc will look

    /// <summary>
    /// Flight duration in seconds, set by FireProjectile as distance divided by m_fVelocity;
    /// LateUpdate divides elapsed time by it to get the curve parameter.
    /// </summary>
    protected float m_fTimeToImpact = 0;
    protected float m_fCurrentTime = 0;
    /// <summary>
    /// Built by FireProjectile and cleared on removal from world and on disable; LateUpdate does
    /// nothing while it is null.
    /// </summary>
    protected BezierCurveBase m_curve = null;

    public float YDisplacement { get { return m_fYDisplacement; } set { m_fYDisplacement = value; } }

    /// <summary>
    /// Exposes the base radius that LateUpdate uses for the OverlapSphere at impact.
    /// </summary>
    public float AOE { get { return m_fAOE; } set { m_fAOE = value; } }

    /// <summary>
    /// When true, the target object is returned to the pool manager at impact, before the impact
    /// effects play; OnAddToWorld resets it to false.
    /// </summary>
    public bool RemoveTargetOnImpact { get; set; }

    public bool UseStaggeredEffect { get; set; }
    
    public List<StaggeredDelay> DelayList { get; set; }

    /// <summary>
    /// Layer mask for the impact OverlapSphere; OnEnable resets it to the actor and fodder masks,
    /// so a custom mask must be set after enabling.
    /// </summary>
    public int ImpactMask { get; set; }

    public override void OnAddToWorld()
    {
        base.OnAddToWorld();
        // Staggering, the delay list and target removal are reset on every add, so a reused
        // instance starts without settings from its previous use.
        UseStaggeredEffect = false;
        DelayList = null;
        // Template values overwrite displacement and control-point randomizing only when the
        // template is an arc template; otherwise the current values stay.
        ArcProjectileBehaviorTemplate arcTemplate = m_pTemplate as ArcProjectileBehaviorTemplate;
        if (arcTemplate)
        {
            m_fYDisplacement = arcTemplate.YDisplacement;
            m_bAdjustCP = arcTemplate.AdjustControlPoint;
        }
        RemoveTargetOnImpact = false;
    }

    public override void OnEnable()
    {
        // World setup is rerun on enable only if the core object has already been added to the
        // world.
        if (m_pCoreObject && m_pCoreObject.m_addedToWorld)
        {
            OnAddToWorld();
        }
        ImpactMask = (int)Constants.ACTOR_MASK | (int)Constants.FODDER_MASK;
    }

    public override void OnRemoveFromWorld()
    {
        base.OnRemoveFromWorld();
        m_curve = null;
        DelayList = null;
    }

    public override void FireProjectile()
    {
        if (!m_owner)
        {
            return;
        }

		m_vTargetLocation.y = m_fGroundHeight;    // we need to use the ground height specified by the enemy..... we will only ever collide on the TARGET point

        float distance = Vector3.Distance(m_thisTransform.position, m_vTargetLocation);
        // For example, 20 units at velocity 10 gives a 2 second flight.
        m_fTimeToImpact = distance / m_fVelocity;

        // Midpoint in x and z at absolute height YDisplacement: start (0,0,0), target (10,0,4) and
        // YDisplacement 5 give (5,5,2).
        Vector3 controlPoint = new Vector3((m_thisTransform.position.x + m_vTargetLocation.x) / 2.0f, m_fYDisplacement, (m_thisTransform.position.z + m_vTargetLocation.z) / 2.0f);
        m_vStartPosition = m_thisTransform.position;

        // The final control point lies on the horizontal perpendicular through the start position,
        // a random distance of 0 to YDisplacement away on a randomly chosen side, at a random
        // height in the same range.
        if (m_bAdjustCP)
        {
            Vector3 impactDirection = m_vTargetLocation - m_thisTransform.position;
            float randOffset = UnityEngine.Random.Range(0, m_fYDisplacement);
            Vector3 randVec = Vector3.Cross(Vector3.up, impactDirection).normalized;
            if (MonsterClientUtility.RandomBoolean())
            {
                randVec *= -1.0f;
            }
            controlPoint = m_vStartPosition + (randVec * randOffset);    // this will move the control point either left or right

            // this will move the control point either forward or backward
            controlPoint = MonsterClientUtility.RandomBoolean() ? (m_vStartPosition - (randVec * randOffset)) : (m_vStartPosition + (randVec * randOffset));
            controlPoint.y = UnityEngine.Random.Range(0, m_fYDisplacement);
        }
        
        m_curve = new QuadraticBezierCurve(m_thisTransform.position, m_vTargetLocation,controlPoint);

        m_bIsFired = true;
        m_vPreviousPosition = m_thisTransform.position;
        m_fCurrentTime = 0;
        // The owner at fire time is recorded so that the shooter is excluded from the impact hits.
        m_startOwner = m_owner;

        CreateFollowFX();
    }

    protected override void LateUpdate()
    {
        if (!m_bIsFired || m_curve == null)
        {
            return;
        }

        m_fCurrentTime += Time.deltaTime;
        // t reaches 1 when elapsed time equals the flight time: 0.5 s into a 2 s flight gives t =
        // 0.25.
        float t = m_fCurrentTime / m_fTimeToImpact;                    // normalize our current time
        Vector3 currPointAtTime = m_curve.GetPointAtTime(t);

        // The contact test uses a straight step along the transform's forward vector at the
        // current velocity, not the next point on the curve.
        Vector3 impactDirection = m_thisTransform.forward;
        Vector3 nextPosition = m_thisTransform.position + (impactDirection * Time.deltaTime * m_fVelocity);
        float distToTarget = Vector3.Distance(nextPosition, m_vTargetLocation);

        if (distToTarget <= m_fCollisionRadius || nextPosition.y < m_fGroundHeight)
		{
            // we've made contact.... 
            Vector3 explosionPoint = m_vTargetLocation;
			// The explosion follows the live target transform when one exists; otherwise it uses
			// the stored ground-level target point.
			if (m_targetTransform)
			{
				explosionPoint = m_targetTransform.position;
			}
            ImpactPosition = explosionPoint;

            // Hits are gathered before the target may be returned to the pool and before impact
            // effects are created.
            Collider[] hits = Physics.OverlapSphere(explosionPoint, m_fAOE, ImpactMask);

            if (RemoveTargetOnImpact)
            {
                MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_target);
            }
            PlayImpactEffect();
            CreateImpactObject();
            
            foreach (Collider hit in hits)
            {
                if (hit == null || hit.gameObject == null)
                {
                    continue;
                }

                GameObject target = CoreObject.GetCoreObject(hit.gameObject);
                if (target == null)
                {
                    continue;
                }

                // Trigger colliders and the owner captured at fire time are skipped; an object
                // with several colliders in range is passed once for each collider.
                if (!hit.isTrigger && target.gameObject != m_startOwner)
                {
                    OnFinalCollision(target);
                }
            }

            OnCollisionsComplete();

            // now destroy our projectile
            DestroyProjectile();
            return;
        }

        // draw our ray
        m_thisTransform.position = currPointAtTime;
        UpdateFollowFX();
    }

	public override void OnDisable()
	{
		base.OnDisable();
		m_curve = null;
	}

    protected override void OnFinalCollision(GameObject a_collidedObj, float a_fEffectDelay = 0)
    {
        float impactDelay = 0;
        if (UseStaggeredEffect)
        {
            // The delay is measured from this projectile's position, not from the explosion point.
            impactDelay = GetDelay(gameObject.transform, a_collidedObj.transform);
        }
        base.OnFinalCollision(a_collidedObj, impactDelay);
    }

    /// <summary>
    /// Returns -1 if either transform is missing or velocity is not positive. Distance is rounded
    /// to whole units. With a delay list, the first entry whose inclusive min/max range contains
    /// the distance wins, and the result stays -1 if none matches. Without a list, the delay is
    /// distance over velocity: 7.6 rounds to 8, and at velocity 4 this gives 2.
    /// </summary>
    protected float GetDelay(Transform a_sourceTransform, Transform a_targetTransform)
    {
        float impactDelay = -1;
        
        if (!a_sourceTransform || !a_targetTransform || m_fVelocity <= 0)
        {
            return impactDelay;
        }

        float distToTarget = (float)Math.Round(Vector3.Distance(a_sourceTransform.position, a_targetTransform.position), 0);

        if (DelayList != null && DelayList.Count > 0)
        {
            foreach (StaggeredDelay delayVal in DelayList)
            {
                if (distToTarget >= delayVal.m_fMinDistance && distToTarget <= delayVal.m_fMaxDistance)
                {
                    impactDelay = delayVal.m_fDelay;
                    break;
                }
            }
        }
        else if (m_fVelocity > 0)
        {
            impactDelay = distToTarget / m_fVelocity;
        }

        return impactDelay;
    }

    protected override void OnDrawGizmos()
    {
        if (m_curve != null)
        {
            m_curve.DrawDebugCurve(0.1f);
        }  
    }
}
