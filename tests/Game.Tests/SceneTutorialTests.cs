using System.IO;
using System.Linq;
using Xunit;

// Job 22: a dialog trigger or a tutorial popup controller placed in a scene starts once the scene's objects are ready.
public class SceneTutorialTests
{
	/// <summary>From the main menu: the first sector by the builder level select, shown in its preview.</summary>
	static readonly string[] TO_SECTOR = PlayerRun.OPEN_CONSOLE.Concat(new[] { "type CSR_Menu/input loadscene LevelSelect", "frames 20",
		"click grid_zone1/UI_HackSectorButton(Clone)_0", "frames 60", "show" }).ToArray();

	/// <summary>
	/// A first run on a_assets shows a_window with a_text in the sector; a_close ends it, which marks a_id seen and saves it at
	/// once; a second run on the same data folder reaches the sector without it.
	/// </summary>
	static void ShowsOnceThenNotAgainAfterARestart(string a_assets, string a_window, string a_text, string[] a_close, int a_id)
	{
		string[] options = { "--assets", a_assets };
		string data = PlayerRun.NewDataFolder();
		string first = PlayerRun.RunWith(options, data, PlayerRun.TO_MAIN_MENU.Concat(TO_SECTOR).Concat(a_close).Concat(new[] { "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", first);
		string[] shows = first.Split("> show");
		Assert.Contains(a_window + "/contents/label_text \"" + a_text + "\"", shows[1]);
		Assert.DoesNotContain(a_window, shows[2]);
		Assert.Contains("\"m_tutorialsSeen\":[\"" + a_id + "\"]", File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()).Replace(" ", string.Empty));

		string second = PlayerRun.RunWith(options, data, new[] { "frames 150" }.Concat(TO_SECTOR).Concat(new[] { "quit" }).ToArray());
		Assert.Contains("UI_SectorPlayButton [button]", second);
		Assert.DoesNotContain(a_window, second);
	}

	[Fact]
	public void ASceneDialogTriggerPlaysItsDialogOnceAndASeenOneIsNotPlayedAgainAfterARestart()
	{
		// The first sector gets a trigger (id 77, the level-start dialog's two lines) with the dialog manager beside it.
		string assets = PlayerRun.CopyAssets(Path.Combine("Scenes", "Sector_1_1", "TestDialogTrigger.prefab"), a_none => @"{
			""name"": ""TestDialogTrigger"",
			""components"": [{""type"": ""CoreObjectTemplate""}, {""type"": ""DialogManagerBehaviorTemplate""},
				{""type"": ""DialogTrigger"", ""fields"": {""m_id"": 77, ""m_dialogToPlay"": {""asset"": ""Prefabs/Data/DialogData/Dialog_Sector_1_1_Start.prefab""}}}]}");
		ShowsOnceThenNotAgainAfterARestart(assets, "UI_DialogBoxInstructional", "The town ahead is full of soldiers.",
			new[] { "click UI_DialogBoxInstructional/button_next", "frames 20", "click UI_DialogBoxInstructional/button_next", "frames 20" }, 77);
	}

	[Fact]
	public void ASceneTutorialPopupShowsItsTextAndClosedOnceIsNotShownAgainAfterARestart()
	{
		// The first sector gets a controller (id 78) that starts at once with one text step; its text key goes into the copy's strings.
		string assets = PlayerRun.CopyAssets(Path.Combine("Scenes", "Sector_1_1", "TestTutorial.prefab"), a_none => @"{
			""name"": ""TestTutorial"", ""components"": [{""type"": ""UIPopupController"", ""fields"": {""m_id"": 78,
				""m_startConditions"": {""m_cache"": [""[{\""_Type\"": \""TimerCondition\""}]""]},
				""m_steps"": [{""text"": {""m_localizationKey"": ""TUTORIAL_TEST""}, ""m_arrowDirection"": ""None""}]}}]}");
		File.AppendAllText(Path.Combine(assets, "Strings", "Global.txt"), "TUTORIAL_TEST\n\nDrag to move your monster.\n");
		ShowsOnceThenNotAgainAfterARestart(assets, "UI_InstructionPopup", "Drag to move your monster.",
			new[] { "click UI_InstructionPopup/contents/button_close", "frames 20" }, 78);
	}
}
