using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Store
{
    /// <summary>
    /// ItemCategory provides meta-data about an item category.
    /// </summary>
    [JsonObject]
    public class ItemCategory
    {
        // Tells if the image is currently being loaded.
        bool m_loadingImage;

        /// <summary>
        /// Name of the category (e.g. "Platinum Gift Cards").
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// URL to the category's image.
        /// </summary>
        public string imagePath { get; set; }
        /// <summary>
        /// Texture for the category's image.
        /// </summary>
        [JsonIgnore]
        public Texture2D icon { get; protected set; }
        /// <summary>
        /// Value for categories that are showing a special banner
        /// </summary>
        [JsonIgnore]
        public bool containsBanner { get; set; }
        /// <summary>
        /// Position this category should be displayed.
        /// </summary>
        public int position { get; set; }
        /// <summary>
        /// List of skus of items.
        /// </summary>
        public List<string> skus { get; set; }
        
        /// <summary>
        /// Loads the icon texture if not already loading.
        /// </summary>
        public void LoadImage()
        {
            // Stops a second request while one is in flight; the flag is cleared only by the
            // callback or ClearImage.
            if ( !m_loadingImage )
            {
                m_loadingImage = true;
                // The cache key is built from the name, so categories with the same name share one
                // image.
                ImageCache.GetImage("category_" + name, imagePath, delegate(Texture2D image)
                {
                    icon = image;
                    m_loadingImage = false;
                });
            }
        }
        public void ClearImage()
        {
            icon = null;
            // Resetting the flag lets LoadImage request again even if an earlier callback is still
            // pending; that callback will still set icon when it arrives.
            m_loadingImage = false;
        }

        /// <summary>
        /// Parses a JObject representation of an ItemCategory.
        /// </summary>
        public static ItemCategory FromJObject( JObject a_object )
        {
            ItemCategory category = new ItemCategory();
            category.name = a_object.Value<string>("name");
            category.imagePath = a_object.Value<string>("imagePath");
            category.position = a_object.Value<int>("position");
            // skus is never null after parsing, even when the key is missing; ToJObject relies on
            // this and throws if skus is null.
            category.skus = new List<string>();
            JArray skus = a_object.Value<JArray>("skus");
            if ( skus != null )
            {
                foreach ( JToken sku in skus.Children() )
                {
                    category.skus.Add(sku.Value<string>());
                }
            }
            return category;
        }
        /// <summary>
        /// Returns a JObject representation of an ItemCategory.
        /// </summary>
        public JObject ToJObject()
        {
            JObject category = new JObject();
            category.Add(new JProperty("name", name));
            category.Add(new JProperty("imagePath", imagePath));
            category.Add(new JProperty("position", position));
            JArray skuArray = new JArray();
            foreach ( string sku in skus )
            {
                skuArray.Add(sku);
            }
            category.Add(new JProperty("skus", skuArray));
            return category;
        }
    }
}
