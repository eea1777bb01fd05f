/// <summary>
/// Eight turns relative to facing, clockwise from Forward at 0.
/// </summary>
public enum DirectionModification
{
	Forward,
	ForwardRight,
	Right,
	BackRight,
	Back,
	BackLeft,
	Left,
	ForwardLeft
}
