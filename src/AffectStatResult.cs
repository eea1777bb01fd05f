/// <summary>
/// Raises or lowers one stat on the effect's target actor, by a flat amount or a percentage of its
/// base value, and reverses all applied change on undo. The amount is the adjustment key parsed as
/// a number, or else a key-value looked up on the effect owner. Each run skips missing or dead
/// actors, remembers the actor it changed and adds the applied value to a total that UndoResult
/// negates.
/// </summary>
[System.Serializable]
public class AffectStatResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ActorStats m_AffectedStat;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public StatAdjustType m_AdjustType;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_statAdjustmentKey = string.Empty;
	
	[PropertyFlags(PropertyFlags.PF_TRANSMIT)]
	float m_fTotalAdjusted = 0.0f;
	
	/// <summary>
	/// Set only by a successful run; until then UndoResult returns false.
	/// </summary>
	ActorData m_pAffectedActorData;

	public enum StatAdjustType
	{
		Flat = 0,
		Percent,
	}

	public AffectStatResult() { }

	public override MonsterResult Clone()
	{
		AffectStatResult data = new AffectStatResult();
		data.m_statAdjustmentKey = m_statAdjustmentKey;
		data.m_AffectedStat = m_AffectedStat;
		data.m_AdjustType = m_AdjustType;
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
		UnityEngine.GameObject pOwner = data.GetOwner();
		UnityEngine.GameObject pTarget = data.GetTarget();
		if (pTarget == null)
		{
			return false;
		}

		ActorData actorData = pTarget.GetComponentInChildren<ActorData>();	
		if( !actorData )
		{
			return false;
		}
		
		if(actorData.IsDead )
		{
			return false;
		}
		
		m_pAffectedActorData = actorData;

		float amountToAdjust;
		if(!float.TryParse(m_statAdjustmentKey, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out amountToAdjust)   ) 
		{
			amountToAdjust = KeyValueBehavior.GetValueOrZero(pOwner, m_statAdjustmentKey);
		}

		float value = 0.0f;
		switch (m_AdjustType)
		{
		case StatAdjustType.Percent:
			float baseStat = m_pAffectedActorData.GetBaseStat(m_AffectedStat);
			// Percent uses the base stat, so 20 on a base of 150 adds 30 each run, however the
			// current value has moved.
			value = (amountToAdjust / 100.0f) * baseStat;		
			break;
		case StatAdjustType.Flat:
		// Any other adjust type is treated as flat.
		default:
			value = amountToAdjust;
			break;
		}

		m_pAffectedActorData.AdjustStat(m_AffectedStat, value);
		
		m_fTotalAdjusted += value;
		
		return true;
	}

	public override bool UndoResult()
	{
		if (m_pAffectedActorData == null)
		{
			return false;
		}
		// Zeroing the total afterwards stops a second undo from subtracting again.
		m_pAffectedActorData.AdjustStat(m_AffectedStat, -m_fTotalAdjusted);
		m_fTotalAdjusted = 0.0f;
		
		return true;
	}
}
