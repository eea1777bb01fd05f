/// <summary>
/// Command action data carrying a single MultiStateAbilityInstance through a plain settable
/// property.
/// </summary>
public class MultiStateAbilityData : CommandActionData
{
    public MultiStateAbilityInstance StateAbility { get; set; }
}
