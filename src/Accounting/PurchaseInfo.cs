namespace Accounting
{
	/// <summary>
	/// Why and for what a currency changed; written to the ledger with the change.
	/// </summary>
	public class PurchaseInfo
	{
		public Ledger.Reason reason;
		public Ledger.ItemType itemType;
		public uint templateId;
		public int quantity;
		public string transactionType = string.Empty;
		public string gameDetails = string.Empty;

		public PurchaseInfo(Ledger.Reason a_reason)
		{
			reason = a_reason;
		}
	}
}
