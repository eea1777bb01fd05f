using System.IO;
using System.Linq;
using Xunit;

// Jobs 19-25: the level flow of a sector reached by the builder level select (objectives, victory,
// rewards, pause and quit).
public class LevelFlowTests
{
	static readonly string[] TO_SECTOR = { "click button_options", "click UI_Options/CSR_BUTTON", "frames 5",
		"type CSR_Menu/input loadscene LevelSelect", "frames 20", "click grid_zone1/UI_HackSectorButton(Clone)_0", "frames 60" };

	/// <summary>Runs the start program against a server stand-in of this test's own, on a free port.</summary>
	static string Run(string[] a_options, string a_data, params string[] a_commands)
	{
		Server.GameServer server = new Server.GameServer();
		server.Start(Server.GameServer.FreePort());
		try
		{
			return PlayerRun.RunWith(a_options.Concat(new[] { "--port", server.Port.ToString() }).ToArray(), a_data, a_commands);
		}
		finally
		{
			server.Stop();
		}
	}

	/// <summary>A copy of the assets for a test's own changes.</summary>
	static string CopyAssets()
	{
		string assets = PlayerRun.NewDataFolder();
		string source = Path.Combine(Path.GetDirectoryName(typeof(LevelFlowTests).Assembly.Location), "..", "..", "..", "..", "..", "assets");
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(assets, Path.GetRelativePath(source, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		return assets;
	}

	/// <summary>A copy of the assets with the sector's goal zone moved onto the monsters' start point.</summary>
	static string AssetsWithGoalAtStart()
	{
		string assets = CopyAssets();
		string goal = Path.Combine(assets, "Scenes", "Sector_1_1", "Objective_Goal.prefab");
		string start = File.ReadAllText(Path.Combine(assets, "Scenes", "Sector_1_1", "MonsterStart.prefab"));
		string position = start.Substring(start.IndexOf("\"position\""));
		position = position.Substring(0, position.IndexOf(']') + 1);
		string text = File.ReadAllText(goal);
		int at = text.IndexOf("\"position\"");
		File.WriteAllText(goal, text.Substring(0, at) + position + text.Substring(text.IndexOf(']', at) + 1));
		return assets;
	}

	/// <summary>
	/// A copy of the assets whose first sector has a death wall just behind the monsters' start (15,15),
	/// running at them once the level is under way: the team dies within the first second.
	/// </summary>
	static string AssetsWithDeathWallAtStart()
	{
		string assets = CopyAssets();
		File.WriteAllText(Path.Combine(assets, "Scenes", "Sector_1_1", "TestDeathWall.prefab"), @"{
			""name"": ""TestDeathWall"", ""position"": [15, 0, 5],
			""components"": [
				{""type"": ""BoxCollider"", ""fields"": {""isTrigger"": true, ""size"": [10, 8, 1]}},
				{""type"": ""DeathWallBehavior"", ""fields"": {""m_speed"": 20, ""m_width"": 10, ""m_reviveDelay"": 1}}],
			""children"": [{""name"": ""fx_cb_deathwall_blaster_left""}, {""name"": ""fx_cb_deathwall_blaster_right""}]}");
		return assets;
	}

	/// <summary>A copy of the assets whose first sector opens with its level-start dialog.</summary>
	static string AssetsWithStartDialog()
	{
		string assets = CopyAssets();
		string level = Path.Combine(assets, "Scenes", "Sector_1_1", "Level.prefab");
		string text = File.ReadAllText(level);
		int at = text.IndexOf("{\"type\": \"ScoringController\"}");
		File.WriteAllText(level, text.Substring(0, at) + "{\"type\": \"DialogManagerBehaviorTemplate\", \"fields\": {\"m_levelStartDialog\": {\"asset\": \"Prefabs/Data/DialogData/Dialog_Sector_1_1_Start.prefab\"}}},\n" + text.Substring(at));
		return assets;
	}

	/// <summary>The team plays the first sector; the ability press gets the level under way.</summary>
	static readonly string[] PLAY = { "click UI_SectorPlayButton", "frames 40", "click UI_AbilitySlot_Rampage_Shockwave", "frames 30" };

	[Fact]
	public void ReachingTheGoalWinsTheSectorWithStarsPayoutAndAGiftAndThePlayButtonThenGoesToTheCave()
	{
		string data = PlayerRun.NewDataFolder();
		string[] options = { "--assets", AssetsWithGoalAtStart() };
		string output = Run(options, data, PlayerRun.TO_MAIN_MENU.Concat(TO_SECTOR).Concat(new[] {
			"click UI_SectorPlayButton", "frames 300", "show", "click UI_VictoryBanner/button_continue", "frames 90", "show",
			"click sprite_crate", "frames 60", "show", "click btn_next", "frames 60", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		Assert.Contains("UI_VictoryBanner/label_victory \"Victory!\"", output);
		// Score 0 reaches the sector's one-star minimum: one star pays its bonus (50) and rolls one gift (coins, 50).
		Assert.Contains("UI_Victory/txt_score \"Score: 0\"", output);
		Assert.Contains("button_atomium/label_count \"550\"", output);
		Assert.Contains("UI_Victory/prize1/transform_prize1/prize_atomium/label_amount \"x50\"", output);
		Assert.Contains("button_atomium/label_count \"600\"", output);
		Assert.Contains("StartZone GlobalMap", output);
		Assert.Contains("Pin Sector_1 Sector_1_1: Completed, stars 1", output);
		Assert.Contains("Pin Sector_2 Sector_1_2: Unlocked, stars 0", output);

		// A restart reads the saved state back: the main menu's Play now goes to the cave.
		string second = Run(options, data, "frames 150", "click button_play", "frames 30", "quit");
		Assert.Contains("StartZone Cave", second);
		string save = File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()).Replace(" ", string.Empty);
		Assert.Contains("\"m_basicCurrency\":\"600\"", save);
		Assert.Contains("\"m_sceneName\":\"Sector_1_1\",\"m_sectorState\":\"Completed\"", save);
	}

	[Fact]
	public void ThePauseMenuPausesResumesAndQuitsAfterConfirmation()
	{
		string output = Run(new string[0], PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(TO_SECTOR).Concat(new[] {
			"click UI_SectorPlayButton", "frames 60", "click button_game_menu", "frames 20", "show", "click UI_PauseMenu/button_resume", "frames 20", "show",
			"click button_game_menu", "frames 20", "click UI_PauseMenu/button_exit", "frames 5", "show", "click UI_ChoiceMessageBox/button_yes", "frames 60", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		Assert.Contains("UI_PauseMenu/label_objective \"Destroy every building in the town.\"", output);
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
		string data = PlayerRun.NewDataFolder();
		string output = Run(new[] { "--assets", AssetsWithDeathWallAtStart() }, data, PlayerRun.TO_MAIN_MENU.Concat(TO_SECTOR).Concat(PLAY).Concat(new[] {
			"show", "click UI_ReviveMessageBox/button_no", "frames 40", "show", "click btn_retry", "frames 60", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		string[] shows = output.Split("> show");
		Assert.Equal(4, shows.Length);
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
		string save = File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()).Replace(" ", string.Empty);
		Assert.Contains("\"m_sceneName\":\"Sector_1_1\",\"m_sectorState\":\"Attempted\"", save);
		// Retry loads the sector again, back in its preview.
		Assert.Contains("StartZone Sector_1_1", shows[2]);
		Assert.Contains("Anchor_Bottom/UI_SectorPlayButton [button]", shows[3]);
		Assert.DoesNotContain("UI_RetryWindow", shows[3]);
	}

	[Fact]
	public void TheReviveBoughtWithGemsBringsTheTeamBackAndCostsTheGems()
	{
		string data = PlayerRun.NewDataFolder();
		string output = Run(new[] { "--assets", AssetsWithDeathWallAtStart() }, data, PlayerRun.TO_MAIN_MENU.Concat(TO_SECTOR).Concat(PLAY).Concat(new[] {
			"click UI_ReviveMessageBox/button_yes", "frames 30", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		string shown = output.Substring(output.LastIndexOf("> show"));
		Assert.Contains("panel_hud_top_left/sprite_main_avatar_health_bar fill=1.00", shown);
		Assert.DoesNotContain("UI_ReviveMessageBox", shown);
		Assert.DoesNotContain("UI_RetryWindow", output);
		// The new player's 20 gems, less the revive's 10.
		string save = File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()).Replace(" ", string.Empty);
		Assert.Contains("\"m_premiumCurrency\":\"10\"", save);
	}

	[Fact]
	public void WithoutTheGemsTheReviveSendsToTheShopPromptAndTheAdStandInRevivesInstead()
	{
		string[] options = { "--assets", AssetsWithDeathWallAtStart() };
		string[] toSectorWithFewGems = TO_SECTOR.Take(3).Concat(new[] { "type CSR_Menu/input setresource RESOURCE_PREMIUM 5" }).Concat(TO_SECTOR.Skip(3)).ToArray();
		string output = Run(options, PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(toSectorWithFewGems).Concat(PLAY).Concat(new[] {
			"click UI_ReviveMessageBox/button_yes", "frames 5", "show", "click UI_AlertLowFunds/button_no", "frames 5",
			"click UI_ReviveMessageBox/button_ad", "frames 10", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		string[] shows = output.Split("> show");
		Assert.Equal(3, shows.Length);
		// 5 of the 10 gems: the low-funds prompt over the still open revive box, the team still down.
		Assert.Contains("UI_AlertLowFunds/label_amount \"5\"", shows[1]);
		Assert.Contains("UI_ReviveMessageBox/button_yes [button]", shows[1]);
		Assert.Contains("panel_hud_top_left/sprite_main_avatar_health_bar fill=0.00", shows[1]);
		// The ad plays (the stand-in finishes it at once) and the team is back.
		Assert.Contains("panel_hud_top_left/sprite_main_avatar_health_bar fill=1.00", shows[2]);
		Assert.DoesNotContain("UI_ReviveMessageBox", shows[2]);
		Assert.DoesNotContain("UI_RetryWindow", output);
	}

	[Fact]
	public void AReinforcementWaveWarnsThenSpawnsSoldiersAtItsSpawnPointsAndThePauseMenuHoldsItsTimer()
	{
		// The first sector's wave: warning 4 s before its spawn at 12 s of play, two soldiers at the
		// "north" points (10,38) and (20,38), within their reach of the monster at the start (15,15).
		const string TIMER = "UI_Reinforcements/sprite_reinforcements_timer fill=";
		const string HEALTH = "panel_hud_top_left/sprite_main_avatar_health_bar fill=";
		string output = Run(new string[0], PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(TO_SECTOR).Concat(PLAY).Concat(new[] {
			"frames 225", "show", "click button_game_menu", "frames 150", "show", "click UI_PauseMenu/button_resume", "frames 150", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		string[] shows = output.Split("> show");
		Assert.Equal(4, shows.Length);
		System.Text.RegularExpressions.Match warning = System.Text.RegularExpressions.Regex.Match(shows[1], System.Text.RegularExpressions.Regex.Escape(TIMER) + "([0-9.]+)");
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
	public void TheLevelStartDialogPlaysItsLinesBeforeThePreviewAndTheConsolesSkipFlagLetsItBeSkipped()
	{
		string[] options = { "--assets", AssetsWithStartDialog() };
		string[] toSectorSkippable = TO_SECTOR.Take(3).Concat(new[] { "type CSR_Menu/input skipdialogs true" }).Concat(TO_SECTOR.Skip(3)).ToArray();
		string output = Run(options, PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(toSectorSkippable).Concat(new[] {
			"show", "click UI_DialogBoxInstructional/button_next", "frames 20", "show", "click UI_DialogBoxInstructional/button_skip", "frames 20", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		string[] shows = output.Split("> show");
		Assert.Equal(4, shows.Length);
		// The dialog holds the preview back: its first line, then (next) its second.
		Assert.Contains("UI_DialogBoxInstructional/contents/label_text \"The town ahead is full of soldiers.\"", shows[1]);
		Assert.Contains("UI_DialogBoxInstructional/button_skip [button]", shows[1]);
		Assert.DoesNotContain("UI_SectorPlayButton", shows[1]);
		Assert.Contains("UI_DialogBoxInstructional/contents/label_text \"Reach the far side of the town!\"", shows[2]);
		// Skipped: the box goes and the preview opens.
		Assert.DoesNotContain("UI_DialogBoxInstructional", shows[3]);
		Assert.Contains("Anchor_Bottom/UI_SectorPlayButton [button]", shows[3]);

		// Without the flag this dialog cannot be skipped; the last line's next ends it.
		output = Run(options, PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(TO_SECTOR).Concat(new[] {
			"show", "click UI_DialogBoxInstructional/button_next", "frames 20", "click UI_DialogBoxInstructional/button_next", "frames 20", "show", "quit" }).ToArray());
		shows = output.Split("> show");
		Assert.Contains("UI_DialogBoxInstructional/button_next [button]", shows[1]);
		Assert.DoesNotContain("button_skip", shows[1]);
		Assert.Contains("Anchor_Bottom/UI_SectorPlayButton [button]", shows[2]);
		Assert.DoesNotContain("Exception:", output);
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
}
