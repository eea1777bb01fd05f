using System;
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

		/// <summary>
		/// The entries of the array a_name of a_object (none when it is missing), each object read by
		/// a_read; an entry that is not an object is passed over, or read as null when a_keepOthers.
		/// </summary>
		internal static List<T> ReadList<T>(JObject a_object, string a_name, Func<JObject, T> a_read, bool a_keepOthers = false) where T : class
		{
			List<T> list = new List<T>();
			JArray array = a_object.Value<JArray>(a_name);
			if (array != null)
			{
				foreach (JToken entry in array.Children())
				{
					if (entry is JObject || a_keepOthers)
					{
						list.Add(entry is JObject ? a_read((JObject)entry) : null);
					}
				}
			}
			return list;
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
				response.categories = ReadList<ItemCategory>(a_object, "categories", ItemCategory.FromJObject);
				response.bundles = ReadList<Item>(a_object, "bundles", Item.FromJObject);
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
				data.categories = ReadList<ItemCategory>(a_object, "categories", ItemCategory.FromJObject);
				data.items = ReadList<Item>(a_object, "items", Item.FromJObject);
				return data;
			}
		}
	}
}
