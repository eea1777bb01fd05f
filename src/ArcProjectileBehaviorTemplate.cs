using UnityEngine;

/// <summary>
/// This template is used to define an arc projectile.  An Arc projectile is just a projectile that follows a parabola.
/// </summary>
public class ArcProjectileBehaviorTemplate : ProjectileBehaviorTemplate
{
	/// <summary>
	/// Height of the arc control point; zero keeps the control point at ground level.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fYDisplacement = 0;

    /// <summary>
    /// When true, the control point is moved sideways and its height is chosen at random for each
    /// shot.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bAdjustControlPoint = false;

    /// <summary>
    /// Retrieves the yDisplacement for the projectile
    /// </summary>
    public float YDisplacement
    {
        get { return m_fYDisplacement; }
    }

    public bool AdjustControlPoint
    {
        get { return m_bAdjustControlPoint; }
    }

    public override string BehaviorName() { return "ArcProjectileBehavior"; }
}
