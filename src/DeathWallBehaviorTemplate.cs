/*
 * Editor-side settings for the death wall: they save its speed and respawn buffer and name
 * DeathWallBehavior as the behavior to create.
 */
using UnityEngine;
using Platform.Logging;

[AddComponentMenu("Game/Behaviors/Objectives/DeathWallBehaviorTemplate")]
public class DeathWallBehaviorTemplate : BehaviorTemplate
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_speed;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_respawnBuffer = 20f;

	public override string BehaviorName()
	{
		return "DeathWallBehavior";
	}
}
