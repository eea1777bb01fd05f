/*
 * Bit masks built from ValidLayers indices; for example, ACTORS = 1 << 11 = 2048.
 */
using System;

[Flags, BitEnum]
public enum CollisionLayers
{
	COLLISION = 1 << (int)ValidLayers.COLLISION_LAYER,
	ACTORS = 1 << (int)ValidLayers.ACTOR_LAYER,
	OBSTACLES = 1 << (int)ValidLayers.OBSTACLE_LAYER
}
