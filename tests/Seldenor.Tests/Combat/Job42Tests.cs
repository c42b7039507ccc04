using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Combat
{
    /// <summary>Job 42: armour pen, chop/mine damage, projectiles, guard, wear, craft refund, player tuning.</summary>
    [CleanGame]
    public class Job42Tests
    {
        private static HitData Blow(Character by, Skills.SkillType skill, float pierce = 0f, float chop = 0f)
        {
            var hit = new HitData { m_skill = skill };
            hit.m_damage.m_pierce = pierce;
            hit.m_damage.m_chop = chop;
            hit.SetAttacker(by);
            return hit;
        }

        [Fact]
        public void ArmourPenAndHarvestPerksScaleOnlyTheLocalPlayersBlows()
        {
            Fight.Clean();
            Player p = TheGame.Player;
            Character troll = Fight.Spawned("Troll");
            TheGame.Run("spawn Beech1", "spawn Beech_log", "spawn rock4_copper");
            try
            {
                // Armour 60 against 100 pierce: 100 * 100 / 160 without pen.
                HitData plain = Blow(p, Skills.SkillType.Crossbows, pierce: 100f);
                plain.ApplyArmor(60f);
                Assert.Equal(62.5f, plain.GetTotalDamage(), 2);

                Fight.Take("crossbows", 20, "cb1", "cb1"); // 20% of the armour ignored by crossbow hits
                Fight.Take("axes", 30, "ax1", "ax1", "ax1"); // +30% chop
                TheGame.Run("nsg.sethw cooking 100", "nsg.sethw brewing 100", "nsg.sethw husbandry 100"); // the sector at 50
                Fight.Take("homestead", 100, "lt10", "lt10"); // +20% mine
                TheGame.Run("wait 0.3");

                HitData pierced = Blow(p, Skills.SkillType.Crossbows, pierce: 100f);
                pierced.ApplyArmor(60f);
                Assert.Equal(100f * 100f / (100f + 60f * 0.8f), pierced.GetTotalDamage(), 2);
                HitData bowShot = Blow(p, Skills.SkillType.Bows, pierce: 100f);
                bowShot.ApplyArmor(60f);
                Assert.Equal(62.5f, bowShot.GetTotalDamage(), 2); // another skill keeps the armour
                HitData trollBlow = Blow(troll, Skills.SkillType.Crossbows, pierce: 100f);
                trollBlow.ApplyArmor(60f);
                Assert.Equal(62.5f, trollBlow.GetTotalDamage(), 2); // another attacker too

                // The axe's chop and the pickaxe's pick, at skill 0: +30% chop, +20% mine.
                float chop = Fight.Give("AxeStone").m_shared.m_damages.m_chop;
                Assert.Equal(chop * 1.3f, Fight.Strike("Beech1", Skills.SkillType.Axes), 2);
                Assert.Equal(chop * 1.3f, Fight.Strike("Beech_log", Skills.SkillType.Axes), 2);
                TreeBase tree = Object.FindObjectsOfType<TreeBase>().Single();
                float health = tree.m_health;
                tree.Damage(Blow(troll, Skills.SkillType.Axes, chop: 10f)); // no typed line lets a troll chop
                Assert.Equal(health - 10f, tree.m_health, 2);
                float pick = Fight.Give("PickaxeAntler").m_shared.m_damages.m_pickaxe;
                Assert.Equal(pick * 1.2f, Fight.Strike("rock4_copper", Skills.SkillType.Pickaxes), 2);
            }
            finally
            {
                TheGame.Run("nsg.clear crossbows", "nsg.clear axes", "nsg.clear homestead");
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
            var made = new System.Collections.Generic.List<Projectile>();
            Projectile Newest(System.Func<string> act)
            {
                var before = Object.FindObjectsOfType<Projectile>().ToList();
                act();
                Projectile shot = Object.FindObjectsOfType<Projectile>().Single(x => !before.Contains(x));
                made.Add(shot);
                return shot;
            }
            FieldInfo vel = typeof(Projectile).GetField("m_vel", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                float plain = 0f;
                Projectile first = Newest(() => { plain = Fight.Hit("Troll", Skills.SkillType.Bows); return ""; });
                Assert.Equal(5f, first.m_gravity, 3);

                Fight.Take("bows", 50, "bw1", "bw1", "bw1", "bw2", "bw2"); // +15% shot damage, -30% drop
                float shaped = 0f;
                Projectile second = Newest(() => { shaped = Fight.Hit("Troll", Skills.SkillType.Bows); return ""; });
                Assert.Equal(plain * 1.15f, shaped, 2);
                Assert.Equal(5f * 0.7f, second.m_gravity, 3);

                // Spear throws through the game's own Setup: +20% speed, a 20% pierce roll.
                Fight.Take("spears", 40, "sp1", "sp1", "sp2", "sp2");
                TheGame.Run("wait 0.3");
                bool pierced = false, stopped = false;
                for (int seed = 1; seed <= 40; seed++)
                {
                    var shot = new GameObject("projectile").AddComponent<Projectile>();
                    made.Add(shot);
                    Random.InitState(seed);
                    bool expected = Random.Range(0f, 100f) < 20f;
                    Random.InitState(seed);
                    shot.Setup(TheGame.Player, new Vector3(0f, 0f, 30f), 0f, Blow(TheGame.Player, Skills.SkillType.Spears, pierce: 10f), null, null);
                    Assert.Equal(36f, ((Vector3)vel.GetValue(shot)).z, 3);
                    Assert.Equal(expected, shot.m_onlyStopOnTerrain);
                    pierced |= expected;
                    stopped |= !expected;
                }
                Assert.True(pierced && stopped);
                var theirs = new GameObject("projectile").AddComponent<Projectile>();
                made.Add(theirs);
                theirs.Setup(troll, new Vector3(0f, 0f, 30f), 0f, Blow(troll, Skills.SkillType.Spears, pierce: 10f), null, null);
                Assert.Equal(30f, ((Vector3)vel.GetValue(theirs)).z, 3);
            }
            finally
            {
                restore();
                foreach (Projectile shot in made) Object.Destroy(shot.gameObject);
                TheGame.Run("nsg.clear bows", "nsg.clear spears");
            }
        }

        [Fact]
        public void BlockPowerDeflectionAndTheParryWindowGrowWithThePerks()
        {
            Fight.Clean();
            Fight.EmptyHands();
            Player p = TheGame.Player;
            var sword = Fight.Give("SwordBronze");
            Fight.Give("ShieldWood");
            TheGame.Run("spawn SwordBronze");
            var spare = p.GetInventory().GetAllItems().Last(i => i.m_shared.m_name == sword.m_shared.m_name && !i.m_equipped);
            Character troll = Fight.Spawned("Troll");
            float Taken(float heldFor)
            {
                p.SetBlocking(false);
                p.SetHealth(p.GetMaxHealth());
                p.AddStamina(p.GetMaxStamina());
                p.GetSkills().SetSkillLevel(Skills.SkillType.Blocking, 0f);
                p.SetBlocking(true);
                if (heldFor > 0f) TheGame.Run("wait " + heldFor.ToString(System.Globalization.CultureInfo.InvariantCulture));
                var hit = new HitData();
                hit.m_damage.m_blunt = 60f;
                hit.SetAttacker(troll);
                float before = p.GetHealth();
                p.Damage(hit);
                p.SetBlocking(false);
                return before - p.GetHealth();
            }
            try
            {
                TheGame.Run("wait 0.3");
                Assert.Equal(60f - 20f, Taken(0.3f), 2);        // late block: shield power 20
                Assert.Equal(60f - 20f * 1.5f, Taken(0f), 2);   // parry: times the timed bonus
                Assert.Equal(20f, sword.GetDeflectionForce(1), 2);

                Fight.Take("blocking", 50, "bl1", "bl1", "bl1", "bl3", "bl3"); // +15% block power, +20% deflection
                Fight.Take("swords", 20, "sw3", "sw3");                        // +30% parry window: 0.325 s
                TheGame.Run("wait 0.3");
                Assert.Equal(60f - 20f * 1.15f * 1.5f, Taken(0.3f), 2); // 0.3 s is a parry now
                Assert.Equal(60f - 20f * 1.15f, Taken(0.4f), 2);        // 0.4 s still a block
                Assert.Equal(20f * 1.2f, sword.GetDeflectionForce(1), 2);
                Assert.Equal(20f, spare.GetDeflectionForce(1), 2);      // not in hand
            }
            finally
            {
                p.SetBlocking(false);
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
            float SwordWear() { float d = sword.m_durability; Fight.Hit("Troll", Skills.SkillType.Swords); return d - sword.m_durability; }
            float ChestWear()
            {
                var hit = new HitData();
                hit.m_damage.m_blunt = 10f;
                hit.SetAttacker(troll);
                float d = chest.m_durability;
                p.Damage(hit);
                p.SetHealth(p.GetMaxHealth());
                return d - chest.m_durability;
            }
            try
            {
                Assert.Equal(1f, SwordWear(), 3);
                Assert.Equal(1f, ChestWear(), 3);
                Fight.Take("swordandboard", 20, "sb3", "sb3"); // -30% wear on held gear
                Fight.Take("armor", 30, "ar3", "ar3");         // -30% wear on armour
                Assert.Equal(0.7f, SwordWear(), 3);
                Assert.Equal(0.7f, ChestWear(), 3);
                TheGame.Run("nsg.clear swordandboard", "nsg.clear armor");

                var torch = Fight.Give("Torch");
                float d = torch.m_durability;
                TheGame.Run("wait 1");
                Assert.Equal(1f, d - torch.m_durability, 3); // a second of burning
                Fight.Take("torch", 30, "tr2", "tr2");         // -40% fuel
                TheGame.Run("wait 0.3");
                d = torch.m_durability;
                TheGame.Run("wait 1");
                Assert.Equal(0.6f, d - torch.m_durability, 3);
            }
            finally
            {
                restore();
                Fight.EmptyHands();
                TheGame.Run("nsg.clear swordandboard", "nsg.clear armor", "nsg.clear torch");
            }
        }

        [Fact]
        public void CraftingGivesBackTheUnitsThatWinTheRefundRoll()
        {
            Fight.Clean();
            Player p = TheGame.Player;
            GameObject wood = ObjectDB.instance.GetItemPrefab("Wood");
            string name = wood.GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
            var req = new Piece.Requirement { m_resItem = wood.GetComponent<ItemDrop>(), m_amount = 40 };
            try
            {
                p.GetInventory().AddItem(wood, 50);
                int start = p.GetInventory().CountItems(name);
                p.ConsumeResources(new[] { req }, 1);
                Assert.Equal(start - 40, p.GetInventory().CountItems(name));

                Fight.Take("deepfry", 20, "df1", "df1"); // 10% per unit
                TheGame.Run("wait 0.3");
                p.GetInventory().AddItem(wood, 40);
                start = p.GetInventory().CountItems(name);
                Random.InitState(42);
                int back = Enumerable.Range(0, 40).Count(_ => Random.value * 100f < 10f);
                Random.InitState(42);
                p.ConsumeResources(new[] { req }, 1);
                Assert.InRange(back, 1, 39);
                Assert.Equal(start - 40 + back, p.GetInventory().CountItems(name));
            }
            finally
            {
                p.GetInventory().RemoveItem(name, p.GetInventory().CountItems(name));
                TheGame.Run("nsg.clear deepfry");
            }
        }

        [Fact]
        public void StaminaComesBackSoonerAndJumpsGoFartherForLessStamina()
        {
            Fight.Clean();
            Player p = TheGame.Player;
            float Jump()
            {
                p.AddStamina(p.GetMaxStamina());
                float before = p.GetStamina();
                p.Jump();
                return before - p.GetStamina();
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
                float delay = p.m_staminaRegenDelay, forward = p.m_jumpForceForward, jumpCost = Jump();
                Assert.Equal(0f, RegainedAfter(delay - 0.15f), 3);

                Fight.Take("unarmored", 30, "ua4", "ua4"); // stamina comes back 0.4 s sooner
                Fight.Take("jump", 60, "jp2", "jp2", "jp6", "jp6"); // +20% jump distance, -20% jump stamina
                TheGame.Run("wait 0.3");
                Assert.Equal(delay - 0.4f, p.m_staminaRegenDelay, 3);
                Assert.True(RegainedAfter(delay - 0.15f) > 0f);
                Assert.Equal(forward * 1.2f, p.m_jumpForceForward, 3);
                Assert.Equal(jumpCost * 0.8f, Jump(), 3);

                TheGame.Run("nsg.clear unarmored", "nsg.clear jump", "wait 0.3");
                Assert.Equal(delay, p.m_staminaRegenDelay, 3);
                Assert.Equal(forward, p.m_jumpForceForward, 3);
            }
            finally { TheGame.Run("nsg.clear unarmored", "nsg.clear jump"); }
        }
    }
}
