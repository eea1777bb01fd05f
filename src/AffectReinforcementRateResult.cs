/*
 * Adds a fixed amount to the shared reinforcement wave rate modifier each time the result runs,
 * and keeps the sum so UndoResult can take it all back. The owner from the effect data is required
 * but not otherwise used; the change goes to the client-wide reinforcement behavior rather than to
 * the target.
 */
using UnityEngine;

[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
class AffectReinforcementRateResult : MonsterResult
{
	public float m_rateModifier;
	
	/// <summary>
	/// Not copied by Clone, so every clone starts at zero.
	/// </summary>
	private float m_totalModifier = 0.0f;
	
	public AffectReinforcementRateResult() { }

	public override MonsterResult Clone()
	{
		AffectReinforcementRateResult data = new AffectReinforcementRateResult();
		data.m_rateModifier = m_rateModifier;
		if (m_ResultRequirements != null)
		{
			data.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
		}
		return data;
	}

	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			return false;
		}

		if (TestConditions(a_participant) == false)
		{
			return false;
		}

		EffectEventData data = a_participant.GetDataByType<EffectEventData>();
		if (data == null)
		{
			return false;
		}
		GameObject pOwner = data.GetOwner();
		if (pOwner == null)
		{
			return false;
		}
		
		ReinforcementWaveBehavior reinforcementProvider = MonsterClient.Instance.ReinforcementWaveBehavior;
		if ( reinforcementProvider != null )
		{
			// With no provider the run still returns true but adds nothing to the total.
			reinforcementProvider.RateModifier += m_rateModifier;			
			m_totalModifier += m_rateModifier;
		}
		
		return true;
	}
	
	public override bool UndoResult()
	{
		
		ReinforcementWaveBehavior reinforcementProvider =  MonsterClient.Instance.ReinforcementWaveBehavior;
		// The total accumulates over pulses, so a single undo removes every change, and repeated
		// undo calls subtract nothing more.
		if ( reinforcementProvider != null )
		{
			reinforcementProvider.RateModifier -= m_totalModifier;
			m_totalModifier = 0.0f;
		}
		
		
		return true;
	}
}
