using UnityEngine;

public class WaveProjectileBehaviorTemplate : ProjectileBehaviorTemplate
{
    /// <summary>
    /// Cap on hits this projectile can generate.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int 			    m_iMaxHits; 			// max number of hits this projectile can generate
	public WaveProjectileBehaviorTemplate() : base()
	{
	}

    public override string BehaviorName()
    {
        return "WaveProjectileBehavior";
    }
}
