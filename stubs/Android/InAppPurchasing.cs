// Stand-in for the device's in-app-purchase Java class com.SelnoDex.iap.InAppPurchasing (reached through
// AndroidJavaClass; its listeners are the game's AndroidJavaProxy objects, called back by method name).
// Billing answers unpaid: every purchase ends with RESULT_USER_CANCELED unless a test sets AnswerPaid.
// A paid purchase stays pending until FulfillPurchase consumes its token. The catalogue answers, for the
// SKUs asked, the entries of a JSON data file (billing.catalogFile, else Android/data/billing_catalog.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

namespace StandIns.Android
{
	[AndroidJavaStandIn("com.SelnoDex.iap.InAppPurchasing")]
	public class InAppPurchasing
	{
		public const int RESULT_OK = 0;
		public const int RESULT_USER_CANCELED = 1;
		public const int RESULT_ERROR = 6;
		public const int RESULT_ITEM_NOT_OWNED = 8;

		public const string CATALOG_FILE_NAME = "billing_catalog.json";

		/// <summary>False (the default): purchases are not paid. Only a test's own call sets it to true.</summary>
		public static volatile bool AnswerPaid;

		private static readonly InAppPurchasing sm_instance = new InAppPurchasing();
		private static readonly List<Purchase> sm_pending = new List<Purchase>();

		private class Purchase
		{
			public string m_sku;
			public string m_token;
			public string m_data;
		}

		public static InAppPurchasing Instance()
		{
			return sm_instance;
		}

		/// <summary>Forgets pending purchases and sets billing back to unpaid.</summary>
		public static void Reset()
		{
			AnswerPaid = false;
			lock (sm_pending)
			{
				sm_pending.Clear();
			}
		}

		public void Start(AndroidJavaProxy a_listener)
		{
			Call(a_listener, "onStartFinished", RESULT_OK);
		}

		public void OnResume(AndroidJavaProxy a_listener)
		{
			Call(a_listener, "onStartFinished", RESULT_OK);
		}

		public void OnPause()
		{
		}

		public void Stop()
		{
		}

		public void GetCatalog(string[] a_skus, AndroidJavaProxy a_listener)
		{
			JsonArray entries = ReadCatalog();
			if (entries == null)
			{
				Call(a_listener, "onCatalogList", RESULT_ERROR, null);
				return;
			}
			HashSet<string> asked = new HashSet<string>(a_skus ?? new string[0]);
			JsonArray answer = new JsonArray();
			foreach (JsonNode entry in entries)
			{
				JsonObject item = entry as JsonObject;
				JsonNode sku = item != null ? item["sku"] : null;
				if (sku != null && asked.Contains(sku.ToString()))
				{
					answer.Add(item.DeepClone());
				}
			}
			Call(a_listener, "onCatalogList", RESULT_OK, answer.ToJsonString());
		}

		public void InitiatePurchase(string a_sku, string a_type, string a_developerPayload, AndroidJavaProxy a_listener)
		{
			if (!AnswerPaid)
			{
				Call(a_listener, "onPurchased", RESULT_USER_CANCELED, a_sku, null, null);
				return;
			}
			Purchase purchase = new Purchase();
			purchase.m_sku = a_sku;
			purchase.m_token = Guid.NewGuid().ToString("N");
			JsonObject data = new JsonObject();
			// Google's fields, then Amazon's: the receipt reads the ones of the store OS reports.
			data["orderId"] = "ORDER." + purchase.m_token;
			data["packageName"] = StandInSettings.Get(StandInSettings.DEVICE_PACKAGE_NAME, string.Empty);
			data["productId"] = a_sku;
			data["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			data["purchaseState"] = 0;
			data["developerPayload"] = a_developerPayload;
			data["purchaseToken"] = purchase.m_token;
			data["sku"] = a_sku;
			data["receiptId"] = purchase.m_token;
			data["isCanceled"] = false;
			purchase.m_data = data.ToJsonString();
			lock (sm_pending)
			{
				sm_pending.Add(purchase);
			}
			Call(a_listener, "onPurchased", RESULT_OK, a_sku, purchase.m_data, string.Empty);
		}

		public void GetPendingPurchases(AndroidJavaProxy a_listener)
		{
			Purchase[] pending;
			lock (sm_pending)
			{
				pending = sm_pending.ToArray();
			}
			foreach (Purchase purchase in pending)
			{
				Call(a_listener, "onPurchased", RESULT_OK, purchase.m_sku, purchase.m_data, string.Empty);
			}
			Call(a_listener, "onFinished");
		}

		public void FulfillPurchase(string a_token, AndroidJavaProxy a_listener)
		{
			int removed;
			lock (sm_pending)
			{
				removed = sm_pending.RemoveAll(a_p => a_p.m_token == a_token);
			}
			Call(a_listener, "onOrderFilled", removed > 0 ? RESULT_OK : RESULT_ITEM_NOT_OWNED);
		}

		private static void Call(AndroidJavaProxy a_listener, string a_method, params object[] a_args)
		{
			if (a_listener != null)
			{
				a_listener.Invoke(a_method, a_args);
			}
		}

		private static JsonArray ReadCatalog()
		{
			string path = FindCatalogFile();
			if (path == null)
			{
				UnityEngine.Debug.LogError("[InAppPurchasing] no catalogue file (" + StandInSettings.BILLING_CATALOG_FILE + ")");
				return null;
			}
			try
			{
				return JsonNode.Parse(File.ReadAllText(path)) as JsonArray;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("[InAppPurchasing] cannot read " + path + ": " + e.Message);
				return null;
			}
		}

		private static string FindCatalogFile()
		{
			string configured = StandInSettings.Get(StandInSettings.BILLING_CATALOG_FILE);
			if (!string.IsNullOrEmpty(configured))
			{
				return File.Exists(configured) ? configured : null;
			}
			string beside = Path.Combine(AppContext.BaseDirectory, "Android", "data", CATALOG_FILE_NAME);
			if (File.Exists(beside))
			{
				return beside;
			}
			foreach (string start in new string[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo folder = new DirectoryInfo(start); folder != null; folder = folder.Parent)
				{
					string candidate = Path.Combine(folder.FullName, "stubs", "Android", "data", CATALOG_FILE_NAME);
					if (File.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The listener interfaces the game implements with AndroidJavaProxy; InAppPurchasing calls them back by
	/// name: StartListener.onStartFinished(int), CatalogListener.onCatalogList(int, string json),
	/// PurchaseListener.onPurchased(int, string sku, string data, string signature),
	/// PendingPurchasesListener.onPurchased(...) then onFinished(), FulfillmentListener.onOrderFilled(int).
	/// </summary>
	[AndroidJavaStandIn("com.SelnoDex.iap.StartListener")]
	[AndroidJavaStandIn("com.SelnoDex.iap.CatalogListener")]
	[AndroidJavaStandIn("com.SelnoDex.iap.PurchaseListener")]
	[AndroidJavaStandIn("com.SelnoDex.iap.PendingPurchasesListener")]
	[AndroidJavaStandIn("com.SelnoDex.iap.FulfillmentListener")]
	public abstract class InAppPurchasingListeners
	{
	}
}
