/// <summary>
/// Reuses the projectile tuning and reports ShieldProjectileBehavior as its behavior name.
/// </summary>
public class ShieldProjectileBehaviorTemplate : ProjectileBehaviorTemplate
{
	public override string BehaviorName()
	{
		return "ShieldProjectileBehavior";
	}
}
