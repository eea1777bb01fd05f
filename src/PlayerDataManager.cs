/*
 * Keeps the player's saved state in memory and moves it to and from PersistClient storage, one
 * stored object per key such as UserData, TimerData, SectorData or MailboxData. Currencies (basic,
 * premium and the healing-charge currency) live in the Accounting exchange: balances are read from
 * it live, adds and removals go through it with ledger info, and the constructor's subscription
 * makes each balance change rewrite UserData and post a client event. The loadStoredData coroutine
 * must run before most other members, because it creates the dictionaries and lists they use. It
 * restores user settings, then timers, notifications, sectors, creeplings, monsters, equipment,
 * tutorials, dialogs, pay gates and mail, merging saved instances with prefab templates, then
 * rechecks unlocks and migrates old data versions. Healing charges refill through a chain of
 * PersistentUseTimers whose current id is HealingChargeTimerID, with a device notification
 * scheduled for the time to reach the maximum.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Linq;
using Platform.Logging;

public class PlayerDataManager {
	// Persisted Data
	private class SectorData {
		/// <summary>
		/// Storage wrapper for sector progress: only the list is saved, and LoadSectorData rebuilds
		/// the scene-name dictionary from it.
		/// </summary>
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<SectorDataInstance> m_sectorDataMapValues = new List<SectorDataInstance>();
	}
	
	/// <summary>
	/// Storage wrapper for monster instances, matched back to templates on load by
	/// SavedMonsterName.
	/// </summary>
	private class MonsterData {
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<MonsterDataInstance> m_monsterDataMapValues = new List<MonsterDataInstance>();
	}
	
	/// <summary>
	/// Storage wrapper for equipment instances, matched back to templates on load by EquipmentName.
	/// </summary>
	private class EquipmentData {
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<EquipmentDataInstance> m_equipmentDataMapValues = new List<EquipmentDataInstance>();
	}
	
	/// <summary>
	/// Storage wrapper for creepling instances, matched back to templates on load by
	/// SavedCreeplingName.
	/// </summary>
	private class CreeplingData {
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<CreeplingDataInstance> m_creeplingDataMapValues = new List<CreeplingDataInstance>();
	}
	
	/// <summary>
	/// Storage wrapper for pending notifications; LoadNotifications drops entries whose time has
	/// already passed.
	/// </summary>
	private class NotificationData {
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<PersistentNotification> m_persistentNotifications = new List<PersistentNotification>();
	}
	
	/// <summary>
	/// Flat snapshot written whole by SaveStoredData under the key UserData and read back field by
	/// field in loadStoredData, so a new saved setting needs a line in both places. Currency
	/// balances are stored as plain ints taken from the exchange at save time.
	/// </summary>
	private class UserData {
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_basicCurrency;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_premiumCurrency;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool m_interfaceSwap;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public float m_soundVolume;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public float m_musicVolume;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public string m_language;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public string m_locale;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool m_muteSound;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool m_muteMusic;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool m_pushNotificationsEnabled;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool m_inAppPurchasesEnabled;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public long m_lastMapViewTime;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool m_mapProgressReported;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_healingCharges;
		/// <summary>
		/// Zero here means no recharge timer is running; UpdateChargeTimer creates a new id when
		/// charges are below the maximum.
		/// </summary>
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_healingChargeTimerID;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_healingChargesMax;
		[PropertyFlags(PropertyFlags.PF_SAVE)]	// Stores the minimum charges reached by the player during this session
		public int m_minHealingCharges;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public float m_healingChargesTimeMultiplier = 1.0f;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool m_creeplingsUnlocked;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_creeplingCapacity;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public string[] m_previousMonsters = new string[3];
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public long m_lastDailyRewardTime;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_transitionCount;
		/// <summary>
		/// Compared with the defaults prefab's m_dataVersion after loading; a lower value makes
		/// loadStoredData run the VersionDataFixer.
		/// </summary>
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_version;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int m_energyRefillCooldownTimerID;
	}
	
	/// <summary>
	/// Storage wrapper for every timer in m_timers; LoadTimers keys them again by TimerID.
	/// </summary>
	private class TimerData {
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<PersistentUseTimer> m_persistentUseTimerData = new List<PersistentUseTimer>();
	}
	
	/// <summary>
	/// Tutorial ids as a list; MarkTutorialSeen adds without checking, so an id can appear more
	/// than once.
	/// </summary>
	private class TutorialData {
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<int> m_tutorialsSeen = new List<int>();
	}

	/// <summary>
	/// Storage wrapper for pay gate state, matched back to map zones by ZoneNumber on load.
	/// </summary>
	private class PayGateSavedData {
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<PayGateDataInstance> m_payGateDataInstances = new List<PayGateDataInstance>();
	}

	/// <summary>
	/// Only messages flagged IsClientCreated are written here by SaveAllMailboxData.
	/// </summary>
	private class MailboxMessageData {
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<MailboxWindow.MailData> m_mailboxMessages = new List<MailboxWindow.MailData>();
	}
	
	/// <summary>
	/// Saved as a list but held at runtime in a HashSet, so a repeated id in storage collapses to
	/// one entry on load.
	/// </summary>
	private class DialogData {
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public List<int> m_dialogsSeen = new List<int>();
	}
	// **** Persisted Data End ****
	
	public PlayerDataManager(PersistenceManager a_persistenceManager) {
		// The two handlers below are static event subscriptions on Accounting.Currency, so this
		// object stays subscribed until UnregisterCallbacks is called. After that, currency
		// changes no longer save UserData or post resource events.
		PersistenceManager = a_persistenceManager;
		Accounting.Currency.BalanceChanged += OnBalanceChanged;
		Accounting.Currency.CurrencyLog += CurrencyAdjLog;
	}
	
	public PersistenceManager PersistenceManager { get; private set; }
	/// <summary>
	/// Set false when loadStoredData starts and true just before its callback runs, so other code
	/// can wait for a finished load.
	/// </summary>
	public bool PlayerDataManagerReady { get; set; }
	/// <summary>
	/// Null until LoadSectorData runs; the lookup helpers below check for that and return null or
	/// false.
	/// </summary>
	public Dictionary<string, SectorDataInstance> SectorDataMap { get { return m_sectorDataMap; } protected set { m_sectorDataMap = value; } }
	public Dictionary<string, MonsterDataInstance> MonsterDataMap { get { return m_monsterDataMap; } protected set { m_monsterDataMap = value; } }
	public Dictionary<string, EquipmentDataInstance> EquipmentDataMap { get { return m_equipmentmentDataMap; } set { m_equipmentmentDataMap = value; } }
	public Dictionary<string, CreeplingDataInstance> CreeplingDataMap { get { return m_creeplingDataMap; } set { m_creeplingDataMap = value; } }
	public List<PayGateDataInstance> PayGateInstances { get { return m_payGateInstanceList; } set { m_payGateInstanceList = value; } }
	public int TransitionCount { get; set; }
	public int DataVersion { get; set; }
	
	public int EnergyRefillCooldownTimerID { get; set; }
	
	// User Data variables
	public bool MuteSound { get; set; }
	public bool MuteMusic { get; set; }

	public float SoundVolume { get; set; }
	public float MusicVolume { get; set; }
	
	public string Language { get; set; }
	public string Locale { get; set; }
	public bool PushNotificationsEnabled { get; set; }
	public DateTime LastDailyRewardTime { get; set; }
	public bool MapProgressReported { get; set; }

	private List<int> m_tutorialsSeen;
	private HashSet<int> m_dialogsSeen;
	
	private List<PayGateDataInstance> m_payGateInstanceList;
	
	private List<MailboxWindow.MailData> m_mailboxMessages;
	
	/// <summary>
	/// Read live from the exchange each time rather than cached; the decimal balance is cast to
	/// int, and 0 is returned when the currency is not registered.
	/// </summary>
	public int HealingCharges {
		get {
			Accounting.Currency lChargeCurrency = Accounting.Exchange.GetCurrency(m_healingChargesId); 
			return lChargeCurrency == null ? 0 : (int)lChargeCurrency.Balance; 
		}
	}
	
	/// <summary>
	/// Validates a signed change before it reaches the currency. For a positive count the headroom
	/// is int.MaxValue minus the balance, so the int never wraps. For a negative count its size
	/// must not exceed the balance: with balance 3, a count of -4 fails and -3 passes, leaving 0.
	/// Zero passes, and a missing currency fails.
	/// </summary>
	public bool CanAddHealingCharge(int a_count) {
		Accounting.Currency lChargeCurrency = Accounting.Exchange.GetCurrency(m_healingChargesId);
		if (lChargeCurrency == null) {
			return false;
		}
		
		if(a_count >= 0)
		{
			int lAllowed = int.MaxValue - (int)lChargeCurrency.Balance;
			if(a_count > lAllowed) {
				Logger.LogError("PlayerDataManager", string.Format( "AddHealingCharge - Unable to add. Reached max value. [{0}] + [{1}]" , lChargeCurrency.Balance, a_count ) );
				return false;
			}
		}
		else
		{
			if( Mathf.Abs( a_count ) > (int)lChargeCurrency.Balance ) {
				Logger.LogError("PlayerDataManager", string.Format( "AddHealingCharge - Trying to subtract more than you have [{0}] - [{1}]" , lChargeCurrency.Balance, a_count ) );
				return false;
			}
		}	
		return true;
	}
	
	/// <summary>
	/// Applies a signed change to the healing-charge currency after the same checks as
	/// CanAddHealingCharge; a failed check returns silently, apart from the error that check logs.
	/// </summary>
	public void AddHealingCharges(int a_count, Accounting.Ledger.Reason a_reason, string a_explaination) {
		Accounting.Currency lChargeCurrency = Accounting.Exchange.GetCurrency(m_healingChargesId);
		if (lChargeCurrency == null) {
			return;
		}
		
		if( !CanAddHealingCharge( a_count ) ) {
			return;
		}
	
		Accounting.PurchaseInfo lInfo = new Accounting.PurchaseInfo(a_reason);
		lInfo.itemType = Accounting.Ledger.ItemType.GetItemType(Constants.ETL_ENERGY_REFILL_STRING);
		// The ledger template id is the DJB hash of the currency id, so every healing-charge entry
		// shares one template id.
		lInfo.templateId = HashAlgorithms.DJBHash(m_healingChargesId);
		lInfo.gameDetails = a_explaination;
		
		// A negative count always logs as Consume, whatever reason the caller passed, and the
		// still-negative count is handed to Subtract unchanged.
		if(a_count < 0) {
			lInfo.reason = Accounting.Ledger.Reason.Consume;
			lChargeCurrency.Subtract(a_count, lInfo);
		} else {
			lChargeCurrency.Add(a_count, lInfo);
		}
	}
	
	/// <summary>
	/// Returns the cached value, which only SetMaxHealingCharges writes (from loadStoredData and
	/// OnMaxChargesUpgraded); it is 0 until the load runs.
	/// </summary>
	public int MaxHealingCharges {
		get {
			return m_cachedMaxHealingCharges;
		}
	}
	
	private void SetMaxHealingCharges( int a_count ) {
		m_cachedMaxHealingCharges = a_count;
	}
	
	/// <summary>
	/// Lowest balance reached; UseHealingCharge lowers it after each spend, and it is restored from
	/// UserData on load.
	/// </summary>
	public int MinHealingCharges { get; set; }
	public int HealingChargeTimerID { get; set; }
	/// <summary>
	/// Scales the healer's per-charge time in GetHealingChargeTime; first-run defaults set it to 1.
	/// </summary>
	public float HealingChargeTimeMultiplier { get; set; }
	
	public SharedMonsterDataTemplate SharedMonsterData { get; private set; }
	/// <summary>
	/// True only when the named equipment instance exists and is unlocked; before LoadEquipment
	/// fills the map the lookup returns null, so the result is false. The lookup goes through the
	/// client singleton's manager, not through this instance.
	/// </summary>
	public bool FireElementUnlocked {
		get {
			EquipmentDataInstance lInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance("Element Fire");
			if (lInstance != null && lInstance.Unlocked == true) {
				return true;
			}
			return false;
		}
	}
	public bool IceElementUnlocked {
		get {
			EquipmentDataInstance lInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance("Element Ice");
			if (lInstance != null && lInstance.Unlocked == true) {
				return true;
			}
			return false;
		}
	}
	public bool VoltElementUnlocked {
		get {
			EquipmentDataInstance lInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance("Element Volt");
			if (lInstance != null && lInstance.Unlocked == true) {
				return true;
			}
			return false;
		}
	}	
	
	public bool CreeplingsUnlocked { get; set; }
	public int CreeplingCapacity { get; set; }
	public string[] PreviousMonsters { get; set; }
	
	/// <summary>
	/// Each value maps to a currency id in GetResourceId; UNKNOWN maps to an empty string.
	/// </summary>
	public enum ResourceType {
		RESOURCE_BASIC,
		RESOURCE_PREMIUM,
		REAL_CURRENCY,
		RESOURCE_ENERGY,
		UNKNOWN
	}
	
	/// <summary>
	/// The energy resource and every healing-charge member use this one currency, so
	/// RESOURCE_ENERGY counts and healing charges are the same balance.
	/// </summary>
	const string m_healingChargesId = "KI-RAD-RESOURCE-1";
	/// <summary>
	/// Static and learned lazily: GetResourceType records the first id it sees that does not start
	/// with KI-RAD, and until then GetResourceId(REAL_CURRENCY) returns null.
	/// </summary>
	static string sm_realCurrencyId;
	public static string GetResourceId(ResourceType a_type) {
		if (a_type == ResourceType.RESOURCE_BASIC) {
			return "KI-RAD-BASIC-1";
		} else if (a_type == ResourceType.RESOURCE_PREMIUM) {
			return "KI-RAD-PREMIUM-1";
		} else if (a_type == ResourceType.RESOURCE_ENERGY) {
			return m_healingChargesId;
		} else if (a_type == ResourceType.REAL_CURRENCY) {
			return sm_realCurrencyId;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Known KI-RAD ids map to their types; any other KI-RAD id is UNKNOWN, and any id outside that
	/// prefix counts as real currency. For example, after ids A and then B, both are REAL_CURRENCY,
	/// and sm_realCurrencyId stays A because only an empty value is replaced.
	/// </summary>
	public static ResourceType GetResourceType( string a_id )
	{
		if( a_id == "KI-RAD-BASIC-1" )
			return ResourceType.RESOURCE_BASIC;
		else if( a_id == "KI-RAD-PREMIUM-1" )
			return ResourceType.RESOURCE_PREMIUM;
		else if( a_id == m_healingChargesId )
			return ResourceType.RESOURCE_ENERGY;
		else if (!a_id.StartsWith("KI-RAD"))  {
			if(string.IsNullOrEmpty(sm_realCurrencyId)) {
				sm_realCurrencyId = a_id;
			}
			return ResourceType.REAL_CURRENCY;
		}
		return ResourceType.UNKNOWN;
	}

	/// <summary>
	/// Resolves the id through GetResourceId and truncates the decimal balance to int; a missing
	/// currency, including UNKNOWN with its empty id, gives 0.
	/// </summary>
	public int GetResourceCount(ResourceType a_type) {
		Accounting.Currency lFetchedCurrency = Accounting.Exchange.GetCurrency(GetResourceId(a_type));
		return lFetchedCurrency == null ? 0 : (int)lFetchedCurrency.Balance;
	}
	
	/// <summary>
	/// Recounts every call by scanning all sectors for Completed, and stores the result in
	/// m_numberLevelsCompleted; before sectors load it returns 0.
	/// </summary>
	public int GetNumberLevelsCompleted() {
		int lCompleteCounter = 0;
		if(SectorDataMap != null) { 
			foreach( SectorDataInstance lSector in SectorDataMap.Values ) {
				if(lSector.State == SectorState.Completed) {
					++lCompleteCounter;
				}
			}
		}
		m_numberLevelsCompleted = lCompleteCounter;
		return m_numberLevelsCompleted;
	}
	
	public bool IsLevelCompleted(string a_level) {
		SectorDataInstance lDataFound;
		return(SectorDataMap != null 
			&& SectorDataMap.TryGetValue( a_level, out lDataFound ) 
			&& lDataFound.State == SectorState.Completed);
	}
	
	/// <summary>
	/// Only checks StarCount of at least 3; the sector's State is not consulted.
	/// </summary>
	public bool IsLevelThreeStarred(string a_level) {
		SectorDataInstance lDataFound;
		return(SectorDataMap != null 
			&& SectorDataMap.TryGetValue( a_level, out lDataFound ) 
			&& lDataFound.StarCount >= 3);
	}

	private int m_numberLevelsCompleted;
	
	//accessors
	public SectorDataInstance GetSectorDataInstance(string a_sceneName) {
		if(string.IsNullOrEmpty(a_sceneName) || SectorDataMap == null) {
			return null;
		}
		SectorDataInstance lResult = null;
		if(SectorDataMap.TryGetValue(a_sceneName, out lResult)) {
			return lResult;
		}
		return null;
	}

	/// <summary>
	/// Template overload; resolves through the template's scene name, which is the map key that
	/// LoadSectorData uses.
	/// </summary>
	public SectorDataInstance GetSectorDataInstance(SectorDataTemplate a_dataTemplate) {
		if(a_dataTemplate == null) {
			return null;
		}
		return GetSectorDataInstance(a_dataTemplate.m_sceneName);
	}

	public MonsterDataInstance GetMonsterDataInstance(string a_monsterName) {
		if(string.IsNullOrEmpty(a_monsterName) || MonsterDataMap == null) {
			return null;
		}
		MonsterDataInstance lResult = null;
		if(MonsterDataMap.TryGetValue(a_monsterName, out lResult)) {
			return lResult;
		}
		return null;
	}

	public MonsterDataInstance GetMonsterDataInstance(MonsterDataTemplate a_dataTemplate) {
		if(a_dataTemplate == null) {
			return null;
		}
		return GetMonsterDataInstance(a_dataTemplate.m_characterName);
	}

	public CreeplingDataInstance GetCreeplingDataInstance(string a_creeplingName) {
		if(string.IsNullOrEmpty(a_creeplingName) || CreeplingDataMap == null) {
			return null;
		}
		CreeplingDataInstance lResult = null;
		if(CreeplingDataMap.TryGetValue(a_creeplingName, out lResult)) {
			return lResult;
		}
		return null;
	}

	public CreeplingDataInstance GetCreeplingDataInstance(CreeplingDataTemplate a_dataTemplate) {
		if(a_dataTemplate == null) {
			return null;
		}
		return GetCreeplingDataInstance(a_dataTemplate.m_characterName);
	}

	/// <summary>
	/// Searches creeplings before monsters, so a name present in both maps resolves to the
	/// creepling instance.
	/// </summary>
	public CharacterDataInstance GetCharacterDataInstance(string a_characterName) {
		if(string.IsNullOrEmpty(a_characterName)) {
			return null;
		}
		
		CreeplingDataInstance lCreeplingResult = null;
		if(CreeplingDataMap != null && CreeplingDataMap.TryGetValue(a_characterName, out lCreeplingResult)) {
			return lCreeplingResult;
		}
		
		MonsterDataInstance lMonsterResult = null;
		if(MonsterDataMap != null && MonsterDataMap.TryGetValue(a_characterName, out lMonsterResult)) {
			return lMonsterResult;
		}
		return null;
	}

	public CharacterDataInstance GetCharacterDataInstance(CharacterDataTemplate a_dataTemplate) {
		if(a_dataTemplate == null) {
			return null;
		}
		return GetCharacterDataInstance(a_dataTemplate.m_characterName);
	}

	public EquipmentDataInstance GetEquipmentDataInstance(string a_equipmentName) {
		if(string.IsNullOrEmpty(a_equipmentName) || EquipmentDataMap == null) {
			return null;
		}
		EquipmentDataInstance lResult = null;
		if(EquipmentDataMap.TryGetValue(a_equipmentName, out lResult)) {
			return lResult;
		}
		return null;
	}
	
	public EquipmentDataInstance GetEquipmentDataInstance(EquipmentBehaviorTemplate a_dataTemplate) {
		// Uses the template's boolean conversion as the missing test rather than a null
		// comparison, unlike the other template overloads.
		if(!a_dataTemplate) {
			return null;
		}
		return GetEquipmentDataInstance(a_dataTemplate.m_equipmentName);
	}
	
	/// <summary>
	/// Linear scan in list order; the first non-null instance with the zone number wins, and null
	/// comes back before LoadPayGateData or when no zone matches.
	/// </summary>
	public PayGateDataInstance GetPayGateDataInstance(int a_zoneNumber) {
		if(PayGateInstances == null) {
			return null;
		}
		foreach(PayGateDataInstance lInstance in PayGateInstances) {
			if(lInstance != null && lInstance.ZoneNumber == a_zoneNumber) {
				return lInstance;
			}
		}
		return null;
	}
	
	public PersistentNotification GetNotification(int id)
	{
		PersistentNotification lNotification = null;
		if(m_notifications != null) {
			if(m_notifications.TryGetValue(id, out lNotification)) {
				return lNotification;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Null when timers are not loaded or the id is absent; UpdateChargeTimer treats a null result
	/// as a stale timer id.
	/// </summary>
	public PersistentUseTimer GetTimer(int id)
	{
		PersistentUseTimer lTimer = null;
		if(m_timers != null) {
			m_timers.TryGetValue(id, out lTimer);
		}
		return lTimer;
	}

	/// <summary>
	/// Headroom check against int.MaxValue. With a balance of 2147483000, adding 700 exceeds the
	/// 647 left and fails. A negative count always passes.
	/// </summary>
	public bool CanAddResource(ResourceType a_type, int a_count) {
		int lCurrentCount = GetResourceCount(a_type);
		int lAllowed = int.MaxValue - lCurrentCount;
		return a_count <= lAllowed;
	}

	/// <summary>
	/// Moves the balance to an absolute value with the CSR ledger reason. With balance 10 and
	/// target 4 the difference is -6, passed unchanged to Subtract; a target equal to the balance
	/// calls Add with 0.
	/// </summary>
	public void SetResourceCount(ResourceType a_type, int a_count) {
		int lCurrentCount = GetResourceCount(a_type);
		int lDiff = a_count - lCurrentCount;
		Accounting.Currency lExchangeCurrency = Accounting.Exchange.GetCurrency(GetResourceId(a_type));
		
		if(lDiff >= 0) {
			lExchangeCurrency.Add(lDiff, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.CSR));
		} else {
			lExchangeCurrency.Subtract(lDiff, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.CSR));
		}
	}
	
	//only use case of direct currency manipulation outside the setter and exchange system
	public int AddResource(ResourceType a_type, int a_quantity, uint a_templateID, string a_reason, string a_transType, string a_saleType) {
		// Rejects negative quantities and overflowing adds by logging and returning the unchanged
		// balance. Otherwise it adds with the Reward reason and returns the balance read back from
		// the exchange after the add.
		int lCurrentCount = GetResourceCount(a_type);
		
		if(a_quantity < 0) {
			Logger.LogError("PlayerDataManager", string.Format("AddResource - Trying to add a negative value[{0}] to resource[{1}]. Incoming cost must be positive.", a_quantity, a_type ) );
		   return lCurrentCount;
		}

		if( !CanAddResource( a_type, a_quantity ) ) {
			Logger.LogWarning("PlayerDataManager", string.Format("AddResource - Overflow Warning. Adding quantity[{0}] to currentVal[{1}] would cause overflow.", a_quantity, lCurrentCount ) );
			return lCurrentCount;
		}
				
		Accounting.Currency lExchangeCurrency = Accounting.Exchange.GetCurrency(GetResourceId(a_type));
		Accounting.PurchaseInfo lInfo = new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward);
		lInfo.templateId = a_templateID;
		lInfo.quantity = a_quantity;
		lInfo.gameDetails = a_reason;
		lExchangeCurrency.Add(a_quantity, lInfo);	
		
		return GetResourceCount(a_type);
	}
	
	/// <summary>
	/// Spends up to the current balance with the Purchase reason, and the amount given to Subtract
	/// is never negative. The return value is the balance read back afterwards; a negative cost is
	/// logged and leaves the balance unchanged.
	/// </summary>
	public int RemoveResource(ResourceType a_type, int a_cost, int a_itemPurchaseQuantity, uint a_templateID, Accounting.Ledger.ItemType a_itemType, bool a_purchase = false, string a_saleType = "") {
		int lCurrentCount = GetResourceCount(a_type);

		if(a_cost < 0) {
			Logger.LogError("PlayerDataManager", string.Format("RemoveResource - Trying to remove a negative value[{0}] to resource[{1}]. Incoming cost must be positive.", a_cost, a_type ) );
			return lCurrentCount;
		}

		// Clamping example: with balance 30 and cost 50 the result is -20, clamped to 0, so only
		// 30 is subtracted and the method returns 0.
		int lResultCount = lCurrentCount - a_cost;
		if (lResultCount < 0) {
			Logger.LogError("PlayerDataManager", string.Format("RemoveResource - Went negative after subtraction prevValue[{0}] , cost[{1}] = [{2}]. Setting to 0", lCurrentCount, a_cost, lResultCount ) );
			lResultCount = 0;
		} else if (lResultCount > lCurrentCount) {
			Logger.LogError("PlayerDataManager", string.Format("RemoveResource - Invalid subtraction. Value Greater. prevValue[{0}] , cost[{1}] = [{2}]. Setting to 0", lCurrentCount, a_cost, lResultCount ) );
			lResultCount = lCurrentCount;
		}
		Accounting.Currency lExchangeCurrency = Accounting.Exchange.GetCurrency(GetResourceId(a_type));
		Accounting.PurchaseInfo lInfo = new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Purchase);
		lInfo.itemType = a_itemType;
		lInfo.templateId = a_templateID;
		lInfo.quantity = a_itemPurchaseQuantity;
		lExchangeCurrency.Subtract(lCurrentCount - lResultCount, lInfo);

		return GetResourceCount(a_type);
	}

	/// <summary>
	/// Replaces any notification with the same id. The dictionary must already exist from
	/// LoadNotifications, and nothing is saved or scheduled here; SaveNotifications and
	/// SchedulePersistedNotifications do that.
	/// </summary>
	public void AddNotification(int a_id, PersistentNotification a_notification)
	{
		if(m_notifications.ContainsKey(a_id))
			RemoveNotification(a_id);
		m_notifications.Add(a_id, a_notification);
	}

	public void AddNotification(int a_id, DateTime a_issueTime, string a_title, string a_text, bool a_bForce = false)
	{
		if(m_notifications.ContainsKey(a_id))
			RemoveNotification(a_id);
		m_notifications.Add(a_id, new PersistentNotification(a_id, a_issueTime, a_title, a_text, a_bForce));
	}
	
	/// <summary>
	/// Keyed by the notification's TimerId, so each timer has at most one pending stored
	/// notification; null input is ignored.
	/// </summary>
	public void AddNotification(MonsterNotification a_notification) {
		if (a_notification == null) {
			return;
		}
		
		if (m_notifications.ContainsKey(a_notification.TimerId)) {
			RemoveNotification(a_notification.TimerId);
		}
		m_notifications.Add(a_notification.TimerId, new PersistentNotification(a_notification.TimerId, a_notification.TriggerTime, a_notification.Title, a_notification.Text, a_notification.m_bForceNotification));
	}

	public void RemoveNotification(int a_id)
	{
		m_notifications.Remove(a_id);
	}
	
	/// <summary>
	/// Dictionary.Add throws ArgumentException on a repeated id, so callers take ids from
	/// GameUtils.GetUniqueId. The new timer is only in memory until SaveTimers runs.
	/// </summary>
	public PersistentUseTimer AddTimer(int duration, int id) 
	{
		PersistentUseTimer lTimer = new PersistentUseTimer(id, duration);
		m_timers.Add(id, lTimer);
		return lTimer;
	}

	/// <summary>
	/// Builds the new timer from the old timer's data when continueFrom exists, otherwise falls
	/// back to a plain timer. The old timer stays in the dictionary, so the caller must remove it,
	/// as UpdateChargeTimerUntil does.
	/// </summary>
	public PersistentUseTimer AddTimer(int duration, int id, int continueFrom) 
	{
		PersistentUseTimer lOldData = GetTimer(continueFrom);
		if (lOldData == null)
		{
			return AddTimer(duration, id);
		}
		
		PersistentUseTimer lTimer = new PersistentUseTimer(id, duration, lOldData);
		m_timers.Add(id, lTimer);
		return lTimer;
	}

	public void RemoveTimer(int id)
	{
		m_timers.Remove(id);
	}
	
	/// <summary>
	/// Needs LoadPayGateData to have created the list, because the foreach does not check for null.
	/// </summary>
	public void UpdatePayGates() {
		foreach(PayGateDataInstance lInstance in PayGateInstances) {
			if(lInstance != null) {
				lInstance.UpdatePayGateTimer();
			}
		}
	}
	
	
	// Set Language
	public void SetLanguage(string a_lang)
	{
		this.Language = a_lang;
	}

	public void SetLocale(string a_locale)
	{
		this.Locale = a_locale;
	}

	/// <summary>
	/// Only reports when the active social platform is KIWrapSocial. The score is completed levels
	/// plus one, and that same number is captured for the callback so a stale answer can be
	/// spotted.
	/// </summary>
	public void ReportMapProgress()
	{
		if (Social.Active as KIWrapSocial != null)
		{
			int lProgress = GetNumberLevelsCompleted() + 1;

			((KIWrapSocial)Social.Active).ReportScore(lProgress, "map_progress", lSuccess => OnMapProgressReported(lSuccess, lProgress));
		}
	}

	/// <summary>
	/// Accepts the result only if the progress has not moved since the report was sent. For
	/// example, if 5 was reported and six levels are now complete, 7 does not equal 5 and the
	/// answer is ignored. On a match the flag is set through the client singleton and UserData is
	/// saved.
	/// </summary>
	private void OnMapProgressReported(bool a_success, int a_progress)
	{
		if (a_progress == GetNumberLevelsCompleted() + 1)
		{
			MonsterClient.Instance.PlayerDataManager.MapProgressReported = a_success;
			SaveStoredData();
		}
	}

	/// <summary>
	/// Detaches the static currency handlers added in the constructor; without this call the
	/// instance keeps receiving balance events.
	/// </summary>
	public void UnregisterCallbacks() {
		Accounting.Currency.BalanceChanged -= OnBalanceChanged;
		Accounting.Currency.CurrencyLog -= CurrencyAdjLog;
	}
	
	/// <summary>
	/// Credits any recharges that finished while away before checking the balance, so refilled
	/// charges can be spent. When short, it opens the refill window and returns false without
	/// spending. The second UpdateChargeTimer starts or reschedules recharging, because the time to
	/// full has grown. Example: max 5 and 5 charges, use 1, leaving 4, so a timer starts and the
	/// notification is set one charge time ahead.
	/// </summary>
	public bool UseHealingCharge(int a_amount) {
		UpdateChargeTimer();
		if (HealingCharges < a_amount) {
			//Displays the store window as the player has no lives to play with
			if (MonsterClient.Instance != null && MonsterClient.Instance.PlayerDataManager != null) {
				RefillEnergyWindow.Open();
			}
			return false;
		}

		AddHealingCharges(-a_amount, Accounting.Ledger.Reason.Consume, "UseEnergy");
		// Keeps the lowest balance seen, so after spending from 4 down to 3 the stored minimum
		// becomes 3 if it was higher.
		MinHealingCharges = Mathf.Min(HealingCharges, MinHealingCharges);
		SaveStoredData();
		UpdateChargeTimer(true);
		return true;
	}
	
	/// <summary>
	/// Sets the new cap and starts recharging at once when no timer runs and charges are now below
	/// it. For example, raising the max from 5 to 6 with 5 charges starts a timer. It then posts
	/// the charge-update event and saves UserData.
	/// </summary>
	public void OnMaxChargesUpgraded(int a_newMaxCharges) {
		HealingSlotEquipmentBehavior healer = MonsterClient.Instance.ClientConstants.m_healer.GetComponent<HealingSlotEquipmentBehavior>();
		
		SetMaxHealingCharges(a_newMaxCharges);
		
		if(HealingChargeTimerID == 0 && HealingCharges < MaxHealingCharges)
		{
			HealingChargeTimerID = GameUtils.GetUniqueId();
			AddTimer(GetHealingChargeTime(), HealingChargeTimerID);
			ScheduleLifeNotification(HealingChargeTimerID, GetMaxChargeTime());
			SaveTimers();
		}
		
		MonsterClient.Instance.ClientEventManager.NotifyEvent(Events.EVENT_ON_HEALING_CHARGE_UPDATE, new EventParticipant());
		
		SaveStoredData();
	}
	
	/// <summary>
	/// Works in three steps. It starts a timer when none is valid and charges are below the max,
	/// drops the timer and its notification when charges are at or above the max, and otherwise
	/// only reschedules the notification on request. It then credits finished recharge periods up
	/// to now. Added charges go through AddHealingCharges, whose balance event also saves and
	/// notifies. When nothing was added but state changed, the event is posted directly, and timers
	/// and UserData are saved.
	/// </summary>
	public void UpdateChargeTimer(bool a_bRescheduleNotif = false) {
		bool lNeedsSaved = false;
	
		// An id of 0 or one missing from m_timers both count as no running timer, which recovers
		// from stale ids after timer data is cleared.
		if(HealingChargeTimerID == 0 || GetTimer(HealingChargeTimerID) == null) {
			if(HealingCharges < MaxHealingCharges) {
				HealingChargeTimerID = GameUtils.GetUniqueId();
				AddTimer(GetHealingChargeTime(), HealingChargeTimerID);
				ScheduleLifeNotification(HealingChargeTimerID, GetMaxChargeTime());
				lNeedsSaved = true;
			}
		}
		else if(HealingCharges >= MaxHealingCharges) {
			RemoveTimer(HealingChargeTimerID);
			CancelLifeNotification(HealingChargeTimerID);
			HealingChargeTimerID = 0;
			lNeedsSaved = true;
		} else if (a_bRescheduleNotif) {
			CancelLifeNotification(HealingChargeTimerID);
			ScheduleLifeNotification(HealingChargeTimerID, GetMaxChargeTime());
		}
		
		int lHealingChargesAdded = UpdateChargeTimerUntil(DateTime.Now, ref lNeedsSaved);
		
		if(lNeedsSaved) {
			if (lHealingChargesAdded > 0) {
				AddHealingCharges(lHealingChargesAdded, Accounting.Ledger.Reason.Other, "Recharge");
			} else {
				MonsterClient.Instance.ClientEventManager.NotifyEvent(Events.EVENT_ON_HEALING_CHARGE_UPDATE, new EventParticipant());
			}
			
			SaveTimers();
			SaveStoredData();
		}
	}
	
	/// <summary>
	/// Time left to reach the max: missing charges times the per-charge time, for example (5 - 2) *
	/// 1800 = 5400. It returns 0 at or above the max, or when the healer object has no
	/// HealingSlotEquipmentBehavior.
	/// </summary>
	public int GetMaxChargeTime() {
		if(HealingCharges < MaxHealingCharges) {
			// Should base the healing charge time based on the default healer since no tank implements time shifter
			HealingSlotEquipmentBehavior healer = MonsterClient.Instance.ClientConstants.m_healer.GetComponent<HealingSlotEquipmentBehavior>();
			if (healer) {
				return (MaxHealingCharges - HealingCharges) * GetHealingChargeTime();
			}
		}
		
		return 0;
	}

	/// <summary>
	/// Per-charge recharge time is the default healer's m_healingChargeTime scaled by the
	/// multiplier and rounded, so 600 with a multiplier of 0.5 gives 300. It reads the healer
	/// component without a null check.
	/// </summary>
	private int GetHealingChargeTime()
	{
		// Should base the healing charge time based on the default healer since no tank implements time shifter
		HealingSlotEquipmentBehavior healer = MonsterClient.Instance.ClientConstants.m_healer.GetComponent<HealingSlotEquipmentBehavior>();
		return Mathf.RoundToInt(healer.m_healingChargeTime * HealingChargeTimeMultiplier);
	}
	
	/// <summary>
	/// Skips non-positive times. The notification is a clone of the configured template, scheduled
	/// under the timer id so that CancelLifeNotification with the same id removes it.
	/// </summary>
	protected void ScheduleLifeNotification(int a_id, int a_iChargeTime) {
		if(a_iChargeTime > 0) {
			MonsterNotification lNotification = MonsterClient.Instance.ClientConstants.m_LifeChargeNotification.Clone();
			lNotification.Schedule(a_id, a_iChargeTime, (L10N.MadlibBlock)null, (L10N.MadlibBlock)null);
		}
	}

	protected void CancelLifeNotification(int a_id) {
		MonsterNotification.Cancel(a_id);
	}

	/// <summary>
	/// Walks the chain of finished recharge timers that ended before the cutoff and returns how
	/// many charges to credit, leaving the caller to apply them. Each finished timer adds one
	/// charge while below the max, then either chains a new timer continuing from the old one or
	/// stops the chain at the max. Example: 2 of 5 with two finished periods gives 1, then 2, with
	/// a fresh timer still running, and returns 2.
	/// </summary>
	protected int UpdateChargeTimerUntil(DateTime a_cutoff, ref bool a_needsSaving) {
		int lChargesAdded = 0;
		
		if(HealingChargeTimerID == 0) {
			return lChargesAdded;
		}

		PersistentUseTimer lTimer = GetTimer(HealingChargeTimerID);
		int lOldTimerId = HealingChargeTimerID;

		// Stops at the first timer still running, so only whole elapsed periods are credited.
		while(lTimer != null && lTimer.IsDone() && lTimer.GetEndTime() < a_cutoff) {

			// Charges already counted in this pass are included, so the credit never pushes the
			// total past the max.
			if(HealingCharges + lChargesAdded < MaxHealingCharges) {
				++lChargesAdded;
			}

			// The same room check decides whether another period is needed; reaching the max ends
			// the chain and clears the id to 0.
			if(HealingCharges + lChargesAdded < MaxHealingCharges) {
				int lNewTimerId = GameUtils.GetUniqueId();
				AddTimer(GetHealingChargeTime(), lNewTimerId, HealingChargeTimerID);
				RemoveTimer(HealingChargeTimerID);
				HealingChargeTimerID = lNewTimerId;
				lTimer = GetTimer(lNewTimerId);
			} else {
				RemoveTimer(HealingChargeTimerID);
				HealingChargeTimerID = 0;
				lTimer = null;
			}

			a_needsSaving = true;
		}

		// The flag can also come in true from the caller's own changes. The notification under the
		// starting id is always cancelled and, while a timer remains, a new one is scheduled under
		// the current id.
		if(a_needsSaving) {
			if(HealingChargeTimerID != 0) {
				// successful timer update -> replace scheduled notification with new
				CancelLifeNotification(lOldTimerId);
				ScheduleLifeNotification(HealingChargeTimerID, GetMaxChargeTime());
			} else {
				CancelLifeNotification(lOldTimerId);
			}
		}
		
		return lChargesAdded;
	}
	
	
	//load all global data. Persisted and Non-Persisted
	public System.Collections.IEnumerator loadStoredData(EventDelegate.Callback callBack, List<PersistObjectWrap> a_objects)
	{
		PlayerDataManagerReady = false;
		
		// Load default data
		GameObject lStoredDataObject = AssetFactory.Instance().LoadAsset("Game/Stored_Data.prefab") as GameObject;
		StoredDataTemplate lStoredDataDefaults = (lStoredDataObject != null ) ? lStoredDataObject.GetComponent<StoredDataTemplate>() : null;
		if (lStoredDataDefaults == null) {
			Logger.LogError("PlayerDataManager", "loadStoredData: Could not load stored data defaults prefab");
		}

		// Kept to detect a language change after loading, which triggers a reload of the string
		// sections below.
		string lOldLanguage = Language;
		UserData lUserData = PersistClient.Instance().GetObject("UserData", null) as UserData;
		if (lUserData != null) {
			Accounting.Currency lBasicCurrency = Accounting.Exchange.GetCurrency(GetResourceId(ResourceType.RESOURCE_BASIC));
			// Balances are restored through LoadFromStorage, so they are set directly rather than
			// added.
			lBasicCurrency.LoadFromStorage(lUserData.m_basicCurrency);

			Accounting.Currency lPremiumCurrency = Accounting.Exchange.GetCurrency(GetResourceId(ResourceType.RESOURCE_PREMIUM));
			lPremiumCurrency.LoadFromStorage(lUserData.m_premiumCurrency);

			MuteSound = lUserData.m_muteSound;
			MuteMusic = lUserData.m_muteMusic;
			SoundVolume = lUserData.m_soundVolume;
			MusicVolume = lUserData.m_musicVolume;
			Language = lUserData.m_language;
			// A saved language also sets the asset locale preference; an empty one falls back to
			// the current KILocale name.
			if (!string.IsNullOrEmpty(Language))
			{
				AssetFactory.Instance().SetLocalePreference(Language);
			}
			else
			{
				KILocale lLocale = KILocale.Instance();
				Language = lLocale.Name;
			}
			Locale = lUserData.m_locale;
			if (string.IsNullOrEmpty(Locale))
			{
				KILocale lLocale = KILocale.Instance();
				Locale = lLocale.IsoCode;
			}
			PushNotificationsEnabled = lUserData.m_pushNotificationsEnabled;  
			MapProgressReported = lUserData.m_mapProgressReported;

			Accounting.Currency lHealingCharges = Accounting.Exchange.GetCurrency(m_healingChargesId);
			if(lHealingCharges != null) {  
				lHealingCharges.LoadFromStorage(lUserData.m_healingCharges);
			}
			
			SetMaxHealingCharges(lUserData.m_healingChargesMax);
			
			MinHealingCharges = lUserData.m_minHealingCharges;
			HealingChargeTimerID = lUserData.m_healingChargeTimerID;
			HealingChargeTimeMultiplier = lUserData.m_healingChargesTimeMultiplier;

			CreeplingsUnlocked = lUserData.m_creeplingsUnlocked;
			CreeplingCapacity = lUserData.m_creeplingCapacity;
			PreviousMonsters = lUserData.m_previousMonsters;
			// Stored ticks become a DateTime; a never-set value of 0 gives DateTime.MinValue.
			LastDailyRewardTime = new DateTime(lUserData.m_lastDailyRewardTime);
			TransitionCount = lUserData.m_transitionCount;
			DataVersion = lUserData.m_version;
			
			EnergyRefillCooldownTimerID = lUserData.m_energyRefillCooldownTimerID;
		} else if (lStoredDataDefaults != null) {
			SoundVolume = lStoredDataDefaults.m_defaultSoundVolume;
			MusicVolume = lStoredDataDefaults.m_defaultMusicVolume;
			AssetFactory.Instance().SetLocalePreference(AssetFactory.GetDefaultLocale().DotNetIsoCode);
			{
				KILocale lLocale = KILocale.Instance();
				Language = lLocale.Name;
				Locale = lLocale.IsoCode;
			}
			PushNotificationsEnabled = lStoredDataDefaults.m_defaultPushNotifications;  
			MapProgressReported = true;

			Accounting.Currency lHealingCharges = Accounting.Exchange.GetCurrency(m_healingChargesId);
			if(lHealingCharges != null) { 
				lHealingCharges.SetToDefault();
				// The default charge balance doubles as both the max and the min; a default of 5
				// sets max 5 and min 5.
				SetMaxHealingCharges((int)lHealingCharges.Balance);
				MinHealingCharges = (int)lHealingCharges.Balance;
			}

			HealingChargeTimeMultiplier = 1.0f;
			CreeplingCapacity = -1;
			PreviousMonsters = new string[3];
			
			Accounting.Currency lBasicCurrency = Accounting.Exchange.GetCurrency(GetResourceId(ResourceType.RESOURCE_BASIC));
			lBasicCurrency.SetToDefault();
			
			Accounting.Currency lPremiumCurrency = Accounting.Exchange.GetCurrency(GetResourceId(ResourceType.RESOURCE_PREMIUM));
			lPremiumCurrency.SetToDefault();
			
			// The new save takes the prefab's current version, so the migration step below is
			// skipped for a fresh player.
			DataVersion = lStoredDataDefaults.m_dataVersion;
		} else {
			Logger.LogError("PlayerDataManager", "loadStoredData: Could not find StoredDataTemplate on stored data prefab");
		}

		if (lOldLanguage != Language)
		{
			MainMenuOptionsWindow.ReloadStringSections();
		}

		yield return null;

		LoadTimers();
		yield return null;
		LoadNotifications();
		yield return null;
		LoadSectorData();
		yield return null;
		LoadCreeplingData();
		yield return null;
		LoadMonsterData();
		yield return null;
		LoadEquipment();
		yield return null;
		LoadTutorialData();
		yield return null;
		LoadDialogData();
		yield return null;
		LoadPayGateData();
		yield return null;
		LoadMailboxData();
		yield return null;
		
		RecheckUnlocks();
		
		// Version checking / data migration
		if(lStoredDataDefaults != null && DataVersion < lStoredDataDefaults.m_dataVersion) {
			GameObject lVersionFixerObject = AssetFactory.Instance().LoadAsset("Game/VersionDataFixer.prefab") as GameObject;
			VersionDataFixer lVersionFixer = (lVersionFixerObject != null)?(lVersionFixerObject.GetComponent<VersionDataFixer>()):(null);
			if(lVersionFixer != null) {
				lVersionFixer.Run(this, DataVersion, lStoredDataDefaults.m_dataVersion);
				DataVersion = lStoredDataDefaults.m_dataVersion;
				SaveStoredData();
			} else {
				Logger.LogError("PlayerDataManager", "Failed to load VersionDataFixer");
			}
		}

		PlayerDataManagerReady = true;
		callBack();
		yield break; 
	}

	/// <summary>
	/// Replays unlocks for completed sectors in ascending SectorNumber, so earlier sectors apply
	/// their unlocks first. A sector whose RunUnlocks(false) returns true counts as changed. A
	/// thrown exception is logged for that sector and the loop continues, so one bad sector does
	/// not block the rest.
	/// </summary>
	private void RecheckUnlocks() {
		
		if(SectorDataMap == null) {
			return;
		}
		
		int lSaveCounter = 0;
		List<SectorDataInstance> lSortedSectorInstances = new List<SectorDataInstance>();
		lSortedSectorInstances = SectorDataMap.Values.OrderBy(x => x.SectorNumber).ToList();
		for(int i = 0; i < lSortedSectorInstances.Count; i++)
		{
			SectorDataInstance lCurrentInstance = lSortedSectorInstances[i];
			try
			{
				if(lCurrentInstance != null && lCurrentInstance.State == SectorState.Completed && lCurrentInstance.RunUnlocks( false )) {
					Logger.LogStatus("PlayerDataManager", string.Format("Sector {0} triggered save data differences", lCurrentInstance.SectorNumber));
					++lSaveCounter;
				}
			}
			catch(Exception ex)
			{
				Logger.LogError ("PlayerDataManager", string.Format("RecheckUnlocks exception, currentIndex = {0}, sector = {1}, ex = {2}",
				                                     i, lCurrentInstance == null ? "invalid" : "" + lCurrentInstance.SectorId, ex));
			}
		}

		// Any change triggers saves of every set that unlocks may touch, not just the sectors.
		if(lSaveCounter > 0) {
			Logger.LogStatus("PlayerDataManager", string.Format("Detected new unlocks from {0} sectors, saving", lSaveCounter));
			SaveAllSectorData();
			SaveStoredData();
			SaveAllMonsterData();
			SaveAllEquipmentData();
			SaveAllCreeplingData();
			SaveAllPayGateData();		// Only stores power up slot counts which are potentially changed
		}

	}
	
	/// <summary>
	/// Subscribed in the constructor, so each balance change through the exchange rewrites UserData
	/// and posts an update event; the decimal change is cast to int.
	/// </summary>
	void OnBalanceChanged(string a_id, decimal a_changed) {
		// Only save on resource changes
		SaveStoredData();
		SendResourceUpdateEvent(GetResourceType(a_id), (int)a_changed);
	}
	
	private Dictionary<string, SectorDataInstance> m_sectorDataMap;
	private Dictionary<string, MonsterDataInstance> m_monsterDataMap;
	private Dictionary<string, EquipmentDataInstance> m_equipmentmentDataMap;
	private Dictionary<string, CreeplingDataInstance> m_creeplingDataMap;
	
	/// <summary>
	/// Keyed by timer id; null until LoadTimers and LoadNotifications run, and the add, remove and
	/// finish methods assume they exist.
	/// </summary>
	private Dictionary<int, PersistentUseTimer> m_timers;
	private Dictionary<int, PersistentNotification> m_notifications;
	
	/// <summary>
	/// Keeps only notifications still in the future. When any expired entry is found, the stored
	/// list is rewritten without them through SaveNotifications. Saved ids must be unique, because
	/// Dictionary.Add throws on a repeat.
	/// </summary>
	public void LoadNotifications()
	{
		m_notifications = new Dictionary<int, PersistentNotification>();
		List<PersistentNotification> lUnused = new List<PersistentNotification>();
		NotificationData lNotifData = PersistClient.Instance().GetObject("NotificationData", null) as NotificationData;
		if (lNotifData != null)
		{
			List<PersistentNotification> lNotifications = lNotifData.m_persistentNotifications;
			foreach(PersistentNotification lNotification in lNotifications) {
				if (lNotification.m_notificationTime > DateTime.Now) {
					m_notifications.Add(lNotification.NotificationId, lNotification);
				} else {
					lUnused.Add(lNotification);
				}
			}
		}
		if(lUnused.Count > 0) {
			foreach(PersistentNotification lNotification in lUnused)
			{
				RemoveNotification(lNotification.NotificationId);
			}
			SaveNotifications();
			lUnused.Clear();
		}
	}
	
	/// <summary>
	/// Rebuilds the timer dictionary from storage; each saved TimerID must be unique, because
	/// Dictionary.Add throws on a repeat.
	/// </summary>
	public void LoadTimers()
	{
		m_timers = new Dictionary<int, PersistentUseTimer>();
		TimerData lTimerData = PersistClient.Instance().GetObject("TimerData", null) as TimerData;
		if(lTimerData != null)
		{
			List<PersistentUseTimer> lTimers = lTimerData.m_persistentUseTimerData;
			foreach(PersistentUseTimer lTimer in lTimers)
			{
				m_timers.Add(lTimer.TimerID, lTimer);
			}
		}
	}

	/// <summary>
	/// Loads saved sectors by scene name, then walks the global map's zones and sectors in order to
	/// attach templates and number sectors from 1. Missing sectors are created: the starting
	/// template is Active, all others Disabled. If either prefab is missing, the method returns
	/// with only the saved instances, unnumbered and without templates.
	/// </summary>
	public void LoadSectorData() {
		SectorData lSectorDataSet = PersistClient.Instance().GetObject("SectorData", null) as SectorData;

		SectorDataMap = new Dictionary<string, SectorDataInstance>();
		
		if(lSectorDataSet != null)
		{
			foreach(SectorDataInstance lSectorData in lSectorDataSet.m_sectorDataMapValues) {
				try {
					// A repeated scene name throws ArgumentException, which is logged; the first
					// instance is kept and the repeat is dropped.
					SectorDataMap.Add(lSectorData.SceneName, lSectorData);
				} catch (ArgumentException ex) {
					Logger.LogError("PlayerDataManager", "Persisted Data for SectorData corrupted.\n" + ex.Message);
				}
			}
		}

		GameObject lGlobalMapManagerObject = AssetFactory.Instance().LoadAsset("Game/GlobalMapManager.prefab") as GameObject;

		if(lGlobalMapManagerObject == null)
		{
			return;
		}
		
		GameObject lSharedDataObject = AssetFactory.Instance().LoadAsset("Prefabs/Data/SectorData/Shared_Sector_Data.prefab") as GameObject;
		SharedSectorDataTemplate lSharedSectorDataTemp = (lSharedDataObject != null) ? (lSharedDataObject).GetComponent<SharedSectorDataTemplate>() : null;
		
		if(lSharedSectorDataTemp == null)
		{
			return;
		}
		
		// Numbering runs across zones, so if zone one has three sectors, the first sector of zone
		// two becomes number 4; RecheckUnlocks sorts by this number.
		int lIndexCounter = 1;
		GlobalMapManager lGlobalMapManager = lGlobalMapManagerObject.GetComponent<GlobalMapManager>();
		foreach(GlobalMapManager.ZoneData lZoneData in lGlobalMapManager.m_zones)
		{
			foreach(GlobalMapManager.MapSectorPlacement lMapSectorPlacement in lZoneData.m_sectors)
			{
				if(lMapSectorPlacement == null || lMapSectorPlacement.m_sectorDataTemplate == null || string.IsNullOrEmpty(lMapSectorPlacement.m_sectorDataTemplate.m_sceneName)) {
					continue;
				}
				
				SectorDataInstance lHasFoundInstance;
				SectorDataMap.TryGetValue( lMapSectorPlacement.m_sectorDataTemplate.m_sceneName, out lHasFoundInstance );
				
				// Any persisted data with scene names linked with templates will take priority
				if(lHasFoundInstance != null) {
					lHasFoundInstance.SectorDataTemp = lMapSectorPlacement.m_sectorDataTemplate;
				} else {
					// The starting sector is picked by the template object's name, not by its
					// scene name.
					if(lMapSectorPlacement.m_sectorDataTemplate.name == Constants.STARTING_SECTOR_DATA_TEMP_NAME) {
						lHasFoundInstance = new SectorDataInstance(lMapSectorPlacement.m_sectorDataTemplate, SectorState.Active, 0, false, false, false);
					} else {
						lHasFoundInstance = new SectorDataInstance(lMapSectorPlacement.m_sectorDataTemplate, SectorState.Disabled, 0, false, false, false);
					}
				}
				
				lHasFoundInstance.SharedDataTemp = lSharedSectorDataTemp;
				lHasFoundInstance.SectorNumber = lIndexCounter;
				SectorDataMap[lMapSectorPlacement.m_sectorDataTemplate.m_sceneName] = lHasFoundInstance;
				++lIndexCounter;
			}
		}
	}

	/// <summary>
	/// The shared template list decides which equipment exists. Saved instances are matched by name
	/// and get their prefab reattached, templates without a save get fresh instances, and saved
	/// entries with no template are left out of the map and so out of the next save. A missing
	/// shared prefab leaves the map empty.
	/// </summary>
	public void LoadEquipment() {
		EquipmentDataMap = new Dictionary<string, EquipmentDataInstance>();
		List<EquipmentDataInstance> lEquipmentDataSet = new List<EquipmentDataInstance>();
		
		EquipmentData lData = PersistClient.Instance().GetObject("EquipmentData", null) as EquipmentData;
		if(lData != null)
		{
			lEquipmentDataSet = lData.m_equipmentDataMapValues;
		}
		
		GameObject lSharedDataObject = AssetFactory.Instance().LoadAsset("Prefabs/Data/EquipmentData/Shared_Equipment_Data.prefab") as GameObject;
		SharedEquipmentDataTemplate lSharedEquipmentDataTemp = (lSharedDataObject != null) ? (lSharedDataObject).GetComponent<SharedEquipmentDataTemplate>() : null;
		if(lSharedEquipmentDataTemp == null) {
			return;
		}		
		
		foreach(EquipmentDataTemplate lEquipmentTemp in lSharedEquipmentDataTemp.m_equipmentData) {
			EquipmentDataInstance lFoundDataInstance = null;
			foreach(EquipmentDataInstance lEquipmentInstance in lEquipmentDataSet) {
				if(lEquipmentTemp.m_name == lEquipmentInstance.EquipmentName) {
					lFoundDataInstance = lEquipmentInstance;
					lFoundDataInstance.EquipmentTemplate = lEquipmentTemp.m_equipmentPrefab;
					break;
				}
			}
			if(lFoundDataInstance == null) {
				lFoundDataInstance = new EquipmentDataInstance(lEquipmentTemp);
			}
			
			EquipmentDataMap[lEquipmentTemp.m_name] = lFoundDataInstance;
		}
	}

	/// <summary>
	/// Same merge as equipment, keyed by character name. Every instance goes through Initialize,
	/// with the flag telling it whether it was just created. A missing prefab or template component
	/// leaves the map empty.
	/// </summary>
	public void LoadCreeplingData()
	{
		CreeplingDataMap = new Dictionary<string, CreeplingDataInstance>();
		List<CreeplingDataInstance> lCreeplingDataSet = new List<CreeplingDataInstance>();
		Logger.LogStatus("PlayerDataManager","Deserializing Creepling Data");
		CreeplingData lData = PersistClient.Instance().GetObject("CreeplingData", null) as CreeplingData;
		if (lData != null)
		{
			lCreeplingDataSet = lData.m_creeplingDataMapValues;
		}

		GameObject lSharedDataObject = AssetFactory.Instance().LoadAsset("Prefabs/Data/CreeplingData/Shared_Creepling_Data.prefab") as GameObject;
		if (lSharedDataObject != null)
		{
			SharedCreeplingDataTemplate lSharedCreeplingDataTemp = (lSharedDataObject).GetComponent<SharedCreeplingDataTemplate>();

			if(lSharedCreeplingDataTemp == null)
			{
				return;
			}

			foreach(CreeplingDataTemplate lCreeplingTemp in lSharedCreeplingDataTemp.m_dataTemplates)
			{
				CreeplingDataInstance lFoundDataInstance = null;
				bool lCreeplingIsNew = false;
				foreach(CreeplingDataInstance lCreeplingInstance in lCreeplingDataSet)
				{
					if(lCreeplingTemp.m_characterName == lCreeplingInstance.SavedCreeplingName)
					{
						lFoundDataInstance = lCreeplingInstance;
						break;
					}
				}

				if(lFoundDataInstance == null)
				{
					lFoundDataInstance = new CreeplingDataInstance();
					lCreeplingIsNew = true;
				}
				lFoundDataInstance.Initialize(lCreeplingTemp, lSharedCreeplingDataTemp, lCreeplingIsNew);

				CreeplingDataMap[lCreeplingTemp.m_characterName] = lFoundDataInstance;
			}
		}
	}

	/// <summary>
	/// Same merge for monsters, skipping templates without a character name. SharedMonsterData is
	/// set even when the template component is missing, so it can be null afterwards.
	/// </summary>
	public void LoadMonsterData()
	{
		MonsterDataMap = new Dictionary<string, MonsterDataInstance>();
		List<MonsterDataInstance> lMonsterDataSet = new List<MonsterDataInstance>();
		MonsterData lMonsterData = PersistClient.Instance().GetObject("MonsterData", null) as MonsterData;
		if(lMonsterData != null)
		{
			lMonsterDataSet = lMonsterData.m_monsterDataMapValues;
		}
		
		GameObject lSharedDataObject = AssetFactory.Instance().LoadAsset("Prefabs/Data/MonsterData/Shared_Monster_Data.prefab") as GameObject;
		SharedMonsterDataTemplate lSharedMonsterDataTemp = (lSharedDataObject != null) ? (lSharedDataObject).GetComponent<SharedMonsterDataTemplate>() : null;
		SharedMonsterData = lSharedMonsterDataTemp;

		if(lSharedMonsterDataTemp == null)
		{
			return;
		}
		
		foreach(MonsterDataTemplate lMonsterDataTemp in lSharedMonsterDataTemp.m_monsterData) {
			if(string.IsNullOrEmpty(lMonsterDataTemp.m_characterName)) {
				continue;
			}
			MonsterDataInstance lFoundDataInstance = null;
			foreach(MonsterDataInstance lMonsterInstance in lMonsterDataSet) {
				if(lMonsterDataTemp.m_characterName == lMonsterInstance.SavedMonsterName) {
					lFoundDataInstance = lMonsterInstance;
					lFoundDataInstance.MonsterDataTemp = lMonsterDataTemp;
					break;
				}
			}
			if(lFoundDataInstance == null) {
				lFoundDataInstance = new MonsterDataInstance(lMonsterDataTemp);
			}
			lFoundDataInstance.SharedMonsterDataTemp = lSharedMonsterDataTemp;
			MonsterDataMap[lMonsterDataTemp.m_characterName] = lFoundDataInstance;
		}
	}
	
	/// <summary>
	/// Replaces the static local message list and marks every stored message client created, so the
	/// next SaveAllMailboxData writes them again; SetMailStatus runs even when nothing was stored.
	/// </summary>
	public void LoadMailboxData() {
		MailboxWindow.LocalMessages = new List<MailboxWindow.MailData>();
		MailboxMessageData lMailboxPersistedData = PersistClient.Instance().GetObject("MailboxData", null) as MailboxMessageData;
		
		// Flag the messages as client created so they can be managed in SaveAllMailboxData()
		if(lMailboxPersistedData != null) {
			foreach(MailboxWindow.MailData lData in lMailboxPersistedData.m_mailboxMessages) {
				lData.IsClientCreated = true;
			}
			
			MailboxWindow.LocalMessages.AddRange(lMailboxPersistedData.m_mailboxMessages);
		}

		MailboxWindow.SetMailStatus();
	}
	
	/// <summary>
	/// Builds one instance per zone whose pay gate is enabled, in zone order, reusing a saved
	/// instance with the same zone number. Each load gives every instance a fresh clone of the
	/// zone's gate data. Saved gates for zones no longer gated are dropped, and a missing map
	/// prefab leaves the list empty.
	/// </summary>
	public void LoadPayGateData() {
		PayGateInstances = new List<PayGateDataInstance>();
		List<PayGateDataInstance> lInstancesFound = new List<PayGateDataInstance>();
		
		PayGateSavedData lPersistedData = PersistClient.Instance().GetObject("PayGateSavedData", null) as PayGateSavedData;
		if(lPersistedData != null) {
			foreach(PayGateDataInstance lInstance in lPersistedData.m_payGateDataInstances) {
				lInstancesFound.Add(lInstance);
			}
		}
		
		GameObject lGlobalMapManagerObject = AssetFactory.Instance().LoadAsset("Game/GlobalMapManager.prefab") as GameObject;
		if(lGlobalMapManagerObject == null) {
			return;
		}
		
		GlobalMapManager lGlobalMapManager = lGlobalMapManagerObject.GetComponent<GlobalMapManager>();
		
		foreach(GlobalMapManager.ZoneData lZoneData in lGlobalMapManager.m_zones) {
			GlobalMapManager.PayGateData lGateData = lZoneData.m_payGateData;
			if(lZoneData.m_payGateData == null || !lZoneData.m_payGateData.m_usePayGate) {
				continue;
			}
			PayGateDataInstance lFoundInstance = null;
			foreach(PayGateDataInstance lInstance in lInstancesFound) {
				if(lInstance.ZoneNumber == lZoneData.m_zoneNumber) {
					lFoundInstance = lInstance;
					break;
				}
			}
			
			if(lFoundInstance == null) {
				lFoundInstance = new PayGateDataInstance();
				lFoundInstance.ZoneNumber = lZoneData.m_zoneNumber;
			}
			
			lFoundInstance.PayGateDataTemp = lGateData.Clone();
			PayGateInstances.Add(lFoundInstance);
		}
	}

	/// <summary>
	/// Forwards each currency change to analytics as a CURRENCYADJ_V2 event; a null purchase info
	/// is logged with zero ids, reason Unknown and empty strings.
	/// </summary>
	private void CurrencyAdjLog(Accounting.Currency currency, decimal a_changed, Accounting.PurchaseInfo a_purchaseInfo)
	{
		Platform.Analytics.Analytics.Instance().LogEvent("CURRENCYADJ_V2",
		                                               (int)currency.Type,
		                                               a_changed,
		                                               currency.Balance,
		                                               a_purchaseInfo == null ? 0 : a_purchaseInfo.templateId,
		                                               a_purchaseInfo == null ? Accounting.Ledger.Reason.Unknown : a_purchaseInfo.reason,
		                                               a_purchaseInfo == null ? 0 : a_purchaseInfo.quantity,
		                                               0,
		                                               a_purchaseInfo == null ? "" : a_purchaseInfo.transactionType,
		                                               "",
		                                               currency.ID,
		                                               a_purchaseInfo == null ? "" : a_purchaseInfo.gameDetails);
	}
	
	
	/// <summary>
	/// Rebuilds UserData from the current properties and live exchange balances and writes it whole
	/// under UserData, returning true. Because OnBalanceChanged calls it, every currency change
	/// rewrites this object.
	/// </summary>
	public bool SaveStoredData() {
		UserData lUserData = new UserData();
		lUserData.m_basicCurrency = GetResourceCount(ResourceType.RESOURCE_BASIC);
		lUserData.m_premiumCurrency = GetResourceCount(ResourceType.RESOURCE_PREMIUM);
		lUserData.m_muteSound = MuteSound;
		lUserData.m_muteMusic = MuteMusic;
		lUserData.m_soundVolume = SoundVolume;
		lUserData.m_musicVolume = MusicVolume;
		lUserData.m_language = Language;
		lUserData.m_locale = Locale;
		lUserData.m_pushNotificationsEnabled = PushNotificationsEnabled;
		lUserData.m_mapProgressReported = MapProgressReported;

		lUserData.m_healingCharges = HealingCharges;
		lUserData.m_healingChargesMax = MaxHealingCharges;
		lUserData.m_minHealingCharges = MinHealingCharges;
		lUserData.m_healingChargeTimerID = HealingChargeTimerID;
		lUserData.m_healingChargesTimeMultiplier = HealingChargeTimeMultiplier;
		
		lUserData.m_creeplingsUnlocked = CreeplingsUnlocked;
		lUserData.m_creeplingCapacity = CreeplingCapacity;
		lUserData.m_previousMonsters = PreviousMonsters;
		// Stored as ticks to match the long field; loadStoredData converts it back.
		lUserData.m_lastDailyRewardTime = LastDailyRewardTime.Ticks;
		lUserData.m_transitionCount = TransitionCount;
		lUserData.m_version = DataVersion;
		lUserData.m_energyRefillCooldownTimerID = EnergyRefillCooldownTimerID;
		PersistClient.Instance().SaveObject(lUserData, "UserData", null, null);

		return true;
	}

	/// <summary>
	/// The type is ignored; all balances live in UserData, so every call saves the full set.
	/// </summary>
	public void SaveResourceData( ResourceType a_type ) {
		SaveStoredData();
	}

	/// <summary>
	/// Copies the non-null map values into a fresh list and saves it. With no map loaded it saves
	/// an empty list, which overwrites any stored sectors.
	/// </summary>
	public void SaveAllSectorData() {
		SectorData lSectorDataSet = new SectorData();
		
		if(SectorDataMap != null)
		{
			lSectorDataSet.m_sectorDataMapValues = new List<SectorDataInstance>(SectorDataMap.Values.Count);
			foreach(SectorDataInstance lInstance in SectorDataMap.Values)
			{
				if(lInstance != null) {
					lSectorDataSet.m_sectorDataMapValues.Add(lInstance);
				}
			}
		}
		else
		{
			Logger.LogWarning("PlayerDataManager", "SaveAllSectorData called when SectorDataMap is invalid");
			lSectorDataSet.m_sectorDataMapValues = new List<SectorDataInstance>();
		}

		// ACTUALLY SAVING THE DATA
		PersistClient.Instance().SaveObject(lSectorDataSet, "SectorData", null, null);
	}

	public void SaveNotifications() {
		NotificationData lNotificationData = new NotificationData();

		if(m_notifications != null)
		{
			lNotificationData.m_persistentNotifications = new List<PersistentNotification>(m_notifications.Values.Count);
			foreach(PersistentNotification lNotification in m_notifications.Values)
			{
				if(lNotification != null) {
					lNotificationData.m_persistentNotifications.Add(lNotification);
				}
			}
		}
		else
		{
			Logger.LogWarning("PlayerDataManager", "SaveNotifications called when m_notifications is invalid");
			lNotificationData.m_persistentNotifications = new List<PersistentNotification>();
		}

		// ACTUALLY SAVING THE DATA
		PersistClient.Instance().SaveObject(lNotificationData, "NotificationData", null, null);
	}
	
	/// <summary>
	/// Cancels and reschedules every stored notification, with the delay as whole seconds between
	/// now and its stored time.
	/// </summary>
	public void SchedulePersistedNotifications()
	{
		if (m_notifications != null)
		{
			foreach(PersistentNotification lNotification in m_notifications.Values)
			{
				MonsterNotification.Cancel(lNotification.NotificationId);
				MonsterNotification lMonsterNotification = new MonsterNotification();
				lMonsterNotification.m_bEnabled = true;
				lMonsterNotification.m_bForceNotification = lNotification.m_bForceNotification;

				lMonsterNotification.Schedule(lNotification.NotificationId,
				                              (int)(lNotification.m_notificationTime - DateTime.Now).TotalSeconds,
				                              lNotification.m_notificationTitle, lNotification.m_notificationText);
			}
		}
	}
	
	/// <summary>
	/// Writes every non-null timer; with no dictionary loaded it saves an empty list, replacing the
	/// stored timers.
	/// </summary>
	public void SaveTimers() {
		TimerData lTimerData = new TimerData();

		if(m_timers != null)
		{
			lTimerData.m_persistentUseTimerData = new List<PersistentUseTimer>(m_timers.Values.Count);
			foreach(PersistentUseTimer lTimer in m_timers.Values)
			{
				if(lTimer != null) {
					lTimerData.m_persistentUseTimerData.Add(lTimer);
				}
			}
		}
		else
		{
			Logger.LogWarning("PlayerDataManager", "SaveTimers called when m_timers is invalid");
			lTimerData.m_persistentUseTimerData = new List<PersistentUseTimer>();
		}

		// ACTUALLY SAVING THE DATA
		PersistClient.Instance().SaveObject(lTimerData, "TimerData", null, null);
	}

	/// <summary>
	/// Same pattern as the sector save; a missing map writes an empty list over stored equipment.
	/// </summary>
	public void SaveAllEquipmentData() {
		EquipmentData lEquipmentDataSet = new EquipmentData();
		
		if(EquipmentDataMap != null)
		{
			lEquipmentDataSet.m_equipmentDataMapValues = new List<EquipmentDataInstance>(EquipmentDataMap.Values.Count);
			foreach(EquipmentDataInstance lInstance in EquipmentDataMap.Values)
			{
				if(lInstance != null) {
					lEquipmentDataSet.m_equipmentDataMapValues.Add(lInstance);
				}
			}
		}
		else
		{
			Logger.LogWarning("PlayerDataManager", "SaveAllEquipmentData called when EquipmentDataMap is invalid");
			lEquipmentDataSet.m_equipmentDataMapValues = new List<EquipmentDataInstance>();
		}

		// ACTUALLY SAVING THE DATA
		PersistClient.Instance().SaveObject(lEquipmentDataSet, "EquipmentData", null, null);
	}

	/// <summary>
	/// Same pattern; a missing map writes an empty list over stored creepling data.
	/// </summary>
	public void SaveAllCreeplingData() {
		Logger.LogStatus("PlayerDataManager", "SaveAllCreeplindData");
		CreeplingData lCreeplingDataSet = new CreeplingData();
		
		if(CreeplingDataMap != null)
		{
			lCreeplingDataSet.m_creeplingDataMapValues = new List<CreeplingDataInstance>(CreeplingDataMap.Values.Count);
			foreach(CreeplingDataInstance lInstance in CreeplingDataMap.Values)
			{
				if(lInstance != null) {
					lCreeplingDataSet.m_creeplingDataMapValues.Add(lInstance);
				}
			}
		}
		else
		{
			Logger.LogWarning("PlayerDataManager", "SaveAllCreeplingData called when CreeplingDataMap is invalid");
			lCreeplingDataSet.m_creeplingDataMapValues = new List<CreeplingDataInstance>();
		}

		// ACTUALLY SAVING THE DATA
		PersistClient.Instance().SaveObject(lCreeplingDataSet, "CreeplingData", null, null);
	}

	/// <summary>
	/// Same pattern; a missing map writes an empty list over stored monster data.
	/// </summary>
	public void SaveAllMonsterData() {
		Logger.LogStatus("PlayerDataManager", "Saving All Monster Data");
		MonsterData lMonsterDataSet = new MonsterData();
		
		if(MonsterDataMap != null)
		{
			lMonsterDataSet.m_monsterDataMapValues = new List<MonsterDataInstance>(MonsterDataMap.Values.Count);
			foreach(MonsterDataInstance lInstance in MonsterDataMap.Values)
			{
				if(lInstance != null) {
					lMonsterDataSet.m_monsterDataMapValues.Add(lInstance);
				}
			}
		}
		else
		{
			Logger.LogWarning("PlayerDataManager", "SaveAllMonsterData called when MonsterDataMap is invalid");
			lMonsterDataSet.m_monsterDataMapValues = new List<MonsterDataInstance>();
		}
		
		// ACTUALLY SAVING THE DATA
		PersistClient.Instance().SaveObject(lMonsterDataSet, "MonsterData", null, null);
	}

	/// <summary>
	/// Saves the whole set that matches the instance's runtime type; other types and null are
	/// ignored.
	/// </summary>
	public void SaveCharacterData(CharacterDataInstance a_dataInstance) {
		MonsterDataInstance lIsMonsterInst = a_dataInstance as MonsterDataInstance;
		if(lIsMonsterInst != null) {
			SaveAllMonsterData();
			return;
		}
		CreeplingDataInstance lIsCreeplingInst = a_dataInstance as CreeplingDataInstance;
		if(lIsCreeplingInst != null) {
			SaveAllCreeplingData();
			return;
		}
	}
	
	/// <summary>
	/// Same pattern, logged as an error when the list is missing; an empty list then replaces the
	/// stored pay gates.
	/// </summary>
	public void SaveAllPayGateData() {
		PayGateSavedData lPayGateData = new PayGateSavedData();
		
		if(PayGateInstances != null)
		{
			lPayGateData.m_payGateDataInstances = new List<PayGateDataInstance>(PayGateInstances.Count);
			foreach(PayGateDataInstance lInstance in PayGateInstances)
			{
				if(lInstance != null) {
					lPayGateData.m_payGateDataInstances.Add(lInstance);
				}
			}
		}
		else
		{
			Logger.LogError("PlayerDataManager", "SaveAllPayGateData called when PayGateInstances is invalid");
			lPayGateData.m_payGateDataInstances = new List<PayGateDataInstance>();
		}

		// ACTUALLY SAVING THE DATA
		PersistClient.Instance().SaveObject(lPayGateData, "PayGateSavedData", null, null);
	}

	/// <summary>
	/// Collects client-created messages from the local list and from the packed active messages,
	/// and saves only those; anything not flagged client created is left out.
	/// </summary>
	public void SaveAllMailboxData() {
		MailboxMessageData lMailboxPersistanceData = new MailboxMessageData();
		
		// Save the client created messages 1st
		if(MailboxWindow.LocalMessages != null && MailboxWindow.LocalMessages.Count > 0) {
			foreach(MailboxWindow.MailData lData in MailboxWindow.LocalMessages) {
				if(lData.IsClientCreated) {
					lMailboxPersistanceData.m_mailboxMessages.Add(lData);
				}
			}
		}
		
		// Then grab any server messages and save those as client / offline created
		List<MailboxWindow.MailData> lServerData = MailboxWindow.PackActiveMessages();
		if(lServerData != null && lServerData.Count > 0) {
			foreach(MailboxWindow.MailData lData in lServerData) {
				if(lData.IsClientCreated) {
					lMailboxPersistanceData.m_mailboxMessages.Add(lData);
				}
			}
		}

		PersistClient.Instance().SaveObject(lMailboxPersistanceData, "MailboxData", null, null);
	}
	
	/// <summary>
	/// Deletes only the stored UserData, TimerData and NotificationData; in-memory state and the
	/// other stored sets are untouched, and it always returns true.
	/// </summary>
	public bool clearStoredData() {

		PersistClient.Instance().DeleteObject("UserData", null, null);
		PersistClient.Instance().DeleteObject("TimerData", null, null);
		PersistClient.Instance().DeleteObject("NotificationData", null, null);

		return true;
	}
	
	public void ClearStoredSectorData() {
		PersistClient.Instance().DeleteObject("SectorData", null, null);
	}
	
	public void ClearStoredEquipment() {
		PersistClient.Instance().DeleteObject("EquipmentData", null, null);
	}

	public void ClearStoredCreeplingData() {
		PersistClient.Instance().DeleteObject("CreeplingData", null, null);
	}

	public void ClearStoredMonsterData() {
		PersistClient.Instance().DeleteObject("MonsterData", null, null);
	}

	/// <summary>
	/// Resources are stored inside UserData, so this clears the same three objects as
	/// clearStoredData.
	/// </summary>
	public void ClearStoredResourceData() {
		clearStoredData();
	}

	public void ClearStoredPayGateData() {
		PersistClient.Instance().DeleteObject("PayGateSavedData", null, null);
	}

	public void ClearStoredMessageData() {
		PersistClient.Instance().DeleteObject("MailboxData", null, null);
	}
	
	/// <summary>
	/// Forces every loaded timer to finish; m_timers must exist from LoadTimers.
	/// </summary>
	public void FinishAllTimers(bool a_isBypass)
	{
		foreach(PersistentUseTimer lTimer in m_timers.Values)
		{
			lTimer.ForceComplete(a_isBypass);
		}
	}
	
	public bool TutorialSeen(int a_id) {
		return ( m_tutorialsSeen != null && m_tutorialsSeen.Contains( a_id ) );
	}
	
	/// <summary>
	/// Needs LoadTutorialData to have created the list; nothing is saved until SaveAllTutorialData.
	/// </summary>
	public void MarkTutorialSeen(int a_id) {
		m_tutorialsSeen.Add(a_id);
	}

	public void ClearSeenTutorials() {
		m_tutorialsSeen.Clear();
	}

	/// <summary>
	/// List.Remove drops only the first occurrence, so an id marked twice still counts as seen
	/// after one removal.
	/// </summary>
	public void RemoveSeenTutorial(int a_id) {
		m_tutorialsSeen.Remove(a_id);
	}

	public void LoadTutorialData() {
		m_tutorialsSeen = new List<int>();
		
		TutorialData lTutorialData = PersistClient.Instance().GetObject("TutorialData", null) as TutorialData;
		if(lTutorialData != null)
		{
			m_tutorialsSeen.AddRange(lTutorialData.m_tutorialsSeen);
		}
	}

	public void SaveAllTutorialData() {
		TutorialData lTutorialData = new TutorialData();
		// The live list itself is handed to the saved object rather than a copy.
		lTutorialData.m_tutorialsSeen = m_tutorialsSeen;

		// ACTUALLY SAVING THE DATA
		PersistClient.Instance().SaveObject(lTutorialData, "TutorialData", null, null);
	}

	public void ClearStoredTutorialData() {
		PersistClient.Instance().DeleteObject("TutorialData", null, null);
	}
	
	public bool DialogSeen(int a_id) {
		return ( m_dialogsSeen != null && m_dialogsSeen.Contains( a_id ) );
	}
	
	/// <summary>
	/// HashSet ignores repeats; the set must exist from LoadDialogData, and nothing is saved until
	/// SaveAllDialogData.
	/// </summary>
	public void MarkDialogSeen(int a_id) {
		m_dialogsSeen.Add(a_id);
	}
	
	public void ClearSeenDialogs() {
		m_dialogsSeen.Clear();
	}

	public void RemoveSeenDialog(int a_id) {
		m_dialogsSeen.Remove(a_id);
	}
	
	public void LoadDialogData() {
		m_dialogsSeen = new HashSet<int>();

		DialogData lDialogData = PersistClient.Instance().GetObject("DialogData", null) as DialogData;
		if(lDialogData != null)
		{
			foreach(int lDialog in lDialogData.m_dialogsSeen) {
				m_dialogsSeen.Add(lDialog);
			}
		}
	}
	
	public void SaveAllDialogData() {
		DialogData lDialogData = new DialogData();
		// The set is copied into a new list for storage.
		lDialogData.m_dialogsSeen = m_dialogsSeen.ToList<int>();

		// ACTUALLY SAVING THE DATA
		PersistClient.Instance().SaveObject(lDialogData, "DialogData", null, null);
	}

	public void ClearStoredDialogData() {
		PersistClient.Instance().DeleteObject("DialogData", null, null);
	}
	
	/// <summary>
	/// Energy changes only post the healing-charge event without data. Other types carry the new
	/// balance from GetResourceCount together with the signed change.
	/// </summary>
	void SendResourceUpdateEvent(ResourceType a_type, int a_amount)
	{
		EventParticipant lEvent = new EventParticipant();
		if (a_type == ResourceType.RESOURCE_ENERGY)
		{
			MonsterClient.Instance.ClientEventManager.NotifyEvent(Events.EVENT_ON_HEALING_CHARGE_UPDATE, lEvent);
		}
		else
		{
			ResourceData lResource = new ResourceData();
			lResource.ResourceType = a_type;
			lResource.ResourceAmount = GetResourceCount(a_type);
			lResource.ResourceChange = a_amount;
			lEvent.AddData(lResource);
			MonsterClient.Instance.ClientEventManager.NotifyEvent(Events.EVENT_ON_RESOURCE_UPDATE, lEvent);
		}
	}
	
	// Cache of the Max Healing Chacge
	private int m_cachedMaxHealingCharges  = 0;
}
