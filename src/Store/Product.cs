using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Store
{
    /// <summary>
    /// Product describes an item being purchased.
    /// </summary>
    [JsonObject]
    public class Product
    {
        /// <summary>
        /// Number of items being purchased.
        /// </summary>
        public int quantity { get; set; }

        /// <summary>
        /// Id of the item.
        /// </summary>
        public string itemId { get; set; }

        /// <summary>
        /// Price in real currency.
        /// </summary>
        public decimal price { get; set; }

        /// <summary>
        /// Parses a JObject representation of a Product.
        /// </summary>
        public static Product FromJObject( JObject a_object )
        {
            Product product = new Product();
            // Value<T> on a missing key gives the type's default, so quantity and price become 0
            // and itemId null.
            product.quantity = a_object.Value<int>("quantity");
            product.itemId = a_object.Value<string>("itemId");
            product.price = a_object.Value<decimal>("price");
            return product;
        }
        /// <summary>
        /// Returns a JObject representation of a Product.
        /// </summary>
        public JObject ToJObject()
        {
            JObject category = new JObject();
            category.Add(new JProperty("quantity", quantity));
            category.Add(new JProperty("itemId", itemId));
            // Price is written as a decimal, so it round-trips without the rounding a float would
            // add.
            category.Add(new JProperty("price", price));
            return category;
        }
    }
}
