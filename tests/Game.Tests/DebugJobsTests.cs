using System.IO;
using System.Linq;
using Xunit;

// The CSR console (enabled by StreamingAssets/CSRCommands.xml, opened from the options' CSR button)
// and the builder level select (HackSectorList in the LevelSelect scene).
public class DebugJobsTests
{
	[Fact]
	public void TheConsoleRunsTypedCommandsAndTheirEffectsStay()
	{
		string data = PlayerRun.NewDataFolder();
		// A tap on the input (640,50) focuses it, leaving the console open; the close (1230,670) is tapped too. Taps on
		// empty parts of the console (340,460 and 310,100) reach nothing behind it: not the options' sound and privacy buttons.
		string output = PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.OPEN_CONSOLE).Concat(new[] { "tap 640 50", "frames 2", "tap 340 460", "tap 310 100", "frames 5",
			"type CSR_Menu/input skipdialogs", "type CSR_Menu/input /SetResource resource_basic 777", "type CSR_Menu/input setresource gold x",
			"type CSR_Menu/input nope", "show", "tap 1230 670", "frames 2", "show", "quit" }).ToArray());
		Assert.Contains("CSRConfig finished - CSRFileExists[Yes] CSREnabled[True] CommandCount[8]", output);
		Assert.Contains("\"[00FF00]AlwaysSkipDialogs = True\"", output);
		Assert.Contains("\"[00FF00]RESOURCE_BASIC = 777\"", output);
		Assert.Contains("\"[FF0000][ERROR][FFFFFF]Usage: setresource RESOURCE_BASIC|RESOURCE_PREMIUM|RESOURCE_ENERGY COUNT - set a balance\"", output);
		Assert.Contains("\"[FF0000][ERROR][FFFFFF]No command for arg - nope\"", output);
		Assert.DoesNotContain("icon_sound_off", output);
		Assert.DoesNotContain("UI_PrivacyPolicy", output.Substring(output.IndexOf("> tap 340 460")));
		// The main menu's frame rate overlay.
		Assert.Contains("UICamera/FPSDisplay/label_current \"CUR = 30.00\"", output);
		Assert.Contains("UICamera/FPSDisplay/label_scene \"Scene = MainMenu\"", output);
		// Closing removes the console.
		string afterClose = output.Substring(output.LastIndexOf("> show"));
		Assert.DoesNotContain("CSR_Menu", afterClose);

		// The flag is kept in the player prefs and the balance in the saved player data.
		Assert.Contains("\"Debug_SkipDialog\": \"True\"", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
		string save = File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single());
		Assert.Contains("\"m_basicCurrency\":\"777\"", save.Replace(" ", string.Empty));
	}

	[Fact]
	public void WithoutTheCommandFileTheConsoleStaysOff()
	{
		// A copy of the assets without StreamingAssets/CSRCommands.xml.
		string assets = PlayerRun.CopyAssets();
		File.Delete(Path.Combine(assets, "StreamingAssets", "CSRCommands.xml"));
		string output = PlayerRun.RunWith(new[] { "--assets", assets }, PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.OPEN_CONSOLE).Concat(new[] { "show", "quit" }).ToArray());
		Assert.Contains("CSRConfig finished - CSRFileExists[No] CSREnabled[False] CommandCount[0]", output);
		Assert.Contains("UI_Options/button_close [button]", output);
		Assert.Contains("error: no active object to click at UI_Options/CSR_BUTTON", output);
		Assert.DoesNotContain("CSR_Menu", output);
	}

	[Fact]
	public void TheBuilderLevelSelectListsSectorsAndStartsOneWithItsMonsters()
	{
		string data = PlayerRun.NewDataFolder();
		string output = PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.OPEN_CONSOLE).Concat(new[] {
			"type CSR_Menu/input loadscene LevelSelect", "frames 20", "show", "click LevelSelect/Button_Zone2", "frames 5", "show", "click LevelSelect/Button_Zone1", "frames 5",
			"click grid_zone1/UI_HackSectorButton(Clone)_0", "frames 10", "quit" }).ToArray());
		Assert.Contains("MonsterClient   Level loaded: LevelSelect", output);
		Assert.Contains("LevelSelect/grid_zone1/UI_HackSectorButton(Clone)_0/label \"1\"", output);
		Assert.Contains("LevelSelect/grid_zone1/UI_HackSectorButton(Clone)_1/label \"2\"", output);
		// The Zone 2 page lists Sector_2_1, numbered on from 30.
		Assert.Contains("LevelSelect/grid_zone2/UI_HackSectorButton(Clone)_0/label \"31\"", output.Split("> show")[2]);
		// The boot scene's debug overlay came along and names the new scene.
		Assert.Contains("UICamera/DEBUG_CurrentDisplay(Clone)/label_scene \"Scene = LevelSelect\"", output);
		Assert.Contains("StartZone Sector_1_1", output);
		// The sector's preset monster is the selected one.
		string save = File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single());
		Assert.Contains("\"m_previousMonsters\":[\"Rampage\"]", save.Replace(" ", string.Empty));
	}

	[Fact]
	public void OnlyEntriesNamingACommandFunctionRegister()
	{
		MonsterCSRCommands commands = new MonsterCSRCommands();
		Assert.False(commands.RegisterCommand(null));
		Assert.False(commands.RegisterCommand(new CSRCommandEntry { m_command = "x", m_functionName = null }));
		Assert.False(commands.RegisterCommand(new CSRCommandEntry { m_command = "x", m_functionName = "NoSuchFunction" }));
		// A helper that is not a command function (wrong signature) is refused too.
		Assert.False(commands.RegisterCommand(new CSRCommandEntry { m_command = "x", m_functionName = "ReadFlag" }));
		Assert.Equal(0, commands.CommandCount);

		Assert.True(commands.RegisterCommand(new CSRCommandEntry { m_command = "LoadSceneTest", m_functionName = "LoadScene", m_helpText = "loadscenetest SCENE" }));
		Assert.Equal(1, commands.CommandCount);
		// A missing argument answers with the entry's help text and starts nothing.
		CommandResult result = CommandProcessor.ProcessCommand("loadscenetest");
		Assert.Equal(CommandReturnType.ERROR, result.m_returnType);
		Assert.Equal("Usage: loadscenetest SCENE", result.m_result);
		CommandProcessor.UnregisterCommand("LoadSceneTest");
	}
}
