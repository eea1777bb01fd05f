/// <summary>
/// A projectile that travels on through its targets as a wave: it starts with the hit cap of its
/// WaveProjectileBehaviorTemplate, which the firing action may change afterwards.
/// </summary>
public class WaveProjectileBehavior : ProjectileBehavior
{
	public override void OnAddToWorld()
	{
		base.OnAddToWorld();

		WaveProjectileBehaviorTemplate template = m_pTemplate as WaveProjectileBehaviorTemplate;
		if (template != null)
		{
			MaxHits = template.m_iMaxHits;
		}
	}
}
