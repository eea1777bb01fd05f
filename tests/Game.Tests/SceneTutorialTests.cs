using System.IO;
using System.Linq;
using Xunit;

// Job 22: a dialog trigger or a tutorial popup controller placed in a scene starts once the scene's objects are ready.
public class SceneTutorialTests
{
	/// <summary>From the main menu by the CSR console: the scene a_scene, or with a_button the builder level select's sector button a_button.</summary>
	static string[] To(string a_scene, string a_button = null)
	{
		string[] commands = { "type CSR_Menu/input loadscene " + a_scene, a_button == null ? "frames 200" : "frames 20" };
		if (a_button != null)
		{
			commands = commands.Concat(new[] { "click grid_zone1/UI_HackSectorButton(Clone)_" + a_button, "frames 60" }).ToArray();
		}
		return PlayerRun.OPEN_CONSOLE.Concat(commands).Concat(new[] { "show" }).ToArray();
	}

	/// <summary>
	/// A first run by a_to shows a_window with a_text; a_close ends it, which marks a_id seen and saves it at once; a second
	/// run on the same data folder reaches a_shown without it.
	/// </summary>
	static void ShowsOnceThenNotAgainAfterARestart(string[] a_to, string a_window, string a_text, string[] a_close, int a_id, string a_shown)
	{
		string data = PlayerRun.NewDataFolder();
		string first = PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(a_to).Concat(a_close).Concat(new[] { "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", first);
		string[] shows = first.Split("> show");
		Assert.Contains(a_window + "/contents/label_text \"" + a_text + "\"", shows[1]);
		Assert.DoesNotContain(a_window, shows[2]);
		Assert.Contains(a_shown, shows[2]);
		Assert.Contains("\"m_tutorialsSeen\":[\"" + a_id + "\"]", File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()).Replace(" ", string.Empty));

		string second = PlayerRun.Run(data, new[] { "frames 150" }.Concat(a_to).Concat(new[] { "quit" }).ToArray());
		Assert.Contains(a_shown, second);
		Assert.DoesNotContain(a_window, second);
	}

	[Fact]
	public void ASceneDialogTriggerPlaysItsDialogOnceAndASeenOneIsNotPlayedAgainAfterARestart()
	{
		// The second sector's trigger (id 1) plays its one line over the preview.
		ShowsOnceThenNotAgainAfterARestart(To("LevelSelect", "1"), "UI_DialogBoxInstructional", "Helicopters patrol this sector. Watch the skies!",
			new[] { "click UI_DialogBoxInstructional/button_next", "frames 20" }, 1, "UI_SectorPlayButton [button]");
	}

	[Fact]
	public void ASceneTutorialPopupShowsItsTextAndClosedOnceIsNotShownAgainAfterARestart()
	{
		// The global map's controller (id 2) starts at once with one text step.
		ShowsOnceThenNotAgainAfterARestart(To("GlobalMap"), "UI_InstructionPopup", "Tap a sector to see what waits there and to play it.",
			new[] { "click UI_InstructionPopup/contents/button_close", "frames 20" }, 2, "GlobalMapManager/Pins/Sector_1 [button]");
	}
}
