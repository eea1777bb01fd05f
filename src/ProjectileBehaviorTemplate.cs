/*
 * Holds the saved tuning that ProjectileBehavior.OnAddToWorld copies onto each instance: effect
 * prefabs, collision radius, shield strength, impact sound and lifetime, camera shake, area radius
 * and reflectability. Velocity, piercing and hit limits are not here and must be set on the
 * instance.
 */
using UnityEngine;

[AddComponentMenu("Game/Behaviors/ProjectileBehaviorTemplate")]
public class ProjectileBehaviorTemplate : BehaviorTemplate
{
	[PropertyFlags(PropertyFlags.PF_SAVE)][ToolTip("Visual impact object that is played when the projectile collids with a target")]
	public GameObject m_impactFXPrefab;

	/// <summary>
	/// Pooled trail that follows the projectile's position and rotation each frame.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_followFXPrefab;

	[PropertyFlags(PropertyFlags.PF_SAVE)][ToolTip ("How close the projectile needs to get to it's target position before it will collide and play it's impact effect") ]
	public float m_fCollisionRadius = 1.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)][ToolTip ("When impacting on a shield, this specifies how much health to reduce the shield by" )]
	public float m_fProjectileStrength = 1.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)][ToolTip ("Object that will be created at the point of impact" )]
	public GameObject m_fImpactObject;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public SpecificSoundGroup m_impactSound = new SpecificSoundGroup();
	/// <summary>
	/// Lifetime passed to the timed pool return of the impact FX.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_impactLifeTime = 1.0f;

	[PropertyFlags(PropertyFlags.PF_SAVE)][ToolTip("Shake the camera on impact")]
	public GameObject m_shakeCameraDataPrefab;

	/// <summary>
	/// Area radius around the impact; zero limits the effect to the struck object.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]public float m_fImpactAOE;

	/// <summary>
	/// When false, actors that reflect projectiles do not turn this one back.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_reflectable = true;
	
	public override string BehaviorName(){ return "ProjectileBehavior"; }
}
