/*
 * Lengthens or shortens the time between waves of the spawner found under the effect's target, and
 * reverses the accumulated change on undo. RunResult rejects targets without a spawner or actor
 * data, and dead actors. It then adds a scaled amount to the spawner and to a running total, and
 * UndoResult subtracts that total from the spawner last touched.
 */
using UnityEngine;

[System.Serializable]
public class AffectSpawnRateResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_spawnRateAdjustmentKey = string.Empty;
	
	[PropertyFlags(PropertyFlags.PF_TRANSMIT)]
	float m_totalAdjusted = 0.0f;
	
	SpawnerBehavior m_affectedSpawnerBehavior;
	
	/// <summary>
	/// Set by Scale and not copied by Clone, so a clone starts at 1.
	/// </summary>
	private int m_scale = 1;
	
	public AffectSpawnRateResult() { }

	public override MonsterResult Clone()
	{
		AffectSpawnRateResult data = new AffectSpawnRateResult();
		data.m_spawnRateAdjustmentKey = m_spawnRateAdjustmentKey;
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
		GameObject pTarget = data.GetTarget();
		if (pTarget == null)
		{
			return false;
		}

		
		
		SpawnerBehavior pSpawnerBehavior = pTarget.GetComponentInChildren<SpawnerBehavior>();
		if (!pSpawnerBehavior)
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
		
		m_affectedSpawnerBehavior = pSpawnerBehavior;
		
		float amountToAdjust;
		
		// A key such as "1,500" parses as 1500 in the invariant culture; anything that does not
		// parse is treated as a key-value name looked up on the effect owner.
		if(!float.TryParse(m_spawnRateAdjustmentKey, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out amountToAdjust )   )
		{
			amountToAdjust = KeyValueBehavior.GetValueOrZero(pOwner, m_spawnRateAdjustmentKey);
		}
		
		// Example: scale 3 and key "2" add 6 to the time between waves and 6 to the total.
		float changeAmount = m_scale * amountToAdjust;
		
		m_affectedSpawnerBehavior.m_modifiedTimeBetweenWaves += changeAmount;
		m_totalAdjusted += changeAmount;
		
		return true;
	}

	public override bool UndoResult()
	{
		if (m_affectedSpawnerBehavior == null)
		{
			return false;
		}
		m_affectedSpawnerBehavior.m_modifiedTimeBetweenWaves  -= m_totalAdjusted;
		m_totalAdjusted = 0;
		
		return true;
	}
	
	public override void Scale(int a_iScaleAmount)
	{
		m_scale = a_iScaleAmount;
	}
}
