using System.IO;
using System.Linq;
using Xunit;

// Job 22: a dialog trigger or a tutorial popup controller placed in a scene starts once the scene's objects are ready.
public class SceneTutorialTests
{
	/// <summary>From the main menu: the first sector by the builder level select, shown in its preview.</summary>
	static readonly string[] TO_SECTOR = PlayerRun.OPEN_CONSOLE.Concat(new[] { "type CSR_Menu/input loadscene LevelSelect", "frames 20",
		"click grid_zone1/UI_HackSectorButton(Clone)_0", "frames 60", "show" }).ToArray();

	[Fact]
	public void ASceneDialogTriggerPlaysItsDialogOnceAndASeenOneIsNotPlayedAgainAfterARestart()
	{
		// The first sector gets a trigger (id 77, the level-start dialog's two lines) with the dialog manager beside it.
		string[] options = { "--assets", PlayerRun.CopyAssets(Path.Combine("Scenes", "Sector_1_1", "TestDialogTrigger.prefab"), a_none => @"{
			""name"": ""TestDialogTrigger"",
			""components"": [{""type"": ""CoreObjectTemplate""}, {""type"": ""DialogManagerBehaviorTemplate""},
				{""type"": ""DialogTrigger"", ""fields"": {""m_id"": 77, ""m_dialogToPlay"": {""asset"": ""Prefabs/Data/DialogData/Dialog_Sector_1_1_Start.prefab""}}}]}") };
		string data = PlayerRun.NewDataFolder();

		string first = PlayerRun.RunWith(options, data, PlayerRun.TO_MAIN_MENU.Concat(TO_SECTOR).Concat(new[] {
			"click UI_DialogBoxInstructional/button_next", "frames 20", "click UI_DialogBoxInstructional/button_next", "frames 20", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", first);
		string[] shows = first.Split("> show");
		Assert.Contains("UI_DialogBoxInstructional/contents/label_text \"The town ahead is full of soldiers.\"", shows[1]);
		Assert.DoesNotContain("UI_DialogBoxInstructional", shows[2]);
		// Finishing it marks its id seen and saves at once.
		Assert.Contains("\"m_tutorialsSeen\":[\"77\"]", File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()).Replace(" ", string.Empty));

		string second = PlayerRun.RunWith(options, data, new[] { "frames 150" }.Concat(TO_SECTOR).Concat(new[] { "quit" }).ToArray());
		Assert.Contains("UI_SectorPlayButton [button]", second);
		Assert.DoesNotContain("UI_DialogBoxInstructional", second);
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
		string[] options = { "--assets", assets };
		string data = PlayerRun.NewDataFolder();

		string first = PlayerRun.RunWith(options, data, PlayerRun.TO_MAIN_MENU.Concat(TO_SECTOR).Concat(new[] {
			"click UI_InstructionPopup/contents/button_close", "frames 20", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", first);
		string[] shows = first.Split("> show");
		Assert.Contains("UI_InstructionPopup/contents/label_text \"Drag to move your monster.\"", shows[1]);
		Assert.DoesNotContain("UI_InstructionPopup", shows[2]);
		// Closing its last step marks the id seen and saves it.
		Assert.Contains("\"m_tutorialsSeen\":[\"78\"]", File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()).Replace(" ", string.Empty));

		string second = PlayerRun.RunWith(options, data, new[] { "frames 150" }.Concat(TO_SECTOR).Concat(new[] { "quit" }).ToArray());
		Assert.Contains("UI_SectorPlayButton [button]", second);
		Assert.DoesNotContain("UI_InstructionPopup", second);
	}
}
