/*
 * Requirement that passes when the purchased flag on the player's instance of one monster equals
 * m_monsterPurchased. Setting the field either way lets the same check test for owned or for not
 * owned.
 */
using UnityEngine;
using System;

[Serializable]
public class ReqIsMonsterPurchased : Requirement
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_monster = null;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_monsterPurchased = false;

	public ReqIsMonsterPurchased() {}
	public ReqIsMonsterPurchased(ReqIsMonsterPurchased a_copy) : base( a_copy )
	{
		m_monster = a_copy.m_monster;
		m_monsterPurchased = a_copy.m_monsterPurchased;
	}
	
	public override Requirement Clone()
	{
		return new ReqIsMonsterPurchased(this);
	}

	public override bool TestRequirement(EventParticipant a_participant)
	{
		// Without a player data manager the requirement fails, whatever m_monsterPurchased says,
		// so even a "not purchased" check fails then.
		if (MonsterClient.Instance.PlayerDataManager != null)
		{
			MonsterDataTemplate monsterData = m_monster.GetComponent<MonsterDataTemplate>();
			MonsterDataInstance monsterDataInstance = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterData);

			return monsterDataInstance.Purchased == m_monsterPurchased;
		}

		return false;
	}
}
