using System.Linq;
using Xunit;

// Jobs 16-18: a sector reached by the game's own path (the main menu's Play while the first sector is not
// completed), its scene built from assets/Scenes/Sector_1_1, the preview with its Play button and the HUD;
// then played with the builder level select's team (CSR console: loadscene LevelSelect, first sector button),
// the console's logdamage flag making DamageBehavior log each hit the monster deals.
public class LevelPlayTests
{
	static readonly string[] TO_SECTOR_WITH_TEAM = PlayerRun.TO_MAIN_MENU.Concat(new[] {
		"click button_options", "click UI_Options/CSR_BUTTON", "frames 5", "type CSR_Menu/input logdamage true",
		"type CSR_Menu/input loadscene LevelSelect", "frames 20", "click grid_zone1/UI_HackSectorButton(Clone)_0", "frames 60",
		"click UI_SectorPlayButton", "frames 60" }).ToArray();

	/// <summary>Runs the start program against a server stand-in of this test's own, on a free port.</summary>
	static string Run(params string[] a_commands)
	{
		Server.GameServer server = new Server.GameServer();
		server.Start(Server.GameServer.FreePort());
		try
		{
			return PlayerRun.RunWith(new[] { "--port", server.Port.ToString() }, PlayerRun.NewDataFolder(), a_commands);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void MainMenuPlayOpensTheFirstSectorInPreviewWithTheHud()
	{
		string output = Run(PlayerRun.TO_MAIN_MENU.Concat(new[] { "click button_play", "frames 60", "show", "quit" }).ToArray());
		Assert.Contains("StartZone Sector_1_1", output);
		Assert.Contains("Level loaded: Sector_1_1", output);
		Assert.Contains("Anchor_Bottom/UI_SectorPlayButton [button]", output);
		Assert.Contains("panel_hud_top_right/button_game_menu [button]", output);
		Assert.DoesNotContain("Exception:", output);
	}

	[Fact]
	public void ATapOnTheGroundWalksTheMonsterToTheSoldierItThenAttacks()
	{
		// The soldier stands at (15,65), out of the monster's reach from the start (15,15); the tap
		// is on the ground at (15,57). Idle there, the monster picks the soldier up by itself.
		string output = Run(TO_SECTOR_WITH_TEAM.Concat(new[] { "frames 60", "show", "tap 581 183", "frames 60", "quit" }).ToArray());
		string beforeTap = output.Substring(0, output.IndexOf("> tap 581 183"));
		Assert.Contains("panel_hud_bottom_left/UI_MonsterAvatars/bench_monster_1 [button]", beforeTap);
		Assert.DoesNotContain("Monster dealt", beforeTap);
		Assert.Contains("DamageBehavior  Monster dealt 40 (40 after modification) to Soldier(Clone) at position (15.0, 0.0, 65.0)", output);
	}

	[Fact]
	public void ATapOnABuildingSendsTheMonsterToItAndEachHitDamagesIt()
	{
		// The house (100 health) stands on tile (4,4), centre (45,45); the basic attack deals 40.
		string output = Run(TO_SECTOR_WITH_TEAM.Concat(new[] { "tap 450 227", "frames 75", "quit" }).ToArray());
		Assert.Contains("DamageBehavior  Monster dealt 40 (40 after modification) to Building_House(Clone) at position (45.0, 0.0, 45.0)", output);
		Assert.DoesNotContain("to Soldier(Clone)", output);
	}
}
