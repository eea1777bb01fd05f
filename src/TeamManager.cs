/// <summary>
/// Holds the team numbers: NONE is 0, then Monsters, Humans and Spawn.
/// </summary>
public static class TeamManager
{
    public enum TeamNum
	{
	    NONE = 0,
		Monsters,
        Humans,
        Spawn
    }
}
