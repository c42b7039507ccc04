/*
 * Checks a mix of perk effects. These include crossbow armour pierce against another player, chop
 * and mine bonuses that apply only to the local player's blows, and shot speed, drop and pierce.
 * They also cover block power and the parry window, wear on gear and torch fuel, crafting reach
 * and refunds, the stamina regen delay and jumps. Most tests read results from the console's
 * printed output and set random seeds where a roll decides the outcome. Each test clears the trees
 * it bought.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Combat
{
    /// <summary>Job 42: armour pen, chop/mine damage, projectiles, guard, wear, craft refund, player tuning.</summary>
    [CleanGame]
    public class Job42Tests
    {
        /// <summary>
        /// Blow builds a HitData carrying a skill, a chop amount and an attacker. It lets a blow be
        /// dealt directly to an object without going through a console command.
        /// </summary>
        private static HitData Blow(Character by, Skills.SkillType skill, float chop = 0f)
        {
            var hit = new HitData { m_skill = skill };
            hit.m_damage.m_chop = chop;
            hit.SetAttacker(by);
            return hit;
        }

        [Fact]
        public void Job42_CrossbowBoltsPierceTheArmourOfAnotherPlayer()
        {
            Fight.Clean();
            Fight.EmptyHands();
            Fight.Give("CrossbowArbalest");
            TheGame.Run("spawn BoltBone 5", "spawn Player");
            // The player spawned just before is taken as the last one in the list of all players.
            Player other = Player.GetAllPlayers().Last();

            // Bronze armour 24 against the crossbow's 40 pierce and the bolt's 20.
            Assert.Equal(60f * 100f / 124f, Fight.Hit("Player", Skills.SkillType.Crossbows), 2);
            Fight.Take("crossbows", 20, "cb1", "cb1"); // 20% of the armour ignored by crossbow hits
            TheGame.Run("wait 0.3");
            other.SetHealth(other.GetMaxHealth());
            // With 20% of the armour ignored, 24 becomes 19.2, so the hit prints 60 × 100 / 119.2
            // ≈ 50.34.
            Assert.Equal(60f * 100f / (100f + 24f * 0.8f), Fight.Hit("Player", Skills.SkillType.Crossbows), 2);
            Fight.Give("Bow");
            other.SetHealth(other.GetMaxHealth());
            // 22 damage against the full 24 armour prints 22 × 100 / 124 ≈ 17.74.
            Assert.Equal(22f * 100f / 124f, Fight.Hit("Player", Skills.SkillType.Bows), 2); // another skill keeps the armour
            TheGame.Run("nsg.clear crossbows");
        }

        [Fact]
        public void ChopAndMinePerksScaleOnlyTheLocalPlayersBlows()
        {
            Fight.Clean();
            Player p = TheGame.Player;
            Character troll = Fight.Spawned("Troll");
            TheGame.Run("spawn Beech1", "spawn Beech_log", "spawn rock4_copper");
            try
            {
                Fight.Take("axes", 30, "ax1", "ax1", "ax1"); // +30% chop
                TheGame.Run("nsg.sethw cooking 100", "nsg.sethw brewing 100", "nsg.sethw husbandry 100"); // the sector at 50
                Fight.Take("homestead", 100, "lt10", "lt10"); // +20% mine
                TheGame.Run("wait 0.3");

                // The axe's chop and the pickaxe's pick, at skill 0: +30% chop, +20% mine.
                float chop = Fight.Give("AxeStone").m_shared.m_damages.m_chop;
                // The axe is struck at skill 0, so only the perk scales its chop: chop × 1.3.
                Assert.Equal(chop * 1.3f, Fight.Strike("Beech1", Skills.SkillType.Axes), 2);
                Assert.Equal(chop * 1.3f, Fight.Strike("Beech_log", Skills.SkillType.Axes), 2);
                // Single requires exactly one TreeBase in the scene, the spawned beech.
                TreeBase tree = Object.FindObjectsOfType<TreeBase>().Single();
                float health = tree.m_health;
                // The troll is set as the attacker, so the chop perk must leave this 10 unscaled.
                tree.Damage(Blow(troll, Skills.SkillType.Axes, chop: 10f)); // no typed line lets a troll chop
                Assert.Equal(health - 10f, tree.m_health, 2);
                float pick = Fight.Give("PickaxeAntler").m_shared.m_damages.m_pickaxe;
                Assert.Equal(pick * 1.2f, Fight.Strike("rock4_copper", Skills.SkillType.Pickaxes), 2);
            }
            finally
            {
                TheGame.Run("nsg.clear axes", "nsg.clear homestead");
            }
        }

        [Fact]
        public void ShotsHitHarderDropLessFlyFasterAndPierceByThePerks()
        {
            Fight.Clean();
            Fight.EmptyHands();
            Fight.Give("Bow");
            Character troll = Fight.Spawned("Troll");
            var restore = Fight.FaceFrom(troll);
            string Shoot(string verb, Skills.SkillType skill)
            {
                TheGame.Run("wait 2");
                TheGame.Player.GetSkills().SetSkillLevel(skill, 0f);
                return TheGame.Run(verb + " Troll");
            }
            try
            {
                string plain = Shoot("hit", Skills.SkillType.Bows);
                // This is the baseline before any bow perk: 40 m/s with a drop of 5.
                Assert.Contains("Shot at 40 m/s, drop 5" + System.Environment.NewLine, plain);

                Fight.Take("bows", 50, "bw1", "bw1", "bw1", "bw2", "bw2"); // +15% shot damage, -30% drop
                string shaped = Shoot("hit", Skills.SkillType.Bows);
                Assert.Equal(Fight.Damage(plain) * 1.15f, Fight.Damage(shaped), 2);
                // The drop of 5 less 30% gives 3.5, while the speed stays at 40.
                Assert.Contains("Shot at 40 m/s, drop 3.5" + System.Environment.NewLine, shaped);

                // The spear thrown (its secondary attack): +20% speed, a 20% pierce roll.
                Fight.Give("SpearBronze");
                // The thrown spear is checked before the spear perks are bought, and it matches
                // the bow's 40 m/s and drop 5.
                Assert.Contains("Shot at 40 m/s, drop 5" + System.Environment.NewLine, Shoot("secondary", Skills.SkillType.Spears));
                Fight.Take("spears", 40, "sp1", "sp1", "sp2", "sp2");
                TheGame.Run("wait 0.3");
                foreach (bool pierces in new[] { true, false })
                {
                    // Searches seeds 1 to 100 for the first one whose first Range(0, 100) roll
                    // falls on the wanted side of 20, then seeds with it. This assumes that roll
                    // is the one the thrown spear uses to decide pierce.
                    Random.InitState(Enumerable.Range(1, 100).First(s => { Random.InitState(s); return Random.Range(0f, 100f) < 20f == pierces; }));
                    // Worked number: 40 m/s plus 20% gives 48.
                    Assert.Contains("Shot at 48 m/s, drop 5" + (pierces ? ", piercing" : "") + System.Environment.NewLine, TheGame.Run("secondary Troll"));
                }
            }
            finally
            {
                restore();
                TheGame.Run("nsg.clear bows", "nsg.clear spears");
            }
        }

        [Fact]
        public void BlockPowerDeflectionAndTheParryWindowGrowWithThePerks()
        {
            Fight.Clean();
            Fight.EmptyHands();
            Player p = TheGame.Player;
            Fight.Give("SwordBronze");
            Fight.Give("ShieldWood");
            Fight.Spawned("Troll");
            // Struck fills health and stamina and resets Blocking to 0 so that skill doesn't
            // change block power. It then raises the guard, holds it for the given time, and takes
            // the troll's blow before lowering the guard.
            string Struck(float heldFor)
            {
                p.SetHealth(p.GetMaxHealth());
                p.AddStamina(p.GetMaxStamina());
                p.GetSkills().SetSkillLevel(Skills.SkillType.Blocking, 0f);
                TheGame.Run("block");
                if (heldFor > 0f) TheGame.Run("wait " + heldFor.ToString(System.Globalization.CultureInfo.InvariantCulture));
                return TheGame.Run("struck Troll", "block off");
            }
            try
            {
                // The troll's 60 less the shield's block power 20 (times the parry bonus 1.5 in the window);
                // its push 20 less the shield's deflection 10.
                TheGame.Run("wait 0.3");
                // A 0.3 s hold falls past the plain parry window, while a 0 s hold falls inside
                // it.
                string late = Struck(0.3f), parry = Struck(0f);
                Assert.Contains("[TopLeft] Blocked", late);
                Assert.Contains("Troll struck you for 40: health 60/100, pushed with force 10", late);
                Assert.Contains("[TopLeft] Parry", parry);
                // Worked number: 60 − 20 × 1.5 = 30.
                Assert.Contains("Troll struck you for 30: health 70/100, pushed with force 10", parry);

                Fight.Take("blocking", 50, "bl1", "bl1", "bl1", "bl3", "bl3"); // +15% block power, +20% deflection
                Fight.Take("swords", 20, "sw3", "sw3");                        // +30% parry window: 0.325 s
                TheGame.Run("wait 0.3");
                // Held for 0.3 s, the hold is now inside the 0.325 s window, so it parries. Held
                // for 0.4 s, it is outside the window and only blocks.
                parry = Struck(0.3f);
                late = Struck(0.4f);
                Assert.Contains("[TopLeft] Parry", parry);
                // The push drops from 10 to 8 because deflection grows from 10 to 12, and 20 − 12
                // = 8.
                Assert.Contains("Troll struck you for 25.5: health 74.5/100, pushed with force 8", parry); // 60 - 20 * 1.15 * 1.5
                Assert.Contains("[TopLeft] Blocked", late);
                Assert.Contains("Troll struck you for 37: health 63/100, pushed with force 8", late);   // 60 - 20 * 1.15
            }
            finally
            {
                TheGame.Run("nsg.clear blocking", "nsg.clear swords");
            }
        }

        [Fact]
        public void WeaponsArmourAndTorchesWearSlowerByThePerks()
        {
            Fight.Clean();
            Fight.EmptyHands();
            Player p = TheGame.Player;
            Character troll = Fight.Spawned("Troll");
            var restore = Fight.FaceFrom(troll);
            var sword = Fight.Give("SwordBronze");
            var chest = Fight.Give("ArmorLeatherChest");
            Fight.Spawned("Boar");
            // Each helper reads the durability, makes one hit or takes one blow, and returns the
            // durability lost.
            float SwordWear() { float d = sword.m_durability; Fight.Hit("Troll", Skills.SkillType.Swords); return d - sword.m_durability; }
            float ChestWear() { float d = chest.m_durability; TheGame.Run("struck Boar"); return d - chest.m_durability; }
            try
            {
                Assert.Equal(1f, SwordWear(), 3);
                Assert.Equal(1f, ChestWear(), 3);
                Fight.Take("swordandboard", 20, "sb3", "sb3"); // -30% wear on held gear
                Fight.Take("armor", 30, "ar3", "ar3");         // -30% wear on armour
                Assert.Equal(0.7f, SwordWear(), 3);
                Assert.Equal(0.7f, ChestWear(), 3);
                // These trees are cleared so the axe and torch checks below see no wear reduction.
                TheGame.Run("nsg.clear swordandboard", "nsg.clear armor");

                // The Long Haul spares only chopping: an axe striking a creature wears.
                var axe = Fight.Give("AxeStone");
                Fight.Take("axes", 100, "ax5");
                float before = axe.m_durability;
                Fight.Hit("Troll", Skills.SkillType.Axes);
                // Even with ax5 held, the axe loses the full 1 point on hitting a creature.
                Assert.Equal(before - 1f, axe.m_durability, 3);
                Fight.EmptyHands();

                var torch = Fight.Give("Torch");
                float d = torch.m_durability;
                TheGame.Run("wait 1");
                // The torch burns 1 durability per second while held.
                Assert.Equal(1f, d - torch.m_durability, 3); // a second of burning
                Fight.Take("torch", 30, "tr2", "tr2");         // -40% fuel
                TheGame.Run("wait 0.3");
                d = torch.m_durability;
                TheGame.Run("wait 1");
                // Worked number: 1 × (1 − 0.4) = 0.6 per second.
                Assert.Equal(0.6f, d - torch.m_durability, 3);
            }
            finally
            {
                restore();
                Fight.EmptyHands();
                TheGame.Run("nsg.clear swordandboard", "nsg.clear armor", "nsg.clear torch", "nsg.clear axes");
            }
        }

        [Fact]
        public void CraftingReachesFartherByStationReachAndGivesBackTheUnitsThatWinTheRefundRoll()
        {
            Fight.Clean();
            Player p = TheGame.Player;
            TheGame.Run("spawn piece_workbench", "spawn Bronze 4", "spawn Wood 8");
            // The bench stands 2 m ahead; the player backs away from it.
            Assert.Contains("20 m away", TheGame.Run("walk -18", "craft nsg_carving_fork"));
            Assert.Contains("No piece_workbench in reach.", TheGame.Run("walk -4", "craft nsg_carving_fork"));

            Fight.Take("automationist", 10, "au1"); // +5 m: 25 m
            // From 24 m, backing 0.9 m gives 24.9 m, inside the 25 m reach. Another 1.1 m gives 26
            // m, outside it.
            Assert.Contains("24.9 m away", TheGame.Run("walk -0.9", "craft nsg_carving_fork"));
            Assert.Contains("No piece_workbench in reach.", TheGame.Run("walk -1.1", "craft nsg_carving_fork"));

            // The fork costs 2 bronze and 4 wood; each unit is rolled at 10%.
            Fight.Take("deepfry", 20, "df1", "df1");
            // Stepping forward 1.1 m returns to 24.9 m. Spares of each material are spawned for
            // the fork, which costs 2 bronze and 4 wood.
            TheGame.Run("walk 1.1", "spawn Bronze 2", "spawn Wood 4", "wait 0.3");
            // Finds a seed under which at least one of six 10% rolls wins, so the refund has
            // something to show.
            int seed = Enumerable.Range(1, 100).First(s => { Random.InitState(s); return Enumerable.Range(0, 6).Count(_ => Random.value * 100f < 10f) > 0; });
            Random.InitState(seed);
            // The six rolls are replayed ahead of time. The asserts read the first two as the
            // bronze units and the last four as the wood units.
            bool[] won = Enumerable.Range(0, 6).Select(_ => Random.value * 100f < 10f).ToArray();
            int Count(string prefab) => p.GetInventory().GetAllItems().Where(i => i.m_dropPrefab?.name == prefab).Sum(i => i.m_stack);
            int bronze = Count("Bronze"), wood = Count("Wood");
            // Reseeding makes the craft consume the same six rolls that were replayed above.
            Random.InitState(seed);
            TheGame.Run("craft nsg_carving_fork");
            Assert.Equal(bronze - 2 + won.Take(2).Count(w => w), Count("Bronze"));
            Assert.Equal(wood - 4 + won.Skip(2).Count(w => w), Count("Wood"));
        }

        [Fact]
        public void StaminaComesBackSoonerAndJumpsGoFartherForLessStamina()
        {
            Fight.Clean();
            Player p = TheGame.Player;
            string Jump()
            {
                p.AddStamina(p.GetMaxStamina());
                return TheGame.Run("jump");
            }
            float RegainedAfter(float seconds)
            {
                p.AddStamina(p.GetMaxStamina());
                p.UseStamina(50f);
                float low = p.GetStamina();
                TheGame.Run("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
                return p.GetStamina() - low;
            }
            try
            {
                TheGame.Run("wait 0.3");
                // The base regen delay is read before any perk, for comparison later.
                float delay = p.m_staminaRegenDelay;
                Assert.Contains("Jumped: stamina -10, up 10 m/s, forward 2 m/s", Jump());
                // Checked 0.15 s before the delay ends, no stamina has come back yet.
                Assert.Equal(0f, RegainedAfter(delay - 0.15f), 3);

                Fight.Take("unarmored", 30, "ua4", "ua4"); // stamina comes back 0.4 s sooner
                Fight.Take("jump", 60, "jp2", "jp2", "jp6", "jp6"); // +20% jump distance, -20% jump stamina
                TheGame.Run("wait 0.3");
                // The two Unarmored ranks shorten the delay by 0.4 s.
                Assert.Equal(delay - 0.4f, p.m_staminaRegenDelay, 3);
                Assert.True(RegainedAfter(delay - 0.15f) > 0f);
                // Spring (jp1) on the way: +5% on the whole push.
                Assert.Contains("Jumped: stamina -8, up 10.5 m/s, forward " + (2f * 1.2f * 1.05f).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " m/s", Jump());

                TheGame.Run("nsg.clear unarmored", "nsg.clear jump", "wait 0.3");
                // Clearing the trees returns the delay and the jump to their base values.
                Assert.Equal(delay, p.m_staminaRegenDelay, 3);
                Assert.Contains("Jumped: stamina -10, up 10 m/s, forward 2 m/s", Jump());
            }
            finally { TheGame.Run("nsg.clear unarmored", "nsg.clear jump"); }
        }
    }
}
