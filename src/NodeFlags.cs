[BitEnum]
public enum NodeFlags
{
	/// <summary>
	/// Bits can be combined, so one node can allow both monsters and humans.
	/// </summary>
	MONSTER = 1 << 0,
	HUMAN = 1 << 1,
}
