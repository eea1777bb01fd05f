using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// A sector reached by the game's own path (the main menu's Play while the first sector is not
// completed), its scene built from assets/Scenes/Sector_1_1, the preview with its Play button and the HUD;
// then played with the builder level select's team (CSR console: loadscene LevelSelect, first sector button) or,
// with Twister bought in the shop, a team chosen in the preview, the console's logdamage flag making DamageBehavior
// log each hit the monster deals. The HUD's
// fills (health bar, stars, ability cooldown) show what the game computes for the monster's side.
// Sector_1_1 holds a house, a soldier (HUMAN_LOGIC, shoots homing bullets) and a turret (TurretLayerLogic,
// shells); Sector_1_2 (second builder button) holds the death wall.
public class LevelPlayTests
{
	const string HEALTH = "panel_hud_top_left/sprite_main_avatar_health_bar fill=";
	const string ABILITY = "UI_AbilitySlot_Rampage_Shockwave";

	static readonly string[] TO_SECTOR_WITH_TEAM = PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.SectorWithTeam(0)).ToArray();

	static string Run(params string[] a_commands)
	{
		return PlayerRun.Run(PlayerRun.NewDataFolder(), a_commands);
	}

	[Fact]
	public void MainMenuPlayOpensTheFirstSectorInPreviewWithTheHud()
	{
		// The sector's start dialog comes first: two lines, each ended by next.
		string output = Run(PlayerRun.TO_MAIN_MENU.Concat(new[] { "click button_play", "frames 60", "click UI_DialogBoxInstructional/button_next", "frames 20",
			"click UI_DialogBoxInstructional/button_next", "frames 20", "show", "quit" }).ToArray());
		Assert.Contains("StartZone Sector_1_1", output);
		Assert.Contains("Level loaded: Sector_1_1", output);
		Assert.Contains("Anchor_Bottom/UI_SectorPlayButton [button]", output);
		Assert.Contains("panel_hud_top_right/button_game_menu [button]", output);
		Assert.DoesNotContain("Exception:", output);
	}

	[Fact]
	public void TouchAloneBootsPlaysTheFirstSectorPausesAndQuitsTwiceWithOneDebugOverlay()
	{
		// Taps at each control's place: the policy's Accept, the intro's Skip, Play, the start dialog's two lines, the
		// preview's first portrait and Play, the ability, the pause menu's sound and exit, its confirmation; then once more
		// from the preview, where exit needs no confirmation.
		string[] enter = { "tap 640 240", "frames 60", "tap 640 360", "frames 20", "tap 640 360", "frames 20" };
		string[] pauseAndExit = { "tap 1220 660", "frames 10", "tap 640 260", "frames 5" };
		string output = Run(new[] { "frames 30", "tap 790 100", "frames 100", "tap 1080 660", "frames 150" }.Concat(enter)
			.Concat(new[] { "tap 70 320", "frames 5", "tap 640 70", "frames 40", "tap 1200 80", "frames 30", "show", "tap 1220 660", "frames 10", "tap 640 360", "frames 5",
			"tap 640 260", "frames 5", "tap 510 210", "frames 150" }).Concat(enter).Concat(pauseAndExit).Concat(new[] { "frames 150", "show", "quit" }).ToArray());
		string[] shows = output.Split("> show");
		Assert.Matches(Regex.Escape(ABILITY + "/sprite_cooldown fill=") + "0\\.[1-9]", shows[1]);
		Assert.Contains("Volumes: sound 0.00, music 0.00", shows[1]);
		Assert.Equal(2, Regex.Matches(output, "StartZone MainMenu").Count);
		Assert.Single(Regex.Matches(shows[2], "DEBUG_CurrentDisplay\\(Clone\\)/label_scene \"Scene = MainMenu\""));
		Assert.DoesNotContain("id: DIALOG", output);
	}

	[Fact]
	public void ATapOnTheGroundWalksTheMonsterToTheSoldierItThenAttacks()
	{
		// The soldier stands at (15,65), out of the monster's reach from the start (15,15); the tap
		// is on the ground at (15,57). Idle there, the monster picks the soldier up by itself (how soon
		// varies with the side a shoved unit steps to first, a random pick).
		string output = Run(TO_SECTOR_WITH_TEAM.Concat(new[] { "frames 60", "show", "tap 581 183", "frames 120", "show", "quit" }).ToArray());
		string beforeTap = output.Substring(0, output.IndexOf("> tap 581 183"));
		Assert.Contains(HEALTH + "1.00", beforeTap);
		Assert.DoesNotContain("Monster dealt", beforeTap);
		// The tap places the ground marker (UI/Indicator_Pin_Blue); the sector loads every UI prefab it asks for.
		Assert.DoesNotContain("Indicator_Pin_Blue", beforeTap);
		Assert.Contains("Indicator_Pin_Blue texture=indicator_pin_blue", output.Substring(output.IndexOf("> tap 581 183")));
		Assert.DoesNotContain("Unable to load asset - UI/", output);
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

	/// <summary>The monster's health bar fill at each `show` of the output, in order.</summary>
	static float[] HealthFills(string a_output)
	{
		return Regex.Matches(a_output, Regex.Escape(HEALTH) + @"([0-9.]+)").Select(m => float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
	}

	[Fact]
	public void TheAbilityButtonStrikesAroundTheMonsterAndItsCooldownBlocksASecondPressUntilItEnds()
	{
		// The shockwave (30 damage, radius 45, cooldown 4 s) reaches the house 42 away from the start,
		// not the soldier 50 away. The press 1 s later falls in the cooldown; the one 5 s later does not.
		string output = Run(TO_SECTOR_WITH_TEAM.Concat(new[] { "show", "click " + ABILITY, "frames 30", "click " + ABILITY, "frames 30", "show",
			"frames 90", "click " + ABILITY, "frames 30", "tap 450 227", "frames 5", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		Assert.Contains("UI_AbilityConsole/AbilitySlot_1/" + ABILITY + " [button]", output);
		string hit = "DamageBehavior  Monster dealt 30 (30 after modification) to Building_House(Clone) at position (45.0, 0.0, 45.0)";
		string[] parts = output.Split("> click " + ABILITY);
		Assert.Equal(4, parts.Length);
		Assert.Contains(hit, parts[1]);
		Assert.DoesNotContain("Monster dealt", parts[2]);
		Assert.Contains(hit, parts[3]);
		Assert.DoesNotContain("to Soldier(Clone)", output);
		// The cooldown fill shows the time left: about half of the 4 s after 2 s.
		Match fill = Regex.Match(parts[2], Regex.Escape(ABILITY + "/sprite_cooldown fill=") + @"0\.([0-9]+)");
		Assert.True(fill.Success, parts[2]);
		Assert.InRange(int.Parse(fill.Groups[1].Value), 35, 70);
		// Targeted once damaged (60 of 100), the house shows its health bar.
		Assert.Contains("UICamera/UI_HealthBarBuilding/slider_health/sprite_health fill=0.40", parts[3]);
	}

	[Fact]
	public void ASoldierShootsTheMonsterWhichStrikesBackAndTheKillScores()
	{
		// The tap sends the monster to (15,42): within the soldier's range (25), outside the monster's
		// own area of interest (20). The soldier's bullets (20 of 1000 health) draw the monster onto it;
		// the kill scores the soldier's 50 at the first combo level, filling star 2 (1000) to 0.05.
		string output = Run(TO_SECTOR_WITH_TEAM.Concat(new[] { "tap 581 241", "frames 150", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		string afterTap = output.Substring(output.IndexOf("> tap 581 241"));
		float[] fills = HealthFills(afterTap);
		Assert.Single(fills);
		Assert.InRange(fills[0], 0.9f, 0.99f);
		Assert.Equal(0, System.Math.Round((1 - fills[0]) * 1000) % 20);
		Assert.Contains("DamageBehavior  Monster dealt 40 (20 after modification) to Soldier(Clone) at position (15.0, 0.0, 65.0)", afterTap);
		Assert.Contains("Anchor_Center/UI_ScorePlacard/label_score \"+50\"", afterTap);
		Assert.Contains("star_2/sprite_star_2_icon fill=0.05", afterTap);
	}

	[Fact]
	public void ATurretShellsTheMonsterOnlyOnceTheLevelIsUnderWayAndWithinItsRange()
	{
		// The turret stands at (65,15), 50 from the start, range 35, 50 damage a shell, 3 s to reload.
		// Before any input the level has not started; the tap sends the monster to (45,15).
		string output = Run(TO_SECTOR_WITH_TEAM.Concat(new[] { "frames 60", "show", "tap 450 359", "frames 60", "show", "frames 150", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		float[] fills = HealthFills(output);
		Assert.Equal(3, fills.Length);
		Assert.Equal(1f, fills[0]);
		// Shells land one at a time, 50 (0.05 of the bar) each, at most one per 3 s.
		Assert.True(fills[1] == 0.95f || fills[1] == 0.9f, "fill " + fills[1]);
		Assert.True(fills[2] < fills[1] && fills[2] >= 0.8f, "fill " + fills[2]);
		Assert.Equal(0, System.Math.Round((1 - fills[2]) * 1000) % 50);
	}

	[Fact]
	public void TheDeathWallOfTheSecondSectorAdvancesOnceTheLevelStartsAndKillsTheTeam()
	{
		// The wall starts 21 short of the monster (front at z -9, the monster's back at 12) and moves 3 a
		// second along z once the level is under way (here from the ability press; 8 s of preview before
		// it leave the wall where it was): alive after 5 s, killed by 9 s, when the game offers a revive.
		string[] commands = PlayerRun.TO_MAIN_MENU.Concat(new[] {
			"click button_options", "click UI_Options/CSR_BUTTON", "frames 5", "type CSR_Menu/input loadscene LevelSelect", "frames 20",
			"click grid_zone1/UI_HackSectorButton(Clone)_1", "frames 60", "show", "click UI_SectorPlayButton",
			"frames 240", "show",
			"click " + ABILITY, "frames 150", "show", "frames 120", "show", "quit" }).ToArray();
		string output = Run(commands);
		Assert.Contains("Level loaded: Sector_1_2", output);
		string[] shows = output.Split("> show");
		Assert.Equal(5, shows.Length);
		Assert.DoesNotContain("Exception:", output);
		// The preview shows no level HUD.
		Assert.Contains("UI_SectorPlayButton [button]", shows[1]);
		Assert.DoesNotContain(HEALTH, shows[1]);
		Assert.Contains(HEALTH + "1.00", shows[2]);
		string alive = shows[3].Substring(0, shows[3].IndexOf("> frames 120"));
		Assert.Contains(HEALTH + "1.00", alive);
		Assert.DoesNotContain("UI_ReviveMessageBox", alive);
		Assert.Contains(HEALTH + "0.00", shows[4]);
		Assert.Contains("UIRoot/UICamera/UI_ReviveMessageBox/button_yes [button]", shows[4]);
	}

	[Fact]
	public void DamageModifiersApplyBySetThenAddThenMultiplyAndASpentOneHitShieldDropsOut()
	{
		DamageResolver resolver = new DamageResolver();
		resolver.AddModifier(new FlatDamageModifier(new RequirementList(), 2f, DamageModifier.Operator.OP_MULTIPLY));
		resolver.AddModifier(new FlatDamageModifier(new RequirementList(), 10f, DamageModifier.Operator.OP_ADD));
		FlatDamageModifierCount shield = new FlatDamageModifierCount(new RequirementList(), 0f, DamageModifier.Operator.OP_SET, 1);
		resolver.AddModifier(shield);
		DamageFlag flags = DamageFlag.DF_NONE;

		// A preview uses no shield charge: 30 set to 0, plus 10, times 2.
		float damage = 30f;
		resolver.GetDamageModifications(null, ref damage, null, ref flags);
		Assert.Equal(20f, damage);
		damage = 30f;
		resolver.ApplyDamageModifications(null, ref damage, null, ref flags);
		Assert.Equal(20f, damage);
		Assert.True(shield.Expired);

		// The spent shield is skipped by a preview and removed by the next hit: (30 + 10) * 2.
		damage = 30f;
		resolver.GetDamageModifications(null, ref damage, null, ref flags);
		Assert.Equal(80f, damage);
		damage = 30f;
		resolver.ApplyDamageModifications(null, ref damage, null, ref flags);
		Assert.Equal(80f, damage);
		Assert.Empty(resolver.GetModifiersByType<FlatDamageModifierCount>());
		Assert.Equal(2, resolver.GetModifiersByType<FlatDamageModifier>().Count);
	}

	[Fact]
	public void AMonsterUsesTheAbilityEntryOfTheHighestLevelItHasReached()
	{
		AbilityDataTemplate data = new UnityEngine.GameObject("abilities").AddComponent<AbilityDataTemplate>();
		foreach (int level in new[] { 5, 1, 10, 5 })
		{
			data.m_AbilityTemplates.Add(new AbilityInstanceData { m_level = level });
		}
		Assert.Same(data.m_AbilityTemplates[1], data.GetAbilityForLevel(4));
		// Between thresholds the lower one holds; of two entries for one level the first is kept.
		Assert.Same(data.m_AbilityTemplates[0], data.GetAbilityForLevel(7));
		Assert.Same(data.m_AbilityTemplates[2], data.GetAbilityForLevel(12));
		Assert.Null(data.GetAbilityForLevel(0));
	}

	// Sector_1_2 (second builder button) also holds a helicopter (HelicopterMovement, a TurretLayerLogic cannon of
	// 50 a shell, range 35) at (65,75), a mine-laying tank (MineLayerTankLogic, FollowTargetMovement) at (75,25)
	// laying mines (TurretLayerLogic, 30 a blast, range 20) every 2 s, and a depot at (5,25) of 20 health whose
	// DestroyObject drops an atomium pickup (ResourceConsumer, 25) that credits the level's losable atomium.
	static readonly string[] TO_SECTOR_2_WITH_TEAM = PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.SectorWithTeam(1)).ToArray();

	/// <summary>The monster's lost health in points (the bar is 1000) at each `show` after a_marker.</summary>
	static int[] HealthLost(string a_output, string a_marker)
	{
		return HealthFills(a_output.Substring(a_output.IndexOf(a_marker))).Select(f => (int)System.Math.Round((1 - f) * 1000)).ToArray();
	}

	[Fact]
	public void TheHelicopterFliesWithinRangeOfTheMonsterAndShellsIt()
	{
		// The tap sends the monster to (30,50), 43 from where the helicopter starts: beyond its cannon's 35.
		// Shells land only because it flies in (1 a second, shifting sideways at up to 12 once within its band).
		string output = Run(TO_SECTOR_2_WITH_TEAM.Concat(new[] { "tap 516 212", "frames 300", "show", "quit" }).ToArray());
		Assert.Contains("Level loaded: Sector_1_2", output);
		Assert.DoesNotContain("Exception:", output);
		int[] lost = HealthLost(output, "> tap 516 212");
		Assert.Single(lost);
		Assert.True(lost[0] > 0 && lost[0] % 50 == 0, "lost " + lost[0]);
	}

	[Fact]
	public void TheTankLaysMinesAlongItsWayAndTheyBlastTheMonsterNearby()
	{
		// The tap sends the monster to (45,15); the tank drives at it, a mine dropping on each free tile it
		// crosses every 2 s; the mines within 20 of the monster blast it for 30 each.
		string output = Run(TO_SECTOR_2_WITH_TEAM.Concat(new[] { "tap 450 359", "frames 150", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		Assert.Matches(@"Monster dealt 40 \(40 after modification\) to MineLayerTank at position \((5|6)[0-9]\.", output);
		int[] lost = HealthLost(output, "> tap 450 359");
		Assert.Single(lost);
		Assert.True(lost[0] > 0 && lost[0] % 30 == 0 && lost[0] % 50 != 0, "lost " + lost[0]);
	}

	[Fact]
	public void AKilledDepotDropsAnAtomiumPickupCreditedToTheLevelsAtomiumWhenItGoes()
	{
		// The shockwave (30) kills the depot (20); its pickup lasts 2 s, then credits 25.
		string output = Run(TO_SECTOR_2_WITH_TEAM.Concat(new[] { "click " + ABILITY, "frames 30", "show", "frames 60", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		Assert.Contains("Monster dealt 30 (20 after modification) to Depot at position (5.0, 0.0, 25.0)", output);
		string[] shows = output.Split("> show");
		Assert.Equal(3, shows.Length);
		const string ADD = "Anchor_TopLeft/UI_ResourceWindow/button_atomium/label_add ";
		Assert.Contains(ADD + "\"\"", shows[1]);
		Assert.Contains(ADD + "\"+25\"", shows[2]);
		int before = int.Parse(Regex.Match(shows[1], "button_atomium/label_count \"([0-9]+)\"").Groups[1].Value);
		Assert.Contains("button_atomium/label_count \"" + (before + 25) + "\"", shows[2]);
	}

	[Fact]
	public void APoolHandsOutCopiesUpToItsLimitAndAReturnedOneIsFreeAgain()
	{
		// The mine layer gives up while the pool reports no free mines; a prefab never preloaded has no limit.
		PoolManager pool = new PoolManager();
		UnityEngine.GameObject mine = new UnityEngine.GameObject("MinePrefab");
		Assert.Equal(0, pool.ObjectsAvailable((UnityEngine.GameObject)null));
		Assert.Equal(int.MaxValue, pool.ObjectsAvailable(mine));
		pool.PreloadObject(mine, 2);
		Assert.Equal(2, pool.ObjectsAvailable(mine));
		UnityEngine.GameObject first = pool.RequestObject(mine);
		UnityEngine.GameObject second = pool.RequestObject(mine);
		Assert.NotSame(first, second);
		Assert.True(first.activeSelf);
		Assert.Equal(0, pool.ObjectsAvailable(mine));
		Assert.Null(pool.RequestObject(mine));
		pool.ReturnObject(first);
		Assert.False(first.activeSelf);
		Assert.True(pool.IsCurrentlyInPool(first));
		Assert.Equal(1, pool.ObjectsAvailable(mine));
		Assert.Same(first, pool.RequestObject(mine));
	}

	[Fact]
	public void ATornadoLiftsACaughtObjectOntoItsRingCarriesItAlongAndFlingsItFreeOnJettison()
	{
		if (TimerWheel.sm_Instance == null)
		{
			new TimerWheel();
		}
		UnityEngine.GameObject twister = new UnityEngine.GameObject("Tornado");
		twister.transform.position = new UnityEngine.Vector3(10, 0, 10);
		TornadoBehavior tornado = twister.AddComponent<TornadoBehavior>();
		tornado.Start();
		tornado.Update();
		UnityEngine.GameObject soldier = new UnityEngine.GameObject("Caught");
		soldier.transform.position = new UnityEngine.Vector3(30, 0, 10);

		// Lifted by the height (20) and put the radius (20) from the axis, on the far side from where it stood.
		tornado.AddObject(soldier);
		Assert.Equal(new UnityEngine.Vector3(-10, 20, 10), soldier.transform.position);
		Assert.Equal("TornadoRoot", soldier.transform.parent.name);
		tornado.AddObject(soldier);
		Assert.Equal(new UnityEngine.Vector3(-10, 20, 10), soldier.transform.position);

		// The ring follows the tornado: the object keeps its height and its distance from the moved axis.
		twister.transform.position = new UnityEngine.Vector3(40, 0, 40);
		tornado.Update();
		UnityEngine.Vector3 fromAxis = soldier.transform.position - twister.transform.position;
		Assert.Equal(20f, fromAxis.y, 3);
		Assert.Equal(20f, new UnityEngine.Vector2(fromAxis.x, fromAxis.z).magnitude, 3);

		// Jettisoned, it leaves the ring where it is (no DataCacheBehavior to jump with) and is no longer carried.
		tornado.JettisonObjects();
		Assert.Null(soldier.transform.parent);
		twister.transform.position = new UnityEngine.Vector3(0, 0, 0);
		UnityEngine.Vector3 left = soldier.transform.position;
		tornado.Update();
		Assert.Equal(left, soldier.transform.position);
	}

	/// <summary>
	/// From a folder whose player bought Twister (Rampage's basic attack and the Tornado ability) in the shop: the
	/// console's logdamage flag, then the first sector by the main menu's Play (its start dialog read), with Twister alone or, a_benched, Rampage
	/// and Twister on the bench (the sector's teleporter gives two monster slots), then a_commands.
	/// </summary>
	static string RunWithTwister(bool a_benched, params string[] a_commands)
	{
		string[] team = a_benched ? new[] { "click Grid/UI_CharacterPortrait_000", "frames 5", "click Grid/UI_CharacterPortrait_001", "frames 5" } : new[] { "click Grid/UI_CharacterPortrait_001", "frames 5" };
		return PlayerRun.Run(GameFolders.WithTwister(), new[] { "frames 150" }.Concat(PlayerRun.OPEN_CONSOLE).Concat(new[] { "type CSR_Menu/input logdamage true",
			"click CSR_Menu/button_close", "click UI_Options/button_close", "click button_play", "frames 60" }).Concat(PlayerRun.START_DIALOG).Concat(team).Concat(new[] { "click UI_SectorPlayButton", "frames 60" })
			.Concat(a_commands).ToArray());
	}

	[Fact]
	public void TwistersTornadoDrawsTheFarSoldierOntoItsRingThenSinksAndKillsIt()
	{
		// Twister's Tornado (Prefabs/Abilities/Twister_Tornado: an area of radius 55 for 1 s whose effect on each soldier
		// in it is a DrawToTornadoResult) from the start (15,15). The soldier at (15,65) is drawn in from 50 away, out of Twister's reach: it rides the ring (radius 20,
		// 20 up) for 3 s, sinks towards Twister for 2 s, and is then killed, at full health (60), by KillObject's
		// 99999999 damage, above the ground by Twister.
		const string TORNADO = "UI_AbilitySlot_Twister_Tornado";
		string output = RunWithTwister(false, "click " + TORNADO, "frames 30", "show", "frames 200", "quit");
		Assert.DoesNotContain("Exception:", output);
		string[] parts = output.Split("> frames 200");
		Assert.Equal(2, parts.Length);
		Assert.Matches(Regex.Escape(TORNADO + "/sprite_cooldown fill=") + @"0\.8[5-9]", parts[0]);
		Assert.DoesNotContain("dealt 100000000", parts[0]);
		Match kill = Regex.Match(parts[1], @"DamageBehavior  Monster dealt 100000000 \(60 after modification\) to Soldier\(Clone\) at position \(([-0-9.]+), ([-0-9.]+), ([-0-9.]+)\)");
		Assert.True(kill.Success, parts[1]);
		float[] at = Enumerable.Range(1, 3).Select(i => float.Parse(kill.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		Assert.InRange(at[1], 1f, 19f);
		Assert.InRange(new UnityEngine.Vector2(at[0] - 15, at[2] - 15).magnitude, 0f, 20f);
	}

	[Fact]
	public void ABenchMonsterSwapsInOnItsAvatarAndTheTeleportersCooldownRefusesASwapUntilItEnds()
	{
		// The bench avatar swaps Twister in (Rampage's shockwave button goes with Rampage) and Twister's tornado button
		// takes a press (8 s cooldown); a bench press 3 s later falls in the 10 s cooldown; one after it swaps Rampage
		// back and starts the cooldown again; the camera follows it within the map's bounds, so a tap on the house attacks it (or a soldier on the way).
		const string BENCH = "panel_hud_bottom_left/UI_MonsterAvatars/bench_monster_1";
		string output = RunWithTwister(true, "show", "click " + BENCH, "frames 30", "click UI_AbilitySlot_Twister_Tornado", "show", "frames 60", "click " + BENCH, "frames 30", "show",
			"frames 210", "click " + BENCH, "frames 5", "show", "frames 30", "tap 450 227", "frames 90", "quit");
		Assert.DoesNotContain("Exception:", output);
		string[] shows = output.Split("> show");
		Assert.Equal(5, shows.Length);
		Assert.Contains(BENCH + " [button]", shows[1]);
		Assert.Contains(BENCH + "/sprite_monster_cooldown fill=0.00", shows[1]);
		Assert.Contains(ABILITY + " [button]", shows[1]);
		Assert.DoesNotContain(ABILITY, shows[2]);
		Assert.Contains(BENCH + "/sprite_monster_cooldown fill=0.90", shows[2]);
		Assert.DoesNotContain(ABILITY, shows[3]);
		Assert.Contains(BENCH + "/sprite_monster_cooldown fill=0.59", shows[3]);
		Assert.Contains("UI_AbilitySlot_Twister_Tornado/sprite_cooldown fill=0.63", shows[3]);
		Assert.Contains(ABILITY + " [button]", shows[4]);
		Assert.Contains(BENCH + "/sprite_monster_cooldown fill=0.98", shows[4]);
		Assert.Matches(@"Monster dealt 40 \(\d+ after modification\) to (Building_House|Soldier)", shows[4]);
	}

	[Fact]
	public void ASwappedInMonsterTakesThePlaceOfTheOneItReplaces()
	{
		// Rampage walks to the house (45,45) and hits it; Twister swapped in there draws the soldier (15,65) in with its
		// tornado and kills it by the house, not by the start (15,15) where Twister was benched.
		string output = RunWithTwister(true, "tap 450 227", "frames 75", "click panel_hud_bottom_left/UI_MonsterAvatars/bench_monster_1", "frames 5", "click UI_AbilitySlot_Twister_Tornado",
			"frames 200", "quit");
		Assert.Contains("to Building_House(Clone)", output);
		Match kill = Regex.Match(output, @"Monster dealt 100000000 \(60 after modification\) to Soldier\(Clone\) at position \(([-0-9.]+), [-0-9.]+, ([-0-9.]+)\)");
		Assert.True(kill.Success, output);
		Assert.InRange(new UnityEngine.Vector2(float.Parse(kill.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) - 45,
			float.Parse(kill.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture) - 45).magnitude, 0f, 25f);
	}

	[Fact]
	public void APinchZoomsTheCameraInSoTheSameScreenPointFallsOnAnotherPartOfTheGround()
	{
		// Closing two fingers from 400 to 40 pixels lowers the camera from 150 to 114 (0.1 a pixel). Screen point
		// (633,199) then lies on the house; unzoomed it lies on the ground at (2,55), by the soldier.
		string output = Run(TO_SECTOR_WITH_TEAM.Concat(new[] { "pinch 640 360 0.1", "frames 30", "tap 633 199", "frames 75", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		Assert.Contains("DamageBehavior  Monster dealt 40 (40 after modification) to Building_House(Clone) at position (45.0, 0.0, 45.0)", output);
		Assert.DoesNotContain("to Soldier(Clone)", output);
	}
}
