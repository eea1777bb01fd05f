using Accounting;
using Newtonsoft.Json;

namespace Store
{
	/// <summary>
	/// One SKU as the native store prices it (read from the billing catalogue list).
	/// </summary>
	[JsonObject]
	public class StoreData
	{
		public string sku;
		public string title;
		public string description;
		public decimal price;
		public string currencyCode;
		public PurchaseType type = PurchaseType.Consumable;
	}
}
