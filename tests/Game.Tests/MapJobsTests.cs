using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The global map and sector choice, pay gates, sector harvest, and the way to Play.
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

	/// <summary>The map's tutorial popup, shown on the first visit, closed.</summary>
	private static readonly string[] CLOSE_TUTORIAL = { "click UI_InstructionPopup/contents/button_close", "frames 5" };

	[Fact]
	public void MapShowsSectorStatesHarvestsAndPlaysTheChosenSector()
	{
		Server.GameServer server = PlayerRun.StartServer();
		try
		{
			string data = NewDevice();
			PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "quit" }).ToArray());
			SeedProgress(data);
			string run = PlayerRun.Run(server, data, TO_MAP.Concat(PlayerRun.REWARDS_DIALOG).Concat(CLOSE_TUTORIAL).Concat(new[] { "show", "click Sector_1/button_harvest", "frames 5", "show",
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
			server.Stop();
		}
	}

	/// <summary>
	/// From a sector's preview: Play with the saved team, a_tap sends the monster from its start (15,15) to the
	/// sector's goal zone, then the first sector's end dialog, the victory's window, its gift (shown; the first win's blueprint piece
	/// window closed) and on to the map.
	/// </summary>
	private static string[] WinAt(string a_tap)
	{
		return new[] { "click UI_SectorPlayButton", "frames 40", a_tap, "wait 12", "click UI_DialogBoxInstructional/button_next", "frames 150", "click UI_VictoryBanner/button_continue", "frames 90", "click sprite_crate", "frames 60", "show", "click UI_BlueprintPieceAdded/button_close", "frames 30", "click btn_next", "frames 60" };
	}

	[Fact]
	public void SectorsWonAtTheirGoalsOpenTheGatedZoneWhichRefusesForWantOfFundsThenOpensForBasicCurrencyAndItsSectorIsWon()
	{
		Server.GameServer server = PlayerRun.StartServer();
		try
		{
			string data = NewDevice();
			// The first sector's start dialog (two lines) and the map's completion dialog after its win (two lines) are read through; the map's warning of the second sector waits for a later visit.
			string[] shows = PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "click button_play", "frames 60" }).Concat(PlayerRun.START_DIALOG)
				.Concat(new[] { "click Grid/UI_CharacterPortrait_000", "frames 5" }).Concat(WinAt("tap 319 97")).Concat(PlayerRun.REWARDS_DIALOG).Concat(CLOSE_TUTORIAL)
				.Concat(new[] { "click Sector_2", "frames 10", "show", "click UI_SectorOverviewWindow/button_play", "frames 60", "tap 679 320", "frames 5", "show", "tap 679 159", "frames 5", "show" })
				.Concat(WinAt("tap 472 107")).Concat(new[] { "click Sector_3", "frames 10", "show",
				"click button_premium", "frames 20", "click UI_PurchaseMessageBox/button_yes", "frames 5", "show",
				"click UI_AlertLowFunds/button_no", "frames 5", "click button_basic", "frames 20", "click UI_PurchaseMessageBox/button_yes", "frames 10", "show", "quit" }).ToArray())
				.Split("> show");
			// The second sector (goal at (40,75)) says what it asks, shows its star rewards and is won at its goal.
			Assert.Contains("UI_SectorOverviewWindow/label_objective \"Reach the far side of the harbour.\"", shows[2]);
			Assert.Contains("UI_SectorOverviewWindow/StarRewards/reward_1/txt_amt \"x50\"", shows[2]);
			// In its preview a tap on the depot (under the targeting ring, faded out), then on the animal control officer, shows what each is.
			Assert.Contains("label_description \"A supply depot. Smash it to spill the coins inside.\"", shows[3]);
			Assert.Contains("label_description \"An animal control officer who throws nets at monsters.\"", shows[4]);
			Assert.Contains("UI_Victory/item_prize_anim_1/txt_amt \"x50\"", shows[5]);
			Assert.Contains("Pin Sector_2 Sector_1_2: Completed, stars 1", shows[5]);
			Assert.Contains("UI_PayGateWindow/button_basic/label_price \"300\"", shows[6]);
			Assert.Contains("UI_PayGateWindow/button_premium/label_price \"50\"", shows[6]);
			Assert.Contains("UI_PayGateWindow/label_auto_unlock_time \"23:59:", shows[6]);
			// 20 gems held against a price of 50.
			Assert.Contains("UI_AlertLowFunds/label_amount \"30\"", shows[7]);
			Assert.Contains("Pay gate of zone 2 unlocked", shows[7]);
			Assert.DoesNotContain("UI_PayGateWindow", shows[8]);
			Assert.Contains("zone2", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));

			// After a restart the zone is open: its sector opens the overview, not the gate, and is won at its goal.
			string again = PlayerRun.Run(server, data, TO_MAP.Concat(new[] { "click Sector_3", "frames 10", "show", "click UI_SectorOverviewWindow/button_play", "frames 60" })
				.Concat(WinAt("tap 319 97")).Concat(new[] { "quit" }).ToArray());
			Assert.Contains("UI_SectorOverviewWindow/label_sector_number \"SECTOR 3\"", again);
			Assert.DoesNotContain("UI_PayGateWindow", again);
			Assert.Contains("StartZone Sector_2_1", again);
			Assert.Contains("Pin Sector_3 Sector_2_1: Completed, stars 1", again);
			// Its crate gives zone 2's one-star gift, coins.
			Assert.Contains("UI_Victory/prize1/transform_prize1/prize_atomium/label_amount \"x50\"", again);
		}
		finally
		{
			server.Stop();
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

	/// <summary>Play to the first sector's preview, while it is unplayed through its start dialog (two lines).</summary>
	private static readonly string[] TO_PREVIEW = { "click button_play", "frames 60", "click UI_DialogBoxInstructional/button_next", "frames 20",
		"click UI_DialogBoxInstructional/button_next", "frames 20" };

	private static JObject SavedUser(string a_data)
	{
		string file = Directory.GetFiles(a_data, "Persist_*.json").Single();
		return (JObject)JObject.Parse(File.ReadAllText(file))["objects"]["UserData"]["data"]["Objects"];
	}

	/// <summary>Rewrites the saved player data (a run must have saved it first).</summary>
	private static void EditSave(string a_data, Action<JObject> a_edit)
	{
		string file = Directory.GetFiles(a_data, "Persist_*.json").Single();
		JObject save = JObject.Parse(File.ReadAllText(file));
		a_edit((JObject)save["objects"]);
		File.WriteAllText(file, save.ToString());
	}

	private const string SLOT_1_LEVEL = "SelectedCharacters/UI_CharacterPortrait/ButtonTrans/level_contents/label_level";

	[Fact]
	public void PreviewShowsTheTeamChoiceAndPlaySpawnsTheChosenMonster()
	{
		string data = NewDevice();
		string run = PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(TO_PREVIEW).Concat(new[] { "show", "tap 500 225", "frames 5", "show", "tap 640 157", "frames 5", "show",
			"click Grid/UI_CharacterPortrait_000", "frames 5", "show",
			"click UI_SectorPlayButton", "frames 30", "show", "quit" }).ToArray());
		Assert.Contains("StartZone Sector_1_1", run);
		string preview = run.Substring(run.IndexOf("> show"));
		string chosen = preview.Substring(preview.IndexOf("> click Grid/"));
		string played = chosen.Substring(chosen.IndexOf("> click UI_SectorPlayButton"));
		preview = preview.Substring(0, preview.IndexOf("> click Grid/"));
		// The preview: the objective, the play button with the sector number, the player's monsters in the list and an empty team.
		Assert.Contains("UI_PreviewObjective/label_objective \"Reach the far side of the town.\"", preview);
		Assert.Contains("UI_SectorPlayButton/label_cityNumber \"1\"", preview);
		Assert.Contains("UI_CharacterSelectionWindow/WindowContents/label_title \"Choose your monsters\"", preview);
		Assert.Contains("ScrollView/Grid/UI_CharacterPortrait_000/ButtonTrans/level_contents/label_level \"1\"", preview);
		Assert.Contains("MonsterStats/label_speed \"50\"", preview);
		Assert.DoesNotContain(SLOT_1_LEVEL, preview);
		// A tap on the house, then on the soldier, shows what each is.
		int soldier = preview.IndexOf("> tap 640 157");
		Assert.Contains("label_description \"A family home. Knock it down to fill your combo meter.\"", preview.Substring(0, soldier));
		Assert.Contains("label_description \"A soldier who shoots at monsters from afar.\"", preview.Substring(soldier));
		// Clicking Rampage's portrait puts it in the first slot, which offers to clear it again.
		Assert.Contains(SLOT_1_LEVEL + " \"1\"", chosen);
		Assert.Contains("SelectedCharacters/UI_CharacterPortrait/button_dynamic [button] sprite=UI_Cancel2", chosen);
		// Play ends the preview: its panels go, the HUD shows the spawned monster, one charge is spent and the team is kept.
		Assert.Contains("panel_hud_top_left/label_level \"1\"", played);
		// A team of one leaves the bench slots empty, and empty slots are hidden.
		Assert.DoesNotContain("UI_MonsterAvatars/bench_monster_1 [button]", played);
		Assert.DoesNotContain("UI_SectorCharacterSelect", played);
		Assert.DoesNotContain("UI_SectorPlayButton [button]", played);
		JObject user = SavedUser(data);
		Assert.Equal("4", (string)user["m_healingCharges"]);
		Assert.Equal(new[] { "Rampage" }, user["m_previousMonsters"].Select(n => (string)n).ToArray());

		// The game menu's Exit leaves a preview after a tap on the house, and Sector_1_2's (from the builder level select) after a
		// tap on its animal control officer: each time the main menu loads and nothing throws.
		string[] exit = { "tap 1220 660", "frames 5", "tap 640 260", "frames 60" };
		string left = PlayerRun.Run(NewDevice(), PlayerRun.TO_MAIN_MENU.Concat(TO_PREVIEW).Concat(new[] { "tap 500 225", "frames 5" }).Concat(exit)
			.Concat(PlayerRun.OPEN_CONSOLE).Concat(new[] { "type CSR_Menu/input loadscene LevelSelect", "frames 20", "click grid_zone1/UI_HackSectorButton(Clone)_1",
			"frames 60", "tap 679 159", "frames 5", "show" }).Concat(exit).Concat(new[] { "quit" }).ToArray());
		Assert.Contains("label_description \"An animal control officer who throws nets at monsters.\"", left);
		Assert.Equal(3, left.Split("Level loaded: MainMenu").Length - 1);
		Assert.DoesNotContain("Exception:", left);
	}

	[Fact]
	public void AnEmptyTeamIsRefusedLockedSlotsStayShutAndTheTeamIsKeptAfterARestart()
	{
		Server.GameServer server = PlayerRun.StartServer();
		try
		{
			string data = NewDevice();
			string run = PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(TO_PREVIEW).Concat(new[] { "click UI_SectorPlayButton", "frames 10", "show", "click UI_MessageBox/button_ok",
				"frames 2", "tap 290 70", "frames 2", "show",
				"tap 70 320", "frames 5", "tap 70 320", "frames 5", "show",
				"tap 170 170", "frames 5", "click UI_SectorPlayButton", "frames 10", "show",
				"click UI_MessageBox/button_ok", "frames 2", "tap 70 320", "frames 60", "quit" }).ToArray());
			string[] shows = run.Split("> show").Skip(1).ToArray();
			// Play with nobody chosen opens the message box and the preview stays.
			Assert.Contains("UI_MessageBox/label_title \"No monster\"", shows[0]);
			Assert.Contains("UI_MessageBox/label_body \"Choose a monster for your team first.\"", shows[0]);
			Assert.Contains("UI_SectorCharacterSelect", shows[0]);
			// With the teleporter's two slots, the third slot is locked: it shows why and takes nobody.
			Assert.Contains("UI_Tooltip/label_text \"This slot is locked.\"", shows[1]);
			Assert.DoesNotContain("UI_CharacterPortrait#3/ButtonTrans/level_contents", shows[2]);
			// A second tap on the chosen portrait changes nothing; the slot's clear button empties the team, and Play refuses again.
			Assert.Contains(SLOT_1_LEVEL + " \"1\"", shows[2]);
			Assert.DoesNotContain(SLOT_1_LEVEL, shows[3]);
			Assert.Contains("UI_MessageBox/label_title \"No monster\"", shows[3]);
			Assert.DoesNotContain("panel_hud_top_left/label_level", run);

			// After a restart the chosen monster is in its slot already. With the list closed (off screen), a tap on the slot
			// opens it again, the slot's clear button empties it, the list's portrait fills it, and Play goes straight to the level.
			string again = PlayerRun.Run(server, data, new[] { "frames 150" }.Concat(TO_PREVIEW).Concat(new[] { "show", "tap 470 320", "wait 1", "tap 70 70", "wait 1",
				"tap 170 170", "frames 5", "show", "tap 70 320", "frames 5", "click UI_SectorPlayButton", "frames 30", "show", "quit" }).ToArray());
			string[] againShows = again.Split("> show").Skip(1).ToArray();
			Assert.Contains(SLOT_1_LEVEL + " \"1\"", againShows[0]);
			Assert.DoesNotContain(SLOT_1_LEVEL, againShows[1]);
			Assert.Contains("panel_hud_top_left/label_level \"1\"", againShows[2]);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void AnUnpurchasedMonsterOpensTheShopAndEnergyIsCheckedBeforeTheTeam()
	{
		Server.GameServer server = PlayerRun.StartServer();
		try
		{
			string data = NewDevice();
			PlayerRun.Run(server, data, PlayerRun.TO_MAIN_MENU.Concat(TO_PREVIEW).Concat(new[] { "click Grid/UI_CharacterPortrait_000", "frames 5", "quit" }).ToArray());
			// Rampage was chosen, then is no longer owned; no energy is left.
			EditSave(data, a_objects =>
			{
				a_objects["MonsterData"] = Wrap(new JObject(new JProperty("_Type", "PlayerDataManager+MonsterData"), new JProperty("m_monsterDataMapValues", new JArray(
					new JObject(new JProperty("_Type", "MonsterDataInstance"), new JProperty("m_monsterName", "Rampage"), new JProperty("m_level", "3"),
						new JProperty("m_unlocked", "True"), new JProperty("m_purchased", "False"))))));
				((JObject)a_objects["UserData"]["data"]["Objects"])["m_healingCharges"] = "0";
			});
			string run = PlayerRun.Run(server, data, new[] { "frames 150" }.Concat(TO_PREVIEW).Concat(new[] { "show", "click Grid/UI_CharacterPortrait_000", "frames 10", "show",
				"click UI_ShopWindow/button_close", "frames 10", "click UI_SectorPlayButton", "frames 10", "show", "quit" }).ToArray());
			string[] shows = run.Split("> show").Skip(1).ToArray();
			// The unowned monster is listed but dropped from the saved team, and its stats are not shown.
			Assert.Contains("ScrollView/Grid/UI_CharacterPortrait_000/ButtonTrans/level_contents/label_level \"3\"", shows[0]);
			Assert.DoesNotContain(SLOT_1_LEVEL, shows[0]);
			Assert.Contains("MonsterStats/label_speed \"\"", shows[0]);
			// Choosing it opens the shop instead of filling the slot.
			Assert.Contains("UI_ShopWindow/button_close [button]", shows[1]);
			Assert.DoesNotContain(SLOT_1_LEVEL, shows[1]);
			// Out of energy, Play opens the refill window before it looks at the team.
			Assert.Contains("UI_RefillEnergy/button_video [button]", shows[2]);
			Assert.DoesNotContain("UI_MessageBox", shows[2]);
			Assert.Contains("UI_SectorPlayButton [button]", shows[2]);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void PreviewClonesCreeplingsUpToTheCapacityForBasicCurrency()
	{
		// The first sector's win unlocked creeplings; the way to the map passes the cave, whose cloner sets the capacity.
		string data = GameFolders.AfterFirstWin();
		string run = PlayerRun.Run(data, TO_MAP.Concat(PlayerRun.MAP_DIALOG).Concat(new[] { "click Sector_1", "frames 10", "click UI_SectorOverviewWindow/button_play", "frames 60", "show",
			"click Slot_1/Portrait/UI_CharacterPortrait", "frames 10", "click Slot_1/Portrait/UI_CharacterPortrait", "frames 10", "click Slot_1/Portrait/UI_CharacterPortrait", "frames 10",
			"show", "quit" }).ToArray());
		string[] shows = run.Split("> show").Skip(1).ToArray();
		Assert.Contains("UI_SectorCreeplingSelect/Slot_1/label_total \"0/2\"", shows[0]);
		Assert.Contains("UI_SectorCreeplingSelect/Slot_1/Cost/Anim/label_cost \"50\"", shows[0]);
		Assert.Contains("UI_SectorCreeplingSelect/EmptyBanner/label_empty \"Clone creeplings to take them along.\"", shows[0]);
		// Two clones at 50 each fill the cloner's capacity; the third click only says so. The win and the completion dialog left 650 coins.
		Assert.Contains("UI_SectorCreeplingSelect/Slot_1/label_total \"2/2\"", shows[1]);
		Assert.Contains("UI_Tooltip/label_text \"You hold as many of this creepling as you can.\"", shows[1]);
		Assert.Equal("550", (string)SavedUser(data)["m_basicCurrency"]);
	}
}
