/// <summary>
/// Direction steps clockwise in 45 degree steps from North (0) to NorthWest (7).
/// </summary>
public static class DirectionExtensions
{
	public static Direction Reverse(this Direction a_direction)
	{
		return a_direction.Modify(DirectionModification.Back);
	}

	/// <summary>
	/// Turns a_direction by a_modification, which counts in the same 45 degree steps; Invalid stays
	/// Invalid.
	/// </summary>
	public static Direction Modify(this Direction a_direction, DirectionModification a_modification)
	{
		if (a_direction == Direction.Invalid)
		{
			return Direction.Invalid;
		}
		return (Direction)(((int)a_direction + (int)a_modification) % 8);
	}
}
