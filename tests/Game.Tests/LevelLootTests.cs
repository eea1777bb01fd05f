using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Creeplings dropped from the HUD's creepling slot (the first sector by the map) and netted by the second
// sector's animal control, and, in a level reached by the builder level select, the treasure chest of the second sector
// (tile (4,4), centre (45,45), 80 health, atomium only: 25 coins).
public class LevelLootTests
{
	const string SLOT = "UI_Creeplings/slot_1";

	static string Run(string a_data, params string[] a_commands)
	{
		return PlayerRun.Run(a_data, a_commands);
	}

	static JObject ReadSave(string a_data, out string a_file)
	{
		a_file = Directory.GetFiles(a_data, "Persist_*.json").Single();
		return JObject.Parse(File.ReadAllText(a_file));
	}

	[Fact]
	public void KillingTheChestWithABasicAttackGrantsItsRolledAtomiumAndThePopupSaysSo()
	{
		string data = PlayerRun.NewDataFolder();
		string output = Run(data, PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.SectorWithTeam(1)).Concat(new[] {
			"tap 450 227", "frames 45", "show", "frames 45", "show", "frames 120", "show", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		string[] shows = output.Split("> show");
		Assert.Equal(4, shows.Length);
		const string HIT = "Monster dealt 40 (40 after modification) to TreasureChest at position (45.0, 0.0, 45.0)";
		// The first basic attack (40 of its 80) leaves the chest standing: no reward.
		Assert.Contains(HIT, shows[0]);
		Assert.DoesNotContain("UI_InGameMessage", shows[1]);
		// The second kills it: the table's only roll, 25 coins, granted and announced.
		Assert.Contains(HIT, shows[1]);
		Assert.Contains("UIRoot/UICamera/UI_InGameMessage/label_message \"25 coins\"", shows[2]);
		// The message closes after its lifetime (3 s).
		Assert.DoesNotContain("UI_InGameMessage", shows[3]);
		string file;
		Assert.Equal("525", (string)ReadSave(data, out file)["objects"]["UserData"]["data"]["Objects"]["m_basicCurrency"]);
	}

	[Fact]
	public void ASlotTapDropsAnOwnedCreeplingBesideTheMonsterOncePerCooldownAndTheLevelEndSavesTheCount()
	{
		// The first sector's win unlocked creeplings: the cave's cloner (the main menu's Play leads there) clones two
		// Crawlers, the map (its warning of the second sector read) leads to the first sector, whose preview lists them, and Play takes them along.
		const string CLONE = "click UI_GridEquipmentWindow/page_grid/grid/UI_CloningSlot000/purchase_details/button_purchase";
		string data = GameFolders.AfterFirstWin();
		string output = Run(data, "frames 150", "click button_play", "frames 200", "tap 1054 360", "frames 40", CLONE, "frames 5", CLONE, "frames 5",
			"click UI_GridEquipmentWindow/button_close", "frames 10", "click button_map", "frames 120", "click UI_DialogBoxInstructional/button_next", "frames 20", "click Sector_1", "frames 10", "click UI_SectorOverviewWindow/button_play",
			"frames 60", "show", "click UI_SectorPlayButton", "frames 60",
			"show", "click " + SLOT, "frames 5", "show", "click " + SLOT, "frames 40", "show", "click " + SLOT, "frames 5", "show",
			"click button_game_menu", "frames 20", "click UI_PauseMenu/button_exit", "frames 5", "click UI_ChoiceMessageBox/button_yes", "frames 60", "quit");
		Assert.DoesNotContain("Exception:", output);
		string[] shows = output.Split("> show").Skip(1).ToArray();
		Assert.Equal(5, shows.Length);
		Assert.Contains("UI_SectorCreeplingSelect/Slot_1/label_total \"2/2\"", shows[0]);
		const string COUNT = SLOT + "/label_count ";
		Assert.Contains(COUNT + "\"2\"", shows[1]);
		// The tap spawns one (the cooldown of 1 s starts only once it is in the level) and the count falls.
		Assert.Contains(COUNT + "\"1\"", shows[2]);
		Assert.Matches("sprite_cooldown fill=0\\.[1-9]", shows[2]);
		// A tap within the cooldown drops nothing; the cooldown has run out since.
		Assert.Contains(COUNT + "\"1\"", shows[3]);
		Assert.Contains(SLOT + "/sprite_cooldown fill=0.00", shows[3]);
		// The last one goes: the slot offers the purchase (its revive cost in gems).
		Assert.Contains(COUNT + "\"0\"", shows[4]);
		Assert.Contains(SLOT + "/purchase/label_currency \"1\"", shows[4]);
		Assert.DoesNotContain("purchase", shows[3]);
		string file;
		Assert.Equal("0", (string)ReadSave(data, out file)["objects"]["CreeplingData"]["data"]["Objects"]["m_creeplingDataMapValues"][0]["m_ownedAmount"]);
	}

	[Fact]
	public void TheSecondSectorsAnimalControlCapturesTheDroppedCreeplingsAndReleasesThemWhenKilled()
	{
		// Two Crawlers cloned after the first win go along into the second sector; the monster walks to (20,44), near
		// enough for the animal control at (5,65) to net what drops beside it, and then a tap on the officer sends it in.
		// Where a dropped creepling lands is drawn from the game's random numbers, seeded by the clock's second at the start: now
		// and then one lands beyond the net's reach, so the run is played again, three times at most.
		const string CLONE = "click UI_GridEquipmentWindow/page_grid/grid/UI_CloningSlot000/purchase_details/button_purchase";
		const string CAPTURED = "Type:CaptureCreeplingsAction|Data:Captured Crawler", RELEASED = "Type:ReleaseCreeplingsAction|Data:Released Crawler";
		string output = null, beforeAttack = null;
		for (int attempt = 0; attempt < 3 && (beforeAttack == null || Regex.Matches(beforeAttack, Regex.Escape(CAPTURED)).Count != 2); attempt++)
		{
			output = Run(GameFolders.AfterFirstWin(), "frames 150", "click button_play", "frames 200", "tap 1054 360", "frames 40", CLONE, "frames 5", CLONE, "frames 5",
				"click UI_GridEquipmentWindow/button_close", "frames 10", "click button_map", "frames 120", "click Sector_2", "frames 10", "click UI_SectorOverviewWindow/button_play",
				"frames 60", "click UI_DialogBoxInstructional/button_next", "frames 20", "click UI_SectorPlayButton", "frames 60", "tap 557 238", "frames 120",
				"click " + SLOT, "frames 40", "click " + SLOT, "frames 150", "tap 628 146", "frames 200", "quit");
			beforeAttack = output.Substring(0, output.IndexOf("> tap 628 146"));
		}
		Assert.DoesNotContain("Exception:", output);
		Assert.Equal(2, Regex.Matches(beforeAttack, Regex.Escape(CAPTURED)).Count);
		Assert.DoesNotContain(RELEASED, beforeAttack);
		// Three hits of 40 kill its 120 health; its death action lets both go.
		Assert.Equal(2, Regex.Matches(output.Substring(beforeAttack.Length), Regex.Escape(RELEASED)).Count);
	}

	[Fact]
	public void CaptureTakesOnlyMinionsHidingThemOnTheSourceAndReleasePutsThemBackAtItsPositionOnce()
	{
		GameObject source = new GameObject("carrier");
		source.transform.position = new Vector3(5, 0, 7);
		ActorData actor = source.AddComponent<ActorData>();
		CoreObject core = source.AddComponent<CoreObject>();
		GameObject minion = new GameObject("minion") { tag = "Minion" };
		GameObject human = new GameObject("human") { tag = "Human" };
		GameActionContext context = new GameActionContext(core, new GameAction(), new CommandTargetData(new List<GameObject> { minion, human }));

		Assert.True(new CaptureCreeplingsAction().RunCommand(context));
		List<GameObject> captured = actor.GetDataByType<CapturedCreeplingsData>().Creeplings;
		Assert.Equal(new[] { minion }, captured);
		Assert.False(minion.activeSelf);
		Assert.Same(source.transform, minion.transform.parent);
		Assert.True(human.activeSelf);
		Assert.Null(human.transform.parent);

		Assert.True(new ReleaseCreeplingsAction().RunCommand(new GameActionContext(core, new GameAction(), null)));
		Assert.True(minion.activeSelf);
		Assert.Null(minion.transform.parent);
		Assert.Equal(new Vector3(5, 0, 7), minion.transform.position);
		Assert.Empty(captured);
		// Capture again keeps using the same list; a context with no targets changes nothing.
		Assert.True(new CaptureCreeplingsAction().RunCommand(new GameActionContext(core, new GameAction(), null)));
		Assert.Same(captured, actor.GetDataByType<CapturedCreeplingsData>().Creeplings);
		Assert.Empty(captured);
	}

	[Fact]
	public void AnEnemyCountsAsCoveredWithinAnotherCreeplingsRadiusOfItsTargetButNotForTheCreeplingOnIt()
	{
		CreeplingManager manager = new GameObject("creeplings").AddComponent<CreeplingManager>();
		GameObject first = new GameObject("first"), second = new GameObject("second");
		GameObject soldier = new GameObject("soldier"), nearSoldier = new GameObject("near"), farSoldier = new GameObject("far"), tower = new GameObject("tower");
		nearSoldier.transform.position = new Vector3(3, 0, 0);
		farSoldier.transform.position = new Vector3(6, 0, 0);
		Assert.True(manager.AddCreeplingTarget(first, soldier, ActorType.AT_Enemy_Soldier, 5));
		// One target a creepling.
		Assert.False(manager.AddCreeplingTarget(first, farSoldier, ActorType.AT_Enemy_Soldier, 5));

		Assert.True(manager.IsEnemyTargeted(second, soldier, ActorType.AT_Enemy_Soldier));
		Assert.True(manager.IsEnemyTargeted(second, nearSoldier, ActorType.AT_Enemy_Soldier));
		Assert.False(manager.IsEnemyTargeted(second, farSoldier, ActorType.AT_Enemy_Soldier));
		// Only cover of the same enemy type counts, and the creepling on the enemy may keep it.
		Assert.False(manager.IsEnemyTargeted(second, soldier, ActorType.AT_TurretBuilding));
		Assert.False(manager.IsEnemyTargeted(first, soldier, ActorType.AT_Enemy_Soldier));
		Assert.False(manager.IsEnemyTargeted(second, tower, ActorType.AT_TurretBuilding));
	}

	[Fact]
	public void AChestPlaysTheFirstActionListedForTheRolledRewardTypeAndNoneForAnUnlistedType()
	{
		TreasureChestBehaviorTemplate template = new GameObject("chest").AddComponent<TreasureChestBehaviorTemplate>();
		GameAction first = new GameAction { m_sName = "first" }, second = new GameAction { m_sName = "second" };
		template.m_chestActions.Add(new ChestActionHolder { m_eType = GiftManager.GiftFinderType.Atomium, m_action = first });
		template.m_chestActions.Add(new ChestActionHolder { m_eType = GiftManager.GiftFinderType.Atomium, m_action = second });
		template.m_chestActions.Add(new ChestActionHolder { m_eType = GiftManager.GiftFinderType.Creepling, m_action = second });
		Assert.Same(first, template.GetByType(GiftManager.GiftFinderType.Atomium));
		Assert.Same(second, template.GetByType(GiftManager.GiftFinderType.Creepling));
		Assert.Null(template.GetByType(GiftManager.GiftFinderType.HealingCharge));
	}
}
