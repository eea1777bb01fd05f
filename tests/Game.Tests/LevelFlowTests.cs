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

	/// <summary>A copy of the assets with the sector's goal zone moved onto the monsters' start point.</summary>
	static string AssetsWithGoalAtStart()
	{
		string assets = PlayerRun.NewDataFolder();
		string source = Path.Combine(Path.GetDirectoryName(typeof(LevelFlowTests).Assembly.Location), "..", "..", "..", "..", "..", "assets");
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(assets, Path.GetRelativePath(source, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		string goal = Path.Combine(assets, "Scenes", "Sector_1_1", "Objective_Goal.prefab");
		string start = File.ReadAllText(Path.Combine(assets, "Scenes", "Sector_1_1", "MonsterStart.prefab"));
		string position = start.Substring(start.IndexOf("\"position\""));
		position = position.Substring(0, position.IndexOf(']') + 1);
		string text = File.ReadAllText(goal);
		int at = text.IndexOf("\"position\"");
		File.WriteAllText(goal, text.Substring(0, at) + position + text.Substring(text.IndexOf(']', at) + 1));
		return assets;
	}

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
}
