/*
 * A projectile that ignores the normal fire call and launches only through StartShieldHoming,
 * which sets the target first. Each final collision reports the current target to its manager
 * before the base effect is applied.
 */
using UnityEngine;

public class ShieldProjectileBehavior : ProjectileBehavior
{
	protected ShieldProjectileManager m_manager;

	#region Properties

	public ShieldProjectileManager Manager
	{
		get { return m_manager; }
		set { m_manager = value; }
	}

	#endregion

	public override void FireProjectile()
	{
		// This projectile gets fired manually through StartShieldHoming
	}

	protected override void OnFinalCollision(GameObject a_collidedObj, float a_fEffectDelay = 0.0f)
	{
		if (m_manager)
		{
			m_manager.OnTargetHit(m_target);
		}

		base.OnFinalCollision(a_collidedObj, a_fEffectDelay);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		// Cleared so a reused instance does not report hits to an earlier manager.
		m_manager = null;
	}

	public void StartShieldHoming(GameObject target)
	{
		Target = target;
		base.FireProjectile();
	}

	public void CancelProjectile()
	{
		DestroyProjectile();
	}
}
