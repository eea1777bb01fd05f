using System.IO;
using System.Linq;
using Xunit;

// Job 22: a dialog trigger placed in a scene plays its dialog once the scene's objects are ready.
public class DialogTriggerTests
{
	[Fact]
	public void ASceneDialogTriggerPlaysItsDialogOnceAndASeenOneIsNotPlayedAgainAfterARestart()
	{
		// The first sector gets a trigger (id 77, the level-start dialog's two lines) with the dialog manager beside it.
		string[] options = { "--assets", PlayerRun.CopyAssets(Path.Combine("Scenes", "Sector_1_1", "TestDialogTrigger.prefab"), a_none => @"{
			""name"": ""TestDialogTrigger"",
			""components"": [{""type"": ""CoreObjectTemplate""}, {""type"": ""DialogManagerBehaviorTemplate""},
				{""type"": ""DialogTrigger"", ""fields"": {""m_id"": 77, ""m_dialogToPlay"": {""asset"": ""Prefabs/Data/DialogData/Dialog_Sector_1_1_Start.prefab""}}}]}") };
		string[] toSector = PlayerRun.OPEN_CONSOLE.Concat(new[] { "type CSR_Menu/input loadscene LevelSelect", "frames 20",
			"click grid_zone1/UI_HackSectorButton(Clone)_0", "frames 60", "show" }).ToArray();
		string data = PlayerRun.NewDataFolder();

		string first = PlayerRun.RunWith(options, data, PlayerRun.TO_MAIN_MENU.Concat(toSector).Concat(new[] {
			"click UI_DialogBoxInstructional/button_next", "frames 20", "click UI_DialogBoxInstructional/button_next", "frames 20", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", first);
		string[] shows = first.Split("> show");
		Assert.Contains("UI_DialogBoxInstructional/contents/label_text \"The town ahead is full of soldiers.\"", shows[1]);
		Assert.DoesNotContain("UI_DialogBoxInstructional", shows[2]);
		// Finishing it marks its id seen and saves at once.
		Assert.Contains("\"m_tutorialsSeen\":[\"77\"]", File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()).Replace(" ", string.Empty));

		string second = PlayerRun.RunWith(options, data, new[] { "frames 150" }.Concat(toSector).Concat(new[] { "quit" }).ToArray());
		Assert.Contains("UI_SectorPlayButton [button]", second);
		Assert.DoesNotContain("UI_DialogBoxInstructional", second);
	}
}
