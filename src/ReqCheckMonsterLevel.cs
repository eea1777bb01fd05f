/*
 * Requirement that compares the level of one referenced monster with ReqNumeric's operator and
 * value, defaulting to greater-than-or-equal against 1. The reference is resolved to a
 * MonsterDataTemplate, and the player data manager looks up the player's instance for it.
 */
using UnityEngine;

public class ReqCheckMonsterLevel : ReqNumeric
{
	[AssetRef.Set( 2 )]
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public AssetRef m_monster = new AssetRef();

	public ReqCheckMonsterLevel() : base( OPERATOR_TYPE.OPERATOR_GREATER_THAN_EQ, 1f ) {}

	public ReqCheckMonsterLevel(ReqCheckMonsterLevel a_copy) : base( a_copy )
	{
		m_monster = a_copy.m_monster;
	}

	public override Requirement Clone()
	{
		return new ReqCheckMonsterLevel(this);
	}

	protected override float GetNumericArgument( EventParticipant a_participant, ref bool a_valid )
	{
		MonsterDataTemplate monsterData = m_monster.GetComponent<MonsterDataTemplate>();
		MonsterDataInstance monsterDataInstance = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterData);
		if (monsterDataInstance != null)
		{
			return monsterDataInstance.Level;
		}
		else
		{
			// When the player has no instance of this monster, level 1 is reported, which equals
			// the default comparison value.
			return 1f;
		}
	}
}
