/// <summary>
/// An effect whose timer stacks: each refresh adds the base duration to the time left, capped at
/// the maximum. With stacking off, a refresh leaves the time left untouched. The copy constructor
/// also carries the application count and time, which the base copy leaves at defaults.
/// </summary>
[System.Serializable]
public class MonsterElementalEffect : MonsterEffect
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fMaxDuration = 30.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fDurationPerHit = 10.0f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bStackEffect = true;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ElementType m_eElementType;

	protected int m_iApplicationCount;
	public int ApplicationCount { get { return m_iApplicationCount; } set { m_iApplicationCount = value; } }

	public MonsterElementalEffect() { }

	public MonsterElementalEffect(MonsterElementalEffect a_copy):base(a_copy)
	{	
		m_fMaxDuration = a_copy.m_fMaxDuration;
		m_fDurationPerHit = a_copy.m_fDurationPerHit;
		m_bStackEffect = a_copy.m_bStackEffect;
		m_eElementType = a_copy.m_eElementType;
		m_iApplicationCount = a_copy.m_iApplicationCount;
		m_fApplicationTime = a_copy.m_fApplicationTime;
	}

	public override MonsterEffect Clone()
	{
		MonsterElementalEffect data = new MonsterElementalEffect(this);
		data.Initialize();
		return data;
	}

	public override void Refresh()
	{
		if (!m_bStackEffect)
		{
			return;
		}
		// Example: 8 left and a duration of 10 give 18; 25 left would give 35, cut to 30.
		m_fActiveDuration += m_fDuration;
		if (m_fActiveDuration > m_fMaxDuration)
		{
			m_fActiveDuration = m_fMaxDuration;
		}
	}
}
