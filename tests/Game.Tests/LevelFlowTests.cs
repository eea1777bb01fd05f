using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The level flow of a sector reached by the builder level select (objectives, combos and score,
// dialogs, victory, rewards, pause and quit).
public class LevelFlowTests
{
	static readonly string[] NONE = new string[0];
	static readonly string[] LEVEL_SELECT = { "type CSR_Menu/input loadscene LevelSelect", "frames 20", "click grid_zone1/UI_HackSectorButton(Clone)_0", "frames 60" };

	/// <summary>Boot to the main menu, the CSR console's a_console commands, the first sector by the builder level select, then a_then.</summary>
	static string[] ToSector(string[] a_console, params string[][] a_then)
	{
		IEnumerable<string> commands = PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.OPEN_CONSOLE).Concat(a_console).Concat(LEVEL_SELECT);
		foreach (string[] then in a_then)
		{
			commands = commands.Concat(then);
		}
		return commands.ToArray();
	}

	/// <summary>The output after each of a_count "show"s ([0] is what came before the first); the run threw nothing.</summary>
	static string[] Shows(string a_output, int a_count)
	{
		Assert.DoesNotContain("Exception:", a_output);
		string[] shows = a_output.Split("> show");
		Assert.Equal(a_count + 1, shows.Length);
		return shows;
	}

	/// <summary>The saved player data of a data folder, without spaces.</summary>
	static string Save(string a_data)
	{
		return File.ReadAllText(Directory.GetFiles(a_data, "Persist_*.json").Single()).Replace(" ", string.Empty);
	}

	/// <summary>
	/// A copy of the assets whose first sector has a death wall just behind the monsters' start (15,15),
	/// running at them once the level is under way: the team dies within the first second.
	/// </summary>
	static string AssetsWithDeathWallAtStart()
	{
		return PlayerRun.CopyAssets(Path.Combine("Scenes", "Sector_1_1", "TestDeathWall.prefab"), a_none => @"{
			""name"": ""TestDeathWall"", ""position"": [15, 0, 5],
			""components"": [
				{""type"": ""BoxCollider"", ""fields"": {""isTrigger"": true, ""size"": [10, 8, 1]}},
				{""type"": ""DeathWallBehavior"", ""fields"": {""m_speed"": 20, ""m_width"": 10, ""m_reviveDelay"": 1}}],
			""children"": [{""name"": ""fx_cb_deathwall_blaster_left""}, {""name"": ""fx_cb_deathwall_blaster_right""}]}");
	}

	/// <summary>A copy of the assets with three sheds (Building_Shed) on the tiles around the monsters' start, in the shockwave's reach.</summary>
	static string AssetsWithShedsAtStart()
	{
		const string OCCUPANTS = "\"m_occupants\": [";
		return PlayerRun.CopyAssets(Path.Combine("Scenes", "Sector_1_1", "TileMap.prefab"), a_text => a_text.Replace(OCCUPANTS, OCCUPANTS + string.Concat(
			new[] { "0, \"m_y\": 0", "2, \"m_y\": 0", "0, \"m_y\": 2" }.Select((xy, i) =>
				"{\"m_coord\": {\"m_x\": " + xy + "}, \"m_tileOccupantTemplateID\": 1100002004, \"m_gameOccupantId\": " + (11 + i) + "},"))));
	}

	/// <summary>After the start dialog the team plays the first sector; the ability press gets the level under way.</summary>
	static readonly string[] PLAY = PlayerRun.START_DIALOG.Concat(new[] { "click UI_SectorPlayButton", "frames 40", "click UI_AbilitySlot_Rampage_Shockwave", "frames 30" }).ToArray();

	[Fact]
	public void ReachingTheGoalPlaysTheEndDialogThenWinsTheSectorWithStarsPayoutAndAGiftTheMapPlaysItsCompletionDialogOnceAndPlayGoesToTheCave()
	{
		// The tap sends the monster across the town to the goal zone (75,75); reached, the sector's end dialog (one line) plays first.
		string data = PlayerRun.NewDataFolder();
		string output = PlayerRun.Run(data, ToSector(NONE, PlayerRun.START_DIALOG, new[] {
			"click UI_SectorPlayButton", "frames 60", "tap 300 90", "frames 500", "show", "click UI_DialogBoxInstructional/button_next", "frames 150", "show",
			"click UI_VictoryBanner/button_continue", "frames 90", "show", "tap 270 680", "frames 60", "tap 640 400", "click UI_ShopWindow/Tabs/UI_ShopTab(Clone)#2", "frames 5",
			"tap 380 250", "frames 5", "tap 490 210", "frames 30", "show", "tap 640 210", "tap 1100 690", "frames 10", "click sprite_crate", "frames 60", "show", "click UI_BlueprintPieceAdded/button_close", "frames 60",
			"click btn_next", "frames 60", "show", "click UI_DialogBoxInstructional/button_next", "frames 20", "show", "quit" }));
		string[] shows = Shows(output, 7);
		Assert.Contains("UI_DialogBoxInstructional/contents/label_text \"The town has seen what a monster can do.\"", shows[1]);
		Assert.Contains("UI_DialogBoxInstructional/button_skip [button]", shows[1]);
		Assert.DoesNotContain("UI_VictoryBanner", shows[1]);
		Assert.DoesNotContain("UI_DialogBoxInstructional", shows[2]);
		Assert.Contains("UI_VictoryBanner/label_victory \"Victory!\"", shows[2]);
		// Score 0 reaches the sector's one-star minimum: one star pays its bonus (50) and rolls one gift, in the first
		// sector a piece of the Crawler's rank-2 blueprint, whose window follows the crate.
		Assert.Contains("UI_Victory/txt_score \"Score: 0\"", output);
		Assert.Contains("button_atomium/label_count \"550\"", output);
		Assert.Contains("UI_Victory/prize1/transform_prize1/prize_blueprint/label_amount \"1/6\"", output);
		Assert.Contains("UI_BlueprintPieceAdded/label_title \"New pieces of the Crawler Rank 2 blueprint!\"", output);
		// The victory window's gem count opens the shop over it, where a tap on a card (640,400) leaves the crate shut and 1000 gold is bought.
		Assert.Contains("UI_MessageBox/label_title \"Thank You\"", shows[4]);
		Assert.DoesNotContain("transform_prize1", shows[4].Remove(shows[4].IndexOf("> tap")));
		Assert.Contains("StartZone GlobalMap", output);
		Assert.Contains("Pin Sector_1 Sector_1_1: Completed, stars 1", output);
		Assert.Contains("Pin Sector_2 Sector_1_2: Unlocked, stars 0", output);
		// The map plays the won sector's completion dialog, whose first line gives 100 coins, 2 charges and 5 gems by mail.
		Assert.Contains("UI_DialogBoxInstructional/contents/label_text \"Take these coins and healing charges.\"", shows[6]);
		Assert.DoesNotContain("UI_DialogBoxInstructional/button_skip", shows[6]);
		Assert.Contains("UI_DialogBoxInstructional/contents/label_text \"The next sector is open, and gems wait in your mailbox.\"", shows[7]);
		// The first win posts the marketing level-complete event with the sector's number.
		Assert.Contains("Event levelComplete 1", output);

		// Closed on its second line, the dialog is not played again: a restart reads the saved state back, the main menu's Play
		// now goes to the cave, and the map does not play the dialog again.
		string second = PlayerRun.Run(data, "frames 150", "click button_play", "frames 120", "click button_map", "frames 120", "show", "quit");
		Assert.Contains("StartZone Cave", second);
		Assert.Contains("StartZone GlobalMap", second);
		Assert.DoesNotContain("UI_DialogBoxInstructional", second);
		string save = Save(data);
		// 550 after the win, 1000 bought, the dialog's 100 once; a new player's 5 charges, one paid the play, 2 given; one gift letter.
		Assert.Contains("\"m_basicCurrency\":\"1650\"", save);
		Assert.Contains("\"m_healingCharges\":\"6\"", save);
		Assert.Contains("\"Title\":\"Agift\",\"Time\":\"-1\",\"Message\":\"Gemsfortheroad.\",\"Icon\":\"\",\"Category\":\"\",\"Gold\":\"0\",\"Gems\":\"5\"", save);
		Assert.Equal(2, save.Split("Gemsfortheroad").Length);
		Assert.Contains("\"m_name\":\"Crawler\",\"m_unlocked\":\"True\",\"m_rank\":\"1\",\"m_ownedAmount\":\"0\",\"m_blueprintPieces\":[\"", save);
		Assert.Contains("\"m_sceneName\":\"Sector_1_1\",\"m_sectorState\":\"Completed\"", save);
	}

	[Fact]
	public void ThePauseMenuPausesResumesAndQuitsAfterConfirmation()
	{
		string output = PlayerRun.Run(PlayerRun.NewDataFolder(), ToSector(NONE, PlayerRun.START_DIALOG, new[] {
			"click UI_SectorPlayButton", "frames 60", "click button_game_menu", "frames 20", "show", "click UI_PauseMenu/button_resume", "frames 20", "show",
			"click button_game_menu", "frames 20", "click UI_PauseMenu/button_exit", "frames 5", "show", "click UI_ChoiceMessageBox/button_yes", "frames 60", "quit" }));
		Assert.DoesNotContain("Exception:", output);
		Assert.Contains("UI_PauseMenu/label_objective \"Reach the far side of the town.\"", output);
		// Resume closes the menu (and restores the sound settings on unpausing).
		string resumed = output.Substring(output.IndexOf("> click UI_PauseMenu/button_resume"));
		Assert.Contains("Volumes:", resumed.Substring(0, resumed.IndexOf("> show")));
		string shownAfterResume = resumed.Substring(resumed.IndexOf("> show"));
		Assert.DoesNotContain("UI_PauseMenu", shownAfterResume.Substring(0, shownAfterResume.IndexOf("> click button_game_menu")));
		// Exit asks first; yes leaves the level (no sector completed yet: back to the main menu).
		Assert.Contains("UI_ChoiceMessageBox/label_title \"Leave the sector?\"", output);
		string quit = output.Substring(output.IndexOf("> click UI_ChoiceMessageBox/button_yes"));
		Assert.Contains("StartZone MainMenu", quit);
	}

	[Fact]
	public void TheGiftTableTakesTheLatestEntryStartedByTheSectorForItsZoneAndStars()
	{
		GiftContainerDataTable table = new UnityEngine.GameObject("gifts").AddComponent<GiftContainerDataTable>();
		table.GiftTableEntries.Add(new GiftContainerDataTableEntry { m_zone = 1, m_starAmount = 1, m_startSector = 1, m_normalCoinPercentage = 1 });
		table.GiftTableEntries.Add(new GiftContainerDataTableEntry { m_zone = 1, m_starAmount = 1, m_startSector = 5, m_jackpotCoinPercentage = 1 });
		table.GiftTableEntries.Add(new GiftContainerDataTableEntry { m_zone = 1, m_starAmount = 2, m_startSector = 1, m_creeplingPercentage = 1 });
		table.GiftTableEntries.Add(new GiftContainerDataTableEntry { m_zone = 2, m_starAmount = 1, m_startSector = 3, m_healingChargesPercentage = 1 });
		Assert.Equal(1, table.GetGiftContainerData(1, 4, 1).m_startSector);
		Assert.Equal(5, table.GetGiftContainerData(1, 5, 1).m_startSector);
		Assert.Equal(5, table.GetGiftContainerData(1, 9, 1).m_startSector);
		Assert.Equal(1f, table.GetGiftContainerData(1, 9, 2).m_creeplingPercentage);
		// No entry for the stars, or none started yet in the zone: no gift.
		Assert.Null(table.GetGiftContainerData(1, 9, 3));
		Assert.Null(table.GetGiftContainerData(2, 2, 1));
	}

	[Fact]
	public void ADeadTeamDecliningTheReviveLosesTheLevelAndTheRetryWindowsRetryRestartsTheSector()
	{
		// The second sector's death wall (25 behind the monster's start, 3 a second) reaches the team.
		string[] shows = Shows(PlayerRun.Run(PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.SectorWithTeam(1)).Concat(new[] {
			"click UI_AbilitySlot_Rampage_Shockwave", "wait 10", "show", "click UI_ReviveMessageBox/button_no", "frames 40", "show",
			"tap 100 680", "frames 60", "tap 640 250", "frames 5", "tap 790 210", "tap 380 250", "frames 5", "tap 490 210", "frames 30", "show", "tap 640 210", "tap 1100 690", "frames 10",
			"tap 440 680", "frames 5", "tap 640 240", "frames 10", "show", "click UI_RefillEnergy/button_close", "click btn_retry", "frames 60", "show", "quit" }).ToArray()), 5);
		// The revive is offered for the premium cost (10), with the ad, counting down from 10 s.
		Assert.Contains("UI_ReviveMessageBox/label_title \"Revive your team?\"", shows[1]);
		Assert.Contains("UI_ReviveMessageBox/button_yes/label_cost \"x10\"", shows[1]);
		Assert.Contains("UI_ReviveMessageBox/button_ad [button]", shows[1]);
		Assert.Contains("panel_hud_top_left/sprite_main_avatar_health_bar fill=0.00", shows[1]);
		// A single monster leaves the bench slots empty, hidden.
		Assert.DoesNotContain("bench_monster_1", shows[1]);
		// Declined: the level is lost. The sector recommends 2 monsters (one was taken), so the retry
		// window is the one with a tip: the number-of-monsters text or the always-available one.
		Assert.DoesNotContain("UI_ReviveMessageBox", shows[2]);
		Assert.Matches("UI_RetryWindowSmartTip/label_title \"(Bring more monsters\\.|Use your abilities often\\.)\"", shows[2]);
		Assert.Contains("UI_RetryWindowSmartTip/btn_retry/label \"Retry\"", shows[2]);
		Assert.Contains("UI_RetryWindowSmartTip/Cost/label_cost \"1\"", shows[2]);
		// Its coin count opens the shop over it: the second card's Buy (640,250) asks, No, then 1000 gold is bought; its energy
		// count opens the refill window, whose video plays. Nothing behind them restarts the sector.
		Assert.Contains("UI_MessageBox/label_title \"Thank You\"", shows[3]);
		Assert.Contains("UI_RefillEnergy/button_video/label_cooldown \"29:5", shows[4]);
		Assert.DoesNotContain("StartZone", shows[2] + shows[3]);
		// Retry loads the sector again, back in its preview.
		Assert.Contains("StartZone Sector_1_2", shows[4]);
		Assert.Contains("Anchor_Bottom/UI_SectorPlayButton [button]", shows[5]);
		Assert.DoesNotContain("UI_RetryWindow", shows[5]);
	}

	[Fact]
	public void TheReviveBoughtWithGemsBringsTheTeamBackAndCostsTheGems()
	{
		string data = PlayerRun.NewDataFolder();
		string output = PlayerRun.RunWith(new[] { "--assets", AssetsWithDeathWallAtStart() }, data, ToSector(NONE, PLAY, new[] {
			"click UI_ReviveMessageBox/button_yes", "frames 30", "show", "quit" }));
		Assert.DoesNotContain("Exception:", output);
		// The revive's fanfares (bench icons, HUD) load.
		Assert.DoesNotContain("Unable to load asset", output);
		string shown = output.Substring(output.LastIndexOf("> show"));
		Assert.Contains("panel_hud_top_left/sprite_main_avatar_health_bar fill=1.00", shown);
		Assert.DoesNotContain("UI_ReviveMessageBox", shown);
		Assert.DoesNotContain("UI_RetryWindow", output);
		// The new player's 20 gems, less the revive's 10.
		string save = Save(data);
		Assert.Contains("\"m_premiumCurrency\":\"10\"", save);
	}

	[Fact]
	public void WithoutTheGemsTheReviveSendsToTheShopPromptAndTheAdStandInRevivesInstead()
	{
		string[] options = { "--assets", AssetsWithDeathWallAtStart() };
		string output = PlayerRun.RunWith(options, PlayerRun.NewDataFolder(), ToSector(new[] { "type CSR_Menu/input setresource RESOURCE_PREMIUM 5" }, PLAY, new[] {
			"tap 390 210", "frames 5", "show", "tap 790 210", "frames 5", "tap 390 210", "frames 5", "tap 490 210", "frames 60", "click UI_ShopWindow/Tabs/UI_ShopTab(Clone)#3", "frames 5",
			"tap 380 250", "frames 5", "tap 490 210", "frames 30", "show", "tap 640 210", "tap 1100 690", "frames 10", "tap 640 210", "frames 10", "show", "quit" }));
		string[] shows = Shows(output, 3);
		// Tapped, the revive box's Yes (390,210) finds 5 of the 10 gems: the low-funds prompt over the still open revive box,
		// the team still down. The prompt's No (790,210) leaves the revive box up; its Shop (490,210) opens the shop over it, where
		// 5 healing charges are bought (a card's Buy, the purchase box's Yes and the result's OK reach nothing behind); then its ad (640,210) is tapped.
		Assert.Contains("UI_AlertLowFunds/label_amount \"5\"", shows[1]);
		Assert.Contains("UI_ReviveMessageBox/button_yes [button]", shows[1]);
		Assert.Contains("panel_hud_top_left/sprite_main_avatar_health_bar fill=0.00", shows[1]);
		Assert.Contains("UI_MessageBox/label_title \"Thank You\"", shows[2]);
		Assert.Contains("UI_ReviveMessageBox/button_yes [button]", shows[2]);
		Assert.Contains("panel_hud_top_left/sprite_main_avatar_health_bar fill=0.00", shows[2]);
		// The ad plays (the stand-in finishes it at once) and the team is back.
		Assert.Contains("panel_hud_top_left/sprite_main_avatar_health_bar fill=1.00", shows[3]);
		Assert.DoesNotContain("UI_ReviveMessageBox", shows[3]);
		Assert.DoesNotContain("UI_RetryWindow", output);
	}

	[Fact]
	public void AReinforcementWaveWarnsThenSpawnsSoldiersAtItsSpawnPointsAndThePauseMenuHoldsItsTimer()
	{
		// The first sector's wave: warning 4 s before its spawn at 12 s of play, two soldiers at the
		// "north" points (10,38) and (20,38), within their reach of the monster at the start (15,15).
		const string TIMER = "UI_Reinforcements/sprite_reinforcements_timer fill=";
		const string HEALTH = "panel_hud_top_left/sprite_main_avatar_health_bar fill=";
		string[] shows = Shows(PlayerRun.Run(PlayerRun.NewDataFolder(), ToSector(NONE, PLAY, new[] {
			"frames 225", "show", "click button_game_menu", "frames 150", "show", "click UI_PauseMenu/button_resume", "frames 150", "show", "quit" })), 3);
		Match warning = Regex.Match(shows[1], Regex.Escape(TIMER) + "([0-9.]+)");
		Assert.True(warning.Success, shows[1]);
		Assert.InRange(float.Parse(warning.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 0.05f, 0.6f);
		Assert.Contains(HEALTH + "1.00", shows[1]);
		// Paused for 5 s: the countdown and the spawn wait.
		Assert.Contains(TIMER + warning.Groups[1].Value, shows[2]);
		Assert.Contains(HEALTH + "1.00", shows[2]);
		// Resumed: the soldiers come and shoot (20 a bullet of 1000 health); the warning is over.
		Assert.DoesNotContain(TIMER, shows[3]);
		Assert.DoesNotContain(HEALTH + "1.00", shows[3]);
		Assert.Contains(HEALTH + "0.", shows[3]);
	}

	[Fact]
	public void WaveEventsStartAtTheEarliestSpawnOrWarningAndAWarningBeforeTheMapStartIsDropped()
	{
		ReinforcementWave late = new ReinforcementWave { m_initialSpawnTime = 10, m_warningTime = 4 };
		ReinforcementWave early = new ReinforcementWave { m_initialSpawnTime = 3, m_warningTime = 5 };
		UnityEngine.GameObject holder = new UnityEngine.GameObject("waves");
		ReinforcementWaveBehaviorTemplate template = holder.AddComponent<ReinforcementWaveBehaviorTemplate>();
		template.m_reinforcements.Add(late);
		template.m_reinforcements.Add(early);
		ReinforcementWaveBehavior waves = holder.AddComponent<ReinforcementWaveBehavior>();
		waves.InitBehavior(template);
		waves.OnAddToWorld();
		// The early wave's warning (3 - 5 < 0) is dropped: its spawn at 3 comes first, then the late
		// wave's warning at 6; the waves wait paused for the level to start.
		Assert.Equal(3f, waves.TimeRemaining);
		Assert.Equal(5f, waves.CurrentWarningTime);
		Assert.True(waves.Paused);

		// A group is rolled by weight; with none, or only zero weights, nothing drops; reversed and
		// negative counts are put right in the data.
		Assert.Null(waves.GetWaveDrop(late));
		late.m_randomWaveList.Add(new RandomWave { m_dropChance = 0 });
		Assert.Null(waves.GetWaveDrop(late));
		DropItemData counts = new DropItemData { m_minDropAmountInc = -4, m_maxDropAmountInc = 2 };
		int amount = waves.GetRandomDropAmount(counts);
		Assert.Equal(2, counts.m_minDropAmountInc);
		Assert.Equal(4, counts.m_maxDropAmountInc);
		Assert.InRange(amount, 2, 4);
	}

	[Fact]
	public void TheLevelStartDialogPlaysItsLinesBeforeThePreviewTheConsolesSkipFlagLetsItBeSkippedAndOncePlayedItIsNotPlayedAgain()
	{
		string[] shows = Shows(PlayerRun.Run(PlayerRun.NewDataFolder(), ToSector(new[] { "type CSR_Menu/input skipdialogs true" }, new[] {
			"show", "click UI_DialogBoxInstructional/button_next", "frames 20", "show", "click UI_DialogBoxInstructional/button_skip", "frames 20", "show", "quit" })), 3);
		// The dialog holds the preview back: its first line, then (next) its second.
		Assert.Contains("UI_DialogBoxInstructional/contents/label_text \"The town ahead is full of soldiers.\"", shows[1]);
		Assert.Contains("UI_DialogBoxInstructional/button_skip [button]", shows[1]);
		Assert.DoesNotContain("UI_SectorPlayButton", shows[1]);
		Assert.Contains("UI_DialogBoxInstructional/contents/label_text \"Reach the far side of the town!\"", shows[2]);
		// Skipped: the box goes and the preview opens.
		Assert.DoesNotContain("UI_DialogBoxInstructional", shows[3]);
		Assert.Contains("Anchor_Bottom/UI_SectorPlayButton [button]", shows[3]);

		// Without the flag this dialog cannot be skipped; the last line's next ends it.
		string data = PlayerRun.NewDataFolder();
		shows = Shows(PlayerRun.Run(data, ToSector(NONE, new[] {
			"show", "click UI_DialogBoxInstructional/button_next", "frames 20", "click UI_DialogBoxInstructional/button_next", "frames 20", "show",
			"click UI_SectorPlayButton", "frames 60", "click button_game_menu", "frames 20", "click UI_PauseMenu/button_exit", "frames 5",
			"click UI_ChoiceMessageBox/button_yes", "frames 60", "quit" })), 2);
		Assert.Contains("UI_DialogBoxInstructional/button_next [button]", shows[1]);
		Assert.DoesNotContain("button_skip", shows[1]);
		Assert.Contains("Anchor_Bottom/UI_SectorPlayButton [button]", shows[2]);

		// Left after play, the sector is attempted rather than active: the next visit goes straight to the preview.
		string second = PlayerRun.Run(data, new[] { "frames 150" }.Concat(PlayerRun.OPEN_CONSOLE).Concat(LEVEL_SELECT).Concat(new[] { "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", second);
		Assert.DoesNotContain("UI_DialogBoxInstructional", second);
		Assert.Contains("Anchor_Bottom/UI_SectorPlayButton [button]", second);
	}

	[Fact]
	public void AChestRollsItsRewardKindByTheSharesOfItsTable()
	{
		// The roll falls in 0..total; each kind takes its share in the order atomium, blueprint,
		// creepling, human, the rest healing charges.
		Assert.Equal(GiftManager.GiftFinderType.Atomium, GiftManager.GetTreasureChestReward(new TreasureChestData { m_atomiumPercentage = 1 }).GiftFinderType);
		Assert.Equal(GiftManager.GiftFinderType.Creepling, GiftManager.GetTreasureChestReward(new TreasureChestData { m_creeplingPercentage = 2 }).GiftFinderType);
		Assert.Equal(GiftManager.GiftFinderType.Human, GiftManager.GetTreasureChestReward(new TreasureChestData { m_humanPercentage = 0.5f }).GiftFinderType);
		Assert.Equal(GiftManager.GiftFinderType.HealingCharge, GiftManager.GetTreasureChestReward(new TreasureChestData { m_healingChargePercentage = 3 }).GiftFinderType);
		TreasureChestData mixed = new TreasureChestData { m_blueprintPercentage = 1, m_healingChargePercentage = 1 };
		int blueprints = Enumerable.Range(0, 400).Count(i => GiftManager.GetTreasureChestReward(mixed).GiftFinderType == GiftManager.GiftFinderType.BluePrintPiece);
		Assert.InRange(blueprints, 140, 260);
	}

	[Fact]
	public void ThreeKillsInOneStrikeBuildAComboToItsTopLevelWhoseWindowShowsThenClosesAfterTheComboWindow()
	{
		// Sector 1's combo table: level 1 (x1) fills at 20, level 2 (x1.5) at 40, level 3 (x2) is the top.
		// The shockwave kills the three sheds (100 points, 25 meter each) at once: the first scores 100
		// and lifts the combo to level 2 (5 over), the others 150 each (meter 30, then 55: level 3).
		string[] shows = Shows(PlayerRun.RunWith(new[] { "--assets", AssetsWithShedsAtStart() }, PlayerRun.NewDataFolder(), ToSector(NONE, PLAY, new[] {
			"frames 30", "show", "frames 150", "show", "quit" })), 2);
		Assert.Single(Regex.Matches(shows[1], "UI_ScorePlacard/label_score(#[0-9])? \"\\+100\""));
		Assert.Equal(2, Regex.Matches(shows[1], "UI_ScorePlacard/label_score(#[0-9])? \"\\+150\"").Count);
		// 2 s on, the window shows the top level (its meter full) and the total has counted up to 400,
		// 0.4 of the way from star 1 (0) to star 2 (1000).
		Assert.Matches("UI_Combo/sprite_combo_meter fill=1\\.00\\r?\\n", shows[1]);
		string[] total = { "UI_TotalScore/label_digit_3 \"4\"", "UI_TotalScore/label_digit_2 \"0\"", "UI_TotalScore/label_digit_1 \"0\"" };
		Assert.All(total, a_digit => Assert.Contains(a_digit, shows[1]));
		Assert.Contains("star_2/sprite_star_2_icon fill=0.40", shows[1]);
		// No medal in this sector: its icon stays out of sight.
		Assert.Contains("UI_MonsterMedal/sprite_medal_icon fill=1.00 (hidden)", shows[1]);
		// 5 s without a kill end the combo: the window fades out and its meter is emptied; the score stays.
		Assert.Contains("UI_Combo/sprite_combo_meter fill=0.00 (hidden)", shows[2]);
		Assert.All(total, a_digit => Assert.Contains(a_digit, shows[2]));
	}

	[Fact]
	public void ComboLevelsCountFromOneAndTheEntryWithNothingToFillIsTheTop()
	{
		ComboDataTable table = new UnityEngine.GameObject("combos").AddComponent<ComboDataTable>();
		table.m_comboLevels.Add(new ComboDataTableEntry { m_comboMeterAmountToLevel = 20 });
		table.m_comboLevels.Add(new ComboDataTableEntry { m_comboMeterAmountToLevel = 0, m_scoreMultiplier = 2 });
		Assert.Equal(20f, table.GetComboDataTableEntry(1).m_comboMeterAmountToLevel);
		Assert.False(table.GetComboDataTableEntry(1).IsMaxLevel);
		Assert.True(table.GetComboDataTableEntry(2).IsMaxLevel);
		Assert.Null(table.GetComboDataTableEntry(0));
		Assert.Null(table.GetComboDataTableEntry(3));
		table.m_comboLevels = null;
		Assert.Null(table.GetComboDataTableEntry(1));
	}

	[Fact]
	public void DialogActionsPayIntoTheirSlotsAnUnknownSectorUnlocksNothingAndASeenTutorialIsNotShownAgain()
	{
		Assert.Equal(new[]
		{
			"coins +100, charges +2",
			"sector 99: states unchanged True",
			"mail: premium 5 -> gold 0 gems 5, basic 40 -> gold 40 gems 0",
			"tutorial 77: shows True, after seen False, after reload False; tutorial 0 after seen True",
		}, IsolatedGame.Run(nameof(DialogActionsInProcess), nameof(DialogActionsInProcess.Run), GameFolders.AtMainMenu()));
	}
}

/// <summary>Dialog actions and the tutorial-seen rule run in-process at the main menu (see IsolatedGame).</summary>
public static class DialogActionsInProcess
{
	public static string[] Run(string a_data)
	{
		Server.GameServer server = new Server.GameServer();
		server.Start(Server.GameServer.FreePort());
		try
		{
			IsolatedGame.Boot(a_data, server.Port, 150);
			PlayerDataManager player = MonsterClient.Instance.PlayerDataManager;
			List<string> report = new List<string>();
			int coins = player.GetResourceCount(PlayerDataManager.ResourceType.RESOURCE_BASIC);
			int charges = player.HealingCharges;
			new GiveCurrencyDialogAction { currencyType = PlayerDataManager.ResourceType.RESOURCE_BASIC, amount = 100 }.Execute(null);
			new GiveEnergyDialogAction { amount = 2 }.Execute(null);
			report.Add("coins +" + (player.GetResourceCount(PlayerDataManager.ResourceType.RESOURCE_BASIC) - coins) + ", charges +" + (player.HealingCharges - charges));

			string states = string.Join(",", player.SectorDataMap.Values.Select(a_sector => a_sector.State));
			new UnlockSectorDialogAction { m_sector = 99 }.Execute(null);
			report.Add("sector 99: states unchanged " + (states == string.Join(",", player.SectorDataMap.Values.Select(a_sector => a_sector.State))));

			string mail = "mail:";
			foreach (GiveMailboxCurrencyDialogAction gift in new[] {
				new GiveMailboxCurrencyDialogAction { currencyType = PlayerDataManager.ResourceType.RESOURCE_PREMIUM, amount = 5 },
				new GiveMailboxCurrencyDialogAction { currencyType = PlayerDataManager.ResourceType.RESOURCE_BASIC, amount = 40 } })
			{
				gift.Execute(null);
				MailboxWindow.MailData message = MailboxWindow.LocalMessages.Last();
				mail += (mail.EndsWith(":") ? " " : ", ") + (gift.currencyType == PlayerDataManager.ResourceType.RESOURCE_PREMIUM ? "premium " : "basic ") + gift.amount + " -> gold " + message.Gold + " gems " + message.Gems;
			}
			report.Add(mail);

			UIPopupController tutorial = new UnityEngine.GameObject("tutorial").AddComponent<UIPopupController>();
			tutorial.m_id = 77;
			string seen = "tutorial 77: shows " + tutorial.ShouldShowTutorial();
			player.MarkTutorialSeen(77);
			player.SaveAllTutorialData();
			seen += ", after seen " + tutorial.ShouldShowTutorial();
			player.LoadTutorialData();
			seen += ", after reload " + tutorial.ShouldShowTutorial();
			tutorial.m_id = 0;
			player.MarkTutorialSeen(0);
			report.Add(seen + "; tutorial 0 after seen " + tutorial.ShouldShowTutorial());
			return report.ToArray();
		}
		finally
		{
			server.Stop();
		}
	}
}
