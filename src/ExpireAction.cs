/// <summary>
/// Action taken on expiry: nothing, reinvoke, or end or cancel the ability.
/// </summary>
public enum ExpireAction
{
	EA_NOTHING,
	EA_REINVOKE,
	EA_ENDABILITY,
	EA_CANCELABILITY
}
