/// <summary>
/// Saved actor data with a base score of 100 and a combo meter amount of 50.
/// </summary>
public class ScoringData : ExtendedActorData
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int			m_baseScoreAmount		= 100;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float 		m_comboMeterAmount		= 50.0f;

	public ScoringData()
	{

	}
}
