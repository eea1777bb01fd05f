/*
 * The Catalog singleton keeps store categories and items in memory, keyed by category name and by
 * SKU, and exposes static accessors over them. Start queues a background task that reads a saved
 * JSON file and rebuilds the dictionaries through UpdateLists. UpdateFromServer posts app and
 * locale details to the store, rebuilds the same dictionaries from the reply, asks the native
 * store for prices and pending purchases of real-currency SKUs, and then saves the result through
 * a second background task. The m_itemsLoaded flag is shared by all of these: readers get empty or
 * null results while it is false, and a server update waits for it to become true before clearing
 * it. A server update therefore only proceeds once Start's load has finished, and Stop halts the
 * tasks and the "Catalog" coroutines before destroying the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;
using Platform;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Analytics;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

namespace Store
{
    public partial class Catalog
    {
        /// <summary>
        /// Keyed by ItemCategory.name; UpdateLists fills it with Dictionary.Add, so a repeated
        /// category name throws ArgumentException.
        /// </summary>
        Dictionary<string, ItemCategory> m_categories = new Dictionary<string, ItemCategory>();
        /// <summary>
        /// Keyed by Item.sku and filled with Dictionary.Add, so two items with the same SKU throw
        /// ArgumentException during UpdateLists.
        /// </summary>
        Dictionary<string, Item> m_itemsBySku = new Dictionary<string, Item>();
        /// <summary>
        /// Holds the SKUs of items priced in real currency; it is rebuilt on each UpdateLists and
        /// passed to the native store for pricing.
        /// </summary>
        List<string> m_storeSkuList = new List<string>();
        /// <summary>
        /// Gates every item read: while false, GetAllItemsInternal returns an empty list and
        /// GetItemInternal returns null.
        /// </summary>
        bool m_itemsLoaded = false;
        /// <summary>
        /// Runs the load and save tasks; StartInternal starts it and Destroy stops it.
        /// </summary>
        TaskProcessor m_processTasks = new TaskProcessor();
        /// <summary>
        /// Holds the last status from the native catalog callback, where 0 is the only value that
        /// keeps the returned store data.
        /// </summary>
        int m_nativeStatus = 0;

        #region Public Interface

        /// <summary>
        /// Every static member of the public interface resolves the shared instance through this
        /// property.
        /// </summary>
        static Catalog Instance { get { return Singleton<Catalog>.Instance(); } }

        /// <summary>
        /// Update item data from server
        /// </summary>
        public static void UpdateFromServer( string a_cid = "" )
        {
            // The coroutine runs under the "Catalog" tag, the same tag Destroy stops, so Stop also
            // ends an update in progress; an empty cid means no cid field is posted.
            Runnable.Run(Instance.GetCatalogFromServer(a_cid), "Catalog");
        }

        /// <summary>
        /// True if catalog has been loaded.
        /// </summary>
        public static bool IsCatalogLoaded { get { return Instance.m_itemsLoaded; } }

        /// <summary>
        /// Returns the native inventory retrieval status (for debug purposes).
        /// </summary>
        public static int NativeStatus { get { return Instance.m_nativeStatus; } }

        /// <summary>
        /// Gets all items, filtered by category if specified.
        /// </summary>
        public static List<Item> GetAllItems( string category = null, string sku = null )
        {
            // Each call builds a new list, so callers may change the result without touching the
            // catalog.
            return Instance.GetAllItemsInternal(category);
        }

        /// <summary>
        /// Finds and returns the item with the specified SKU value, null otherwise.
        /// </summary>
        public static Item GetItem( string a_sku )
        {
            // This also returns null while the manager is closed or the catalog is reloading, not
            // only for unknown SKUs.
            return Instance.GetItemInternal(a_sku);
        }

        /// <summary>
        /// Returns a list of item categories.
        /// </summary>
        public static List<ItemCategory> GetCategories()
        {
            // Unlike the item accessors, this is not gated by m_itemsLoaded, so during a reload it
            // can return an empty or partial list.
            return Instance.GetCategoriesInternal();
        }

        /// <summary>
        /// Clears the cached images being held by the items and categories.
        /// </summary>
        public static void ClearImages()
        {
            Instance.ClearImagesInternal();
        }

        /// <summary>
        /// Starts catalog initialization process.
        /// </summary>
        public static IEnumerator Start()
        {
            LogStatus("Catalog::Start");
            // The inner enumerator is stepped by hand and each yielded value is passed out, so the
            // caller can run Start as its own coroutine.
            var e = Instance.StartInternal();
            while ( e.MoveNext() )
                yield return e.Current;
        }

        /// <summary>
        /// Stops all catalog data loading and destroys the singleton instance.
        /// </summary>
        public static void Stop()
        {
            LogStatus("Catalog::Stop");
            Instance.Destroy();
        }

        #endregion

        #region Singleton Implementation

        IEnumerator StartInternal()
        {
            LogStatus("Catalog::StartInternal");
            // The processor must be running before the load task is queued.
            m_processTasks.Start();
            LoadLocalCatalog loadTask = new LoadLocalCatalog(this);
            m_processTasks.AddTask(loadTask);
            while ( !loadTask.IsComplete )
                yield return null;
            // This is set whether or not a file existed or parsed, which is what releases the wait
            // in GetCatalogFromServer.
            m_itemsLoaded = true;
        }

        void Destroy()
        {
            LogStatus("Catalog::Destroy");
            // Background tasks are stopped first, then the tagged coroutines, and only then is the
            // instance removed.
            m_processTasks.Stop();
            Runnable.Stop("Catalog");
            Singleton<Catalog>.DestroyInstance(this);
        }

        #endregion
        
        #region Internal Implementation
        
        /// <summary>
        /// Gets all items, filtered by category if specified.
        /// </summary>
        List<Item> GetAllItemsInternal( string a_category )
        {
            LogStatus("Catalog::GetAllItemsInternal cat-" + a_category);
            List<Item> items = new List<Item>();
            // If either condition fails, an empty list is returned rather than null.
            if ( Manager.IsOpen && m_itemsLoaded )
            {
                // A null or empty category selects every item.
                if ( string.IsNullOrEmpty(a_category) )
                {
                    items.AddRange(m_itemsBySku.Values);
                }
                else
                {
                    ItemCategory category = null;
                    // An unknown category yields an empty list, and category SKUs with no matching
                    // item are skipped.
                    m_categories.TryGetValue(a_category, out category);
                    if ( category != null )
                    {
                        for ( int index = 0; index < category.skus.Count; index++ )
                        {
                            Item item = null;
                            m_itemsBySku.TryGetValue(category.skus[index], out item);
                            if ( item != null )
                            {
                                items.Add(item);
                                LogStatus("Catalog::GetAllItemsInternal   item- " + item.title + " cost- " + item.costStr + " sale- " + item.saleStr);
                            }
                        }
                    }
                }
            }
            // Items are sorted by position. For example, positions 3, 1, 2 come out as 1, 2, 3,
            // and OrderBy is stable, so equal positions keep the order in which they were
            // gathered.
            return items.OrderBy(item => item.position).ToList();
        }
        
        Item GetItemInternal( string a_sku )
        {
            Item item = null;
            if ( Manager.IsOpen && m_itemsLoaded )
            {
                // a_sku must not be null here, because Dictionary.TryGetValue throws
                // ArgumentNullException on a null key.
                m_itemsBySku.TryGetValue(a_sku, out item);
            }
            return item;
        }
        
        List<ItemCategory> GetCategoriesInternal()
        {
            return m_categories.Values.OrderBy(category => category.position).ToList();
        }
        
        void ClearImagesInternal()
        {
            foreach (ItemCategory category in m_categories.Values)
            {
                category.ClearImage();
            }
            foreach (Item item in m_itemsBySku.Values)
            {
                item.ClearImage();
            }
            // Textures held by each category and item are dropped before the shared ImageCache is
            // cleared.
            ImageCache.Clear();
        }
        
        /// <summary>
        /// Requests catalog data from server.
        /// </summary>
        IEnumerator GetCatalogFromServer( string a_cid )
        {
            LogStatus("Catalog::GetCatalogFromServer cid-" + a_cid + " itemsAlreadyLoading-" + !m_itemsLoaded);
            
            // This waits for the local load or an earlier server update to finish. Clearing the
            // flag right after makes readers see empty results until this update ends.
            while (!m_itemsLoaded)
            {
                yield return null;
            }
            
            LogStatus("Setting items loaded flag.");
            
            m_itemsLoaded = false;

            // The endpoint is the configured StoreURL with "getCatalog" appended.
            string url = ClientConfig.Instance().Get<string>("StoreURL") + "getCatalog";
            WWWForm postData = new WWWForm();
            if ( !string.IsNullOrEmpty(a_cid) )
            {
                postData.AddField("cid", a_cid);
            }
            postData.AddField("appId", ClientConfig.Instance().Get<string>("AppID"));
            postData.AddField("version", ClientConfig.Instance().Get<string>("AppVersion"));
            postData.AddField("locale", Singleton<KILocale>.Instance().IsoCode);
            KIWWW.Request request = KIWWW.RequestContents(url, postData, -1.0f);
            while ( !request.isDone )
                yield return null;
            if ( request.Status == KIWWW.Status.Success )
            {
                Response response = null;
                try
                {
                    // An empty body gives a null response. Only JsonReaderException is caught
                    // here; other exceptions from parsing pass out of the coroutine.
                    response = string.IsNullOrEmpty(request.text) ? null : Response.FromJObject(JObject.Parse(request.text));
                }
                catch (JsonReaderException ex)
                {
                    Logger.LogWarning(Analytics.Category, "KIWWW request for getCatalog returned unparsable data: " + ex.Message);
                }
                if (response != null)
                {
                    LogStatus("Catalog::GetCatalogFromServer response-" + response.status + " " + response.statusMessage);
                }
                // Status 0 is the only value treated as success. Any other status, or a null
                // response, leaves the current dictionaries untouched and reaches the final flag
                // set.
                if (response != null && response.status == 0)
                {
                    // Null lists are replaced with empty ones because UpdateLists iterates
                    // a_categories without a null check.
                    var categories = response.categories == null ? new List<ItemCategory>() : response.categories;
                    var items = response.bundles == null ? new List<Item>() : response.bundles;
                    yield return Runnable.Run(UpdateLists(categories, items), "Catalog");
                    
                    LogStatus("Catalog::GetCatalogFromServer UpdateLists complete.");

                    List<StoreData> storeData = null;
                    bool retrievingStorePricing = true;
                    LogStatus("Starting Native Catalog Retrieval");
                    // The callback keeps store data only when the status is 0, but it always
                    // records the status and ends the wait loop below.
                    NativeStore.GetCatalog(m_storeSkuList.ToArray(), delegate(int a_status, List<StoreData> a_storeData)
                    {
                        if ( a_status == 0 )
                        {
                            storeData = a_storeData;
                        }
                        m_nativeStatus = a_status;
                        retrievingStorePricing = false;
                    });
                    while ( retrievingStorePricing )
                        yield return null;
                    LogStatus("Completed Native Catalog Retrieval");

                    Dictionary<string, IReceipt> pendingSkus = new Dictionary<string, IReceipt>();
                    bool retrievingPendingPurchases = true;
                    // The callback fires once per receipt, then with a null receipt to mark the
                    // end. Canceled receipts are ignored, and for a repeated SKU the first receipt
                    // is kept.
                    NativeStore.GetPendingPurchases(delegate(int a_response, IReceipt a_receipt)
                    {
                        if ( a_receipt != null )
                        {
                            if ( !a_receipt.IsCanceled && !pendingSkus.ContainsKey(a_receipt.Sku) )
                            {
                                pendingSkus.Add(a_receipt.Sku, a_receipt);
                            }
                        }
                        else
                        {
                            retrievingPendingPurchases = false;
                        }
                    });
                    while ( retrievingPendingPurchases )
                        yield return null;

                    // Counts native entries that match a catalog SKU, for the analytics event
                    // below.
                    int storeCount = 0;
                    if ( storeData != null )
                    {
                        for ( int dataIndex = 0; dataIndex < storeData.Count; dataIndex++ )
                        {
                            Item bundle = null;
                            if ( m_itemsBySku.TryGetValue(storeData[dataIndex].sku, out bundle) )
                            {
                                storeCount++;

                                // For example, a SKU with a pending receipt becomes Pending and
                                // holds that receipt, while any other matched SKU becomes
                                // Available with its receipt cleared.
                                bool pending = pendingSkus.ContainsKey(bundle.sku);
                                bundle.availability = ( pending ? Item.Availability.Pending : Item.Availability.Available );
                                bundle.pendingReceipt = ( pending ? pendingSkus[bundle.sku] : null );

                                // The native price and currency code overwrite the values from the
                                // server, and each currency code is registered with
                                // Accounting.Exchange.
                                bundle.SetCost(storeData[dataIndex].price);
                                bundle.SetSale(storeData[dataIndex].price);
                                bundle.currencyType = storeData[dataIndex].currencyCode;
                                Accounting.Exchange.AddRealCurrency(storeData[dataIndex].currencyCode);
                            }
                        }
                    }
                    // Readers are released before the analytics and the save run, so the catalog
                    // is usable while the file is written.
                    m_itemsLoaded = true;
                    
                    // Each real-currency SKU whose item is still NotAvailable after pricing gets
                    // its own analytics event.
                    foreach (string sku in m_storeSkuList)
                    {
                        Item bundle = null;
                        if (m_itemsBySku.TryGetValue(sku, out bundle) && ( bundle.availability == Item.Availability.NotAvailable ))
                        {
                            Singleton<Analytics>.Instance().LogEvent("NATIVESTORESKUUNAVAILABLE", sku);
                        }
                    }
                    // The count event is sent only when at least one real-currency SKU exists. For
                    // example, with five such SKUs and four matched by the native store, it logs
                    // 4.
                    if ( m_storeSkuList.Count > 0 )
                    {
                        Singleton<Analytics>.Instance().LogEvent("NATIVESTORESKUCOUNT", storeCount);
                    }
                    
                    LogStatus("Starting catalog save.");
                    // The save task copies the current category and item references when it is
                    // constructed.
                    SaveLocalCatalog saveTask = new SaveLocalCatalog(this);
                    m_processTasks.AddTask(saveTask);
                    while ( !saveTask.IsComplete )
                        yield return null;
                    LogStatus("Finishing catalog save.");
                }
            }
            else
            {
                Logger.LogWarning(Analytics.Category, string.Format("KIWWW request for getCatalog returned invalid status: {0}", request.Status.ToString()));
            }
            // Reached on every path, including a failed request or a nonzero status, so waiting
            // coroutines and readers are released even when the previously loaded data is kept.
            m_itemsLoaded = true;
        }
        
        
        /// <summary>
        /// Produces a pair of lists initialized with the passed data.
        /// </summary>
        IEnumerator UpdateLists( List<ItemCategory> a_categories, List<Item> a_items, bool a_deleteImageCache = false )
        {
            LogStatus("Catalog::UpdateLists");

            // All three collections are emptied before refilling, so nothing from the previous
            // catalog remains.
            m_categories.Clear();
            m_itemsBySku.Clear();
            m_storeSkuList.Clear();
            if (a_deleteImageCache)
                ImageCache.DeleteCache();
            
            DateTime startTime = DateTime.Now;
            if (a_items != null)
            {
                for (int bundle = 0; bundle < a_items.Count; bundle++)
                {
                    // Each item's image load is started as the item is added.
                    a_items[bundle].LoadImage();
                    m_itemsBySku.Add(a_items[bundle].sku, a_items[bundle]);
                    // Real-currency items wait for native pricing. All other items are marked
                    // Available straight away.
                    if (a_items[bundle].currency == Accounting.Currency.TenderType.Real)
                    {
                        m_storeSkuList.Add(a_items[bundle].sku);
                    }
                    else
                    {
                        a_items[bundle].availability = Item.Availability.Available;
                    }
                    // Yield control if more than a given amount of time goes by, to
                    // avoid locking up the app.
                    TimeSpan timeElapsed = DateTime.Now - startTime;
                    // This is time slicing by wall clock: once more than 3 seconds of work have
                    // passed, it yields one frame and restarts the timer, so a single frame can
                    // run slightly over 3 seconds.
                    if ( timeElapsed.TotalSeconds > 3.0 )
                    {
                        yield return null;
                        startTime = DateTime.Now;
                    }
                }
            }
            // a_categories must not be null. Categories are processed after items so their SKU
            // lookups can find them.
            for ( int index = 0; index < a_categories.Count; index++)
            {
                ItemCategory category = a_categories[index];
                category.LoadImage();
                foreach (string sku in category.skus)
                {
                    Item item;
                    // containsBanner is set when any SKU in the category maps to an Available item
                    // with a non-empty banner. On the server path this uses availability from
                    // before native pricing runs.
                    if ( m_itemsBySku.TryGetValue(sku, out item) &&
                        !string.IsNullOrEmpty(item.banner) &&
                        ( item.availability == Item.Availability.Available ))
                    {
                        category.containsBanner = true;
                        break;
                    }
                }
                // Categories are keyed by name, so a duplicate name throws here.
                m_categories.Add(category.name, category);
                
                // Yield control if more than a given amount of time goes by, to
                // avoid locking up the app.
                TimeSpan timeElapsed = DateTime.Now - startTime;
                if ( timeElapsed.TotalSeconds > 3.0 )
                {
                    yield return null;
                    startTime = DateTime.Now;
                }
            }
        }
        
        #endregion
        
        #region Logging
        
        public static void LogStatus( string a_format, params object[] a_args )
        {
            // Formatting only happens when arguments are given. A message containing braces but no
            // arguments is logged as is, while LogStatus("a{0}", 5) logs "a5".
            if ( a_args == null || a_args.Length == 0 )
            {
                Logger.LogStatus(Analytics.Category, a_format);
            }
            else
            {
                Logger.LogStatus(Analytics.Category, string.Format(a_format, a_args));
            }
        }
        
        public static void LogStatus( bool a_assert, string a_format, params object[] a_args )
        {
            // Nothing is logged when the assertion holds; the message is logged only when a_assert
            // is false.
            if ( !a_assert )
            {
                LogStatus(a_format, a_args);
            }
        }
        
        public static void LogNetwork()
        {
            // The network status is logged later, inside the reachability callback.
            Reachability.Check(delegate(ReachabilityStatus a_status)
            {
                LogStatus("Network status is " + a_status);
            });
        }

        #endregion

        [JsonObject]
        private partial class Response
        {
            /// <summary>
            /// GetCatalogFromServer treats 0 as the only success value. The item list arrives under
            /// the name bundles.
            /// </summary>
            public int status { get; set; }
            public string statusMessage { get; set; }
            public List<ItemCategory> categories { get; set; }
            public List<Item> bundles { get; set; }
        }

        [JsonObject]
        private partial class Data
        {
            public List<ItemCategory> categories = new List<ItemCategory>();
            public List<Item> items = new List<Item>();
            /// <summary>
            /// Builds {"categories":[...],"items":[...]}, the shape written to Catalog.json. It
            /// stores items under "items", whereas the server reply uses "bundles".
            /// </summary>
            public JObject ToJObject()
            {
                JObject version = new JObject();
                JArray categoryArray = new JArray();
                JArray itemArray = new JArray();
                foreach (ItemCategory category in categories)
                {
                    categoryArray.Add(category.ToJObject());
                }
                foreach (Item item in items)
                {
                    itemArray.Add(item.ToJObject());
                }
                version.Add(new JProperty("categories", categoryArray));
                version.Add(new JProperty("items", itemArray));
                return version;
            }
        }

        /// <summary>
        /// Loads locally serialized catalog data in a separate thread.
        /// </summary>
        private class LoadLocalCatalog : BackgroundTask
        {
            /// <summary>
            /// Stays null when the file is missing or empty, and Complete then leaves the catalog
            /// unchanged.
            /// </summary>
            Data m_catalogData;
            string m_persistentDataPath;
            Catalog m_catalog;

            public LoadLocalCatalog( Catalog a_catalog )
            {
                m_catalog = a_catalog;
                // The path is read in the constructor on the calling thread, because Process runs
                // on another thread and Unity's Application API is meant for the main thread.
                m_persistentDataPath = Application.persistentDataPath;
            }
            /// <summary>
            /// Process this instance.
            /// </summary>
            public override void Process()
            {
                // Parse exceptions are not caught here. The file read is the same one
                // SaveLocalCatalog writes.
                string path = Path.Combine(m_persistentDataPath, "Catalog.json");
                if ( File.Exists(path) )
                {
                    string json = File.ReadAllText(path);
                    LogStatus("Catalog::LoadLocalCatalog::Process data-" + json);
                    if ( !string.IsNullOrEmpty(json) )
                    {
                        m_catalogData = Data.FromJObject(JObject.Parse(json));
                    }
                }
            }
            public override IEnumerator Complete()
            {
                LogStatus("Catalog::LoadLocalCatalog::Complete");
                if ( m_catalogData != null )
                {
                    // UpdateLists runs back under the "Catalog" tag, so the dictionaries are
                    // rebuilt outside the worker thread.
                    yield return Runnable.Run(m_catalog.UpdateLists(m_catalogData.categories, m_catalogData.items), "Catalog");
                }
            }
        }

        /// <summary>
        /// Saves serialized catalog data to local file.
        /// </summary>
        private class SaveLocalCatalog : BackgroundTask
        {
            Data m_catalogData = new Data();
            string m_persistentDataPath;
            Catalog m_catalog;

            public SaveLocalCatalog( Catalog a_catalog )
            {
                m_catalog = a_catalog;
                // The item and category references are copied into the task's own lists now, so
                // Process never reads the live dictionaries.
                m_catalogData.categories.AddRange(m_catalog.m_categories.Values);
                m_catalogData.items.AddRange(m_catalog.m_itemsBySku.Values);
                m_persistentDataPath = Application.persistentDataPath;
            }
            public override void Process()
            {
                string path = Path.Combine(m_persistentDataPath, "Catalog.json");
                string json = m_catalogData.ToJObject().ToString();
                // WriteAllText replaces any existing Catalog.json in full.
                File.WriteAllText(path, json);
            }
            public override IEnumerator Complete()
            {
                // No main-thread work follows a save.
                yield break;
            }
        }
    }
}
