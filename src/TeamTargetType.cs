/// <summary>
/// Which teams may be targeted, as combinable bits; TT_NONE is 0.
/// </summary>
[BitEnum]
public enum TeamTargetType
{
    TT_NONE     = 0,
    TT_ALLY     = 1 << 0,
    TT_ENEMY    = 1 << 1,
    TT_SELF     = 1 << 2,
}
