/*
 * Holds a refund record built from parsed JSON: FromJObject copies the reference number, currency
 * code and price, then turns each element of the "items" array into a Product.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Store
{
    [JsonObject]
    public class RefundData
    {
        public string transRefNum;
        public string currencyCode;
        public decimal price;
        public List<Product> items;

        public static RefundData FromJObject(JObject a_object)
        {
            RefundData output = new RefundData();
            output.transRefNum = a_object.Value<string>("transRefNum");
            output.currencyCode = a_object.Value<string>("currencyCode");
            output.price = a_object.Value<decimal>("price");
            output.items = new List<Product>();
            // The object must contain an "items" array; each element is cast with as, so an
            // element that is not an object reaches Product.FromJObject as null.
            JArray child = a_object.Value<JArray>("items");
            foreach(JToken item in child.Children())
            {
                output.items.Add(Product.FromJObject(item as JObject));
            }
            return output;
        }
    }
}
