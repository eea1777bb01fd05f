/*
 * Requirement that compares the current rank of one equipment item with ReqNumeric's operator and
 * value, defaulting to greater-than-or-equal against 1. The rank is found through the player data
 * manager from the EquipmentBehaviorTemplate on m_equipment.
 */
using UnityEngine;

public class ReqCheckServoRank : ReqNumeric
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_equipment = null;

	public ReqCheckServoRank() : base( OPERATOR_TYPE.OPERATOR_GREATER_THAN_EQ, 1f ) {}

	public ReqCheckServoRank(ReqCheckServoRank a_copy) : base( a_copy )
	{
		m_equipment = a_copy.m_equipment;
	}

	public override Requirement Clone()
	{
		return new ReqCheckServoRank(this);
	}

	protected override float GetNumericArgument( EventParticipant a_participant, ref bool a_valid )
	{
		EquipmentBehaviorTemplate equipmentData = m_equipment.GetComponent<EquipmentBehaviorTemplate>();

		EquipmentDataInstance equipmentDataInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(equipmentData);
		if (equipmentDataInstance != null)
		{
			return equipmentDataInstance.CurrentRank;
		}
		else
		{
			// A missing equipment instance reports rank 1, the same as the default comparison
			// value.
			return 1f;
		}
	}
}
