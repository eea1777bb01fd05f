/*
 * Requirement whose numeric argument is the highest level among the monsters in the player's
 * monster data map. ReqNumeric compares that level, by default greater-than-or-equal against 1.
 */
using UnityEngine;

public class ReqCheckGlobalMonsterLevel : ReqNumeric
{
	public ReqCheckGlobalMonsterLevel() : base( OPERATOR_TYPE.OPERATOR_GREATER_THAN_EQ, 1f ) {}
	
	public ReqCheckGlobalMonsterLevel(ReqCheckGlobalMonsterLevel a_copy) : base( a_copy )
	{
	}
	
	public override Requirement Clone()
	{
		return new ReqCheckGlobalMonsterLevel(this);
	}
	
	protected override float GetNumericArgument( EventParticipant a_participant, ref bool a_valid )
	{
		// The maximum starts at 1, so an empty map, or levels all below 1, yields 1. For example,
		// levels 3, 7 and 2 give 7.
		int maxMonsterLevel = 1;
		foreach(MonsterDataInstance mdi in MonsterClient.Instance.PlayerDataManager.MonsterDataMap.Values)
		{
			maxMonsterLevel = Mathf.Max(mdi.Level, maxMonsterLevel);
		}
		
		return maxMonsterLevel;
	}
}
