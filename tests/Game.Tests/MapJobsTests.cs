using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Jobs 14-15: the global map and sector choice, pay gates, sector harvest, and the way to Play.
public class MapJobsTests
{
	/// <summary>
	/// A save where sectors 1 and 2 are won (sector 1 with three stars and its harvest period over):
	/// loading it runs their unlocks, so sector 3 opens and zone 2's pay gate becomes purchasable.
	/// </summary>
	private static void SeedProgress(string a_data)
	{
		string file = Directory.GetFiles(a_data, "Persist_*.json").Single();
		JObject save = JObject.Parse(File.ReadAllText(file));
		long end = new DateTime(2001, 1, 1).Ticks;
		save["objects"]["SectorData"] = Wrap(new JObject(new JProperty("_Type", "PlayerDataManager+SectorData"), new JProperty("m_sectorDataMapValues", new JArray(
			new JObject(new JProperty("_Type", "SectorDataInstance"), new JProperty("m_sceneName", "Sector_1_1"), new JProperty("m_sectorState", "Completed"),
				new JProperty("m_starCount", "3"), new JProperty("m_currencyGenerationTimerID", "777")),
			new JObject(new JProperty("_Type", "SectorDataInstance"), new JProperty("m_sceneName", "Sector_1_2"), new JProperty("m_sectorState", "Completed"),
				new JProperty("m_starCount", "1"))))));
		save["objects"]["TimerData"] = Wrap(new JObject(new JProperty("_Type", "PlayerDataManager+TimerData"), new JProperty("m_persistentUseTimerData", new JArray(
			new JObject(new JProperty("_Type", "PersistentUseTimer"), new JProperty("m_startTime", (end - TimeSpan.TicksPerHour).ToString()),
				new JProperty("m_endTime", end.ToString()), new JProperty("m_timerId", "777"))))));
		File.WriteAllText(file, save.ToString());
	}

	/// <summary>A data folder whose device has its own account, even on a server other runs share.</summary>
	private static string NewDevice()
	{
		string data = PlayerRun.NewDataFolder();
		Directory.CreateDirectory(data);
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), new JObject(new JProperty("DeviceID", "map-" + Guid.NewGuid().ToString("N"))).ToString());
		return data;
	}

	private static JObject Wrap(JObject a_object)
	{
		return new JObject(new JProperty("data", new JObject(new JProperty("Objects", a_object))), new JProperty("version", 0), new JProperty("updated", 0), new JProperty("dirty", false));
	}

	private static readonly string[] TO_MAP = { "frames 150", "click button_play", "frames 120", "click button_map", "frames 120" };

	/// <summary>
	/// One server for the runs of a test, so what a run saves is there after the restart (if one
	/// already answers on the client's port, the runs use that one).
	/// </summary>
	private static Server.GameServer StartServer()
	{
		try
		{
			Server.GameServer server = new Server.GameServer();
			server.Start(8900);
			return server;
		}
		catch (Exception)
		{
			return null;
		}
	}

	[Fact]
	public void MapShowsSectorStatesHarvestsAndPlaysTheChosenSector()
	{
		Server.GameServer server = StartServer();
		try
		{
			string data = NewDevice();
			PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "quit" }).ToArray());
			SeedProgress(data);
			string run = PlayerRun.Run(data, TO_MAP.Concat(new[] { "show", "click Sector_1/button_harvest", "frames 5", "show",
				"click Sector_1", "frames 10", "show", "click UI_SectorOverviewWindow/button_play", "frames 30", "quit" }).ToArray());
			Assert.Contains("StartZone GlobalMap", run);
			Assert.Contains("Pin Sector_1 Sector_1_1: Completed, stars 3", run);
			Assert.Contains("Pin Sector_3 Sector_2_1: Unlocked, stars 0", run);
			Assert.Contains("GlobalMapManager/Pins/Sector_1/button_harvest [button]", run);
			// Three stars pay 30 on the shared sector data, and the harvest starts a new period.
			Assert.Contains("Harvested 30 from Sector_1_1", run);
			string afterHarvest = run.Substring(run.IndexOf("Harvested 30"));
			Assert.DoesNotContain("Sector_1/button_harvest [button]", afterHarvest);
			Assert.Contains("UI_SectorOverviewWindow/label_sector_number \"SECTOR 1\"", run);
			Assert.Contains("UI_SectorOverviewWindow/MonsterMedal/label_medal_desc \"Finish without", run);
			Assert.Contains("UI_SectorOverviewWindow/StarRewards/reward_1/txt_amt", run);
			Assert.Contains("StartZone Sector_1_1", afterHarvest);
		}
		finally
		{
			server?.Stop();
		}
	}

	[Fact]
	public void GatedZoneRefusesForWantOfFundsThenOpensForBasicCurrencyAfterARestart()
	{
		Server.GameServer server = StartServer();
		try
		{
			string data = NewDevice();
			PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "quit" }).ToArray());
			SeedProgress(data);
			string run = PlayerRun.Run(data, TO_MAP.Concat(new[] { "click Sector_3", "frames 10", "show",
				"click button_premium", "frames 20", "click UI_PurchaseMessageBox/button_yes", "frames 5", "show",
				"click UI_AlertLowFunds/button_no", "frames 5", "click button_basic", "frames 20", "click UI_PurchaseMessageBox/button_yes", "frames 10", "show", "quit" }).ToArray());
			Assert.Contains("UI_PayGateWindow/button_basic/label_price \"300\"", run);
			Assert.Contains("UI_PayGateWindow/button_premium/label_price \"50\"", run);
			Assert.Contains("UI_PayGateWindow/label_auto_unlock_time \"23:59:", run);
			// 20 gems held against a price of 50.
			Assert.Contains("UI_AlertLowFunds/label_amount \"30\"", run);
			Assert.Contains("Pay gate of zone 2 unlocked", run);
			Assert.DoesNotContain("UI_PayGateWindow", run.Substring(run.IndexOf("Pay gate of zone 2 unlocked")));
			Assert.Contains("zone2", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));

			// After a restart the zone is open: its sector opens the overview, not the gate.
			string again = PlayerRun.Run(data, TO_MAP.Concat(new[] { "click Sector_3", "frames 10", "show", "quit" }).ToArray());
			Assert.Contains("UI_SectorOverviewWindow/label_sector_number \"SECTOR 3\"", again);
			Assert.DoesNotContain("UI_PayGateWindow", again);
		}
		finally
		{
			server?.Stop();
		}
	}

	[Fact]
	public void HarvestPayoutFollowsTheStarCountAndTheSectorRanges()
	{
		SectorCurrencyGenerationData generation = new SectorCurrencyGenerationData { m_payoutStars0 = 1, m_payoutStars1 = 2, m_payoutStars2 = 3, m_payoutStars3 = 4, m_payoutStars4 = 5 };
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 0, 0 }, new[] { 0, 1, 2, 3, 4, 5, -1 }.Select(generation.GetCurrencyPayout).ToArray());
		Assert.Equal(PlayerDataManager.ResourceType.RESOURCE_BASIC, generation.GetResourceType());
		generation.m_currencyType = SectorCurrencyGenerationData.CurrencyType.PremiumCurrency;
		Assert.Equal(PlayerDataManager.ResourceType.RESOURCE_PREMIUM, generation.GetResourceType());

		SharedSectorDataTemplate shared = new GameObject("Shared").AddComponent<SharedSectorDataTemplate>();
		shared.m_costData.Add(new SharedSectorDataTemplate.SectorCostRange { start = 1, end = 5, playCost = 1, retryCost = 2 });
		shared.m_costData.Add(new SharedSectorDataTemplate.SectorCostRange { start = 5, end = 9, playCost = 3, retryCost = 4 });
		SectorCurrencyGenerationData later = new SectorCurrencyGenerationData { m_startSector = 6, m_endSector = 10 };
		shared.m_generationData.Add(later);
		// Bounds are inclusive and the first range wins; a sector outside every range is free and pays nothing.
		Assert.Equal(new[] { 1, 2, 1, 4, 0 }, new[] { shared.GetCost(1), shared.GetCost(5, true), shared.GetCost(5), shared.GetCost(9, true), shared.GetCost(10) });
		Assert.Same(later, shared.GetCurrencyGenerationData(10));
		Assert.Null(shared.GetCurrencyGenerationData(5));
	}

	[Fact]
	public void ZonesAreThirtySectorsWideAndOnlyAReadyGateRunsItsTimer()
	{
		Assert.Equal(new[] { 0, 1, 1, 2 }, new[] { 0, 1, 30, 31 }.Select(n => new SectorDataInstance { SectorNumber = n }.ZoneNumber).ToArray());

		int fired = 0;
		PayGateDataInstance.PayGateAutoUnlockCallback count = a_gate => fired++;
		PayGateDataInstance.OnPayGateAutoUnlock += count;
		try
		{
			foreach (PayGateDataInstance.PayGateState state in new[] { PayGateDataInstance.PayGateState.Disabled, PayGateDataInstance.PayGateState.Unlocked })
			{
				PayGateDataInstance gate = new PayGateDataInstance { GateState = state, AutoUnlockTimerID = 5 };
				gate.UpdatePayGateTimer();
				Assert.Equal(state, gate.GateState);
			}
			Assert.Equal(0, fired);
		}
		finally
		{
			PayGateDataInstance.OnPayGateAutoUnlock -= count;
		}

		GlobalMapManager.PayGateData data = new GlobalMapManager.PayGateData { m_adWatchCount = 2 };
		PayGateDataInstance watched = new PayGateDataInstance { PayGateDataTemp = data, NumberAdsWatched = 2 };
		Assert.True(watched.WatchedAllAds);
		watched.NumberAdsWatched = 3;
		Assert.False(watched.WatchedAllAds);
	}
}
