/*
 * Drives a live game session through console commands passed to TheGame.Run and checks what comes
 * back: skill experience, the perk state's high-water marks and ranks, aggregated effect values,
 * and printed lines. The private helpers read or prepare that state. Xp rebuilds a skill's total
 * experience from its level and accumulator, Zero clears skills, Hold finds or spawns an item and
 * equips it, and Spawn returns a freshly spawned creature. Figure and Combat_Hit parse numbers out
 * of printed text. Most tests start from Fight.Clean, and tests that move the player, edit
 * perks.json or add a tree undo it in a finally block so later tests start unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Effects;
using Seldenor.Progression;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Progression
{
    /// <summary>The rules jobs 32 to 39 rest on: marks, skill curves, conditions, triggers, respec, caps.</summary>
    [CleanGame]
    public class ProgressionRulesTests
    {
        /// <summary>All experience a skill holds: every level's requirement below it, plus the accumulator.</summary>
        private static float Xp(Skills.SkillType type)
        {
            Skills.Skill skill = Tests.Combat.Fight.Skill(type);
            float total = skill.m_accumulator;
            // The cast truncates the level, so each whole level k adds (k+1)^1.5 * 0.5 + 0.5 and
            // any fraction is counted only through the accumulator. For example, level 2 with an
            // accumulator of 0.3 gives 0.3 + 1 + 1.914 = about 3.214.
            for (int k = 0; k < (int)skill.m_level; k++) total += (float)Math.Pow(k + 1f, 1.5f) * 0.5f + 0.5f;
            return total;
        }

        private static void Zero(params Skills.SkillType[] types)
        {
            // Later Xp readings are compared against one expected gain, so these assertions rely
            // on this call starting each listed skill from nothing.
            foreach (var t in types) TheGame.Player.GetSkills().SetSkillLevel(t, 0f);
        }

        private static ItemDrop.ItemData Hold(string name)
        {
            Player p = TheGame.Player;
            // LastOrDefault takes the newest matching stack, and a spawn happens only when the
            // inventory has none; the Last after the spawn throws if the spawn added nothing by
            // that name.
            var item = p.GetInventory().GetAllItems().LastOrDefault(i => i.m_shared.m_name == name);
            if (item == null)
            {
                TheGame.Run("spawn " + name);
                item = p.GetInventory().GetAllItems().Last(i => i.m_shared.m_name == name);
            }
            // EquipItem is called only for an item not already worn, so a second Hold of the same
            // item leaves it equipped and asserts nothing.
            if (!item.m_equipped) Assert.True(p.EquipItem(item));
            return item;
        }

        private static Character Spawn(string name)
        {
            TheGame.Run("spawn " + name);
            // Takes the last character whose object name matches exactly, so a test that spawns
            // several boars gets the most recent one from the list.
            return Character.GetAllCharacters().Last(c => c.name == name);
        }

        /// <summary>A figure of the player's own, as `me` shows it (the word before it, or a pattern).</summary>
        private static float Figure(string before)
        {
            string printed = TheGame.Run("me");
            // The pattern is the given text, an optional space, then digits, signs and dots.
            // Because the text is itself a regex, "carry [0-9.]+/" skips the current load and
            // captures the figure after the slash: "carry 12.5/300" yields 300. Parsing uses the
            // invariant culture so the dot always reads as the decimal point.
            var m = System.Text.RegularExpressions.Regex.Match(printed, before + @" ?([-0-9.]+)");
            Assert.True(m.Success, printed);
            return float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void LevelUpsThatDoNotMoveTheMarkGrantNothing()
        {
            Tests.Combat.Fight.Clean();
            PerkState state = PerkState.Current;
            // Below the mark (a prestiged or reset skill climbing back): no points, the mark stays.
            TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Knives, 5f);
            // The Knives mark is set to 60 while the level is 5, so the raise below lifts the
            // level without passing the mark.
            TheGame.Run("nsg.sethw knives 60");
            string printed = TheGame.Run("raiseskill Knives 200");
            Assert.True(Tests.Combat.Fight.Skill(Skills.SkillType.Knives).m_level > 5f);
            Assert.DoesNotContain("perk point", printed);
            Assert.Equal(60f, state.GetHighWater("knives"));

            // Another player's level-up is theirs alone.
            TheGame.Run("nsg.sethw clubs 0", "spawn Player");
            Player other = Player.GetAllPlayers().Last();
            try
            {
                printed = TheGame.Run();
                // RaiseSkill is called on the other player object directly, so the console
                // commands, which act on TheGame.Player, play no part in this case.
                other.RaiseSkill(Skills.SkillType.Clubs, 500f);
                Assert.True(other.GetSkills().GetSkillLevel(Skills.SkillType.Clubs) > 10f);
                Assert.Equal(0f, state.GetHighWater("clubs"));
            }
            finally
            {
                // The extra player is destroyed even on failure so Player.GetAllPlayers and later
                // tests never see it.
                UnityEngine.Object.Destroy(other.gameObject);
            }
        }

        [Fact]
        public void AForeignTreeShowsOnceItsSkillExists()
        {
            TheGame.Run();
            PerkTree tree = PerkDatabase.Trees.Values.First(t => t.IsForeign);
            // Matching the key followed by a space stops a key that is a prefix of another tree's
            // key from picking up the wrong row.
            Func<string> line = () => TheGame.Run("nsg.trees").Split('\n').First(l => l.StartsWith(tree.Key + " "));
            Assert.Contains("hidden: mod not installed", line());
            Assert.False(ForeignSkills.IsPresent(tree.Key));

            // The other mod registers its skill; the next character's skills wake with it.
            Jotunn.Managers.SkillManager.Instance.AddSkill(new Jotunn.Configs.SkillConfig { Identifier = tree.ForeignSkill, Name = tree.ForeignSkill, IncreaseStep = 1f });
            // A throwaway player is spawned and destroyed at once; after this the foreign skill
            // reports as present.
            TheGame.Run("spawn Player");
            UnityEngine.Object.Destroy(Player.GetAllPlayers().Last().gameObject);
            Assert.True(ForeignSkills.IsPresent(tree.Key));

            string printed = TheGame.Run("raiseskill " + tree.ForeignSkill + " 30");
            // The level is looked up by the tree's SkillType in the player's skill list.
            float level = TheGame.Player.GetSkills().GetSkillList().First(s => s.m_info.m_skill == tree.SkillType).m_level;
            Assert.True(level > 0f, printed);
            // The first climb of a fresh skill sets the mark to exactly the level reached.
            Assert.Equal(level, PerkState.Current.GetHighWater(tree.Key));
            Assert.Contains("shown", line());
        }

        [Fact]
        public void ArmourShieldTorchAndGripSkillsRiseFromCombat()
        {
            Tests.Combat.Fight.Clean();
            Player p = TheGame.Player;
            Zero(CustomSkills.Armor, CustomSkills.Unarmored, CustomSkills.Shield, CustomSkills.Torch, CustomSkills.OneHand,
                CustomSkills.TwoHanded, CustomSkills.SwordAndBoard);
            // The Boar and Troll are present for the struck commands below, which name them.
            Spawn("Boar");
            Character troll = Spawn("Troll");

            // Armoured: Armor rises by the armour's absorption (the bronze chest's 8), Unarmored not at all.
            Hold("ArmorBronzeChest");
            TheGame.Run("struck Boar");
            Assert.Equal(SkillCurves.ArmorGain(8f), Xp(CustomSkills.Armor), 4);
            Assert.Equal(0f, Xp(CustomSkills.Unarmored));
            // A deer's 5 lands as 5 * 100 / 108, less than the armour: only that much counts.
            Zero(CustomSkills.Armor);
            Spawn("Deer");
            TheGame.Run("struck Deer");
            Assert.Equal(SkillCurves.ArmorGain(5f * 100f / 108f), Xp(CustomSkills.Armor), 4);
            Tests.Combat.Fight.Clean();

            // A parry with a shield: Shield rises by the blow that got through, the troll's 60 less 20 * 1.5.
            Hold("ShieldWood");
            TheGame.Run("block", "struck Troll", "block off");
            // Worked: the blow left after the parry is 60 - 30 = 30, sqrt(30) * 0.1 is about
            // 0.548, inside the 0.02 to 1.5 clamp, so that is the Shield gain.
            Assert.Equal(Mathf.Clamp(Mathf.Sqrt(30f) * 0.1f, 0.02f, 1.5f), Xp(CustomSkills.Shield), 4);

            // A sledge: Two Handed; a torch: Torch; the sword alone: One Hand.
            // Far from every other creature, so no sweep or splash lands a second blow.
            Vector3 home = p.transform.position;
            // The troll and player are moved 2 m apart at x = 500, so only the troll is in reach
            // of each swing.
            troll.transform.position = new Vector3(500f, 0f, 0f);
            p.transform.position = new Vector3(498f, 0f, 0f);
            try
            {
            // Each row gives the item, the skill it should raise, the rate per point of damage and
            // the cap on one gain.
            var grips = new (string item, Skills.SkillType skill, float rate, float max)[]
            {
                ("Sledge", CustomSkills.TwoHanded, 0.03f, 1f),
                ("Torch", CustomSkills.Torch, 0.04f, 1.2f),
            };
            foreach (var grip in grips)
            {
                Hold(grip.item);
                float damage = Combat_Hit("Troll");
                // Expected gain is damage times rate, clamped: a 20-point sledge hit gives 0.6, a
                // 50-point hit gives 1.5 capped to 1, and a 1-point hit is lifted to the 0.05
                // floor.
                Assert.Equal(Mathf.Clamp(damage * grip.rate, 0.05f, grip.max), Xp(grip.skill), 3);
            }
            Tests.Combat.Fight.Clean();
            // OneHand is zeroed again after the sledge and torch hits, so its reading holds only
            // the sword's swing.
            Zero(CustomSkills.OneHand);
            Hold("SwordBronze");
            float single = Combat_Hit("Troll");
            Assert.Equal(Mathf.Clamp(single * 0.03f, 0.05f, 1f), Xp(CustomSkills.OneHand), 3);
            }
            finally
            {
                // The player goes back to where it stood, even on failure; the troll is left where
                // it was moved.
                p.transform.position = home;
            }
            // Health is restored after the troll's blows.
            p.SetHealth(p.GetMaxHealth());
        }

        private static float Combat_Hit(string target)
        {
            // Waits 2 s before each hit, then reads the damage from a line such as "Hit Troll for
            // 34.5:", which yields 34.5.
            string printed = TheGame.Run("wait 2", "hit " + target);
            var m = System.Text.RegularExpressions.Regex.Match(printed, @"Hit \S+ for ([-0-9.]+):");
            Assert.True(m.Success, printed);
            return float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void BrewingHusbandryAndIdolUsageRiseFromTheirActions()
        {
            Tests.Combat.Fight.Clean();
            Player p = TheGame.Player;
            Zero(CustomSkills.Brewing, CustomSkills.Husbandry, CustomSkills.IdolUsage);

            // A barrel takes the base, ferments for 2400 s and is tapped; the mead is drunk.
            TheGame.Run("spawn fermenter", "spawn MeadBaseTasty", "use");
            // Loading the base alone pays LoadGain.
            Assert.Equal(Brewing.LoadGain, Xp(CustomSkills.Brewing), 4);
            Assert.Contains("Could not use", TheGame.Run("use")); // still fermenting: nothing to tap
            // 2401 s is just past the 2400 s ferment, so the second use taps six meads.
            Assert.Contains("+6 MeadTasty", TheGame.Run("wait 2401", "use"));
            Assert.Contains("Could not use", TheGame.Run("use")); // an empty barrel pays nothing
            Assert.Equal(Brewing.LoadGain + Brewing.TapGain, Xp(CustomSkills.Brewing), 4);
            TheGame.Run("eat MeadTasty");
            // Each of the three actions pays once, so the total is the sum of the three gains.
            Assert.Equal(Brewing.LoadGain + Brewing.TapGain + Brewing.DrinkGain, Xp(CustomSkills.Brewing), 3);

            // Two fed boars tame in 300 s; tamed side by side, each bears young within the next 80 s.
            TheGame.Run("spawn Boar", "spawn Boar", "spawn Carrot 2", "feed Carrot", "feed Carrot", "wait 301");
            Assert.Equal(2 * Husbandry.TameGain, Xp(CustomSkills.Husbandry), 4);
            // Exactly two births are counted, one per tamed boar.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(TheGame.Run("wait 80"), "Boar gave birth").Count);
            Assert.Equal(2 * Husbandry.TameGain + 2 * Husbandry.BreedGain, Xp(CustomSkills.Husbandry), 4);

            // The guardian power is set by its stable hash and its cooldown cleared so that
            // pressing F activates it.
            p.m_guardianPower = ObjectDB.instance.GetStatusEffect("GP_Eikthyr".GetStableHashCode());
            p.m_guardianPowerCooldown = 0f;
            TheGame.Run("press F");
            Assert.True(GuardianPowers.IsActive(p));
            Assert.Equal(3f, Xp(CustomSkills.IdolUsage), 4);
        }

        [Fact]
        public void PerkEffectsFoldInOnlyWhileTheirConditionsHold()
        {
            Tests.Combat.Fight.Clean();
            Player p = TheGame.Player;
            // After each purchase the tests wait 0.3 s before reading any figure.
            Tests.Combat.Fight.Buy("ua1");
            TheGame.Run("wait 0.3");
            float speedUp = Tests.Combat.Fight.Value("ua1", EffectKind.SpeedPct);
            // With a SpeedPct of 10, the expected speed is 5 * 1.1 = 5.5.
            Assert.Equal(5f * (1f + speedUp / 100f), Figure("speed"), 2); // a walk of 5 m/s

            // Armour on: the unarmoured bonus is held back, and the armour perks fold in.
            Hold("ArmorBronzeChest");
            Tests.Combat.Fight.Buy("ar2");
            TheGame.Run("wait 0.3");
            // ua1 is still owned, yet speed falls back to the plain 5 because its condition no
            // longer holds.
            Assert.Equal(5f, Figure("speed"), 2);
            Assert.True(EffectAggregator.ConditionalHeldBack > 0);
            // Worked: with ar1 at 10 % and ar2 at 2, armour reads 8 * 1.1 + 2 = 10.8.
            Assert.Equal(8f * (1f + Tests.Combat.Fight.Value("ar1", EffectKind.ArmorPct) / 100f) + Tests.Combat.Fight.Value("ar2", EffectKind.ArmorFlat), Figure("armour"), 2);
            Tests.Combat.Fight.Clean();

            // Crouched: stealth (a base of 0.5 at Sneak 0) and noise (5 m) by Quiet Step.
            Zero(Skills.SkillType.Sneak);
            Tests.Combat.Fight.Buy("ua6");
            TheGame.Run("sneak", "wait 0.3");
            Assert.Equal(0.5f * (1f + Tests.Combat.Fight.Value("ua6", EffectKind.StealthPct) / 100f), Figure("stealth"), 2);
            Assert.Equal(5f * (1f + Tests.Combat.Fight.Value("ua6", EffectKind.NoisePct) / 100f), Figure("noise"), 2);
            Tests.Combat.Fight.Clean();

            // Carry weight, jump stamina and jump force, skill level, experience.
            Tests.Combat.Fight.Buy("lt1");
            Tests.Combat.Fight.Buy("jp6");
            Tests.Combat.Fight.Buy("sm1");
            Tests.Combat.Fight.Buy("ck1");
            TheGame.Run("wait 0.3");
            // The pattern captures the carry limit after the slash; the base limit is 300.
            Assert.Equal(300f + Tests.Combat.Fight.Value("lt1", EffectKind.CarryWeightFlat), Figure("carry [0-9.]+/"), 2);
            p.AddStamina(p.GetMaxStamina());
            string jumped = TheGame.Run("jump");
            // The expected text is built with the invariant culture so the decimal point matches
            // the printed line, and the trailing comma fixes where the number ends.
            Assert.Contains("stamina -" + (10f * (1f + Tests.Combat.Fight.Value("jp6", EffectKind.StaminaJumpPct) / 100f)).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",", jumped);
            Assert.Contains("up " + (10f * (1f + Tests.Combat.Fight.Value("jp1", EffectKind.JumpPct) / 100f)).ToString(System.Globalization.CultureInfo.InvariantCulture) + " m/s", jumped);
            TheGame.Player.GetSkills().SetSkillLevel(CustomSkills.Smokemaster, 7f);
            // SkillLevel is added on top of the stored level: 7 plus the perk's value.
            Assert.Equal(7f + Tests.Combat.Fight.Value("sm1", EffectKind.SkillLevel), p.GetSkills().GetSkillLevel(CustomSkills.Smokemaster), 4);
            Zero(Skills.SkillType.Cooking);
            TheGame.Run("raiseskill Cooking 0.5");
            // A raise of 0.5 at a 20 % XpRatePct leaves 0.6 in the accumulator.
            Assert.Equal(0.5f * (1f + Tests.Combat.Fight.Value("ck1", EffectKind.XpRatePct) / 100f), Tests.Combat.Fight.Skill(Skills.SkillType.Cooking).m_accumulator, 4);

            // Nearby enemies are counted within each clause's own radius: Battle Voice's 10 m after a 20 m clause.
            string path = System.IO.Path.Combine(Plugin.ConfigDirectory, "perks.json");
            string original = System.IO.File.ReadAllText(path);
            try
            {
                // The edit inserts a carry_weight_flat clause of 1 with a 20 m radius and scale
                // set, ahead of the damage_pct clause with its 10 m radius. The reload makes the
                // game use the edited file.
                System.IO.File.WriteAllText(path, original.Replace("\"effects\": [{\"kind\": \"damage_pct\", \"values\": [2, 4], \"condition\": {\"when\": \"enemies_nearby\", \"radius\": 10",
                    "\"effects\": [{\"kind\": \"carry_weight_flat\", \"values\": [1], \"condition\": {\"when\": \"enemies_nearby\", \"radius\": 20, \"scale\": true}}, "
                    + "{\"kind\": \"damage_pct\", \"values\": [2, 4], \"condition\": {\"when\": \"enemies_nearby\", \"radius\": 10"));
                TheGame.Run("nsg.reload");
                Tests.Combat.Fight.Clean();
                Tests.Combat.Fight.Buy("wf1");
                foreach (float metres in new[] { 8f, 11f, 14f, 17f })
                    Spawn("Boar").transform.position = p.transform.position + p.transform.forward * metres;
                TheGame.Run("wait 0.3");
                // All four boars are within 20 m and the clause scales, so carry is 300 + 4 * 1 =
                // 304.
                Assert.Equal(304f, Figure("carry [0-9.]+/"), 2);
                // Only the 8 m boar is within 10 m, and the expected damage multiplier is 1 plus
                // wf1's DamagePct as a fraction.
                Assert.Equal(1f + Tests.Combat.Fight.Value("wf1", EffectKind.DamagePct) / 100f, EffectAggregator.DamageMultiplier(Skills.SkillType.Unarmed), 4);
            }
            finally
            {
                // The original perks.json is written back and reloaded even on failure, so later
                // tests see the unedited perks.
                System.IO.File.WriteAllText(path, original);
                TheGame.Run("nsg.reload");
            }
        }

        [Fact]
        public void ImmunitiesRemoveTheirEffectWhileTheirConditionHolds()
        {
            Tests.Combat.Fight.Clean();
            Player p = TheGame.Player;
            Tests.Combat.Fight.Buy("tr3");
            EffectSpec immunity = PerkDatabase.Node("tr3").Effects.First(e => e.Kind == EffectKind.Immunity);
            // The stable hash of the immunity's ConditionText is the status effect added and
            // watched below.
            int hash = immunity.ConditionText.GetStableHashCode();

            p.GetSEMan().AddStatusEffect(hash);
            TheGame.Run("wait 1");
            Assert.True(p.GetSEMan().HaveStatusEffect(hash)); // no torch in hand

            Hold("Torch");
            TheGame.Run("wait 1");
            Assert.False(p.GetSEMan().HaveStatusEffect(hash));
        }

        [Fact]
        public void GameEventsPayOutThePerksListeningToThem()
        {
            Tests.Combat.Fight.Clean();
            Player p = TheGame.Player;
            // Most readers below return a percentage; damage and experience multipliers are
            // converted to points, so 1.05 becomes 5.
            Func<EffectKind, float> pct = kind => EffectAggregator.Pct(kind);

            // Buffs: block, dodge, harvest, craft, build, drink, breed.
            var buffs = new List<(string node, TriggerKind on, Func<float> read, Action act)>
            {
                ("bl5", TriggerKind.Blocked, () => EffectAggregator.DamageMultiplier(Skills.SkillType.Axes) * 100f - 100f, () =>
                {
                    Hold("ShieldWood"); Spawn("Boar"); TheGame.Run("block", "struck Boar", "block off");
                }),
                ("sw3", TriggerKind.Parried, () => EffectAggregator.DamageMultiplier(Skills.SkillType.Swords) * 100f - 100f, () =>
                {
                    Spawn("Boar"); TheGame.Run("block", "struck Boar", "block off");
                }),
                ("ua5", TriggerKind.Dodged, () => EffectAggregator.DamageMultiplier(Skills.SkillType.Axes) * 100f - 100f, () => TheGame.Run("dodge")),
                ("jp6", TriggerKind.Jumped, () => pct(EffectKind.SpeedPct), () => TheGame.Run("jump")),
                ("lt11", TriggerKind.Harvested, () => pct(EffectKind.SpeedPct), () => TheGame.Run("spawn Pickable_Barley", "use")),
                ("df2", TriggerKind.Crafted, () => pct(EffectKind.StaminaRegenPct),
                    () => TheGame.Run("spawn piece_workbench", "spawn Bronze 2", "spawn Wood 4", "craft nsg_carving_fork")),
                ("au1", TriggerKind.Built, () => pct(EffectKind.StaminaRegenPct), () =>
                {
                    p.PlacePiece(ZNetScene.instance.GetPrefab("piece_workbench").GetComponent<Piece>(), p.transform.position + new Vector3(0f, 0f, 2f), Quaternion.identity, false);
                }),
                ("br2", TriggerKind.Drank, () => pct(EffectKind.HealthRegenPct), () => TheGame.Run("spawn MeadTasty", "eat MeadTasty")),
                ("hb2", TriggerKind.Bred, () => EffectAggregator.XpMultiplier(CustomSkills.Husbandry) * 100f - 100f,
                    () => TheGame.Run("spawn Boar", "spawn Boar", "spawn Carrot 2", "feed Carrot", "feed Carrot", "wait 301", "wait 80")),
            };
            foreach (var b in buffs)
            {
                TheGame.Clean(); // no creature left from the last case (more than a few boars near keep them from breeding)
                Tests.Combat.Fight.Buy(b.node);
                TheGame.Run("wait 0.3");
                float before = b.read();
                b.act();
                TheGame.Run("wait 0.3");
                EffectSpec spec = PerkDatabase.Node(b.node).Effects.First(e => e.Trigger == b.on);
                // The check passes when the reading rises by one rank-1 payout, within 0.01. For
                // example, with a reading of 0 before and ValueAt(1) of 5, the reading after must
                // be 5.
                Assert.True(Math.Abs(before + spec.ValueAt(1) - b.read()) < 0.01f, b.node + ": " + before + " -> " + b.read());
            }

            // A guard raised with no stamina left blocks nothing, and pays nothing.
            TheGame.Clean();
            Tests.Combat.Fight.Buy("bl5");
            TheGame.Run("wait 0.3");
            float unblocked = EffectAggregator.DamageMultiplier(Skills.SkillType.Axes);
            Hold("ShieldWood"); Spawn("Boar");
            // All stamina is spent before raising the guard, so the blow is not blocked and no
            // Blocked payout should follow.
            p.UseStamina(p.GetStamina());
            TheGame.Run("block", "struck Boar", "block off", "wait 0.3");
            Assert.Equal(unblocked, EffectAggregator.DamageMultiplier(Skills.SkillType.Axes), 4);
            TheGame.Clean();

            // Restores: fell, mine, power, brew, tame; the set-up lines run first, and a swing's stamina is spent.
            string[] none = new string[0];
            var restores = new List<(string node, TriggerKind on, string[] setUp, Action act)>
            {
                ("ax2", TriggerKind.TreeFelled, new[] { "spawn Battleaxe", "equip Battleaxe", "spawn Beech1" }, () => TheGame.Run("hit Beech1")),
                ("lt10", TriggerKind.VeinMined, new[] { "spawn PickaxeAntler", "equip PickaxeAntler", "spawn rock4_copper", "hit rock4_copper", "hit rock4_copper" },
                    () => TheGame.Run("hit rock4_copper")),
                ("id1", TriggerKind.PowerUsed, none, () =>
                {
                    p.m_guardianPower = ObjectDB.instance.GetStatusEffect("GP_Eikthyr".GetStableHashCode());
                    p.m_guardianPowerCooldown = 0f;
                    Assert.True(p.ActivateGuardianPower());
                }),
                ("br3", TriggerKind.Brewed, new[] { "spawn fermenter", "spawn MeadBaseTasty" }, () => TheGame.Run("use")),
                ("hb1", TriggerKind.Tamed, new[] { "spawn Boar", "spawn Carrot", "feed Carrot", "wait 299.5" }, () => TheGame.Run("wait 0.7")),
            };
            foreach (var r in restores)
            {
                Tests.Combat.Fight.Clean();
                Tests.Combat.Fight.Buy(r.node);
                EffectSpec spec = PerkDatabase.Node(r.node).Effects.First(e => e.Trigger == r.on);
                TheGame.Run(r.setUp);
                p.UseStamina(p.GetStamina() / 2f); // stamina stops regenerating for a second
                // Eitr is emptied and health set to 10 so that any restore shows as a rise and any
                // health payout can be seen.
                p.AddEitr(-p.GetEitr());
                p.SetHealth(10f);
                // Only the felling case swings a weapon, so the attack's stamina cost is taken off
                // the baseline before the restore is added.
                float swing = r.node == "ax2" ? p.GetCurrentWeapon().m_shared.m_attack.m_attackStamina : 0f;
                float stamina = p.GetStamina() - swing, eitr = p.GetEitr(), health = p.GetHealth();
                r.act();
                float v = spec.ValueAt(1);
                // Each payload is either a flat amount or a percentage of the maximum; with a
                // maximum stamina of 100 and v of 10, StaminaPct expects 10 more. Any other
                // payload fails the case by name.
                switch (spec.Payload)
                {
                    case TriggerPayload.Stamina: Assert.Equal(stamina + v, p.GetStamina(), 3); break;
                    case TriggerPayload.StaminaPct: Assert.Equal(stamina + p.GetMaxStamina() * v / 100f, p.GetStamina(), 3); break;
                    case TriggerPayload.Eitr: Assert.Equal(eitr + v, p.GetEitr(), 3); break;
                    case TriggerPayload.EitrPct: Assert.Equal(eitr + p.GetMaxEitr() * v / 100f, p.GetEitr(), 3); break;
                    default: Assert.Fail(r.node + " pays " + spec.Payload); break;
                }
                // Health must stay between its baseline and one point above it.
                Assert.InRange(p.GetHealth(), health, health + 1f); // no health paid, a moment's regeneration aside
            }
            p.SetHealth(p.GetMaxHealth());
        }

        [Fact]
        public void TimedBuffsStackToTheirCapAndRunOut()
        {
            Tests.Combat.Fight.Clean();
            Player p = TheGame.Player;
            Tests.Combat.Fight.Buy("bl5");
            EffectSpec spec = PerkDatabase.Node("bl5").Effects.First(e => e.Trigger == TriggerKind.Blocked);
            Hold("ShieldWood");
            Spawn("Boar");
            TheGame.Run("block");
            // Two more blows than the cap are struck, so the reading shows whether the extra
            // stacks are ignored.
            for (int i = 0; i < spec.TriggerMaxStacks + 2; i++) TheGame.Run("struck Boar");
            TheGame.Run("block off");
            TheGame.Run("wait 0.3");
            // Worked: with a value of 5 and a cap of 3, the multiplier is 1 + 5 * 3 / 100 = 1.15.
            Assert.Equal(1f + spec.ValueAt(1) * spec.TriggerMaxStacks / 100f, EffectAggregator.DamageMultiplier(Skills.SkillType.Swords), 4);

            // Waiting half a second past the buff's duration must bring the multiplier back to 1.
            TheGame.Run("wait " + (spec.TriggerDuration + 0.5f).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(1f, EffectAggregator.DamageMultiplier(Skills.SkillType.Swords), 4);
        }

        [Fact]
        public void ARefundedPerkTakesItsBuffsWithIt()
        {
            Tests.Combat.Fight.Clean();
            Player p = TheGame.Player;
            Tests.Combat.Fight.Buy("bl5");
            Hold("ShieldWood");
            Spawn("Boar");
            TheGame.Run("block", "struck Boar", "block off");
            TheGame.Run("wait 0.3");
            Assert.True(EffectAggregator.DamageMultiplier(Skills.SkillType.Swords) > 1f);

            // Refunding bl5 must drop its rank to 0 and remove its active buff in the same step.
            string printed = TheGame.Run("nsg.refund bl5", "wait 0.3");

            Assert.DoesNotContain("Blocked", printed);
            Assert.Equal(0, PerkState.Current.GetRank("bl5"));
            Assert.Equal(1f, EffectAggregator.DamageMultiplier(Skills.SkillType.Swords), 4);
        }

        [Fact]
        public void ANewCharacterStartsWithNoAbilityOnCooldown()
        {
            Tests.Combat.Fight.Clean();
            Player p = TheGame.Player;
            Tests.Combat.Fight.Buy("jp11");
            var ability = Seldenor.Martial.AbilityLibrary.All.First(k => k.RequiresPerk == "jp11");
            // Pressing V uses the ability, which leaves a cooldown above zero.
            TheGame.Run("wait 0.3", "press V", "wait 0.3");
            Assert.True(Seldenor.Martial.AbilityInput.Remaining(ability) > 0f);

            // The player is saved to a package and loaded back into the same object; after that
            // load the cooldown reads 0.
            var pkg = new ZPackage();
            p.Save(pkg);
            p.Load(new ZPackage(pkg.GetArray()));

            Assert.Equal(0f, Seldenor.Martial.AbilityInput.Remaining(ability));
        }

        [Fact]
        public void YieldsOverAHundredPercentGrantTheWholePartEveryTime()
        {
            Tests.Combat.Fight.Clean();
            Player p = TheGame.Player;
            const string key = "zz_progress_yields";
            // A one-node tree on the Ride skill is added at run time, so the test controls the
            // exact yield values.
            var tree = new PerkTree { Key = key, Name = "Yield Test", Kind = TreeKind.Skill, SkillType = Skills.SkillType.Ride };
            var node = new PerkNode { Id = key + "_1", Name = "Plenty", MaxRank = 1, TreeKey = key, Requires = new List<string>(), Ranks = new List<string> { "r1" } };
            foreach (EffectKind kind in new[] { EffectKind.YieldTreePct, EffectKind.YieldOrePct, EffectKind.YieldForagePct, EffectKind.YieldKillPct })
                node.Effects.Add(new EffectSpec { Kind = kind, Values = new[] { 200f } });
            tree.Nodes.Add(node);
            PerkDatabase.AddTree(tree);
            try
            {
                Tests.Combat.Fight.Buy(node.Id);
                TheGame.Run("wait 0.3");
                // The beech drops 10 wood, the copper deposit 5 ore, the barley 1: each three times over.
                TheGame.Run("spawn Battleaxe", "equip Battleaxe", "spawn Beech1");
                Assert.Contains("Beech1(Clone) dropped 30 x Wood", TheGame.Run("hit Beech1"));
                TheGame.Run("spawn PickaxeAntler", "equip PickaxeAntler", "spawn rock4_copper");
                // The deposit is hit four times, and its 5 ore become 15.
                Assert.Contains("rock4_copper(Clone) dropped 15 x Copper", TheGame.Run("hit rock4_copper", "hit rock4_copper", "hit rock4_copper", "hit rock4_copper"));
                Assert.Contains("+3 Barley", TheGame.Run("spawn Pickable_Barley", "use"));

                Hold("SwordBronze");
                // The boar is placed on the player's position so the sword hit reaches it.
                Spawn("Boar").transform.position = p.transform.position;
                string printed = TheGame.Run("hit Boar");
                Assert.Contains("Boar dropped 3 x RawMeat", printed);
                Assert.Contains("Boar dropped 3 x LeatherScraps", printed);

                // A stranger's tree gives no extra (no typed line lets a creature chop).
                TheGame.Run("spawn Beech1");
                // Single expects exactly one beech still standing, the one just spawned; it throws
                // if none or more than one is found.
                TreeBase oak = UnityEngine.Object.FindObjectsOfType<TreeBase>().Single(t => t.m_health > 0f);
                // A direct hit of 500 chop damage is credited to a Greyling, so no player is the
                // attacker.
                var theirs = new HitData(); theirs.m_damage.m_chop = 500f; theirs.SetAttacker(Spawn("Greyling"));
                // Capture returns what was printed while the damage ran; the plain 10 wood shows
                // that no yield bonus applied.
                Assert.Contains("Beech1(Clone) dropped 10 x Wood", TheGame.Capture(() => oak.Damage(theirs)));
            }
            finally
            {
                // The purchase is cleared and the tree removed even on failure, so no other test
                // sees the 200 % yields.
                TheGame.Run("nsg.clear " + key);
                PerkDatabase.Trees.Remove(key);
            }
        }
    }
}
