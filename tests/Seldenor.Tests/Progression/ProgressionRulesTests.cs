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
            Skills.Skill skill = Perks.Skill(type);
            float total = skill.m_accumulator;
            for (int k = 0; k < (int)skill.m_level; k++) total += (float)Math.Pow(k + 1f, 1.5f) * 0.5f + 0.5f;
            return total;
        }

        private static void Zero(params Skills.SkillType[] types)
        {
            foreach (var t in types) TheGame.Player.GetSkills().SetSkillLevel(t, 0f);
        }

        private static ItemDrop.ItemData Hold(string name)
        {
            Player p = TheGame.Player;
            var item = p.GetInventory().GetAllItems().LastOrDefault(i => i.m_shared.m_name == name);
            if (item == null)
            {
                TheGame.Run("spawn " + name);
                item = p.GetInventory().GetAllItems().Last(i => i.m_shared.m_name == name);
            }
            if (!item.m_equipped) Assert.True(p.EquipItem(item));
            return item;
        }

        private static Character Spawn(string name)
        {
            TheGame.Run("spawn " + name);
            return Character.GetAllCharacters().Last(c => c.name == name);
        }

        private static HitData Blow(float blunt, Character from)
        {
            var hit = new HitData();
            hit.m_damage.m_blunt = blunt;
            hit.SetAttacker(from);
            return hit;
        }

        [Fact]
        public void LevelUpsThatDoNotMoveTheMarkGrantNothing()
        {
            Perks.Clean();
            PerkState state = PerkState.Current;
            // Below the mark (a prestiged or reset skill climbing back): no points, the mark stays.
            TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Knives, 5f);
            TheGame.Run("nsg.sethw knives 60");
            string printed = TheGame.Run("raiseskill Knives 200");
            Assert.True(Perks.Skill(Skills.SkillType.Knives).m_level > 5f);
            Assert.DoesNotContain("perk point", printed);
            Assert.Equal(60f, state.GetHighWater("knives"));

            // Another player's level-up is theirs alone.
            TheGame.Run("nsg.sethw clubs 0", "spawn Player");
            Player other = Player.GetAllPlayers().Last();
            try
            {
                printed = TheGame.Run();
                other.RaiseSkill(Skills.SkillType.Clubs, 500f);
                Assert.True(other.GetSkills().GetSkillLevel(Skills.SkillType.Clubs) > 10f);
                Assert.Equal(0f, state.GetHighWater("clubs"));
            }
            finally
            {
                UnityEngine.Object.Destroy(other.gameObject);
            }
        }

        [Fact]
        public void AForeignTreeShowsOnceItsSkillExists()
        {
            TheGame.Run();
            PerkTree tree = PerkDatabase.Trees.Values.First(t => t.IsForeign);
            Func<string> line = () => TheGame.Run("nsg.trees").Split('\n').First(l => l.StartsWith(tree.Key + " "));
            Assert.Contains("hidden: mod not installed", line());
            Assert.False(ForeignSkills.IsPresent(tree.Key));

            // The other mod registers its skill; the next character's skills wake with it.
            Jotunn.Managers.SkillManager.Instance.AddSkill(new Jotunn.Configs.SkillConfig { Identifier = tree.ForeignSkill, Name = tree.ForeignSkill, IncreaseStep = 1f });
            TheGame.Run("spawn Player");
            UnityEngine.Object.Destroy(Player.GetAllPlayers().Last().gameObject);
            Assert.True(ForeignSkills.IsPresent(tree.Key));

            string printed = TheGame.Run("raiseskill " + tree.ForeignSkill + " 30");
            float level = TheGame.Player.GetSkills().GetSkillList().First(s => s.m_info.m_skill == tree.SkillType).m_level;
            Assert.True(level > 0f, printed);
            Assert.Equal(level, PerkState.Current.GetHighWater(tree.Key));
            Assert.Contains("shown", line());
        }

        [Fact]
        public void ArmourShieldTorchAndGripSkillsRiseFromCombat()
        {
            Perks.Clean();
            Player p = TheGame.Player;
            Zero(CustomSkills.Armor, CustomSkills.Unarmored, CustomSkills.Shield, CustomSkills.Torch, CustomSkills.OneHand,
                CustomSkills.TwoHanded, CustomSkills.SwordAndBoard);
            Character boar = Spawn("Boar");

            // Armoured: Armor rises by the armour's absorption, Unarmored not at all.
            Hold("ArmorBronzeChest");
            float armour = p.GetBodyArmor();
            p.Damage(Blow(30f, boar));
            Assert.Equal(SkillCurves.ArmorGain(armour), Xp(CustomSkills.Armor), 4);
            Assert.Equal(0f, Xp(CustomSkills.Unarmored));
            Perks.Clean();

            // A block with a shield: Shield rises by the blow that got through.
            Hold("ShieldWood");
            p.SetBlocking(true);
            HitData blocked = Blow(100f, boar);
            p.Damage(blocked);
            p.SetBlocking(false);
            Assert.Equal(Mathf.Clamp(Mathf.Sqrt(blocked.GetTotalDamage()) * 0.1f, 0.02f, 1.5f), Xp(CustomSkills.Shield), 4);

            // A sledge: Two Handed; a torch: Torch; the sword alone: One Hand.
            // Far from every other creature, so no sweep or splash lands a second blow.
            Character troll = Spawn("Troll");
            Vector3 home = p.transform.position;
            troll.transform.position = new Vector3(500f, 0f, 0f);
            p.transform.position = new Vector3(498f, 0f, 0f);
            try
            {
            var grips = new (string item, Skills.SkillType skill, float rate, float max)[]
            {
                ("Sledge", CustomSkills.TwoHanded, 0.03f, 1f),
                ("Torch", CustomSkills.Torch, 0.04f, 1.2f),
            };
            foreach (var grip in grips)
            {
                Hold(grip.item);
                float damage = Combat_Hit("Troll");
                Assert.Equal(Mathf.Clamp(damage * grip.rate, 0.05f, grip.max), Xp(grip.skill), 3);
            }
            Perks.Clean();
            Zero(CustomSkills.OneHand);
            Hold("SwordBronze");
            float single = Combat_Hit("Troll");
            Assert.Equal(Mathf.Clamp(single * 0.03f, 0.05f, 1f), Xp(CustomSkills.OneHand), 3);
            }
            finally
            {
                p.transform.position = home;
            }
            p.SetHealth(p.GetMaxHealth());
        }

        private static float Combat_Hit(string target)
        {
            string printed = TheGame.Run("wait 2", "hit " + target);
            var m = System.Text.RegularExpressions.Regex.Match(printed, @"Hit \S+ for ([-0-9.]+):");
            Assert.True(m.Success, printed);
            return float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void BrewingHusbandryAndIdolUsageRiseFromTheirActions()
        {
            Perks.Clean();
            Player p = TheGame.Player;
            Zero(CustomSkills.Brewing, CustomSkills.Husbandry, CustomSkills.IdolUsage);

            var fermenter = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("fermenter")).GetComponent<Fermenter>();
            TheGame.Run("spawn MeadBaseTasty");
            var mead = p.GetInventory().GetAllItems().Last(i => i.m_shared.m_name == "MeadBaseTasty");
            Assert.True(fermenter.AddItem(p, mead));
            Assert.Equal(Brewing.LoadGain, Xp(CustomSkills.Brewing), 4);
            Assert.True(fermenter.Interact(p, false, false));
            Assert.False(fermenter.Interact(p, false, false)); // an empty barrel pays nothing
            Assert.Equal(Brewing.LoadGain + Brewing.TapGain, Xp(CustomSkills.Brewing), 4);
            var drink = p.GetInventory().GetAllItems().Last(i => i.m_shared.m_name == "MeadTasty");
            Assert.True(p.ConsumeItem(p.GetInventory(), drink));
            Assert.Equal(Brewing.LoadGain + Brewing.TapGain + Brewing.DrinkGain, Xp(CustomSkills.Brewing), 3);

            Character boar = Spawn("Boar");
            boar.transform.position = p.transform.position;
            boar.GetComponent<Tameable>().Tame();
            Assert.Equal(Husbandry.TameGain, Xp(CustomSkills.Husbandry), 4);
            boar.gameObject.AddComponent<Procreation>().ResetPregnancy();
            Assert.Equal(Husbandry.TameGain + Husbandry.BreedGain, Xp(CustomSkills.Husbandry), 4);

            p.m_guardianPower = ObjectDB.instance.GetStatusEffect("GP_Eikthyr".GetStableHashCode());
            p.m_guardianPowerCooldown = 0f;
            TheGame.Run("press F");
            Assert.True(GuardianPowers.IsActive(p));
            Assert.Equal(3f, Xp(CustomSkills.IdolUsage), 4);
        }

        [Fact]
        public void PerkEffectsFoldInOnlyWhileTheirConditionsHold()
        {
            Perks.Clean();
            Player p = TheGame.Player;
            Perks.Buy("ua1");
            TheGame.Run("wait 0.3");
            float speedUp = Perks.Value("ua1", EffectKind.SpeedPct);
            var se = p.GetSEMan().GetStatusEffect(SE_Seldenor.EffectName.GetStableHashCode());
            Assert.NotNull(se);
            float speed = 5f;
            se.ModifySpeed(5f, ref speed, p, new Vector3(0f, 0f, 1f));
            Assert.Equal(5f * (1f + speedUp / 100f), speed, 4);

            // Armour on: the unarmoured bonus is held back, and the armour perks fold in.
            Hold("ArmorBronzeChest");
            float bare = p.GetBodyArmor();
            Perks.Buy("ar2");
            TheGame.Run("wait 0.3");
            speed = 5f;
            se.ModifySpeed(5f, ref speed, p, new Vector3(0f, 0f, 1f));
            Assert.Equal(5f, speed);
            Assert.True(EffectAggregator.ConditionalHeldBack > 0);
            Assert.Equal(bare * (1f + Perks.Value("ar1", EffectKind.ArmorPct) / 100f) + Perks.Value("ar2", EffectKind.ArmorFlat), p.GetBodyArmor(), 4);
            Perks.Clean();

            // Carry weight, jump stamina and jump force, skill level, experience.
            float carry = p.GetMaxCarryWeight();
            Perks.Buy("lt1");
            Perks.Buy("jp6");
            Perks.Buy("sm1");
            Perks.Buy("ck1");
            TheGame.Run("wait 0.3");
            Assert.Equal(carry + Perks.Value("lt1", EffectKind.CarryWeightFlat), p.GetMaxCarryWeight(), 4);
            p.AddStamina(p.GetMaxStamina());
            float stamina = p.GetStamina();
            p.Jump();
            Assert.Equal(p.m_jumpStaminaUsage * (1f + Perks.Value("jp6", EffectKind.StaminaJumpPct) / 100f), stamina - p.GetStamina(), 4);
            Vector3 jump = Vector3.up * 10f;
            p.GetSEMan().ModifyJump(Vector3.up * 10f, ref jump);
            Assert.Equal(10f * (1f + Perks.Value("jp1", EffectKind.JumpPct) / 100f), jump.y, 4);
            TheGame.Player.GetSkills().SetSkillLevel(CustomSkills.Smokemaster, 7f);
            Assert.Equal(7f + Perks.Value("sm1", EffectKind.SkillLevel), p.GetSkills().GetSkillLevel(CustomSkills.Smokemaster), 4);
            Zero(Skills.SkillType.Cooking);
            TheGame.Run("raiseskill Cooking 0.5");
            Assert.Equal(0.5f * (1f + Perks.Value("ck1", EffectKind.XpRatePct) / 100f), Perks.Skill(Skills.SkillType.Cooking).m_accumulator, 4);
        }

        [Fact]
        public void ImmunitiesRemoveTheirEffectWhileTheirConditionHolds()
        {
            Perks.Clean();
            Player p = TheGame.Player;
            Perks.Buy("tr3");
            EffectSpec immunity = PerkDatabase.Node("tr3").Effects.First(e => e.Kind == EffectKind.Immunity);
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
            Perks.Clean();
            Player p = TheGame.Player;
            Func<EffectKind, float> pct = kind => EffectAggregator.Pct(kind);

            // Buffs: block, dodge, harvest, craft, build, drink, breed.
            var buffs = new List<(string node, TriggerKind on, Func<float> read, Action act)>
            {
                ("bl5", TriggerKind.Blocked, () => EffectAggregator.DamageMultiplier(Skills.SkillType.Axes) * 100f - 100f, () =>
                {
                    Hold("ShieldWood"); p.SetBlocking(true); p.Damage(Blow(5f, Spawn("Boar"))); p.SetBlocking(false);
                }),
                ("ua5", TriggerKind.Dodged, () => EffectAggregator.DamageMultiplier(Skills.SkillType.Axes) * 100f - 100f, () => { p.Dodge(new Vector3(0f, 0f, 1f)); }),
                ("lt11", TriggerKind.Harvested, () => pct(EffectKind.SpeedPct), () =>
                {
                    UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Pickable_Barley")).GetComponent<Pickable>().Interact(p, false, false);
                }),
                ("df2", TriggerKind.Crafted, () => pct(EffectKind.StaminaRegenPct), () =>
                {
                    var gui = new GameObject("_gui").AddComponent<InventoryGui>();
                    gui.m_craftRecipe = ObjectDB.instance.m_recipes.First(r => r.m_item != null);
                    p.GetInventory().AddItem(ZNetScene.instance.GetPrefab("Wood"), 50);
                    gui.DoCrafting(p);
                }),
                ("au1", TriggerKind.Built, () => pct(EffectKind.StaminaRegenPct), () =>
                {
                    p.PlacePiece(ZNetScene.instance.GetPrefab("piece_workbench").GetComponent<Piece>(), p.transform.position + new Vector3(0f, 0f, 2f), Quaternion.identity, false);
                }),
                ("br2", TriggerKind.Drank, () => pct(EffectKind.HealthRegenPct), () =>
                {
                    TheGame.Run("spawn MeadTasty");
                    p.ConsumeItem(p.GetInventory(), p.GetInventory().GetAllItems().Last(i => i.m_shared.m_name == "MeadTasty"));
                }),
                ("hb2", TriggerKind.Bred, () => EffectAggregator.XpMultiplier(CustomSkills.Husbandry) * 100f - 100f, () =>
                {
                    Character boar = Spawn("Boar");
                    boar.transform.position = p.transform.position;
                    boar.gameObject.AddComponent<Procreation>().ResetPregnancy();
                }),
            };
            foreach (var b in buffs)
            {
                Perks.Clean();
                Perks.Buy(b.node);
                TheGame.Run("wait 0.3");
                float before = b.read();
                b.act();
                TheGame.Run("wait 0.3");
                EffectSpec spec = PerkDatabase.Node(b.node).Effects.First(e => e.Trigger == b.on);
                Assert.True(Math.Abs(before + spec.ValueAt(1) - b.read()) < 0.01f, b.node + ": " + before + " -> " + b.read());
            }

            // Restores: fell, mine, power, brew, tame.
            var restores = new List<(string node, TriggerKind on, Action act)>
            {
                ("ax2", TriggerKind.TreeFelled, () =>
                {
                    var tree = new GameObject("Birch").AddComponent<TreeBase>();
                    var hit = new HitData(); hit.m_damage.m_chop = 500f; hit.SetAttacker(p); tree.Damage(hit);
                }),
                ("lt10", TriggerKind.VeinMined, () =>
                {
                    var rock = new GameObject("CopperVein").AddComponent<MineRock5>();
                    var hit = new HitData(); hit.m_damage.m_pickaxe = 500f; hit.SetAttacker(p); rock.Damage(hit);
                }),
                ("id1", TriggerKind.PowerUsed, () =>
                {
                    p.m_guardianPower = ObjectDB.instance.GetStatusEffect("GP_Eikthyr".GetStableHashCode());
                    p.m_guardianPowerCooldown = 0f;
                    Assert.True(p.ActivateGuardianPower());
                }),
                ("br3", TriggerKind.Brewed, () =>
                {
                    var fermenter = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("fermenter")).GetComponent<Fermenter>();
                    TheGame.Run("spawn MeadBaseTasty");
                    fermenter.AddItem(p, p.GetInventory().GetAllItems().Last(i => i.m_shared.m_name == "MeadBaseTasty"));
                }),
                ("hb1", TriggerKind.Tamed, () =>
                {
                    Character boar = Spawn("Boar");
                    boar.transform.position = p.transform.position;
                    boar.GetComponent<Tameable>().Tame();
                }),
            };
            foreach (var r in restores)
            {
                Perks.Clean();
                Perks.Buy(r.node);
                EffectSpec spec = PerkDatabase.Node(r.node).Effects.First(e => e.Trigger == r.on);
                p.UseStamina(p.GetStamina() - 1f);
                p.AddEitr(-p.GetEitr());
                p.SetHealth(10f);
                float stamina = p.GetStamina(), eitr = p.GetEitr(), health = p.GetHealth();
                r.act();
                float v = spec.ValueAt(1);
                switch (spec.Payload)
                {
                    case TriggerPayload.Stamina: Assert.Equal(stamina + v, p.GetStamina(), 3); break;
                    case TriggerPayload.StaminaPct: Assert.Equal(stamina + p.GetMaxStamina() * v / 100f, p.GetStamina(), 3); break;
                    case TriggerPayload.Eitr: Assert.Equal(eitr + v, p.GetEitr(), 3); break;
                    case TriggerPayload.EitrPct: Assert.Equal(eitr + p.GetMaxEitr() * v / 100f, p.GetEitr(), 3); break;
                    default: Assert.Fail(r.node + " pays " + spec.Payload); break;
                }
                Assert.Equal(health, p.GetHealth());
            }
            p.SetHealth(p.GetMaxHealth());
        }

        [Fact]
        public void TimedBuffsStackToTheirCapAndRunOut()
        {
            Perks.Clean();
            Player p = TheGame.Player;
            Perks.Buy("bl5");
            EffectSpec spec = PerkDatabase.Node("bl5").Effects.First(e => e.Trigger == TriggerKind.Blocked);
            Hold("ShieldWood");
            Character boar = Spawn("Boar");
            p.SetBlocking(true);
            for (int i = 0; i < spec.TriggerMaxStacks + 2; i++) p.Damage(Blow(5f, boar));
            p.SetBlocking(false);
            TheGame.Run("wait 0.3");
            Assert.Equal(1f + spec.ValueAt(1) * spec.TriggerMaxStacks / 100f, EffectAggregator.DamageMultiplier(Skills.SkillType.Swords), 4);

            TheGame.Run("wait " + (spec.TriggerDuration + 0.5f).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(1f, EffectAggregator.DamageMultiplier(Skills.SkillType.Swords), 4);
        }

        [Fact]
        public void ARefundedPerkTakesItsBuffsWithIt()
        {
            Perks.Clean();
            Player p = TheGame.Player;
            Perks.Buy("bl5");
            Hold("ShieldWood");
            p.SetBlocking(true);
            p.Damage(Blow(5f, Spawn("Boar")));
            p.SetBlocking(false);
            TheGame.Run("wait 0.3");
            Assert.True(EffectAggregator.DamageMultiplier(Skills.SkillType.Swords) > 1f);

            string printed = TheGame.Run("nsg.refund bl5", "wait 0.3");

            Assert.DoesNotContain("Blocked", printed);
            Assert.Equal(0, PerkState.Current.GetRank("bl5"));
            Assert.Equal(1f, EffectAggregator.DamageMultiplier(Skills.SkillType.Swords), 4);
        }

        [Fact]
        public void ANewCharacterStartsWithNoAbilityOnCooldown()
        {
            Perks.Clean();
            Player p = TheGame.Player;
            Perks.Buy("jp11");
            var ability = Seldenor.Martial.AbilityLibrary.All.First(k => k.RequiresPerk == "jp11");
            TheGame.Run("wait 0.3", "press V", "wait 0.3");
            Assert.True(Seldenor.Martial.AbilityInput.Remaining(ability) > 0f);

            var pkg = new ZPackage();
            p.Save(pkg);
            p.Load(new ZPackage(pkg.GetArray()));

            Assert.Equal(0f, Seldenor.Martial.AbilityInput.Remaining(ability));
        }

        [Fact]
        public void YieldsOverAHundredPercentGrantTheWholePartEveryTime()
        {
            Perks.Clean();
            Player p = TheGame.Player;
            const string key = "zz_progress_yields";
            var tree = new PerkTree { Key = key, Name = "Yield Test", Kind = TreeKind.Skill, SkillType = Skills.SkillType.Ride };
            var node = new PerkNode { Id = key + "_1", Name = "Plenty", MaxRank = 1, TreeKey = key, Requires = new List<string>(), Ranks = new List<string> { "r1" } };
            foreach (EffectKind kind in new[] { EffectKind.YieldTreePct, EffectKind.YieldOrePct, EffectKind.YieldForagePct, EffectKind.YieldKillPct })
                node.Effects.Add(new EffectSpec { Kind = kind, Values = new[] { 200f } });
            tree.Nodes.Add(node);
            PerkDatabase.AddTree(tree);
            try
            {
                Perks.Buy(node.Id);
                TheGame.Run("wait 0.3");
                var wood = ObjectDB.instance.GetItemPrefab("Wood");
                var copper = ObjectDB.instance.GetItemPrefab("Copper");

                var beech = new GameObject("Beech").AddComponent<TreeBase>();
                beech.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = wood, m_stackMin = 4, m_stackMax = 4 });
                var chop = new HitData(); chop.m_damage.m_chop = 500f; chop.SetAttacker(p);
                Assert.Contains("Beech dropped 12 x Wood", ProgressionJobsTests.Capture(() => beech.Damage(chop)));

                var vein = new GameObject("CopperVein").AddComponent<MineRock5>();
                vein.m_dropItems.m_drops.Add(new DropTable.DropData { m_item = copper, m_stackMin = 2, m_stackMax = 2 });
                var mine = new HitData(); mine.m_damage.m_pickaxe = 500f; mine.SetAttacker(p);
                Assert.Contains("CopperVein dropped 6 x Copper", ProgressionJobsTests.Capture(() => vein.Damage(mine)));

                int barley = p.GetInventory().CountItems("Barley");
                Assert.True(UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Pickable_Barley")).GetComponent<Pickable>().Interact(p, false, false));
                Assert.Equal(barley + 3, p.GetInventory().CountItems("Barley"));

                Hold("SwordBronze");
                Spawn("Boar").transform.position = p.transform.position;
                string printed = TheGame.Run("hit Boar");
                Assert.Contains("Boar dropped 3 x RawMeat", printed);
                Assert.Contains("Boar dropped 3 x LeatherScraps", printed);

                // A stranger's tree gives no extra.
                var oak = new GameObject("Oak").AddComponent<TreeBase>();
                oak.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = wood, m_stackMin = 4, m_stackMax = 4 });
                var theirs = new HitData(); theirs.m_damage.m_chop = 500f; theirs.SetAttacker(Spawn("Greyling"));
                Assert.Contains("Oak dropped 4 x Wood", ProgressionJobsTests.Capture(() => oak.Damage(theirs)));
            }
            finally
            {
                TheGame.Run("nsg.clear " + key);
                PerkDatabase.Trees.Remove(key);
            }
        }

        [Fact]
        public void PrestigeIsRefusedBelowLevelOneHundred()
        {
            Perks.Clean();
            TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Farming, 99f);
            int count = PerkState.Current.GetPrestige("farming");

            string printed = TheGame.Run("nsg.prestige farming");

            Assert.Contains("Blocked: " + PerkDatabase.Tree("farming").Name + " must be at level 100 to prestige; it is at 99.", printed);
            Assert.Equal(count, PerkState.Current.GetPrestige("farming"));
            Assert.Equal(99f, Perks.Skill(Skills.SkillType.Farming).m_level);
        }

        [Fact]
        public void AServerWithTheSamePerksJsonIsNotAnnounced()
        {
            string server = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "seldenor-server-" + Guid.NewGuid().ToString("N"));
            Start.StartTests.RunHost(server, "quit");
            string printed = TheGame.Run("join " + server, "wait 0.5", "nsg.fingerprint");
            Assert.DoesNotContain("differs", printed);
            Assert.Contains("These agree.", printed);
        }
    }
}
