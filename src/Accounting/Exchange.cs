using System.Collections.Generic;
using Platform.Logging;

namespace Accounting
{
	/// <summary>
	/// The currencies by ID. The game's own currencies have IDs starting with "KI-RAD-": gold,
	/// gems and healing charges are defined with their starting balances, and any other such ID
	/// (a creepling kind) is made on first request with a balance of 0. Real-money currencies are
	/// added by the store catalogue as it learns their codes. The exchange sets itself up on first
	/// use.
	/// </summary>
	public static class Exchange
	{
		public const string BASIC_CURRENCY = "KI-RAD-BASIC-1";
		public const string PREMIUM_CURRENCY = "KI-RAD-PREMIUM-1";
		public const string HEALING_CHARGES = "KI-RAD-RESOURCE-1";
		public const string GAME_CURRENCY_PREFIX = "KI-RAD-";

		private const decimal DEFAULT_BASIC = 500;
		private const decimal DEFAULT_PREMIUM = 20;
		private const decimal DEFAULT_HEALING_CHARGES = 5;

		private static Dictionary<string, Currency> sm_currencies;
		private static readonly object sm_lock = new object();

		/// <summary>
		/// True once the currencies are defined; the first read sets them up.
		/// </summary>
		public static bool IsInitialized
		{
			get { return Currencies != null; }
		}

		private static Dictionary<string, Currency> Currencies
		{
			get
			{
				lock (sm_lock)
				{
					if (sm_currencies == null)
					{
						Dictionary<string, Currency> currencies = new Dictionary<string, Currency>();
						currencies.Add(BASIC_CURRENCY, new Currency(BASIC_CURRENCY, Currency.TenderType.Virtual, DEFAULT_BASIC));
						currencies.Add(PREMIUM_CURRENCY, new Currency(PREMIUM_CURRENCY, Currency.TenderType.Virtual, DEFAULT_PREMIUM));
						currencies.Add(HEALING_CHARGES, new Currency(HEALING_CHARGES, Currency.TenderType.Virtual, DEFAULT_HEALING_CHARGES));
						sm_currencies = currencies;
						Logger.LogStatus("Accounting", "Exchange initialized");
					}
					return sm_currencies;
				}
			}
		}

		/// <summary>
		/// The currency with this ID, or null for an empty ID or a real-money code not added yet.
		/// </summary>
		public static Currency GetCurrency(string a_id)
		{
			if (string.IsNullOrEmpty(a_id))
			{
				return null;
			}
			Dictionary<string, Currency> currencies = Currencies;
			lock (sm_lock)
			{
				Currency currency;
				if (!currencies.TryGetValue(a_id, out currency) && a_id.StartsWith(GAME_CURRENCY_PREFIX))
				{
					currency = new Currency(a_id, Currency.TenderType.Virtual, 0);
					currencies.Add(a_id, currency);
				}
				return currency;
			}
		}

		/// <summary>
		/// Makes a real-money currency (an ISO code such as "USD") known; known codes are kept.
		/// </summary>
		public static void AddRealCurrency(string a_code)
		{
			if (string.IsNullOrEmpty(a_code))
			{
				return;
			}
			Dictionary<string, Currency> currencies = Currencies;
			lock (sm_lock)
			{
				if (!currencies.ContainsKey(a_code))
				{
					currencies.Add(a_code, new Currency(a_code, Currency.TenderType.Real, 0));
				}
			}
		}

		/// <summary>
		/// Real money is always affordable (the store takes the payment); a virtual cost needs the
		/// balance. An unknown currency affords nothing.
		/// </summary>
		public static bool CanAfford(string a_id, decimal a_amount)
		{
			Currency currency = GetCurrency(a_id);
			if (currency == null)
			{
				return false;
			}
			return currency.Type == Currency.TenderType.Real || currency.CanAfford(a_amount);
		}
	}
}
