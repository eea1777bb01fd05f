using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Elements and effects: the team's monster (Rampage) carries an ice element (ElementBehavior with
// Prefabs/Elements/Element_Ice.prefab: 4 s, a x1.5 modifier on the damage it deals, spread on its hits) and
// the element ability Rampage_IceRoar in the HUD's elemental slot (ActivateElementAction). The modifier is a
// constant effect on the monster that the element removes again when it ends. Sector_1_2 holds an elemental
// node (ElementalNodeBehavior with a volt element whose area effect strikes the monster).
public class ElementsTests
{
	const string ICE = "UI_AbilitySlot_Rampage_IceRoar";
	const string HOUSE_HIT = "DamageBehavior  Monster dealt {0} (";
	const string HEALTH = "panel_hud_top_left/sprite_main_avatar_health_bar fill=";

	static readonly string[] TO_SECTOR_WITH_TEAM = PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.SectorWithTeam(0)).ToArray();

	static string Hit(int a_damage)
	{
		return string.Format(HOUSE_HIT, a_damage);
	}

	[Fact]
	public void TheIceElementRaisesTheMonstersHitsWhileItLastsAndTheBonusEndsWithIt()
	{
		// The monster hits the house (40 a hit); the element button makes the hits 60 for the element's
		// 4 s, then they are 40 again. The button's cooldown (10 s) shows in the HUD.
		string output = PlayerRun.Run(PlayerRun.NewDataFolder(), TO_SECTOR_WITH_TEAM.Concat(new[] { "tap 450 227", "frames 75", "click " + ICE, "frames 90", "show",
			"frames 60", "show", "frames 90", "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", output);
		string before = output.Substring(0, output.IndexOf("> click " + ICE));
		string[] parts = output.Substring(before.Length).Split("> show");
		Assert.Equal(3, parts.Length);
		Assert.Contains(Hit(40), before);
		Assert.Contains(Hit(60), parts[0]);
		Assert.DoesNotContain(Hit(40), parts[0]);
		Assert.Contains("ElementalSlot/sprite_element_frame/" + ICE + " [button]", parts[1]);
		Assert.Contains(ICE + "/sprite_cooldown fill=0.", parts[1]);
		Assert.Contains(Hit(40), parts[2]);
		Assert.DoesNotContain(Hit(60), parts[2]);
	}

	[Fact]
	public void TheElementalNodeExplodesWhenKilledAndItsAreaEffectHitsTheMonsterWithinItsRadius()
	{
		// Sector_1_2's node (30 health, assets/Scenes/Sector_1_2/ElementalNode.prefab) stands at (75,15); the tap
		// takes the monster to (45,15), 30 from it. The shockwave (30 damage, radius 45) kills the node, whose
		// volt area effect (radius: its minimum 35, the animator's AOERange being 0) deals the monster 100 of 1000.
		// The scene is copied with only the sector's frame and the node, so no other unit strikes the monster.
		string assets = PlayerRun.CopyAssets();
		string[] keep = { "Level", "MonsterStart", "MonsterTeleporter", "Player", "TileMap", "UIRoot", "DeathWall", "ElementalNode" };
		foreach (string file in Directory.GetFiles(Path.Combine(assets, "Scenes", "Sector_1_2")))
		{
			if (!keep.Contains(Path.GetFileNameWithoutExtension(file)))
			{
				File.Delete(file);
			}
		}
		string output = PlayerRun.RunWith(new[] { "--assets", assets }, PlayerRun.NewDataFolder(), PlayerRun.TO_MAIN_MENU.Concat(PlayerRun.SectorWithTeam(1)).Concat(new[] { "tap 450 359", "frames 60", "show",
			"click UI_AbilitySlot_Rampage_Shockwave", "frames 30", "show", "quit" }).ToArray());
		Assert.Contains("Level loaded: Sector_1_2", output);
		Assert.DoesNotContain("Exception:", output);
		string[] parts = output.Split("> click UI_AbilitySlot_Rampage_Shockwave");
		Assert.Equal(2, parts.Length);
		Assert.Contains(HEALTH + "1.00", parts[0]);
		Assert.DoesNotContain("to ElementalNode", parts[0]);
		Assert.Contains("DamageBehavior  Monster dealt 30 (30 after modification) to ElementalNode at position (75.0, 0.0, 15.0)", parts[1]);
		Assert.Contains(HEALTH + "0.90", parts[1]);
	}

	/// <summary>The effect behavior sits on an inactive holder, so no life-cycle message reaches it (the test
	/// calls it); the effects' results act on the target's ActorData.</summary>
	static (EffectBehavior, ActorData) Target()
	{
		GameObject holder = new GameObject("holder");
		holder.SetActive(false);
		EffectBehavior effects = holder.AddComponent<EffectBehavior>();
		return (effects, new GameObject("target").AddComponent<ActorData>());
	}

	static MonsterEffect DamageBonus(MonsterEffect.DurationType a_duration, float a_factor)
	{
		ApplyDamageModifierResult result = new ApplyDamageModifierResult();
		result.m_applyType = ApplyDamageModifierResult.ApplyDamageType.ADT_DAMAGE_DEALT;
		result.m_DamageModifiers.Add(new FlatDamageModifier(new RequirementList(), a_factor, DamageModifier.Operator.OP_MULTIPLY));
		MonsterEffect effect = new MonsterEffect();
		effect.DurType = a_duration;
		effect.AddResult(result);
		effect.GenId(false);
		effect.Initialize();
		return effect;
	}

	static EventParticipant On(GameObject a_target)
	{
		EventParticipant participant = new EventParticipant();
		EffectEventData data = new EffectEventData();
		data.SetOwner(a_target);
		data.SetTarget(a_target);
		participant.AddData(data);
		return participant;
	}

	static float Dealt(ActorData a_actor, float a_damage)
	{
		DamageFlag flags = DamageFlag.DF_NONE;
		a_actor.ApplyDamageModification(a_actor.gameObject, ref a_damage, ref flags);
		return a_damage;
	}

	[Fact]
	public void AConstantEffectStaysInForceUntilItIsRemovedWhileAnInstantOneEndsAtTheNextTick()
	{
		(EffectBehavior effects, ActorData actor) = Target();
		MonsterEffect constant = DamageBonus(MonsterEffect.DurationType.DT_CONSTANT, 1.5f);
		effects.ApplyEffect(On(actor.gameObject), constant);
		effects.ProcessQueues();
		Assert.True(effects.HasEffect(constant.EffectId));
		Assert.Equal(60f, Dealt(actor, 40f));

		Assert.True(effects.RemoveEffect(constant.EffectId));
		effects.ProcessQueues();
		Assert.False(effects.HasEffect(constant.EffectId));
		Assert.Equal(40f, Dealt(actor, 40f));

		MonsterEffect instant = DamageBonus(MonsterEffect.DurationType.DT_INSTANT, 2f);
		effects.ApplyEffect(On(actor.gameObject), instant);
		Assert.Equal(80f, Dealt(actor, 40f));
		effects.Update();
		effects.Update();
		Assert.False(effects.HasEffect(instant.EffectId));
		Assert.Equal(40f, Dealt(actor, 40f));
	}

	[Fact]
	public void ADebuffIsRefusedByAnImmuneTargetAndASecondCopyOfAnUnstackedEffectIsRefused()
	{
		(EffectBehavior effects, ActorData actor) = Target();
		MonsterEffect debuff = DamageBonus(MonsterEffect.DurationType.DT_CONSTANT, 0.5f);
		debuff.m_bIsDebuff = true;
		effects.ImmuneToDebuffs = true;
		effects.ApplyEffect(On(actor.gameObject), debuff);
		effects.ProcessQueues();
		Assert.False(effects.HasEffect(debuff.EffectId));
		Assert.Equal(40f, Dealt(actor, 40f));

		MonsterEffect first = DamageBonus(MonsterEffect.DurationType.DT_CONSTANT, 1.5f);
		MonsterEffect copy = first.Clone();
		effects.ApplyEffect(On(actor.gameObject), first);
		effects.ApplyEffect(On(actor.gameObject), copy);
		effects.ProcessQueues();
		Assert.Equal(60f, Dealt(actor, 40f));
		effects.RemoveAllEffects();
		Assert.Equal(40f, Dealt(actor, 40f));
	}

	[Fact]
	public void AnElementalEffectGainsOneHitsDurationARefreshUpToItsMaximum()
	{
		MonsterElementalEffect effect = new MonsterElementalEffect();
		effect.Duration = 4f;
		effect.m_fMaxDuration = 10f;
		float[] seen = new float[3];
		for (int i = 0; i < seen.Length; ++i)
		{
			effect.Refresh();
			seen[i] = effect.ActiveDuration;
		}
		Assert.Equal(new[] { 4f, 8f, 10f }, seen);

		MonsterElementalEffect unstacked = new MonsterElementalEffect();
		unstacked.Duration = 4f;
		unstacked.m_bStackEffect = false;
		unstacked.Refresh();
		Assert.Equal(0f, unstacked.ActiveDuration);
	}
}
