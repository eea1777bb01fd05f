/*
 * Upgrades the building on the effect's target. After the participant, condition, event data and
 * target checks, each of which returns false on failure, it returns whatever
 * UpgradeData.UpgradeExistingBuilding reports for the target.
 */
using System;
using Platform;

[Serializable]
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class UpgradeBuildingResult : MonsterResult
{
	public UpgradeBuildingResult()
	{

	}

	public override MonsterResult Clone()
	{
		UpgradeBuildingResult clone = new UpgradeBuildingResult();

		if ( m_ResultRequirements != null )
		{
			clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();		
		}

		return clone;
	}


	public override bool RunResult(EventParticipant a_participant)
	{
		if ( a_participant == null )
		{
			return false;
		}

		if ( !TestConditions(a_participant) )
		{
			return false;
		}

		EffectEventData data = a_participant.GetDataByType<EffectEventData>();
		if (data == null)
		{
			return false;
		}

		UnityEngine.GameObject gameObject = data.GetTarget();
		if (gameObject == null)
		{
			return false;
		}

		return UpgradeData.UpgradeExistingBuilding(gameObject);
	}
}
