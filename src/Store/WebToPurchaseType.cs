/*
 * Lets Newtonsoft.Json read the product-type strings the store services send as
 * Accounting.PurchaseType, with several spellings accepted per type, and write a value back as the
 * enum member's name.
 */
using System;
using Newtonsoft.Json;
using Accounting;

namespace Store
{
	/// <summary>
	/// Reads the product type names the store services send ("consumable", "inapp", "durable",
	/// "subs"...) as Accounting.PurchaseType; anything else is Unknown. Writes the enum's name.
	/// </summary>
	public class WebToPurchaseType : JsonConverter
	{
		public override bool CanConvert(Type a_objectType)
		{
			return a_objectType == typeof(PurchaseType) || a_objectType == typeof(PurchaseType?);
		}

		public override object ReadJson(JsonReader a_reader, Type a_objectType, object a_existingValue, JsonSerializer a_serializer)
		{
			if (a_reader.TokenType == JsonToken.Integer)
			{
				// A numeric token is cast straight to the enum's underlying number, not matched by
				// name.
				return (PurchaseType)Convert.ToInt32(a_reader.Value);
			}
			// Case and surrounding spaces are ignored, so " Subs " reads as Subscription; a JSON
			// null becomes the empty string and reads as Unknown.
			string name = (a_reader.Value != null) ? a_reader.Value.ToString().Trim().ToLowerInvariant() : string.Empty;
			switch (name)
			{
				case "consumable":
				case "inapp":
					return PurchaseType.Consumable;
				case "resource":
					return PurchaseType.Resource;
				case "durable":
				case "nonconsumable":
				case "non_consumable":
					return PurchaseType.Durable;
				case "subscription":
				case "subs":
					return PurchaseType.Subscription;
				default:
					return PurchaseType.Unknown;
			}
		}

		public override void WriteJson(JsonWriter a_writer, object a_value, JsonSerializer a_serializer)
		{
			a_writer.WriteValue(a_value.ToString());
		}
	}
}
