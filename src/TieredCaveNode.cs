/*
 * Picks a slot GameObject for a monster by its tier, using the alternate slot list when the
 * monster matches one of the listed alternate monsters.
 */
using System.Collections.Generic;
using UnityEngine;

public class TieredCaveNode : MonoBehaviour
{
	public List<GameObject> m_nodes = new List<GameObject>();
	public List<GameObject> m_alternateNodes = new List<GameObject>();

	[AssetRef.Set(AssetRef.TargetGroup.Monsters)]
	public List<AssetRef> m_alternateNodeMonsters = new List<AssetRef>();

	public GameObject GetNodeForMonster(MonsterDataInstance a_monster)
	{
		int tier = MonsterClient.Instance.PlayerDataManager.SharedMonsterData.GetTier(a_monster.Level);

		if (UsesAlternateNode(a_monster))
		{
			return GetNodeFromList(tier, m_alternateNodes);
		}
		else
		{
			return GetNodeFromList(tier, m_nodes);
		}
	}

	/// <summary>
	/// A slot counts as occupied when it has any child transform, checked in both lists.
	/// </summary>
	public bool IsOccupied()
	{
		foreach (GameObject node in m_nodes)
		{
			if (node.transform.childCount > 0)
			{
				return true;
			}
		}

		foreach (GameObject node in m_alternateNodes)
		{
			if (node.transform.childCount > 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Tiers start at 1, so tier 1 maps to index 0. Tier 0, a negative tier, or one beyond the list
	/// count returns null; for example tier 4 with three nodes.
	/// </summary>
	private GameObject GetNodeFromList(int a_tier, List<GameObject> a_list)
	{
		if (a_tier > a_list.Count || a_tier < 1)
		{
			return null;
		}

		return a_list[a_tier - 1];
	}

	/// <summary>
	/// Resolves each listed monster asset to the player's instance and compares it with a_monster
	/// by reference.
	/// </summary>
	private bool UsesAlternateNode(MonsterDataInstance a_monster)
	{
		foreach (AssetRef monsterRef in m_alternateNodeMonsters)
		{
			MonsterDataTemplate monsterDataTemplate = monsterRef.GetComponent<MonsterDataTemplate>();
			MonsterDataInstance monsterDataInstance = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterDataTemplate);

			if (a_monster == monsterDataInstance)
			{
				return true;
			}
		}

		return false;
	}
}
