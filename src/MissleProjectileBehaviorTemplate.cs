using UnityEngine;

/// <summary>
/// This template is used to define a missle projectile.  Like an arc projectile the missle projectile follows a parabola.
/// </summary>
public class MissleProjectileBehaviorTemplate : ArcProjectileBehaviorTemplate
{
	/// <summary>
	/// Distance in world units along the owner's forward direction for the first control point.
	/// </summary>
	[ToolTip("Defines how far out to adjust the first control point of the tracking curve so that the projectile will blast outward then curve towards it's target")]
	public float m_fThrustAdjustment = 100f;

	/// <summary>
	/// The sign is dropped on load, so a negative value acts like its magnitude.
	/// </summary>
	[ToolTip("Defines how far in the negative or positive x-z plane that a projectile could be adjusted in order to vary the projectiles initial control point.  This point is a random value between -PathAdjustment and +PathAdjustment")]
	public float m_fPathAdjustment = 100f;

    public override string BehaviorName()
    {
        return "MissleProjectileBehavior";
    }
}
