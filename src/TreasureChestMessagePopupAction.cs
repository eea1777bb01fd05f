/*
 * Queues an in-game message describing a treasure chest reward. RunCommand checks for treasure
 * command data, its gift reward data, and a client that has both constants tables, logging an
 * error and returning true when any is missing. GetMessageDataFromReward then chooses the icon,
 * icon type and text from the gift type, and the result goes to the client's message queue.
 */
using Platform.Logging;

public class TreasureChestMessagePopupAction : KeyFrameAction
{
	public TreasureChestMessagePopupAction()
		: base()
	{
	}

	public override bool RunCommand(GameActionContext a_pContext)
	{
		if (a_pContext == null)
		{
			Logger.LogError("TreasureChestMessagePopupAction", "GameActionContext is null");
			return true;
		}
		CommandTreasureData dataByType = a_pContext.GetDataByType<CommandTreasureData>();
		if (dataByType == null)
		{
			Logger.LogError("TreasureChestMessagePopupAction", "No CommandTreasureData found in GameActionContext - " + a_pContext);
			return true;
		}
		GiftManager.GiftRewardData giftRewardData = dataByType.GetGiftRewardData();
		if (giftRewardData == null)
		{
			Logger.LogError("TreasureChestMessagePopupAction", "No GiftManager.GiftRewardData found in CommandTreasureData - " + dataByType);
			return true;
		}
		// GetMessageDataFromReward reads both constants tables, so they are checked here before it
		// runs.
		if (!MonoSingleton<BaseClient>.HasInstance || MonsterClient.Instance.ClientConstants == null || MonsterClient.Instance.SectorConstants == null)
		{
			Logger.LogError("TreasureChestMessagePopupAction", "MonsterClient is not in a valid state to grab data needed for the message.");
			return true;
		}
		InGameMessageManager.MessageData messageDataFromReward = GetMessageDataFromReward(giftRewardData);
		MonsterClient.Instance.InGameMessageManager.QueueMessage(messageDataFromReward.m_text, messageDataFromReward.m_sprite, messageDataFromReward.m_iconType);
		return true;
	}

	/// <summary>
	/// Fills the message fields per gift type. A gift type not listed leaves every field at its
	/// default, and Human sets only the icon type.
	/// </summary>
	private InGameMessageManager.MessageData GetMessageDataFromReward(GiftManager.GiftRewardData a_rewardData)
	{
		InGameMessageManager.MessageData messageData = new InGameMessageManager.MessageData();
		switch (a_rewardData.GiftType)
		{
		case GiftManager.GiftType.Atomium:
		{
			L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
			// The currency amount fills the count token in the localized atomium text.
			madlibBlock.AddArg(Constants.TOKEN_COUNT, a_rewardData.CurrencyAmount);
			messageData.m_sprite = MonsterClient.Instance.ClientConstants.m_basicCurrencyIcon;
			messageData.m_iconType = InGameMessageManager.IconType.Standalone;
			messageData.m_text = MonsterClient.Instance.SectorConstants.m_treasureChestAtomiumText.GetStringWithFormat(madlibBlock);
			break;
		}
		case GiftManager.GiftType.CommonBluePrint:
		case GiftManager.GiftType.RareBluePrint:
		{
			// Only the first creepling entry is read, so blueprint gifts need at least one entry
			// in the list.
			CreeplingDataInstance creeplingDataInstance = a_rewardData.CreeplingData[0];
			// The count text is pieces owned over the total needed for the current rank; for
			// example, 3 owned of 10 gives "3/10".
			string a_text = creeplingDataInstance.BlueprintPieces.Count + "/" + creeplingDataInstance.GetSharedRankData(creeplingDataInstance.CurrentRank).TotalBlueprintPieces;
			L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
			madlibBlock.AddArg(Constants.TOKEN_COUNT, a_text);
			messageData.m_sprite = creeplingDataInstance.CreeplingDataTemp.m_defaultIcon;
			messageData.m_iconType = InGameMessageManager.IconType.Portrait;
			messageData.m_text = MonsterClient.Instance.SectorConstants.m_treasureChestBlueprintText.GetStringWithFormat(madlibBlock);
			break;
		}
		case GiftManager.GiftType.Human:
			messageData.m_iconType = InGameMessageManager.IconType.Standalone;
			break;
		case GiftManager.GiftType.Creepling:
			messageData.m_sprite = MonsterClient.Instance.SectorConstants.m_treasureChestCreeplingIcon;
			messageData.m_iconType = InGameMessageManager.IconType.Portrait;
			// Creepling and healing-charge messages use fixed text with no token filled in.
			messageData.m_text = MonsterClient.Instance.SectorConstants.m_treasureChestCreeplingText.Text;
			break;
		case GiftManager.GiftType.HealingCharge:
			messageData.m_sprite = MonsterClient.Instance.SectorConstants.m_treasureChestHealingChargeIcon;
			messageData.m_iconType = InGameMessageManager.IconType.Standalone;
			messageData.m_text = MonsterClient.Instance.SectorConstants.m_treasureChestHealingChargeText.Text;
			break;
		}
		return messageData;
	}
}
