using System.IO;
using System.Linq;
using Xunit;

// A dialog trigger or a tutorial popup controller placed in a scene starts once the scene's objects are ready.
public class SceneTutorialTests
{
	/// <summary>From the main menu by the CSR console: the scene a_scene.</summary>
	static string[] To(string a_scene)
	{
		return PlayerRun.OPEN_CONSOLE.Concat(new[] { "type CSR_Menu/input loadscene " + a_scene, "frames 200", "show" }).ToArray();
	}

	/// <summary>
	/// A first run on a_data (its next run starts at the main menu) by a_to shows a_window with a_text; a_close ends it, which
	/// marks a_id seen and saves it at once; a second run on the same data folder reaches a_shown without it.
	/// </summary>
	static void ShowsOnceThenNotAgainAfterARestart(string a_data, string[] a_to, string a_window, string a_text, string[] a_close, int a_id, string a_shown)
	{
		string first = PlayerRun.Run(a_data, new[] { "frames 150" }.Concat(a_to).Concat(a_close).Concat(new[] { "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", first);
		string[] shows = first.Split("> show");
		Assert.Contains(a_window + "/contents/label_text \"" + a_text + "\"", shows[1]);
		Assert.DoesNotContain(a_window, shows[2]);
		Assert.Contains(a_shown, shows[2]);
		Assert.Matches("\"m_tutorialsSeen\":\\[[^\\]]*\"" + a_id + "\"", File.ReadAllText(Directory.GetFiles(a_data, "Persist_*.json").Single()).Replace(" ", string.Empty));

		string second = PlayerRun.Run(a_data, new[] { "frames 150" }.Concat(a_to).Concat(new[] { "quit" }).ToArray());
		Assert.Contains(a_shown, second);
		Assert.DoesNotContain(a_window, second);
	}

	[Fact]
	public void ASceneDialogTriggerPlaysItsDialogOnceAndASeenOneIsNotPlayedAgainAfterARestart()
	{
		// The map's trigger (id 1) plays its one line on the way from the cave once the second sector is open (the first one won).
		ShowsOnceThenNotAgainAfterARestart(GameFolders.AfterFirstWin(), new[] { "click button_play", "frames 120", "click button_map", "frames 120", "show" },
			"UI_DialogBoxInstructional", "Helicopters patrol this sector. Watch the skies!", PlayerRun.MAP_DIALOG, 1, "GlobalMapManager/Pins/Sector_2 [button]");
	}

	[Fact]
	public void ASceneTutorialPopupShowsItsTextAndClosedOnceIsNotShownAgainAfterARestart()
	{
		// The global map's controller (id 2) starts at once with one text step.
		ShowsOnceThenNotAgainAfterARestart(GameFolders.AtMainMenu(), To("GlobalMap"), "UI_InstructionPopup", "Tap a sector to see what waits there and to play it.",
			new[] { "click UI_InstructionPopup/contents/button_close", "frames 20" }, 2, "GlobalMapManager/Pins/Sector_1 [button]");
	}
}
