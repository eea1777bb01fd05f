using System;
using Platform.Logging;

namespace Accounting
{
	/// <summary>
	/// One currency the player holds (gold, gems, healing charges, a creepling kind) or a real-money
	/// currency the store prices in. Every change through Add or Subtract is written to the Ledger
	/// and raises BalanceChanged; loading a stored balance or the default raises nothing.
	/// </summary>
	public class Currency
	{
		/// <summary>
		/// Virtual currencies are spent in the game; Real ones are only the store's price units.
		/// </summary>
		public enum TenderType
		{
			Virtual,
			Real
		}

		public delegate void BalanceChangedHandler(string a_id, decimal a_changed);
		public delegate void CurrencyLogHandler(Currency a_currency, decimal a_changed, PurchaseInfo a_purchaseInfo);

		/// <summary>
		/// Raised after every change with the signed amount (negative for a subtraction).
		/// </summary>
		public static event BalanceChangedHandler BalanceChanged;

		/// <summary>
		/// Raised for each ledger entry once the ledger reports it (see Ledger.UploadLedger).
		/// </summary>
		public static event CurrencyLogHandler CurrencyLog;

		private decimal m_balance;
		private decimal m_default;

		public Currency(string a_id, TenderType a_type, decimal a_default)
		{
			ID = a_id;
			Type = a_type;
			m_default = a_default;
			m_balance = a_default;
		}

		public string ID { get; private set; }
		public TenderType Type { get; private set; }
		public decimal Balance { get { return m_balance; } }

		public bool CanAfford(decimal a_amount)
		{
			return Math.Abs(a_amount) <= m_balance;
		}

		public void Add(decimal a_amount, PurchaseInfo a_info)
		{
			Change(a_amount, a_info);
		}

		/// <summary>
		/// The sign of a_amount is ignored: Subtract(5) and Subtract(-5) both take 5 away. The
		/// balance never goes below zero.
		/// </summary>
		public void Subtract(decimal a_amount, PurchaseInfo a_info)
		{
			decimal amount = Math.Abs(a_amount);
			if (amount > m_balance)
			{
				Logger.LogWarning("Accounting", string.Format("Currency {0}: subtracting {1} from {2}, clamped to 0", ID, amount, m_balance));
				amount = m_balance;
			}
			Change(-amount, a_info);
		}

		/// <summary>
		/// Restores a saved balance; no ledger entry or event.
		/// </summary>
		public void LoadFromStorage(decimal a_balance)
		{
			m_balance = Math.Max(0, a_balance);
		}

		/// <summary>
		/// Sets the starting balance of a new player; no ledger entry or event.
		/// </summary>
		public void SetToDefault()
		{
			m_balance = m_default;
		}

		private void Change(decimal a_delta, PurchaseInfo a_info)
		{
			if (a_delta == 0)
			{
				return;
			}
			m_balance += a_delta;
			Ledger.Record(new Ledger.Entry(this, a_delta, m_balance, a_info));
			if (BalanceChanged != null)
			{
				BalanceChanged(ID, a_delta);
			}
		}

		internal static void RaiseCurrencyLog(Currency a_currency, decimal a_changed, PurchaseInfo a_info)
		{
			if (CurrencyLog != null)
			{
				CurrencyLog(a_currency, a_changed, a_info);
			}
		}

		public override string ToString()
		{
			return ID + ":" + m_balance;
		}
	}
}
