/*
 * Saved chest settings: the reward data plus a serialized list of holders, each pairing a reward
 * type with the game action to run for it. GetByType returns the first holder's action for a type,
 * or null. OnPostLoad resets the list's element type after loading.
 */
using UnityEngine;
using System;

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ChestActionHolder
{
	public GiftManager.GiftFinderType m_eType;
	public GameAction m_action = new GameAction();
}

public class TreasureChestBehaviorTemplate : BehaviorTemplate
{
	public TreasureChestData m_treasureChestData = new TreasureChestData();
	public SerializedList m_chestActions = new SerializedList(typeof(ChestActionHolder));

	public override string BehaviorName()
	{
		return "TreasureChestBehavior";
	}

	public GameAction GetByType(GiftManager.GiftFinderType a_eType)
	{
		foreach (ChestActionHolder holder in m_chestActions)
		{
			if (holder.m_eType == a_eType)
				return holder.m_action;
		}

		return null;
	}

	/// Called from FileSystemDataLoader as the file loads so that we 're-cast' our objects.
	public void OnPostLoad()
	{
		m_chestActions.SetListType(typeof(ChestActionHolder));
	}
}
