using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Store
{
	/// <summary>
	/// A catalogue item (a "bundle"): what it costs, in which currency, and the products it gives.
	/// Read from the getCatalog reply and the local catalogue file with the same field names.
	/// </summary>
	[JsonObject]
	public class Item
	{
		public enum Availability
		{
			NotAvailable,
			Available,
			Pending
		}

		bool m_loadingImage;

		public string sku { get; set; }
		public string title { get; set; }
		public string description { get; set; }
		public string imagePath { get; set; }
		public int position { get; set; }
		/// <summary>
		/// Banner name shown on the item ("sale", "50% off"...), empty for none.
		/// </summary>
		public string banner { get; set; }
		/// <summary>
		/// Real for real money (priced by the native store), Virtual for a game currency.
		/// </summary>
		public Accounting.Currency.TenderType currency { get; set; }
		/// <summary>
		/// The currency ID a virtual item is paid in, or the ISO code of a real-money price.
		/// </summary>
		public string currencyType { get; set; }
		public decimal cost { get; private set; }
		public decimal sale { get; private set; }
		public string costStr { get; private set; }
		public string saleStr { get; private set; }
		/// <summary>
		/// 0 or less: not for sale.
		/// </summary>
		public int purchasable { get; set; }
		/// <summary>
		/// When a timed item stops being sold, in ms since 1970 UTC; 0 for an item that does not
		/// expire.
		/// </summary>
		public long endTime { get; set; }
		public List<Product> products { get; set; }
		public Availability availability { get; set; }
		[JsonIgnore]
		public IReceipt pendingReceipt { get; set; }
		[JsonIgnore]
		public Texture2D icon { get; protected set; }

		public void SetCost(decimal a_cost)
		{
			cost = a_cost;
			costStr = FormatPrice(a_cost);
		}

		public void SetSale(decimal a_sale)
		{
			sale = a_sale;
			saleStr = FormatPrice(a_sale);
		}

		string FormatPrice(decimal a_price)
		{
			if (currency != Accounting.Currency.TenderType.Real)
			{
				return decimal.Truncate(a_price).ToString();
			}
			switch (currencyType)
			{
				case "USD": return "$" + a_price.ToString("0.00");
				case "EUR": return "\u20AC" + a_price.ToString("0.00");
				case "GBP": return "\u00A3" + a_price.ToString("0.00");
				default: return a_price.ToString("0.00") + " " + currencyType;
			}
		}

		public void LoadImage()
		{
			if (!m_loadingImage)
			{
				m_loadingImage = true;
				ImageCache.GetImage("item_" + sku, imagePath, delegate(Texture2D a_image)
				{
					icon = a_image;
					m_loadingImage = false;
				});
			}
		}

		public void ClearImage()
		{
			icon = null;
			m_loadingImage = false;
		}

		/// <summary>
		/// Parses an item; "currency" is the tender name ("Real" or "Virtual", any case).
		/// </summary>
		public static Item FromJObject(JObject a_object)
		{
			Item item = new Item();
			item.sku = a_object.Value<string>("sku");
			item.title = a_object.Value<string>("title");
			item.description = a_object.Value<string>("description");
			item.imagePath = a_object.Value<string>("imagePath");
			item.position = a_object.Value<int?>("position") ?? 0;
			item.banner = a_object.Value<string>("banner");
			Accounting.Currency.TenderType tender;
			item.currency = Enum.TryParse(a_object.Value<string>("currency"), true, out tender) ? tender : Accounting.Currency.TenderType.Virtual;
			item.currencyType = a_object.Value<string>("currencyType");
			item.purchasable = a_object.Value<int?>("purchasable") ?? 0;
			item.endTime = a_object.Value<long?>("endTime") ?? 0;
			Availability availability;
			item.availability = Enum.TryParse(a_object.Value<string>("availability"), true, out availability) ? availability : Availability.NotAvailable;
			decimal itemCost = a_object.Value<decimal?>("cost") ?? 0;
			item.SetCost(itemCost);
			item.SetSale(a_object.Value<decimal?>("sale") ?? itemCost);
			item.products = Catalog.ReadList<Product>(a_object, "products", Product.FromJObject, true);
			return item;
		}

		public JObject ToJObject()
		{
			JObject item = new JObject();
			item.Add(new JProperty("sku", sku));
			item.Add(new JProperty("title", title));
			item.Add(new JProperty("description", description));
			item.Add(new JProperty("imagePath", imagePath));
			item.Add(new JProperty("position", position));
			item.Add(new JProperty("banner", banner));
			item.Add(new JProperty("currency", currency.ToString()));
			item.Add(new JProperty("currencyType", currencyType));
			item.Add(new JProperty("cost", cost));
			item.Add(new JProperty("sale", sale));
			item.Add(new JProperty("purchasable", purchasable));
			item.Add(new JProperty("endTime", endTime));
			item.Add(new JProperty("availability", availability.ToString()));
			JArray productArray = new JArray();
			if (products != null)
			{
				foreach (Product product in products)
				{
					if (product != null)
					{
						productArray.Add(product.ToJObject());
					}
				}
			}
			item.Add(new JProperty("products", productArray));
			return item;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1} {2} {3})", sku, saleStr, currency, currencyType);
		}
	}
}
