// Stand-in for the game's daily-reward and store servers (part of the server stand-in, see GameServer.cs).
//
// hasDailyReward  cid -> result 1 if the CID has not drawn today's reward (UTC day), else 0
// getDailyRewards cid, allowDuplicateItems ("true": the not-chosen may repeat), consumableRewardItems (1: rewards
//                 marked "consumable" may be drawn), gameVersion
//                 -> rewardKey, chosen [one reward], notChosen [up to four rewards]; a reward is {"items":[{templateId,
//                 quantity}]}, drawn at random from the reward list (settings dailyRewardFile, data/dailyRewards.json:
//                 a JSON array of rewards); 7 if the CID drew today already
// getCatalog      appId, version, locale, cid (optional) -> categories, bundles: as in the catalogue file (settings
//                 catalogFile, data/catalog.json: {"categories":[ItemCategory...], "bundles":[Item...]})
// validateReceipt cid, sku (or productId), storeId, receiptId, packageName, orderId, userId
//                 -> 8 unless a test has set AcceptReceipts (and for a receipt id accepted before);
//                 2 for a SKU not in the catalogue; else result {transRefNum, sku, receiptId, currencyCode, price,
//                 items [the bundle's products]}. Every check is kept in Receipts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
	public partial class GameServer
	{
		public Dictionary<string, DateTime> DailyClaims = new Dictionary<string, DateTime>();
		public bool AcceptReceipts { get; set; }
		public List<JObject> Receipts = new List<JObject>();

		JArray m_dailyRewards = new JArray();
		JObject m_catalog = new JObject(new JProperty("categories", new JArray()), new JProperty("bundles", new JArray()));

		void LoadStoreData()
		{
			if (!string.IsNullOrEmpty(Settings.DailyRewardFile))
				m_dailyRewards = (JArray)ParseJson(File.ReadAllText(DataPath(Settings.DailyRewardFile)));
			if (!string.IsNullOrEmpty(Settings.CatalogFile))
				m_catalog = (JObject)ParseJson(File.ReadAllText(DataPath(Settings.CatalogFile)));
		}

		bool HasDrawnToday(string a_cid)
		{
			DateTime day;
			return DailyClaims.TryGetValue(a_cid, out day) && day == DateTime.UtcNow.Date;
		}

		JObject HasDailyReward(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid");
			if (string.IsNullOrEmpty(cid))
				return Missing("cid");
			return Result(new JValue(HasDrawnToday(cid) ? 0 : 1));
		}

		JObject GetDailyRewards(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid");
			if (string.IsNullOrEmpty(cid))
				return Missing("cid");
			if (HasDrawnToday(cid))
				return Error(Status.ALREADY_CLAIMED, "today's reward was drawn");
			bool consumables = FieldLong(a_fields, "consumableRewardItems", 0) == 1;
			List<JObject> pool = m_dailyRewards.Children<JObject>().Where(reward => consumables || !reward.Value<bool>("consumable")).ToList();
			if (pool.Count == 0)
				return Error(Status.NOT_FOUND, "no rewards to draw");

			JObject chosen = pool[m_random.Next(pool.Count)];
			List<JObject> rest = pool.Where(reward => reward != chosen).ToList();
			JArray notChosen = new JArray();
			bool duplicates = FieldBool(a_fields, "allowDuplicateItems");
			for (int i = 0; i < 4 && (duplicates ? pool.Count > 0 : rest.Count > 0); i++)
			{
				JObject reward = duplicates ? pool[m_random.Next(pool.Count)] : rest[m_random.Next(rest.Count)];
				rest.Remove(reward);
				notChosen.Add(new JObject(new JProperty("items", reward["items"].DeepClone())));
			}
			DailyClaims[cid] = DateTime.UtcNow.Date;
			SaveObjects();
			return Reply(new JObject(new JProperty("rewardKey", NextId("R")),
				new JProperty("chosen", new JArray(new JObject(new JProperty("items", chosen["items"].DeepClone())))),
				new JProperty("notChosen", notChosen)));
		}

		JObject GetCatalog(Dictionary<string, string> a_fields)
		{
			return Reply(new JObject(new JProperty("categories", m_catalog["categories"].DeepClone()), new JProperty("bundles", m_catalog["bundles"].DeepClone())));
		}

		JObject ValidateReceipt(Dictionary<string, string> a_fields)
		{
			string sku = Field(a_fields, "sku") ?? Field(a_fields, "productId");
			string receiptId = Field(a_fields, "receiptId");
			if (string.IsNullOrEmpty(sku) || string.IsNullOrEmpty(receiptId))
				return Missing("sku/receiptId");
			JObject record = new JObject(a_fields.Select(pair => new JProperty(pair.Key, pair.Value)));
			record["sku"] = sku;
			record["accepted"] = false;
			Receipts.Add(record);

			JObject bundle = m_catalog["bundles"].Children<JObject>().FirstOrDefault(item => item.Value<string>("sku") == sku);
			if (bundle == null)
				return Error(Status.NOT_FOUND, "no item " + sku);
			if (!AcceptReceipts)
				return Error(Status.RECEIPT_REFUSED, "receipt not accepted");
			if (Receipts.Any(other => other != record && other.Value<bool>("accepted") && other.Value<string>("receiptId") == receiptId))
				return Error(Status.RECEIPT_REFUSED, "receipt " + receiptId + " was used before");
			record["accepted"] = true;
			record["transRefNum"] = NextId("T");
			return Result(new JObject(new JProperty("transRefNum", record["transRefNum"]), new JProperty("sku", sku),
				new JProperty("receiptId", receiptId), new JProperty("currencyCode", bundle["currencyType"]),
				new JProperty("price", bundle["cost"]), new JProperty("items", bundle["products"].DeepClone())));
		}
	}
}
