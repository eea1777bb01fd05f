using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Job 18, tornado: Twister (assets/Prefabs/Characters/Twister.prefab) carries a TornadoBehavior and the Tornado
// ability (assets/Prefabs/Abilities/Twister_Tornado.prefab): an ApplyAoeAction raising for 1 s an area of radius 55
// round Twister whose effect on each soldier in it is a DrawToTornadoResult.
public class TornadoJobTests
{
	[Fact]
	public void TwistersTornadoDrawsTheFarSoldierOntoItsRingThenSinksAndKillsIt()
	{
		// A copy of assets/ whose roster holds Twister and whose builder's first sector starts with it, at (15,15).
		// The soldier at (15,65) is drawn in from 50 away, out of Twister's reach: it rides the ring (radius 20,
		// 20 up) for 3 s, sinks towards Twister for 2 s, and is then killed, at full health (60), by KillObject's
		// 99999999 damage, above the ground by Twister.
		const string TWISTER = "{\"asset\": \"Prefabs/Data/MonsterData/Monster_Twister.prefab\"}";
		const string RAMPAGE = "{\"asset\": \"Prefabs/Data/MonsterData/Monster_Rampage.prefab\"}";
		const string TORNADO = "UI_AbilitySlot_Twister_Tornado";
		string assets = PlayerRun.CopyAssets("Prefabs/Data/MonsterData/Shared_Monster_Data.prefab",
			s => s.Replace("\"m_monsterData\": [", "\"m_monsterData\": [" + TWISTER + ", "));
		string levelSelect = System.IO.Path.Combine(assets, "Scenes/LevelSelect/UIRoot.prefab");
		string text = System.IO.File.ReadAllText(levelSelect);
		int first = text.IndexOf(RAMPAGE);
		System.IO.File.WriteAllText(levelSelect, text.Remove(first, RAMPAGE.Length).Insert(first, TWISTER));

		string output = PlayerRun.RunWith(new[] { "--assets", assets }, PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.SectorWithTeam(0))
			.Concat(new[] { "click " + TORNADO, "frames 30", "show", "frames 200", "quit" }).ToArray());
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
}
