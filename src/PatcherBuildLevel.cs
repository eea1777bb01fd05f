/// <summary>
/// Patch build sizes spaced by 50, from Full at 0 to Minimal at 200.
/// </summary>
public enum PatcherBuildLevel
{
    Full = 0,
    Large = 50,
    Medium = 100,
    Small = 150,
    Minimal = 200
}
