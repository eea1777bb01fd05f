/// <summary>
/// Eight link directions: four straight ones, then four diagonal ones.
/// </summary>
public enum LinkDir
{
	UP,
	LEFT,
	RIGHT,
	DOWN,
	LEFT_UP,
	RIGHT_UP,
	RIGHT_DOWN,
	LEFT_DOWN
}
