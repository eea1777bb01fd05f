/*
 * Requirement that passes the player data manager's MinHealingCharges, as a float, into
 * ReqNumeric's comparison, which defaults to greater-than-or-equal against 0.
 */
using UnityEngine;

public class ReqCheckMinEnergy : ReqNumeric
{
	public ReqCheckMinEnergy() : base( OPERATOR_TYPE.OPERATOR_GREATER_THAN_EQ, 0f ) {}

	public ReqCheckMinEnergy(ReqCheckMinEnergy a_copy) : base( a_copy )
	{
	}

	public override Requirement Clone()
	{
		return new ReqCheckMinEnergy(this);
	}

	protected override float GetNumericArgument( EventParticipant a_participant, ref bool a_valid )
	{
		return (float)MonsterClient.Instance.PlayerDataManager.MinHealingCharges;
	}
}
