using System.Linq;
using Xunit;

// Jobs 16-18: a sector reached by the game's own path (the main menu's Play while the first sector is not
// completed), its scene built from assets/Scenes/Sector_1_1, the preview with its Play button and the HUD.
public class LevelPlayTests
{
	[Fact]
	public void MainMenuPlayOpensTheFirstSectorInPreviewWithTheHud()
	{
		string data = PlayerRun.NewDataFolder();
		string output = PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "click button_play", "frames 60", "show", "quit" }).ToArray());
		Assert.Contains("StartZone Sector_1_1", output);
		Assert.Contains("Level loaded: Sector_1_1", output);
		Assert.Contains("Anchor_Bottom/UI_SectorPlayButton [button]", output);
		Assert.Contains("panel_hud_top_right/button_game_menu [button]", output);
		Assert.DoesNotContain("Exception:", output);
	}
}
