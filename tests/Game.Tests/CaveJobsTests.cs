using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The cave hub (scene, tapping equipment through the cave camera, the HUD) and equipment
// upgrades (rank cost through Accounting, the low-funds box, the rank kept after a restart).
// Monster levelling and evolution through the leveler, blueprints and creepling cloning,
// energy (healing charges, their timer, the refill window, free gems).
public class CaveJobsTests
{
	// With the cave camera at StartPoint (0,10,-30) looking along +z, the healer's camera point
	// (10,10,0) is seen at this screen point of the 1280x720 screen.
	const string TAP_HEALER = "tap 847 360";

	[Fact]
	public void CaveTapOpensHealerUpgradeChargesTheRankAndRefusesShortFunds()
	{
		string data = PlayerRun.NewDataFolder();
		PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "quit" }).ToArray());
		GameFolders.ResumeInCave(data);

		// The upgrade window's rank rows stand apart: rank 2's button at (640,330), rank 3's at (640,200).
		string cave = PlayerRun.Run(data, "frames 200", "show", TAP_HEALER, "frames 40", "click tab_upgrade",
			"tap 640 330", "frames 20", "show", "tap 640 200", "frames 5", "show", "quit");
		Assert.Contains("Level loaded: Cave", cave);
		Assert.Contains("HUD/button_map [button]", cave);
		Assert.Contains("UI_ResourceWindow/button_atomium/label_count \"500\"", cave);
		Assert.Contains("UI_UpgradeEquipmentWindow/label_equipment_name \"Healer\"", cave);
		Assert.Contains("UI_ResourceWindow/button_energy/label_count \"[FFFFFF]5[-]/5\"", cave);
		Assert.Contains("upgrade_ranks/rank_2/label_rank_description \"Holds 6 energy.\"", cave);
		// Rank 1's cost (250 coins) is paid and the healer reaches rank 2, which holds one more charge.
		Assert.Contains("UI_ResourceWindow/button_atomium/label_count \"250\"", cave);
		Assert.Contains("UI_UpgradeEquipmentWindow/label_rank \"Rank 2\"", cave);
		Assert.Contains("UI_ResourceWindow/button_energy/label_count \"[FFFFFF]5[-]/6\"", cave);
		// Rank 2 costs 500: 250 short, the low-funds box says so and nothing is taken.
		Assert.Contains("UI_AlertLowFunds/label_amount \"250\"", cave);
		Assert.DoesNotContain("UI_UpgradeEquipmentWindow/label_rank \"Rank 3\"", cave);

		// The Upgrades panel starts closed; its button (320,60) brings in Healer (320,220) and Leveler (320,140), which open
		// the healer's and the leveler's windows, and takes them out again.
		GameFolders.ResumeInCave(data);
		string[] again = Shows(PlayerRun.Run(data, "frames 200", "tap 320 220", "frames 40", "show", "tap 320 60", "frames 20", "tap 320 220", "frames 40", "show",
			"click UI_UpgradeEquipmentWindow/button_close", "frames 40", "tap 320 140", "frames 40", "show",
			"click UI_GridEquipmentWindow/button_close", "frames 40", "tap 320 60", "frames 20", "tap 320 220", "frames 40", "show", "quit"));
		Assert.DoesNotContain("UI_UpgradeEquipmentWindow", again[1]);
		Assert.Contains("UI_ResourceWindow/button_atomium/label_count \"250\"", again[2]);
		Assert.Contains("UI_UpgradeEquipmentWindow/label_rank \"Rank 2\"", again[2]);
		Assert.Contains("UI_GridEquipmentWindow/label_equipment_name \"Leveler\"", again[3]);
		Assert.DoesNotContain("EquipmentWindow", again[4]);
	}

	[Fact]
	public void EquipmentRanksAreOneBasedAndTheLastRankIsMax()
	{
		GameObject go = new GameObject("healer");
		HealingSlotEquipmentBehavior template = go.AddComponent<HealingSlotEquipmentBehavior>();
		for (int i = 0; i < 3; i++)
		{
			template.m_ranks.Add(new EquipmentRankData { m_upgradeCost = 100 * (i + 1) });
		}
		EquipmentDataInstance instance = new EquipmentDataInstance { EquipmentTemplate = template, CurrentRank = 1 };
		Assert.Equal(100, instance.GetCurrentRankData().m_upgradeCost);
		Assert.Null(instance.GetRankData(0));
		Assert.Null(instance.GetRankData(4));
		Assert.False(instance.IsMaxRank());
		instance.CurrentRank = 3;
		Assert.Equal(300, instance.GetCurrentRankData().m_upgradeCost);
		Assert.True(instance.IsMaxRank());
		// Past the last rank the rank does not rise.
		instance.CurrentRank = 4;
		Assert.Equal(3, instance.CurrentRank);
		// Without a template the equipment counts as maxed, so Upgrade does nothing.
		Assert.True(new EquipmentDataInstance().IsMaxRank());
	}

	const string TAP_LEVELER = "tap 433 360";
	const string LEVEL_UP = "click UI_GridEquipmentWindow/page_grid/grid/UI_LevelingSlot000/purchase_details/button_purchase";

	/// <summary>A data folder booted once to the main menu, set to resume in the cave.</summary>
	static string CaveDataFolder()
	{
		string data = PlayerRun.NewDataFolder();
		PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "quit" }).ToArray());
		GameFolders.ResumeInCave(data);
		return data;
	}

	/// <summary>The saved player data (the local persistence store) of a data folder.</summary>
	static JObject SavedObjects(string a_data)
	{
		return (JObject)JObject.Parse(File.ReadAllText(Directory.GetFiles(a_data, "Persist_*.json").Single()))["objects"];
	}

	/// <summary>Saves the player's Rampage at a level and level cap, as an earlier session would have.</summary>
	static void SaveRampage(string a_data, int a_level, int a_maxLevel)
	{
		string file = Directory.GetFiles(a_data, "Persist_*.json").Single();
		JObject persist = JObject.Parse(File.ReadAllText(file));
		persist["objects"]["MonsterData"] = JObject.FromObject(new
		{
			data = new { Objects = new Dictionary<string, object> { { "_Type", "PlayerDataManager+MonsterData" }, { "m_monsterDataMapValues", new[] { new Dictionary<string, string> {
				{ "_Type", "MonsterDataInstance" }, { "m_monsterName", "Rampage" }, { "m_level", a_level.ToString() }, { "m_maxLevel", a_maxLevel.ToString() },
				{ "m_unlocked", "True" }, { "m_purchased", "True" } } } } } },
			version = 0, updated = 0, dirty = true
		});
		File.WriteAllText(file, persist.ToString());
	}

	[Fact]
	public void LevelerLevelsTheMonsterForTheLevelsCostAndANewTierEvolves()
	{
		string data = CaveDataFolder();
		SaveRampage(data, 4, 9);

		string cave = PlayerRun.Run(data, "frames 200", TAP_LEVELER, "frames 40", "show", LEVEL_UP, "frames 60", "show",
			"click UI_Monster_Level_Fanfare/button_close", "frames 20", LEVEL_UP, "frames 5", "show", "quit");
		Assert.Contains("UI_GridEquipmentWindow/label_equipment_name \"Leveler\"", cave);
		Assert.Contains("UI_LevelingSlot000/label_name \"Rampage\"", cave);
		// Level 4's entry prices the step to level 5: 400 of the 500 coins.
		Assert.Contains("UI_LevelingSlot000/purchase_details/label_purchase_cost \"400\"", cave);
		Assert.Contains("UI_ResourceWindow/button_atomium/label_count \"100\"", cave);
		Assert.Contains("ButtonTrans/level_contents/label_level \"5\"", cave);
		// Level 5 starts tier 2: the evolution window, with the stat gains of level 5's entry.
		Assert.Contains("UI_Monster_Level_Fanfare/label_title \"Evolution!\"", cave);
		Assert.Contains("UI_Monster_Level_Fanfare/table_stats/Health/label_stat \"+1 \"", cave);
		Assert.DoesNotContain("table_stats/Defense/label_stat", cave);
		// Ice Roar's entry from level 5 is the tier's new ability.
		Assert.Contains("UI_Monster_Level_Fanfare/ability/label_ability \"Ice Roar gained!\"", cave);
		// The next level costs 500: 400 short, the low-funds box, the level stays.
		Assert.Contains("UI_AlertLowFunds/label_amount \"400\"", cave);
		Assert.DoesNotContain("level_contents/label_level \"6\"", cave);
		Assert.Contains("\"eventType\":\"MONLEVELUP\",\"eventData\":{\"monsterId\":1100000011,\"level\":5}", File.ReadAllText(Path.Combine(data, "BackupAnalytics")));

		GameFolders.ResumeInCave(data);
		string again = PlayerRun.Run(data, "frames 200", TAP_LEVELER, "frames 40", "show", "quit");
		Assert.Contains("ButtonTrans/level_contents/label_level \"5\"", again);
		Assert.Contains("UI_ResourceWindow/button_atomium/label_count \"100\"", again);
		Assert.Equal("5", (string)SavedObjects(data)["MonsterData"]["data"]["Objects"]["m_monsterDataMapValues"][0]["m_level"]);

		// Level 10 starts tier 3, whose new ability is Shockwave's level-10 entry.
		string level9 = CaveDataFolder();
		SaveRampage(level9, 9, 10);
		string top = PlayerRun.Run(level9, "frames 200", "click HUD/button_options", "click UI_Options/CSR_BUTTON", "frames 5",
			"type CSR_Menu/input setresource RESOURCE_BASIC 900", "click CSR_Menu/button_close", "click UI_Options/button_close", "frames 5", TAP_LEVELER, "frames 40", LEVEL_UP, "frames 60", "show", "quit");
		Assert.Contains("UI_Monster_Level_Fanfare/ability/label_ability \"Shockwave gained!\"", top);
	}

	static MonsterDataInstance Monster(int a_level, int a_levels, params int[] a_tiers)
	{
		GameObject go = new GameObject("shared");
		SharedMonsterDataTemplate shared = go.AddComponent<SharedMonsterDataTemplate>();
		shared.m_levelData = new List<SharedMonsterLevelData>();
		for (int i = 0; i < a_levels; i++)
		{
			shared.m_levelData.Add(new SharedMonsterLevelData { m_upgradeCost = 100 * (i + 1) });
		}
		shared.m_monsterTiers = a_tiers.ToList();
		return new MonsterDataInstance { SharedMonsterDataTemp = shared, Level = a_level };
	}

	[Fact]
	public void MonsterLevelCapsTiersAndLevelStatsFollowTheSharedData()
	{
		MonsterDataInstance monster = Monster(4, 10, 1, 5, 10);
		// The saved cap (4 by default) holds until an equipment rank raises it; the level table caps it too.
		Assert.Equal(4, monster.GetCurrentMaxLevel());
		Assert.True(monster.IsCurrentMaxLevel());
		Assert.False(monster.IsAbsoluteMaxLevel());
		monster.LevelUp();
		Assert.Equal(4, monster.Level);
		monster.SetCurrentMaxLevel(20);
		Assert.Equal(10, monster.GetCurrentMaxLevel());
		// The entry of the current level prices the next step.
		Assert.Equal(400, monster.GetCurrentLevelData().m_upgradeCost);
		Assert.True(monster.IsNewTierLevel(5));
		Assert.False(monster.IsNewTierLevel(6));
		Assert.Equal(1, monster.GetCurrentTierStartLevel(4));
		Assert.Equal(5, monster.GetCurrentTierStartLevel(9));
		Assert.Equal(10, monster.GetCurrentTierStartLevel(10));
		monster.Level = 11;
		Assert.Null(monster.GetCurrentLevelData());
		// Without shared data no level starts a tier.
		Assert.False(new MonsterDataInstance().IsNewTierLevel(1));

		MonsterLevelDataTemplate levels = new GameObject("levels").AddComponent<MonsterLevelDataTemplate>();
		levels.m_baseHP = 10;
		levels.m_levelEntries.Add(new MonsterLevelDataEntry { m_level = 2, m_modifyHP = 3 });
		levels.m_levelEntries.Add(new MonsterLevelDataEntry { m_level = 5, m_modifyHP = 4 });
		Assert.Equal(10, levels.GetHPLevel(1));
		Assert.Equal(13, levels.GetHPLevel(4));
		Assert.Equal(17, levels.GetHPLevel(5));
	}

	/// <summary>
	/// As if the app was last closed with 2 charges, a recharge timer that ran out 700 s ago
	/// (a 600 s period) and the video cooldown run out.
	/// </summary>
	static void SaveEnergyLeftAway(string a_data)
	{
		string file = Directory.GetFiles(a_data, "Persist_*.json").Single();
		JObject persist = JObject.Parse(File.ReadAllText(file));
		long now = System.DateTime.Now.Ticks;
		long second = System.TimeSpan.TicksPerSecond;
		JObject user = (JObject)persist["objects"]["UserData"]["data"]["Objects"];
		user["m_healingCharges"] = "2";
		user["m_healingChargeTimerID"] = "777";
		JArray timers = (JArray)persist["objects"]["TimerData"]["data"]["Objects"]["m_persistentUseTimerData"];
		foreach (JObject timer in timers)
		{
			timer["m_startTime"] = (now - 1800 * second).ToString();
			timer["m_endTime"] = (now - second).ToString();
		}
		timers.Add(new JObject { ["_Type"] = "PersistentUseTimer", ["m_startTime"] = (now - 1300 * second).ToString(), ["m_endTime"] = (now - 700 * second).ToString(),
			["m_pauseTime"] = "0", ["m_isPaused"] = "False", ["m_timerId"] = "777", ["m_bypassed"] = "False" });
		File.WriteAllText(file, persist.ToString());
	}

	[Fact]
	public void EnergyVideoRefillHasACooldownChargesRefillOnTheTimerAndTheShopOpensOnEnergy()
	{
		string data = CaveDataFolder();
		string cave = PlayerRun.Run(data, "frames 200", "click UI_ResourceWindow/button_energy", "frames 5", "click UI_RefillEnergy/button_video", "frames 10", "show",
			"click UI_RefillEnergy/button_close", "click HUD/button_free_gems", "frames 5", "click UI_FreeGemsPopup/button_video", "frames 5", "show",
			"click UI_FreeGemsPopup/button_close", "click UI_ResourceWindow/button_energy", "frames 5", "click UI_RefillEnergy/button_shop", "frames 30", "show", "quit");
		// The video (the ad stand-in plays it at once) grants one charge past the cap and starts the 30 minute cooldown.
		Assert.Contains("UI_ResourceWindow/button_energy/label_count \"[33FF33]6[-]/5\"", cave);
		Assert.Contains("UI_RefillEnergy/button_video/label_cooldown \"29:5", cave);
		// The free-gems window shares the cooldown: its video grants nothing more.
		Assert.Contains("UI_FreeGemsPopup/button_video/label_cooldown \"29:5", cave);
		Assert.Single(File.ReadAllLines(Path.Combine(data, "BackupAnalytics")), line => line.Contains("\"reason\":\"AdOffer\""));
		// The refill window's shop button opens the shop on its energy page.
		Assert.Contains("UI_ShopWindow/Products/Grid/UI_ShopProduct(Clone)/label_item_name \"5 Healing Charges\"", cave);

		SaveEnergyLeftAway(data);
		GameFolders.ResumeInCave(data);
		string again = PlayerRun.Run(data, "frames 200", "show", "click UI_ResourceWindow/button_energy", "frames 5", "show",
			"click UI_RefillEnergy/button_video", "frames 10", "show", "quit");
		// Two periods passed while away: 2 + 2 charges, the third period runs on (about 8 minutes left),
		// and the energy-full notification is scheduled.
		Assert.Contains("UI_ResourceWindow/button_energy/label_count \"[FFFFFF]4[-]/5\"", again);
		Assert.Contains("UI_ResourceWindow/button_energy/label_time \"8:", again);
		Assert.Matches(@"Scheduling notification \d+ in \d+s: Energy full", again);
		// The cooldown ran out while away: the video works again.
		Assert.Contains("UI_RefillEnergy/button_video/label_cooldown \"\"", again);
		Assert.Contains("UI_ResourceWindow/button_energy/label_count \"[FFFFFF]5[-]/5\"", again);
	}

	[Fact]
	public void ARechargeTimerContinuedFromAnotherKeepsTheLeftOverTime()
	{
		PersistentUseTimer running = new PersistentUseTimer(1, 600);
		Assert.False(running.IsDone());
		Assert.InRange(running.GetSecondsRemaining(), 599f, 600f);
		// The next period starts where the last one ends, not now: 600 s after its end.
		PersistentUseTimer next = new PersistentUseTimer(2, 600, running);
		Assert.Equal(2, next.TimerID);
		Assert.InRange(next.GetSecondsRemaining(), 1199f, 1200.01f);
		Assert.Equal(600f, next.GetDuration(), 2);
		Assert.True(running.CompareTo(next) < 0);
		// A finished timer has nothing left.
		PersistentUseTimer done = new PersistentUseTimer(3, 0);
		System.Threading.Thread.Sleep(5);
		Assert.True(done.IsDone());
		Assert.Equal(1f, done.GetPercentDone(), 2);
	}

	const string TAP_CLONER = "tap 1054 360";
	const string CLONE = "click UI_GridEquipmentWindow/page_grid/grid/UI_CloningSlot000/purchase_details/button_purchase";
	const string CRAWLER_RANKS = "UI_CharacterRolloutWindow/table_contents/000UI_Zoom_Creepling_Description/";

	[Fact]
	public void ClonerClonesForTheRankCostUpToItsCapacityAndTheBlueprintShowsCollectedPieces()
	{
		// The first sector's win gave a piece of the Crawler's rank-2 blueprint (and 650 coins with the map's completion dialog); the main menu's Play then leads to the cave.
		string data = GameFolders.AfterFirstWin();
		string cave = PlayerRun.Run(data, "frames 150", "click button_play", "frames 200", TAP_CLONER, "frames 40", "show", CLONE, "frames 5", CLONE, "frames 5", "show", CLONE, "frames 5",
			"click UI_GridEquipmentWindow/tab_upgrade", "frames 5",
			"click Tab_Upgrade_Parent/UI_Tab_Equipment_Upgrade/upgrade_ranks/rank_2/upgrade_parent/level_locked/UI_Equipment_Upgrade_Purchase/btn_levelup", "frames 20",
			"click UI_GridEquipmentWindow/tab_grid", "frames 20", CLONE, "frames 5", "show", "quit");
		Assert.Contains("UI_GridEquipmentWindow/label_equipment_name \"Cloner\"", cave);
		Assert.Contains("UI_CloningSlot000/label_name \"Crawler\"", cave);
		Assert.Contains("UI_CloningSlot000/purchase_details/label_purchase_cost \"50\"", cave);
		// Rank 1 holds 2 Crawlers: two clones at 50 each, then the clone button is disabled.
		Assert.Contains("UI_CloningSlot000/CharacterPortraitParent/UI_CharacterPortrait/ButtonTrans/amt_creepling_contents/label_amt \"2/2\"", cave);
		Assert.Contains("UI_ResourceWindow/button_atomium/label_count \"550\"", cave);
		Assert.Contains("error: no active object to click at UI_GridEquipmentWindow/page_grid/grid/UI_CloningSlot000/purchase_details/button_purchase", cave);
		// Rank 2 (250) raises the capacity to 5: a third clone, 550 - 250 - 50.
		Assert.Contains("amt_creepling_contents/label_amt \"3/5\"", cave);
		Assert.Contains("UI_ResourceWindow/button_atomium/label_count \"250\"", cave);

		GameFolders.ResumeInCave(data);
		string again = PlayerRun.Run(data, "frames 200", TAP_CLONER, "frames 40", "show", "click " + CRAWLER_RANKS + "rank2/button_blueprint", "frames 10", "show", "quit");
		Assert.Contains("amt_creepling_contents/label_amt \"3/5\"", again);
		Assert.Contains(CRAWLER_RANKS + "rank2/label_amt \"1/6\"", again);
		Assert.Contains(CRAWLER_RANKS + "rank3/label_amt \"0/6\"", again);
		Assert.Contains("UI_Blueprint/label_name \"Crawler\"", again);
		Assert.Contains("UI_Blueprint/label_rank \"[c0c0c0]Rank 2[-]\"", again);
	}

	[Fact]
	public void BlueprintPiecesCountPerRankAndTheLastRankIsMax()
	{
		CreeplingDataTemplate template = new GameObject("creepling").AddComponent<CreeplingDataTemplate>();
		template.m_characterName = "Test";
		template.m_playerDataDefaults = new CreeplingPlayerDataDefaults { m_unlocked = true, m_rank = 1 };
		template.m_ranks = new List<CreeplingRankData>();
		SharedCreeplingDataTemplate shared = new GameObject("shared").AddComponent<SharedCreeplingDataTemplate>();
		shared.m_rankData = new List<SharedCreeplingRankData>();
		for (int i = 0; i < 3; i++)
		{
			template.m_ranks.Add(new CreeplingRankData { m_cloneCost = 50 * (i + 1) });
			shared.m_rankData.Add(new SharedCreeplingRankData { m_blueprintPiecesWide = 3, m_blueprintPiecesTall = 2 + i });
		}
		CreeplingDataInstance creepling = new CreeplingDataInstance();
		creepling.Initialize(template, shared, true);
		creepling.BlueprintPieces.Add(4);
		creepling.BlueprintPieces.Add(1);

		Assert.Equal(1, creepling.CurrentRank);
		Assert.True(creepling.Unlocked);
		Assert.Equal(50, creepling.GetCurrentRankData().m_cloneCost);
		// Ranks already reached count all their pieces, the next rank the pieces collected, later ranks none.
		Assert.Equal(6, creepling.GetBlueprintPieces(1));
		Assert.Equal(2, creepling.GetBlueprintPieces(2));
		Assert.Equal(0, creepling.GetBlueprintPieces(3));
		Assert.Null(creepling.GetRankData(4));
		Assert.False(creepling.IsMaxRank());
		creepling.CurrentRank = 3;
		Assert.True(creepling.IsMaxRank());
		Assert.Equal(9, creepling.GetBlueprintPieces(2));
	}

	/// <summary>The printed output after each "show": [0] is what came before the first.</summary>
	static string[] Shows(string a_output)
	{
		return a_output.Split("> show");
	}

	const string TAP_MONSTER_TIER1 = "tap 640 360";
	const string ZOOM = "Cave_UIRoot/UICamera/UI_Zoom_View/";
	// The almanac's controls: back at the top left, the arrows at the sides, the tabs above its pages, level-up and shop below.
	const string TAP_ZOOM_BACK = "tap 80 650";
	const string TAP_ZOOM_NEXT = "tap 1200 360";
	const string TAP_ZOOM_BIO = "tap 880 530";
	const string TAP_ZOOM_LEVELER = "tap 440 110";
	const string TAP_ZOOM_SHOP = "tap 840 110";

	[Fact]
	public void AlmanacAndTappingTheMonsterOpenItsZoomViewAndBackReturnsToTheCave()
	{
		string data = CaveDataFolder();
		string[] shows = Shows(PlayerRun.Run(data, "frames 200", "tap 200 60", "frames 10", "show",
			TAP_ZOOM_BIO, "frames 3", TAP_ZOOM_SHOP, "frames 60", "show", "tap 1100 690", "frames 30", TAP_ZOOM_BACK, "frames 10", "show",
			TAP_MONSTER_TIER1, "frames 10", "show", "key Escape", "frames 10", "show",
			TAP_MONSTER_TIER1, "frames 10", TAP_ZOOM_LEVELER, "frames 40", "show",
			"click UI_GridEquipmentWindow/button_close", "frames 40", "tap 224 360", "frames 10", "show", "quit"));
		// The almanac opens on its start monster: name, level, its ability panels, tabs; the HUD is hidden.
		Assert.Contains(ZOOM + "label_header_title \"Rampage\"", shows[1]);
		Assert.Contains(ZOOM + "label_header_sub \"Level 1\"", shows[1]);
		// Its element's ability is listed first, then its other abilities.
		Assert.Contains(ZOOM + "scroll_view/page_stats/table_zoom_abilities/000UI_Zoom_Ability_Element/label_ability_name \"Ice Roar\"", shows[1]);
		Assert.Contains(ZOOM + "scroll_view/page_stats/table_zoom_abilities/000UI_Zoom_Ability_Element/label_ability_desc \"An icy roar", shows[1]);
		Assert.Contains(ZOOM + "scroll_view/page_stats/table_zoom_abilities/001UI_Zoom_Ability/label_ability_name \"Shockwave\"", shows[1]);
		Assert.Contains(ZOOM + "scroll_view/page_stats/table_zoom_abilities/001UI_Zoom_Ability/label_ability_desc \"Rampage pounds", shows[1]);
		Assert.DoesNotContain("Unable to", shows[0]);
		Assert.Contains(ZOOM + "tab_stats/label_tab \"Stats\"", shows[1]);
		Assert.DoesNotContain("HUD/button_almanac", shows[1]);
		// One purchased monster: no arrows to browse.
		Assert.DoesNotContain(ZOOM + "button_next", shows[1]);
		Assert.Contains(ZOOM + "scroll_view/page_bio/label_zoom_text_body \"A big green brute who loves knocking buildings down.\"", shows[2]);
		Assert.DoesNotContain("page_stats", shows[2]);
		// Its shop button opens the shop's Monster page.
		Assert.Contains("UI_ShopWindow/Products/Grid/UI_ShopProduct(Clone)/label_item_name \"Twister\"", shows[2]);
		// Back closes it and brings the HUD back.
		Assert.DoesNotContain(ZOOM, shows[3]);
		Assert.Contains("HUD/button_almanac [button]", shows[3]);
		// The monster stands in the cave: tapping it opens the same view; the back key closes it, staying in the cave.
		Assert.Contains(ZOOM + "label_header_title \"Rampage\"", shows[4]);
		Assert.DoesNotContain(ZOOM, shows[5]);
		Assert.DoesNotContain("StartZone MainMenu", shows[5]);
		// The view's level-up button leads to the leveler.
		Assert.DoesNotContain(ZOOM, shows[6]);
		Assert.Contains("UI_GridEquipmentWindow/label_equipment_name \"Leveler\"", shows[6]);
		// The ad screen in the cave opens the free-gems offer.
		Assert.Contains("UI_FreeGemsPopup/label_title \"Free gems\"", shows[7]);
	}

	[Fact]
	public void BoughtTwisterHasItsAlmanacPageAndItsPlaceInTheCave()
	{
		// Twister, bought in the shop, is the almanac's next page, with its Tornado's texts, and stands in the cave on its own node.
		string data = GameFolders.WithTwister();
		GameFolders.ResumeInCave(data);
		string[] shows = Shows(PlayerRun.Run(data, "frames 200", "tap 200 60", "frames 10", TAP_ZOOM_NEXT, "frames 10", "show",
			TAP_ZOOM_BACK, "frames 10", "tap 433 153", "frames 10", "show", "quit"));
		Assert.Contains(ZOOM + "label_header_title \"Twister\"", shows[1]);
		Assert.Contains(ZOOM + "scroll_view/page_stats/table_zoom_abilities/000UI_Zoom_Ability/label_ability_name \"Tornado\"", shows[1]);
		Assert.Contains(ZOOM + "scroll_view/page_stats/table_zoom_abilities/000UI_Zoom_Ability/label_ability_upgrade \"At full strength from level 1.\"", shows[1]);
		Assert.Contains(ZOOM + "label_header_title \"Twister\"", shows[2]);
	}

	/// <summary>Saves the healer as still locked.</summary>
	static void SaveLockedHealer(string a_data)
	{
		string file = Directory.GetFiles(a_data, "Persist_*.json").Single();
		JObject persist = JObject.Parse(File.ReadAllText(file));
		persist["objects"]["EquipmentData"] = JObject.FromObject(new
		{
			data = new { Objects = new Dictionary<string, object> { { "_Type", "PlayerDataManager+EquipmentData" }, { "m_equipmentDataMapValues", new[] { new Dictionary<string, string> {
				{ "_Type", "EquipmentDataInstance" }, { "m_name", "Healer" }, { "m_unlocked", "False" }, { "m_rank", "1" }, { "m_maxRank", "3" } } } } } },
			version = 0, updated = 0, dirty = true
		});
		File.WriteAllText(file, persist.ToString());
	}

	[Fact]
	public void AMonsterStandsOnItsTiersSpotAndLockedEquipmentOnlyShowsItsMessage()
	{
		string data = CaveDataFolder();
		SaveRampage(data, 5, 9);
		SaveLockedHealer(data);
		string[] shows = Shows(PlayerRun.Run(data, "frames 200", TAP_MONSTER_TIER1, "frames 10", "show", "tap 640 568", "frames 10", "show",
			TAP_ZOOM_BACK, "frames 10", TAP_HEALER, "frames 40", "show", "click UI_MessageBox/button_ok", "frames 40", "show", "quit"));
		// Level 5 is tier 2: the monster stands on the second spot (10 units above the first), not the first.
		Assert.DoesNotContain(ZOOM, shows[1]);
		Assert.Contains(ZOOM + "label_header_sub \"Level 5\"", shows[2]);
		// The locked healer gives the locked message in place of its window; OK returns to the cave.
		Assert.Contains("UI_MessageBox/label_title \"Locked\"", shows[3]);
		Assert.Contains("UI_MessageBox/label_body \"This equipment is not working yet.\"", shows[3]);
		Assert.DoesNotContain("UI_UpgradeEquipmentWindow", shows[3]);
		Assert.DoesNotContain("UICamera/UI_MessageBox", shows[4]);
		Assert.Contains("HUD/button_almanac [button]", shows[4]);
	}
}
