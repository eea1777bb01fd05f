/// <summary>
/// Ability notification codes, with AN_NONE at 0 followed by path, disabled, location and target
/// codes.
/// </summary>
public enum AbilityNotificationType
{
    AN_NONE,
    AN_BAD_PATH,
    AN_DISABLED,
    AN_INVALID_LOCATION,
    AN_INVALID_TARGET,
    AN_NO_TARGET
}
