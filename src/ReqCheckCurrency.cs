/*
 * Requirement that compares the player's current count of one resource type with the operator and
 * value kept by ReqNumeric. Its default setup is greater-than-or-equal against 0.
 */
using UnityEngine;

public class ReqCheckCurrency : ReqNumeric
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public PlayerDataManager.ResourceType m_resourceType = PlayerDataManager.ResourceType.RESOURCE_BASIC;
	
	public ReqCheckCurrency() : base( OPERATOR_TYPE.OPERATOR_GREATER_THAN_EQ, 0.0f ) {}

	public ReqCheckCurrency(ReqCheckCurrency a_copy) : base( a_copy )
	{
		m_resourceType = a_copy.m_resourceType;
	}

	public override Requirement Clone()
	{
		return new ReqCheckCurrency(this);
	}

	protected override float GetNumericArgument( EventParticipant a_participant, ref bool a_valid )
	{
		return MonsterClient.Instance.PlayerDataManager.GetResourceCount(m_resourceType);
	}
}
