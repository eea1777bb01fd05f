using System;
using System.Collections.Generic;
using Platform.Logging;

namespace Accounting
{
	/// <summary>
	/// The record of every currency change. Entries made before the account is known wait here;
	/// UploadLedger (called once login has finished) reports them through Currency.CurrencyLog,
	/// and from then on each new entry is reported as it is made.
	/// </summary>
	public class Ledger
	{
		/// <summary>
		/// Why a balance changed.
		/// </summary>
		public enum Reason
		{
			Unknown,
			Purchase,
			Reward,
			Consume,
			Gift,
			AdOffer,
			CSR,
			Other
		}

		/// <summary>
		/// What a purchase was spent on, by name ("PayGate", "TeamRevive", a resource ID...). One
		/// instance per name.
		/// </summary>
		public class ItemType
		{
			private static Dictionary<string, ItemType> sm_types = new Dictionary<string, ItemType>();

			private ItemType(string a_name)
			{
				Name = a_name;
				ID = HashAlgorithms.DJBHash(a_name);
			}

			public string Name { get; private set; }
			public uint ID { get; private set; }

			public static ItemType GetItemType(string a_name)
			{
				string name = a_name ?? string.Empty;
				ItemType type;
				lock (sm_types)
				{
					if (!sm_types.TryGetValue(name, out type))
					{
						type = new ItemType(name);
						sm_types.Add(name, type);
					}
				}
				return type;
			}

			public override string ToString()
			{
				return Name;
			}
		}

		/// <summary>
		/// One balance change: the signed amount, the balance after it and why.
		/// </summary>
		public class Entry
		{
			public Entry(Currency a_currency, decimal a_amount, decimal a_balance, PurchaseInfo a_info)
			{
				Currency = a_currency;
				Amount = a_amount;
				Balance = a_balance;
				Info = a_info;
				Time = DateTime.UtcNow;
			}

			public Currency Currency { get; private set; }
			public decimal Amount { get; private set; }
			public decimal Balance { get; private set; }
			public PurchaseInfo Info { get; private set; }
			public DateTime Time { get; private set; }
		}

		private static List<Entry> sm_pending = new List<Entry>();
		private static bool sm_uploaded = false;

		/// <summary>
		/// Entries not yet reported.
		/// </summary>
		public static int PendingCount { get { return sm_pending.Count; } }

		internal static void Record(Entry a_entry)
		{
			if (sm_uploaded)
			{
				Report(a_entry);
			}
			else
			{
				sm_pending.Add(a_entry);
			}
		}

		/// <summary>
		/// Reports the waiting entries, oldest first, and reports later ones at once.
		/// </summary>
		public static void UploadLedger()
		{
			List<Entry> pending = sm_pending;
			sm_pending = new List<Entry>();
			sm_uploaded = true;
			Logger.LogStatus("Accounting", "UploadLedger: " + pending.Count + " entries");
			foreach (Entry entry in pending)
			{
				Report(entry);
			}
		}

		private static void Report(Entry a_entry)
		{
			Currency.RaiseCurrencyLog(a_entry.Currency, a_entry.Amount, a_entry.Info);
		}
	}
}
