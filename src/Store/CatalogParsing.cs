using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Store
{
	public partial class Catalog
	{
		/// <summary>
		/// Values of NativeStatus: the native store's answer to the price lookup.
		/// </summary>
		public static class NativeStatusState
		{
			public const int OK = 0;
			public const int USER_CANCELED = 1;
			public const int SERVICE_UNAVAILABLE = 2;
			public const int BILLING_UNAVAILABLE = 3;
			public const int ITEM_UNAVAILABLE = 4;
			public const int DEVELOPER_ERROR = 5;
			public const int FAIL = 6;
		}

		static List<ItemCategory> ReadCategories(JObject a_object, string a_name)
		{
			List<ItemCategory> categories = new List<ItemCategory>();
			JArray array = a_object.Value<JArray>(a_name);
			if (array != null)
			{
				foreach (JToken category in array.Children())
				{
					if (category is JObject)
					{
						categories.Add(ItemCategory.FromJObject((JObject)category));
					}
				}
			}
			return categories;
		}

		static List<Item> ReadItems(JObject a_object, string a_name)
		{
			List<Item> items = new List<Item>();
			JArray array = a_object.Value<JArray>(a_name);
			if (array != null)
			{
				foreach (JToken item in array.Children())
				{
					if (item is JObject)
					{
						items.Add(Item.FromJObject((JObject)item));
					}
				}
			}
			return items;
		}

		partial class Response
		{
			/// <summary>
			/// Reads the getCatalog reply: status, statusMessage, categories, bundles.
			/// </summary>
			public static Response FromJObject(JObject a_object)
			{
				Response response = new Response();
				response.status = a_object.Value<int?>("status") ?? 0;
				response.statusMessage = a_object.Value<string>("statusMessage");
				response.categories = ReadCategories(a_object, "categories");
				response.bundles = ReadItems(a_object, "bundles");
				return response;
			}
		}

		partial class Data
		{
			/// <summary>
			/// Reads the local catalogue file written by ToJObject.
			/// </summary>
			public static Data FromJObject(JObject a_object)
			{
				Data data = new Data();
				data.categories = ReadCategories(a_object, "categories");
				data.items = ReadItems(a_object, "items");
				return data;
			}
		}
	}
}
