/// <summary>
/// Types of collision this actor contains and accommodates. For For example, a monster
/// will be of type VT_MONSTER and block collisions other monsters and humans.
/// </summary>
[BitEnum]
public enum ValidCollisionType
{
	/// <summary>
	/// An actor can carry more than one of these bits.
	/// </summary>
	VT_NONE		  = 0,
	VT_MONSTER    = 1 << 0,
	VT_HUMAN      = 1 << 1,
	VT_BUILDING   = 1 << 2
}
