/// <summary>
/// Layer numbers by name; CollisionLayers shifts some of them into masks, for example 1 &lt;&lt; 8.
/// </summary>
public enum ValidLayers
{
	NONE = 0,
	COLLISION_LAYER = 8,
	ACTOR_LAYER = 11,
	OBSTACLE_LAYER = 12,
	HITBOX_LAYER = 13,
    TARGET_LAYER = 15,
    AERIAL_LAYER = 17,
    UNDERGROUND_LAYER = 19,
    UNDERGROUND_AND_GROUND_LAYER = 20,
    FODDER_LAYER = 21,
	MOVEMENT_TRANSITION_LAYER = 22
}
