using System;
using UnityEngine;

/// <summary>
/// A cubic-curve projectile that bursts out along the owner's forward direction and keeps its end
/// point on a moving target.
/// </summary>
public class MissleProjectileBehavior : ArcProjectileBehavior
{
	protected float m_fThrustAdjustment = 0f;
	protected float m_fPathAdjustment = 0f;

    public override void OnAddToWorld()
    {
        base.OnAddToWorld();
        MissleProjectileBehaviorTemplate missileTemplate = m_pTemplate as MissleProjectileBehaviorTemplate;

        if (missileTemplate)
        {
            m_fYDisplacement = missileTemplate.YDisplacement;
            m_fThrustAdjustment = missileTemplate.m_fThrustAdjustment;
            // The absolute value is taken so the random range from -m_fPathAdjustment to
            // m_fPathAdjustment is always valid.
            m_fPathAdjustment = Math.Abs(missileTemplate.m_fPathAdjustment);
        }
    }

	public override void FireProjectile()
	{
		if (!m_owner)
		{
			return;
		}

		m_vTargetLocation.y = m_fGroundHeight;    // we need to use the ground height specified by the enemy..... we will only ever collide on the TARGET point

		m_vStartPosition = m_thisTransform.position;
		float distance = Vector3.Distance(m_thisTransform.position, m_vTargetLocation);
		m_fTimeToImpact = distance / m_fVelocity;


        Vector3 impactDirection = m_vTargetLocation - m_thisTransform.position;

        // we want to adjust the control point of our projectile path in opposite directions
        float randOffset = UnityEngine.Random.Range(0, m_fYDisplacement);

		// generate a random point which is normal to our missle path to feed into our cubic bezier curve
		Vector3 normal = Vector3.Cross(Vector3.up, impactDirection).normalized;

        // now we choose one of the following points to use for our first control point
        Vector3 forward = m_owner.transform.forward;
		// The first control point is pushed m_fThrustAdjustment along the owner's forward
		// direction, giving the outward burst before the turn.
		Vector3 controlPoint1 = m_vStartPosition + (forward.normalized * m_fThrustAdjustment);
		controlPoint1.y = m_fYDisplacement;

		// Adjust our control points in the normal direction adding/subtracting a random value so we have variation in our Bezier curve.
        float randomOffset = UnityEngine.Random.Range(-m_fPathAdjustment, m_fPathAdjustment);
		Vector3 offset;
		if (MonsterClientUtility.RandomBoolean())
		{
			offset = normal.normalized * randomOffset;
		}
		else
		{
			offset = -normal.normalized * randomOffset;
		}
		controlPoint1 += offset;

		// The second control point sits about two thirds of the way to the target, e.g. 30 units
		// at a distance of 45.
		float controlPoint2Time = (float)(distance * 0.666);
		Vector3 controlPoint2 = m_thisTransform.position + (impactDirection.normalized * controlPoint2Time);
		controlPoint2.y = m_fYDisplacement;
		
        controlPoint2 += (normal * randOffset);    // this will move the control point either left or right
        // The line above already shifted it by one offset, so this leaves either no net shift or a
        // double shift.
        controlPoint2 = MonsterClientUtility.RandomBoolean() ? (controlPoint2 - (normal * randOffset)) : (controlPoint2 + (normal * randOffset));
        controlPoint2.y = UnityEngine.Random.Range(0, m_fYDisplacement);

		m_curve = new CubicBezierCurve(m_thisTransform.position, m_vTargetLocation, controlPoint1, controlPoint2);

		m_bIsFired = true;
		m_vPreviousPosition = m_thisTransform.position;
		m_fCurrentTime = 0;
		m_startOwner = m_owner;

        CreateFollowFX();
	}

	protected override void LateUpdate()
	{
		// if we have a target - the missle will update it's endPoint of the curve as the target moves.
		if (m_targetTransform)
		{
			m_vTargetLocation = m_targetTransform.position;
			// Only the end point follows the target; the control points stay fixed, and m_curve
			// must already exist, which FireProjectile guarantees.
			m_curve.EndPoint = m_vTargetLocation;
		}
		base.LateUpdate();
	}
}
