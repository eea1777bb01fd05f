/*
 * Rolls and grants random rewards. Each roll sums configured percentage weights, draws a float in
 * that range and walks the running totals until the draw is at or below one, so earlier entries
 * win ties. GetRandomGift picks a category from a zone, sector and star table row and hands off to
 * the coin, creepling, blueprint or healing-charge methods. When no blueprint piece is left, it
 * gives a creepling instead. Most reward methods apply the reward through PlayerDataManager, save
 * at once and build a prize widget from a prefab path. GetTreasureChestReward only picks a
 * category and grants nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Accounting;

public class GiftManager
{
	#region ENUMS
	/// <summary>
	/// Category stamped on a GiftRewardData; it tells the caller which of the data members were
	/// filled in.
	/// </summary>
	public enum GiftType
	{
		CommonBluePrint,
		RareBluePrint,
		Atomium,
		Creepling,
		Monsternite,
		Human,
		HealingCharge
	}	
	
	/// <summary>
	/// Category chosen by GetTreasureChestReward, with no amount attached; that method never
	/// selects Monsternite.
	/// </summary>
	public enum GiftFinderType
	{
		Monsternite,
		Atomium,
		Creepling,
		BluePrintPiece,
		Human,
		HealingCharge
	}
	#endregion //ENUMS
	
	#region CLASSES
	/// <summary>
	/// Result of one gift roll; which members are set depends on GiftType, and reference members
	/// left unset stay null.
	/// </summary>
	public class GiftRewardData
	{
		public GiftType GiftType
		{
			set; get;
		}
		
		/// <summary>
		/// Creepling rewards fill this with one entry per creepling rolled; blueprint rewards fill
		/// it with the one creepling the piece belongs to.
		/// </summary>
		public List<CreeplingDataInstance> CreeplingData
		{
			set; get;
		}

		/// <summary>
		/// Character prefabs of the rolled creeplings, added in the same order as CreeplingData.
		/// </summary>
		public List<GameObject> Creeplings
		{
			set; get;
		}

		/// <summary>
		/// Human prefabs from GetHumanReward; the same prefab can appear more than once.
		/// </summary>
		public List<GameObject> Humans
		{
			set; get;
		}
		
		public int HealingCharges
		{
			set; get;
		}
		
		/// <summary>
		/// Built as (rank the piece counts toward, piece index), where that rank is the creepling's
		/// current rank plus one.
		/// </summary>
		public Pair<int,int> CreeplingBlueprintIndex
		{
			set; get;
		}
		
		/// <summary>
		/// Atomium or monsternite amount; coin rewards round their computed value into it.
		/// </summary>
		public int CurrencyAmount
		{
			set; get;
		}
		
		/// <summary>
		/// Prize widget made for display; monsternite and human rewards leave it null.
		/// </summary>
		public GameObject UIElement
		{
			set; get;
		}
		
		/// <summary>
		/// Set only by GetCreeplingReward, to the effect of the last creepling rolled.
		/// </summary>
		public GameObject RewardFx
		{
			set; get;
		}
	}
	
	public class GiftFinderResult
	{
		public GiftFinderType GiftFinderType
		{
			set; get;
		}
		
		/// <summary>
		/// GetTreasureChestReward never assigns this, so its results keep the default false.
		/// </summary>
		public bool IsJackpot
		{
			set; get;
		}
	}
	
	/// <summary>
	/// Candidate piece, pairing a creepling with an uncollected piece index, gathered by
	/// GetBlueprintPiece before one is picked at random.
	/// </summary>
	private class BlueprintPiece
	{
		public BlueprintPiece( CreeplingDataInstance a_data, int a_index )
		{
			PieceIndex = a_index;
			CreeplingData = a_data;
		}
		
		public int PieceIndex
		{
			set; get;
		}
		
		public CreeplingDataInstance CreeplingData
		{
			set; get;
		}
	}
	#endregion//CLASSES
	
	#region METHODS
	/**
	* Get a random gift result based on the sector data and select a random gift
	* @a_zone - the zone to pull info from
	* @a_sector - the sector to pull info from
	* @a_stars - how many stars the sector was completed with
	**/
	public static GiftRewardData GetRandomGift( int a_zone, int a_sector, int a_stars, uint a_templateID, string a_reason )
	{
		// get the table to pull all gift types from
		GiftContainerDataTable table = MonsterClient.Instance.GiftContainerDataTable;
		// With no table loaded, no gift can be rolled, so callers must handle a null result.
		if(table == null)
		{
			return null;
		}
	
		// get the gift container table information for the provided zone, sector and star amount
		GiftContainerDataTableEntry data = table.GetGiftContainerData( a_zone, a_sector, a_stars );
		if(data == null)
		{
			return null;
		}
		
		// Sectors before the row's start sector get no gift, even when a row was found for them.
		if( a_sector < data.m_startSector)
		{
			return null;
		}
		
		// Weights are relative, so they need not sum to 100. Example: normal 50, jackpot 10,
		// creepling 20, common 10, rare 5 and healing 5 give a total of 100.
		float totalPercentage = data.m_normalCoinPercentage 
								+ data.m_jackpotCoinPercentage
								+ data.m_creeplingPercentage
								+ data.m_rarePiecePercentage
								+ data.m_commonPiecePercentage
								+ data.m_healingChargesPercentage;
		
		// The float overload includes both ends, so the draw can equal totalPercentage and still
		// land in the last bucket.
		float value = UnityEngine.Random.Range(0, totalPercentage);
		
		// Buckets are tested cumulatively in the order normal, jackpot, creepling, common, rare,
		// healing. With the weights above, a draw of 55 passes 50 but not 60, so it becomes a
		// jackpot coin reward.
		if(value <= data.m_normalCoinPercentage )
		{
			return GetCoinReward( table.CoinPayoutData, a_zone, a_sector, a_stars, false, a_templateID, a_reason );
		}
		else if(value <= (data.m_normalCoinPercentage + data.m_jackpotCoinPercentage) )
		{
			return GetCoinReward( table.CoinPayoutData, a_zone, a_sector, a_stars, true, a_templateID, a_reason );
		}
		else if(value <= (data.m_normalCoinPercentage + data.m_jackpotCoinPercentage + data.m_creeplingPercentage) )
		{
			return GetCreeplingReward( data.m_creeplingGiftDataTable );
		}
		else if(value <= (data.m_normalCoinPercentage + data.m_jackpotCoinPercentage + data.m_creeplingPercentage + data.m_commonPiecePercentage) )
		{
			GiftRewardData bluePrintRewardData = GetBlueprintPiece( false );
			if( bluePrintRewardData == null ) // no pieces left, give creepling instead
			{
				return GetCreeplingReward( data.m_creeplingGiftDataTable );	
			}
			return bluePrintRewardData;
		}
		else if(value <= (data.m_normalCoinPercentage + data.m_jackpotCoinPercentage + data.m_creeplingPercentage + data.m_commonPiecePercentage + data.m_rarePiecePercentage) )
		{
			GiftRewardData rareBluePrintRewardData = GetBlueprintPiece( true );
			if( rareBluePrintRewardData == null ) // no pieces left, give creepling instead
			{
				return GetCreeplingReward( data.m_creeplingGiftDataTable );	
			}
			return rareBluePrintRewardData;
		}
		else if(value <= (data.m_normalCoinPercentage + data.m_jackpotCoinPercentage + data.m_creeplingPercentage + data.m_commonPiecePercentage + data.m_rarePiecePercentage + data.m_healingChargesPercentage) )
		{
			return GetHealingChargeReward( data.m_healingChargesGiftDataTable );
		}
		
		return null;
	}

	
	/**
	* Get a coin based gift with the requested parameters.
	* @a_coinGiftData - the coin gift data
	* @a_zone - the zone to pull from
	* @a_sector - the sector to pull from
	* @a_stars - number of stars to check for
	* @a_jackpot - if the gift is a jackpot
	**/
	public static GiftRewardData GetCoinReward( CoinGiftData a_coinGiftData, int a_zone, int a_sector, int a_stars, bool a_jackpot, uint a_templateID, string a_reason, bool a_giveRewardImmediately = true)
	{
		var reward = new GiftRewardData();
		reward.GiftType = GiftType.Atomium;
		
		// The base amount comes from the scoring data of the sector the player last played, looked
		// up by its scene name.
		SectorDataInstance sectorData = MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance(MonsterClient.Instance.PreviouslyPlayedSector.SceneName);
		
		int minimumScoreBonus = 0;
		// Star counts outside 1 to 3 leave the bonus at zero, which makes the whole reward zero.
		if(a_stars == 1)
		{
			minimumScoreBonus = sectorData.SectorDataTemp.m_scoringData.m_oneStarBonusReward;
		}
		if(a_stars == 2)
		{
			minimumScoreBonus = sectorData.SectorDataTemp.m_scoringData.m_twoStarBonusReward;
		}
		if(a_stars == 3)
		{
			minimumScoreBonus = sectorData.SectorDataTemp.m_scoringData.m_threeStarBonusReward;
		}
		
		// The multiplier is drawn from the jackpot or standard low-to-high range for the star
		// count. A star count outside 1 to 3 leaves it at zero.
		float bonusMultiplier = 0;
		if(a_jackpot)
		{
			if(a_stars == 1)
			{
				bonusMultiplier = UnityEngine.Random.Range(a_coinGiftData.m_jackpotOneStarLow, a_coinGiftData.m_jackpotOneStarHigh);	
			}
			if(a_stars == 2)
			{
				bonusMultiplier = UnityEngine.Random.Range(a_coinGiftData.m_jackpotTwoStarLow, a_coinGiftData.m_jackpotTwoStarHigh);				
			}
			if(a_stars == 3)
			{
				bonusMultiplier = UnityEngine.Random.Range(a_coinGiftData.m_jackpotThreeStarLow, a_coinGiftData.m_jackpotThreeStarHigh);
			}
		}
		else
		{
			if(a_stars == 1)
			{
				bonusMultiplier = UnityEngine.Random.Range(a_coinGiftData.m_standardOneStarLow, a_coinGiftData.m_standardOneStarHigh);	
			}
			if(a_stars == 2)
			{
				bonusMultiplier = UnityEngine.Random.Range(a_coinGiftData.m_standardTwoStarLow, a_coinGiftData.m_standardTwoStarHigh);				
			}
			if(a_stars == 3)
			{
				bonusMultiplier = UnityEngine.Random.Range(a_coinGiftData.m_standardThreeStarLow, a_coinGiftData.m_standardThreeStarHigh);
			}
		}
		
		// Example: two stars, a two-star bonus of 200 and a multiplier of 1.5 give 300.
		// Mathf.Round sends exact halves to the even integer, so 2.5 becomes 2.
		reward.CurrencyAmount = (int)Mathf.Round(bonusMultiplier * minimumScoreBonus);
		
		reward.UIElement = UIUtils.InstantiateFromString("UI/UI_Scoring/prize_atomium");
		UIUtils.SetLabelText(reward.UIElement, "label_amount", "x" + reward.CurrencyAmount.ToString());

		// With false, only the amount and the widget are produced, and the caller must grant the
		// atomium itself.
		if( a_giveRewardImmediately )
		{
			MonsterClient.Instance.PlayerDataManager.AddResource(PlayerDataManager.ResourceType.RESOURCE_BASIC, reward.CurrencyAmount , a_templateID, a_reason, string.Empty, "Gift" );
			MonsterClient.Instance.PlayerDataManager.SaveResourceData(PlayerDataManager.ResourceType.RESOURCE_BASIC);
		}
		
		return reward;
	}
	
	/**
	*	Get an random atomium reward, based only on the provided atomium data table
	**/
	public static GiftRewardData GetAtomiumReward( List<AtomiumGiftData> a_atomiumDataTable, uint a_templateID, string a_reason, bool a_giveRewardImmediately = true )
	{
		// get total
		if(a_atomiumDataTable.Count > 0)
		{
			// total percentage amounts
			float totalPercentage = 0;
			foreach(var data in a_atomiumDataTable)
			{
				totalPercentage += data.m_atomiumAmountPercentage;
			}
			
			// Example: weights 70 and 30 with a draw of 80. The first running total, 70, fails and
			// the second, 100, passes, so the second amount is granted.
			float value = UnityEngine.Random.Range(0, totalPercentage);
			float currentValue = 0;
			
			for(var i=0; i<a_atomiumDataTable.Count; i++)
			{
				currentValue += a_atomiumDataTable[i].m_atomiumAmountPercentage;
				
				if(value <= currentValue)
				{
					var reward = new GiftRewardData();
					reward.GiftType = GiftType.Atomium;
					reward.CurrencyAmount = a_atomiumDataTable[i].m_atomiumGiftAmount;

					if( a_giveRewardImmediately )
					{
						MonsterClient.Instance.PlayerDataManager.AddResource(PlayerDataManager.ResourceType.RESOURCE_BASIC, reward.CurrencyAmount , a_templateID, a_reason, string.Empty, "Gift" );
						MonsterClient.Instance.PlayerDataManager.SaveResourceData(PlayerDataManager.ResourceType.RESOURCE_BASIC);
					}
					
					reward.UIElement = UIUtils.InstantiateFromString("UI/UI_Scoring/prize_atomium");
					UIUtils.SetLabelText(reward.UIElement, "label_amount", "x" + reward.CurrencyAmount.ToString());					
					
					return reward;
				}
			}
		}
		
		// Reached with an empty table. A table whose weights are all zero still yields its first
		// entry, because the draw is 0 and 0 <= 0.
		return null;
	}
	
	
	/**
	*	Get an monsternite reward, based only on the provided monsternite data table
	**/
	public static GiftRewardData GetMonsterniteReward( List<MonsterniteGiftData> a_monsterniteDataTable, uint a_templateID, string a_reason, bool a_giveRewardImmediately = true )
	{
		// get total
		if(a_monsterniteDataTable.Count > 0)
		{
			// total percentage amounts
			float totalPercentage = 0;
			foreach(var data in a_monsterniteDataTable)
			{
				totalPercentage += data.m_monsternitePercentage;
			}
			
			float value = UnityEngine.Random.Range(0, totalPercentage);
			float currentValue = 0;
			
			for(var i=0; i<a_monsterniteDataTable.Count; i++)
			{
				currentValue += a_monsterniteDataTable[i].m_monsternitePercentage;
				
				if(value <= currentValue)
				{
					// Pays premium currency; unlike atomium, no prize widget is built, so
					// UIElement stays null.
					var reward = new GiftRewardData();
					reward.GiftType = GiftType.Monsternite;
					reward.CurrencyAmount = a_monsterniteDataTable[i].m_monsterniteGiftAmount;

					if( a_giveRewardImmediately )
					{
						MonsterClient.Instance.PlayerDataManager.AddResource(PlayerDataManager.ResourceType.RESOURCE_PREMIUM, reward.CurrencyAmount , a_templateID, a_reason, string.Empty, "Gift" );
						MonsterClient.Instance.PlayerDataManager.SaveResourceData(PlayerDataManager.ResourceType.RESOURCE_PREMIUM);
					}
					
					return reward;
				}
			}
		}
		
		return null;
	}

	/**
	*	Get an healing charges reward
	**/
	public static GiftRewardData GetHealingChargeReward( List<HealingChargeGiftData> a_healingDataTable, bool a_giveRewardImmediately = true )
	{ 
		// find total amount and compile drop chancess
		if(a_healingDataTable.Count > 0)
		{
			// total percentage amounts
			float totalPercentage = 0;
			foreach(var data in a_healingDataTable)
			{
				totalPercentage += data.m_healingChargeAmountPercentage;
			}
			
			float value = UnityEngine.Random.Range(0, totalPercentage);
			float currentValue = 0;
			
			for(var i=0; i<a_healingDataTable.Count; i++)
			{
				currentValue += a_healingDataTable[i].m_healingChargeAmountPercentage;
				
				if(value <= currentValue)
				{
					var reward = new GiftRewardData();
					reward.GiftType = GiftType.HealingCharge;
					reward.HealingCharges = a_healingDataTable[i].m_healingChargeGiftAmount;
					
					if( a_giveRewardImmediately )
					{
						// Charges follow their own path, unlike currency: add them, save stored
						// data, then update the charge timer, in that order.
						MonsterClient.Instance.PlayerDataManager.AddHealingCharges(reward.HealingCharges, Accounting.Ledger.Reason.Gift, "Gift");
						MonsterClient.Instance.PlayerDataManager.SaveStoredData();
						MonsterClient.Instance.PlayerDataManager.UpdateChargeTimer(false);
					}
					
					reward.UIElement = UIUtils.InstantiateFromString("UI/UI_Scoring/prize_healing_charge");
					UIUtils.SetLabelText(reward.UIElement, "label_amount", "x" + reward.HealingCharges.ToString());
					return reward;
				}
			}
		}
		
		return null;
	}

	
	/**
	 * Get the creepling gift
	 * @a_creeplingDataTable - the table where you can obtain creeplings 
	 */
	public static GiftRewardData GetCreeplingReward( List<CreeplingGiftData> a_creeplingDataTable, int a_min = 1, int a_max = 1, bool a_addToInventory = true )
	{
		// Only creeplings whose data object has a CreeplingDataTemplate and whose player instance
		// is unlocked can be awarded.
		var creeplingGiftData = new List<CreeplingGiftData>();
		foreach(var data in a_creeplingDataTable)
		{
			CreeplingDataTemplate dataTemp = data.m_creeplingDataObject.GetComponent<CreeplingDataTemplate>();
			if(dataTemp && MonsterClient.Instance.PlayerDataManager.GetCreeplingDataInstance(dataTemp.m_characterName).Unlocked)
			{
				creeplingGiftData.Add(data);
			}
		}
		
		// If every entry is filtered out, the method logs an error and returns null.
		if(creeplingGiftData.Count > 0)
		{
			// total percentage amounts
			float totalPercentage = 0;
			foreach(var data in creeplingGiftData)
			{
				totalPercentage += data.m_creeplingPercentage;
			}
			
			float value = UnityEngine.Random.Range(0, totalPercentage);
			float currentValue = 0;
			
			// The integer Range excludes its upper bound and returns the lower one when both are
			// equal. So the defaults (1,1) give exactly one creepling, while (1,3) gives one or
			// two.
			int creeplingCount = UnityEngine.Random.Range( a_min, a_max);
			var reward = new GiftRewardData();
			reward.GiftType = GiftType.Creepling;
			reward.Creeplings = new List<GameObject>();	
			reward.CreeplingData = new List<CreeplingDataInstance>();
			
			for(int i=0; i<creeplingCount; i++)
			{
				// Each creepling is drawn on its own, so the same creepling can be chosen more
				// than once.
				value = UnityEngine.Random.Range(0, totalPercentage);
				currentValue = 0;
				for(var j=0; j<creeplingGiftData.Count; j++)
				{					
					currentValue +=  creeplingGiftData[j].m_creeplingPercentage;
							
					if(value <= currentValue)
					{
						string charName = creeplingGiftData[j].m_creeplingDataObject.GetComponent<CreeplingDataTemplate>().m_characterName;
						CreeplingDataInstance creeplingData = MonsterClient.Instance.PlayerDataManager.CreeplingDataMap[charName];
						reward.CreeplingData.Add( creeplingData );
						reward.Creeplings.Add( creeplingData.CreeplingDataTemp.m_characterPrefab );
						// RewardFx and UIElement are reassigned on every pick, so after the loop
						// they describe only the last creepling.
						reward.RewardFx = creeplingData.CreeplingDataTemp.GetRewardFxObject();
						
						int maxCreeplings = MonsterClient.Instance.PlayerDataManager.CreeplingCapacity;
						bool newCreeplingFull = false; //just for UI.
						if(true == a_addToInventory)
						{
							// Fullness is judged before adding. Owned 5 of capacity 5 flags the
							// notice and stays 5; owned 4 becomes 5 without the notice.
							newCreeplingFull = (maxCreeplings == creeplingData.NumOwned);
							creeplingData.SetNumOwned(Mathf.Min(maxCreeplings, creeplingData.NumOwned + 1), Ledger.Reason.Reward, "CreeplingReward");

							// Saved after every pick, not once at the end.
							MonsterClient.Instance.PlayerDataManager.SaveAllCreeplingData();
						}
						
						reward.UIElement = UIUtils.InstantiateFromString("UI/UI_Scoring/prize_creepling");
						NGUITexture.SetSprite(reward.UIElement, "sprite_creepling", creeplingData.CreeplingDataTemp.m_defaultIcon);
						UIUtils.SetLabelText(reward.UIElement, "label_amt", "1");
						// Shows the owned count against capacity; when a_addToInventory is false,
						// the count does not include this gift.
						UIUtils.SetLabelText(reward.UIElement, "label_amount", creeplingData.NumOwned + "/" + maxCreeplings);
						if(newCreeplingFull == true)
						{
							UIUtils.SetGameObjectActive(reward.UIElement, "Full Notice", true);
							UIUtils.SetLabelText(reward.UIElement, "label_full", creeplingData.SharedCreeplingDataTemp.m_fullPrizeText.Text);
						}
						
						break;
					}
				}
			}
			
			return reward;
		}
		
		Platform.Logging.Logger.LogError("GiftManager", "Could not create creepling gift, all creeplings are locked!");

		return null;
	}
	
	/**
	*	Get an random human reward, based only on the provided human data table
	**/
	public static GiftRewardData GetHumanReward( List<HumanGiftData> a_humanDataTable, int a_min = 1, int a_max = 1)
	{
		// get total
		if(a_humanDataTable.Count > 0)
		{
			// total percentage amounts
			float totalPercentage = 0;
			foreach(var data in a_humanDataTable)
			{
				totalPercentage += data.m_humanPercentage;
			}
				
			float value = UnityEngine.Random.Range(0, totalPercentage);
			float currentValue = 0;
			
			// Same count rule as GetCreeplingReward: the upper bound is excluded.
			int humanCount = UnityEngine.Random.Range( a_min, a_max);
			
			// Humans are only collected here, with no inventory change or prize widget, so the
			// caller must grant them.
			var reward = new GiftRewardData();
			
			reward.GiftType = GiftType.Human;
			reward.Humans = new List<GameObject>();	
			
			for(int i=0; i<humanCount; i++)
			{	
				value = UnityEngine.Random.Range(0, totalPercentage);
				currentValue = 0;
				for(var j=0; j<a_humanDataTable.Count; j++)
				{
					currentValue += a_humanDataTable[j].m_humanPercentage;
				
					if(value <= currentValue)
					{
						GameObject humanObject = a_humanDataTable[j].m_humanObject;
						reward.Humans.Add( humanObject );
						break;
					}
				}
			}
			
			return reward;
		}
		
		// An empty table returns null.
		return null;
	}
	
	/**
	 * Get a blueprint piece based on whether or not it should be a rare piece
	 * @isRare - rare or normal piece
	 **/
	public static GiftRewardData GetBlueprintPiece( bool isRare )
	{
		var reward = new GiftRewardData();
		var blueprintPieces = new List<BlueprintPiece>();
		
		// check all creepling data
		foreach(var creeplingData in MonsterClient.Instance.PlayerDataManager.CreeplingDataMap.Values)
		{
			if(!creeplingData.Unlocked)
			{
				continue;
			}
			
			// check the data map to determin if all rank data has been collected
			var rankData = creeplingData.GetSharedRankData( creeplingData.CurrentRank + 1 );
			if( rankData == null )
			{				
				// no rank data left, continue to next creepling
				continue;	
			}
			
			// Each piece index of that rank not yet owned and matching the requested rarity
			// becomes a candidate.
			for(var i=0; i<rankData.TotalBlueprintPieces; i++)
			{
				bool rarePiece = creeplingData.GetRankData( creeplingData.CurrentRank + 1 ).m_rareBlueprintPieceIndices.Contains( i );
				
				if(!creeplingData.BlueprintPieces.Contains( i ) && rarePiece == isRare )
				{
					var piece = new BlueprintPiece( creeplingData, i );
					blueprintPieces.Add( piece );
				}
			}
		}
		
		if( blueprintPieces.Count > 0)
		{
			// The pick is uniform across all candidates, so a creepling with more uncollected
			// pieces is likelier to be chosen. Example: creeplings with 3 and 1 open pieces are
			// picked 3 to 1.
			var pieceIndex = UnityEngine.Random.Range(0, blueprintPieces.Count);
			if( isRare )
			{			
				reward.GiftType = GiftType.RareBluePrint;
			}
			else
			{
				reward.GiftType = GiftType.CommonBluePrint;
			}
			
			var piece = blueprintPieces[pieceIndex];
			reward.CreeplingData = new List<CreeplingDataInstance>();
			reward.CreeplingData.Add( piece.CreeplingData );
			
			var curRank = piece.CreeplingData.CurrentRank;
			reward.CreeplingBlueprintIndex = new Pair<int, int>( curRank + 1, piece.PieceIndex );
			
			// The piece is stored and saved before the widget is built, so the count read below
			// already includes it.
			piece.CreeplingData.AddBlueprintPiece( piece.PieceIndex );
			MonsterClient.Instance.PlayerDataManager.SaveAllCreeplingData();
			
			SharedCreeplingRankData curRankData = piece.CreeplingData.GetSharedRankData( curRank );			
			SharedCreeplingRankData nextRankData = piece.CreeplingData.GetSharedRankData( curRank + 1 );
			
			reward.UIElement = UIUtils.InstantiateFromString( isRare ? "UI/UI_Scoring/prize_blueprint_rare" : "UI/UI_Scoring/prize_blueprint" );
			NGUITexture.SetSprite( reward.UIElement, "sprite_creepling", piece.CreeplingData.CreeplingDataTemp.m_defaultIcon );
			
			// The blueprint icon is set only when next-rank shared data exists.
			if( nextRankData != null )
			{
				NGUITexture.SetSprite( reward.UIElement, isRare ? "sprite_blueprint_rare" : "sprite_blueprint", nextRankData.m_blueprintIcon );
			}
			
			int curPieces = piece.CreeplingData.GetBlueprintPieces( curRank + 1 );
			int totalPieces = curRankData.TotalBlueprintPieces;
			
			UIUtils.SetLabelText(reward.UIElement, "label_amount", curPieces + "/" + totalPieces);
			
			return reward;
		}
		
		// Null when there is no candidate; GetRandomGift then gives a creepling instead.
		return null;
	}
	
	/// <summary>
	/// Grants each configured tutorial piece index to the tutorial creepling's next rank, saving
	/// after each one, and returns one entry per index. GiftType is never assigned, so entries
	/// carry the enum default CommonBluePrint, and no UIElement is built. If the creepling instance
	/// is not found, an error is logged and the list comes back empty.
	/// </summary>
	public static List<GiftRewardData> GetBlueprintTutorialPieces()
	{		
		var reward = new List<GiftRewardData>();
		CreeplingDataTemplate creeplingTempData = MonsterClient.Instance.ClientConstants.m_tutorialCreepling.GetComponent<CreeplingDataTemplate>();
		CreeplingDataInstance creeplingData = MonsterClient.Instance.PlayerDataManager.GetCreeplingDataInstance( creeplingTempData );
		if( creeplingData == null )
		{
			Platform.Logging.Logger.LogError("GiftManager", "Could not find tutorial creepling");
			return reward;
		}

		foreach( int curIndex in MonsterClient.Instance.ClientConstants.m_tutorialCreeplingPieces )
		{
			var blueprintReward = new GiftRewardData();
			blueprintReward.CreeplingData = new List<CreeplingDataInstance>();
			blueprintReward.CreeplingData.Add( creeplingData );
			
			var curRank = creeplingData.CurrentRank;
			blueprintReward.CreeplingBlueprintIndex = new Pair<int, int>( curRank + 1, curIndex );
			
			creeplingData.AddBlueprintPiece( curIndex );
			MonsterClient.Instance.PlayerDataManager.SaveAllCreeplingData();
			
			reward.Add( blueprintReward );
		}
		
		return reward;
	}	
	
	/**
	 * Determin what type of reward to give out based on the treasure chest data table
	 **/
	public static GiftFinderResult GetTreasureChestReward(TreasureChestData a_chestData)
	{
		var rewards = new GiftFinderResult();
		
		// determin what kind of gift and determin if the gift should be basic or premium
		float totalPercentage = a_chestData.m_atomiumPercentage + a_chestData.m_blueprintPercentage + a_chestData.m_creeplingPercentage + a_chestData.m_humanPercentage + a_chestData.m_healingChargePercentage;
		
		// Example: atomium 40, blueprint 20, creepling 20, human 10 and healing 10. A draw of 65
		// passes 40 and 60 but not 80, giving Creepling.
		float value = UnityEngine.Random.Range(0, totalPercentage);
		
		if(value <= a_chestData.m_atomiumPercentage)
		{
			rewards.GiftFinderType = GiftFinderType.Atomium;
		}
		else if(value <= a_chestData.m_atomiumPercentage + a_chestData.m_blueprintPercentage)
		{
			rewards.GiftFinderType = GiftFinderType.BluePrintPiece;
		}
		else if(value <= a_chestData.m_atomiumPercentage + a_chestData.m_blueprintPercentage + a_chestData.m_creeplingPercentage)
		{
			rewards.GiftFinderType = GiftFinderType.Creepling;
		}
		else if(value <= a_chestData.m_atomiumPercentage + a_chestData.m_blueprintPercentage + a_chestData.m_creeplingPercentage + a_chestData.m_humanPercentage)
		{
			rewards.GiftFinderType = GiftFinderType.Human;
		}
		else
		{
			// Any draw past the first four buckets lands here, including a draw equal to the
			// total.
			rewards.GiftFinderType = GiftFinderType.HealingCharge;	
		}

		return rewards;
	}	
	#endregion //METHODS
}
