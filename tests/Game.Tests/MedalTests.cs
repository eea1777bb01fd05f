using System.IO;
using System.Linq;
using Xunit;

// The monster medal: the first sector's medal (an AllForOneObjective marked m_isMonsterMedal, "Finish
// without losing a monster") opens once the sector holds three stars. Its HUD icon (MonsterMedalIcon) appears
// after the preview and goes when the medal fails (EVENT_ON_MONSTER_MEDAL_FAILED), with the in-game message.
public class MedalTests
{
	const string ICON = "panel_hud_top/UI_MonsterMedal/sprite_medal_icon fill=1.00";

	[Fact]
	public void AThreeStarredSectorShowsTheMedalIconAfterThePreviewAndLosingAMonsterHidesIt()
	{
		// A copy of the assets whose first sector gives three stars for any score; run 1 wins it at once
		// (goal zone on the monsters' start; its end dialog skipped), run 2 plays it with a death wall behind the start.
		string assets = PlayerRun.CopyAssets(Path.Combine("Prefabs", "Data", "SectorData", "Zone1_Sector001.prefab"),
			a_text => a_text.Replace("\"m_threeStarMinimumScore\": 2500", "\"m_threeStarMinimumScore\": 0"));
		string goal = Path.Combine(assets, "Scenes", "Sector_1_1", "Objective_Goal.prefab");
		string shippedGoal = File.ReadAllText(goal);
		File.WriteAllText(goal, shippedGoal.Replace("[75, 0, 75]", "[15, 0, 15]"));
		string data = PlayerRun.NewDataFolder();
		string first = PlayerRun.RunWith(new[] { "--assets", assets }, data, PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.SectorWithTeam(0))
			.Concat(new[] { "frames 240", "click UI_DialogBoxInstructional/button_skip", "frames 150", "click UI_VictoryBanner/button_continue", "frames 60", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", first);
		Assert.Contains("\"m_sceneName\":\"Sector_1_1\",\"m_sectorState\":\"Completed\",\"m_starsChanged\":\"True\",\"m_firstComplete\":\"True\",\"m_playedDialog\":\"False\",\"m_starCount\":\"3\"",
			File.ReadAllText(Directory.GetFiles(data, "Persist_*.json").Single()).Replace(" ", string.Empty));

		File.WriteAllText(goal, shippedGoal);
		File.WriteAllText(Path.Combine(assets, "Scenes", "Sector_1_1", "TestDeathWall.prefab"), @"{
			""name"": ""TestDeathWall"", ""position"": [15, 0, 5],
			""components"": [
				{""type"": ""BoxCollider"", ""fields"": {""isTrigger"": true, ""size"": [10, 8, 1]}},
				{""type"": ""DeathWallBehavior"", ""fields"": {""m_speed"": 20, ""m_width"": 10, ""m_reviveDelay"": 1}}],
			""children"": [{""name"": ""fx_cb_deathwall_blaster_left""}, {""name"": ""fx_cb_deathwall_blaster_right""}]}");
		string second = PlayerRun.RunWith(new[] { "--assets", assets }, data, new[] { "frames 150" }.Concat(PlayerRun.SectorWithTeam(0).SkipLast(2)).Concat(new[] {
			"show", "click UI_SectorPlayButton", "frames 40", "show", "click UI_AbilitySlot_Rampage_Shockwave", "frames 30", "show",
			"click UI_ReviveMessageBox/button_yes", "frames 90", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", second);
		string[] shows = second.Split("> show");
		Assert.Equal(5, shows.Length);
		// The preview names the medal's challenge; the icon waits for Play.
		Assert.Contains("UI_PreviewObjective/MonsterMedal/label_medal \"Finish without losing a monster.\"", shows[1]);
		Assert.DoesNotContain(ICON + "\n", shows[1].Replace("\r", string.Empty));
		// After Play the icon is shown and the challenge is announced.
		Assert.Contains(ICON + "\n", shows[2].Replace("\r", string.Empty));
		Assert.Contains("UI_InGameMessage/label_message \"Finish without losing a monster.\"", shows[2]);
		// The wall kills the monster: the medal fails, the icon goes and (revived) its loss is announced.
		Assert.Contains("panel_hud_top_left/sprite_main_avatar_health_bar fill=0.00", shows[3]);
		Assert.Contains(ICON + " (hidden)", shows[3]);
		Assert.Contains(ICON + " (hidden)", shows[4]);
		Assert.Contains("UI_InGameMessage/label_message \"Monster medal lost!\"", shows[4]);
	}
}
