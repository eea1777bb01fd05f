/// <summary>
/// Progress state of a sector: disabled, unlocked, active, completed or attempted.
/// </summary>
public enum SectorState
{
    Disabled,
    Unlocked,
    Active,
    Completed,
    Attempted
}
