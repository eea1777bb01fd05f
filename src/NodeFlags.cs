/// <summary>
/// Node property bits; All is the four flags combined, which is value 15.
/// </summary>
[BitEnum]
public enum NodeFlags
{
	None = 0,
	MONSTER = 1 << 0,
	HUMAN = 1 << 1,
	Ground = 1 << 2,
	Prohibited = 1 << 3,
	All = MONSTER | HUMAN | Ground | Prohibited,
}
