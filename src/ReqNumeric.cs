using System;

/// <summary>
/// A requirement that compares a number taken from the participant against m_fValue.
/// </summary>
[Serializable]
public class ReqNumeric : Requirement
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public OPERATOR_TYPE m_eOperator;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fValue;

	public ReqNumeric()
	{
	}

	public ReqNumeric(OPERATOR_TYPE a_eOperator, float a_fValue)
	{
		m_eOperator = a_eOperator;
		m_fValue = a_fValue;
	}

	public ReqNumeric(ReqNumeric a_copy)
		: base(a_copy)
	{
		m_eOperator = a_copy.m_eOperator;
		m_fValue = a_copy.m_fValue;
	}

	/// <summary>
	/// False for an invalid argument and for an operator that is not a comparison.
	/// </summary>
	public override bool TestRequirement(EventParticipant a_participant)
	{
		bool valid = true;
		float argument = GetNumericArgument(a_participant, ref valid);
		if (!valid)
		{
			return false;
		}

		switch (m_eOperator)
		{
			case OPERATOR_TYPE.OPERATOR_EQUALS:			return argument == m_fValue;
			case OPERATOR_TYPE.OPERATOR_GREATER_THAN:	return argument > m_fValue;
			case OPERATOR_TYPE.OPERATOR_LESS_THAN:		return argument < m_fValue;
			case OPERATOR_TYPE.OPERATOR_GREATER_THAN_EQ:	return argument >= m_fValue;
			case OPERATOR_TYPE.OPERATOR_LESS_THAN_EQ:	return argument <= m_fValue;
		}
		return false;
	}

	protected virtual float GetNumericArgument(EventParticipant a_participant, ref bool a_valid)
	{
		return 0.0f;
	}
}
