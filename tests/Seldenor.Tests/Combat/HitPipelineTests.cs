/*
 * Checks how perks reshape the player's outgoing blows. These cover splash to foes near the
 * target, multipliers that depend on the target's state or distance, counters over a string of
 * hits, poison, and a chance to chill. Each test spawns its targets and stands the player 2 m from
 * the troll with Fight.FaceFrom. It then buys perks with Fight.Take and compares the printed
 * damage with a hit made without the perk. Each finally block restores the player's position,
 * empties the hands and clears every tree it touched.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Combat
{
    /// <summary>Job 40: the per-perk handlers, splash, hit-modifier conditions and afflictions.</summary>
    [CleanGame]
    public class HitPipelineTests
    {
        [Fact]
        public void ShockwaveAndSweepPassAShareOfTheBlowToFoesNearTheTarget()
        {
            Fight.Clean();
            Fight.EmptyHands();
            Character troll = Fight.Spawned("Troll");
            Character near = Fight.Spawned("Wolf");
            Character far = Fight.Spawned("Wolf");
            // The near wolf stands 1.5 m from the troll, inside Shockwave's 2 m. The far wolf
            // stands at 4 m, outside it.
            near.transform.position = troll.transform.position + new Vector3(1.5f, 0f, 0f);
            far.transform.position = troll.transform.position + new Vector3(4f, 0f, 0f);
            var restore = Fight.FaceFrom(troll);
            try
            {
                Fight.Give("Club");
                Fight.Take("clubs", 100, "cl5", "cl5"); // Shockwave rank 2: 40% within 2 m
                float dealt = Fight.Hit("Troll", Skills.SkillType.Clubs);
                // Worked number: if the troll takes 50, the near wolf loses 50 × 0.4 = 20 and the
                // far wolf loses nothing.
                Assert.Equal(near.GetMaxHealth() - dealt * 0.4f, near.GetHealth(), 2);
                Assert.Equal(far.GetMaxHealth(), far.GetHealth(), 2);
                // Clubs is cleared so that Shockwave adds nothing to the Sweep checks that follow.
                TheGame.Run("nsg.clear clubs");

                near.SetHealth(near.GetMaxHealth());
                // The far wolf moves to 2.5 m on the troll's other side, inside Sweep's 3 m, so
                // both wolves should take 35%.
                far.transform.position = troll.transform.position + new Vector3(-2.5f, 0f, 0f);
                Fight.Give("AtgeirBronze");
                Fight.Take("polearms", 20, "pa2", "pa2"); // Sweep rank 2: 35% within 3 m
                dealt = Fight.Hit("Troll", Skills.SkillType.Polearms);
                Assert.Equal(near.GetMaxHealth() - dealt * 0.35f, near.GetHealth(), 2);
                Assert.Equal(far.GetMaxHealth() - dealt * 0.35f, far.GetHealth(), 2);
                far.SetHealth(far.GetMaxHealth());
                // At 3.5 m the wolf is past Sweep's 3 m, so a further hit must leave it at full
                // health.
                far.transform.position = troll.transform.position + new Vector3(-3.5f, 0f, 0f);
                Fight.Hit("Troll", Skills.SkillType.Polearms);
                Assert.Equal(far.GetMaxHealth(), far.GetHealth(), 2);
            }
            finally
            {
                restore();
                Fight.EmptyHands();
                TheGame.Run("nsg.clear clubs", "nsg.clear polearms");
            }
        }

        [Fact]
        public void HitConditionsWeighTheTargetAtTheMomentOfTheHit()
        {
            Fight.Clean();
            Fight.EmptyHands();
            Character troll = Fight.Spawned("Troll");
            var restore = Fight.FaceFrom(troll);
            try
            {
                // Cleave (th3 rank 2): up to +20% by the missing health, graded.
                Fight.Give("SwordBronze");
                // This perkless sword hit on an unhurt, unstaggered troll is the baseline for both
                // the Cleave and Crack checks.
                float plain = Fight.Hit("Troll", Skills.SkillType.Swords);
                Fight.Take("twohanded", 20, "th3", "th3");
                troll.SetHealth(troll.GetMaxHealth() * 0.25f);
                // Worked number: at 25% health the troll is missing 75%, so the bonus is 0.20 ×
                // 0.75 = 0.15 and the hit is plain × 1.15.
                Assert.Equal(plain * (1f + 0.20f * 0.75f), Fight.Hit("Troll", Skills.SkillType.Swords), 2);
                TheGame.Run("nsg.clear twohanded");

                // Crack (cl2 rank 2): +20% on a staggered target, whatever the weapon.
                Fight.Take("clubs", 20, "cl2", "cl2");
                troll.SetHealth(troll.GetMaxHealth());
                // At full health and not staggered, Crack must add nothing.
                Assert.Equal(plain, Fight.Hit("Troll", Skills.SkillType.Swords), 2);
                var shove = new HitData();
                // A blunt blow worth 40% of the troll's max health is used to stagger it, and the
                // next assert confirms the stagger.
                shove.m_damage.m_blunt = troll.GetMaxHealth() * 0.4f;
                troll.Damage(shove);
                Assert.True(troll.IsStaggering());
                // Strike is used here instead of Hit. It skips Hit's 2-second wait, so the troll
                // is still staggering when the blow lands.
                Assert.Equal(plain * 1.2f, Fight.Strike("Troll", Skills.SkillType.Swords), 2);
                TheGame.Run("nsg.clear clubs");

                // Boar Hunter (sp3 rank 2): +20% spear damage above 75% health.
                Fight.Give("SpearBronze");
                // At 70% health the troll is below Boar Hunter's 75% line. The baseline spear hit
                // taken here must match the hit after the perk is bought.
                troll.SetHealth(troll.GetMaxHealth() * 0.7f);
                float spear = Fight.Hit("Troll", Skills.SkillType.Spears);
                Fight.Take("spears", 20, "sp3", "sp3");
                Assert.Equal(spear, Fight.Hit("Troll", Skills.SkillType.Spears), 2);
                troll.SetHealth(troll.GetMaxHealth());
                Assert.Equal(spear * 1.2f, Fight.Hit("Troll", Skills.SkillType.Spears), 2);
                TheGame.Run("nsg.clear spears");

                // Far Mark (bw3 rank 2): +20% bow damage beyond 20 m.
                Fight.Give("Bow");
                Fight.Take("bows", 20, "bw3", "bw3");
                // This hit is taken from 2 m, with the perk already held, and serves as the
                // close-range reference.
                float close = Fight.Hit("Troll", Skills.SkillType.Bows);
                restore();
                // The old position is restored first so that the new restore action still returns
                // the player to the original spot. The player then stands 25 m back, beyond the 20
                // m line.
                restore = Fight.FaceFrom(troll, 25f);
                Assert.Equal(close * 1.2f, Fight.Hit("Troll", Skills.SkillType.Bows), 2);
                TheGame.Run("nsg.clear bows");

                // Steady Aim (cb2 rank 2): +10% crossbow damage on a boss.
                Fight.Give("CrossbowArbalest");
                // The bolts are ammunition for the crossbow. Eikthyr is the boss, and the troll is
                // the ordinary target.
                TheGame.Run("spawn BoltBone 5", "spawn Eikthyr");
                Fight.Take("crossbows", 20, "cb2", "cb2");
                // The troll hit is evaluated first and scaled by 1.1, then compared with the hit
                // on Eikthyr.
                Assert.Equal(Fight.Hit("Troll", Skills.SkillType.Crossbows) * 1.1f, Fight.Hit("Eikthyr", Skills.SkillType.Crossbows), 2);
            }
            finally
            {
                restore();
                Fight.EmptyHands();
                TheGame.Run("nsg.clear twohanded", "nsg.clear clubs", "nsg.clear spears", "nsg.clear bows", "nsg.clear crossbows");
            }
        }

        [Fact]
        public void VenomNineCutsAndThreeCountChangeTheirHits()
        {
            Fight.Clean();
            Fight.EmptyHands();
            Character troll = Fight.Spawned("Troll");
            var restore = Fight.FaceFrom(troll);
            const double printed = 0.02; // the host prints damage to two decimals
            try
            {
                // Venom Work rank 2: the knife hit poisons for 20 more.
                Fight.Give("KnifeCopper");
                Fight.Take("knives", 100, "kn5", "kn5");
                float before = troll.GetHealth();
                float dealt = Fight.Hit("Troll", Skills.SkillType.Knives);
                // The 15-second wait lets the poison run its course, so the troll's health ends 20
                // below what the direct hit alone left.
                TheGame.Run("wait 15");
                Assert.Equal(before - dealt - 20f, troll.GetHealth(), printed);
                TheGame.Run("nsg.clear knives");

                // Nine Cuts: the ninth sword hit deals 2.5x and collects the bleed of 4 (Blood Groove rank 1).
                troll.SetHealth(troll.GetMaxHealth());
                Fight.Give("SwordBronze");
                Fight.Take("swords", 100, "sw12");
                // Stamina is topped up so that a string of nine quick swings is not cut short.
                TheGame.Player.AddStamina(TheGame.Player.GetMaxStamina());
                float first = Fight.Hit("Troll", Skills.SkillType.Swords);
                // Strikes two to eight follow without waiting, so the string and its count carry
                // on. Each must equal the first hit.
                for (int i = 2; i <= 8; i++) Assert.Equal(first, Fight.Strike("Troll", Skills.SkillType.Swords), printed);
                TheGame.Player.AddStamina(TheGame.Player.GetMaxStamina());
                // Worked number: if the first hit is 20, the ninth prints 20 × 2.5 + 4 = 54.
                Assert.Equal(first * 2.5f + 4f, Fight.Strike("Troll", Skills.SkillType.Swords), printed);
                // The tenth hit is plain again, which shows the count starts over after the ninth.
                Assert.Equal(first, Fight.Strike("Troll", Skills.SkillType.Swords), printed);
                TheGame.Run("nsg.clear swords");

                // Three Count rank 2: every third punch in a string hits 25% harder.
                troll.SetHealth(troll.GetMaxHealth());
                Fight.EmptyHands();
                Fight.Take("unarmed", 20, "uw2", "uw2");
                TheGame.Player.AddStamina(TheGame.Player.GetMaxStamina());
                // The first punch opens the string. The second must match it, the third must be
                // 1.25 times it, and the fourth falls back to plain.
                float punch = Fight.Hit("Troll", Skills.SkillType.Unarmed);
                Assert.Equal(punch, Fight.Strike("Troll", Skills.SkillType.Unarmed), printed);
                Assert.Equal(punch * 1.25f, Fight.Strike("Troll", Skills.SkillType.Unarmed), printed);
                Assert.Equal(punch, Fight.Strike("Troll", Skills.SkillType.Unarmed), printed);
            }
            finally
            {
                restore();
                Fight.EmptyHands();
                TheGame.Run("nsg.clear knives", "nsg.clear swords", "nsg.clear unarmed");
            }
        }

        [Fact]
        public void ColdSteelChillsOnlyWoundedTargetsByItsChance()
        {
            Fight.Clean();
            Fight.EmptyHands();
            Character troll = Fight.Spawned("Troll");
            var restore = Fight.FaceFrom(troll);
            int frost = "Frost".GetStableHashCode();
            ItemDrop.ItemData knife = null;
            // Chilled strikes the troll a number of times at a set health fraction and counts how
            // many strikes leave Frost on it. Before each strike it refills the troll's health,
            // the player's stamina and the knife's durability, so that no strike differs from the
            // others.
            int Chilled(float health, int hits)
            {
                int n = 0;
                for (int i = 0; i < hits; i++)
                {
                    troll.SetHealth(troll.GetMaxHealth() * health);
                    TheGame.Player.AddStamina(TheGame.Player.GetMaxStamina()); // a swing costs stamina
                    knife.m_durability = knife.GetMaxDurability();              // and wears the knife
                    Fight.Strike("Troll", Skills.SkillType.Knives);
                    if (troll.GetSEMan().HaveStatusEffect(frost)) n++;
                    // Frost is removed after each strike so that the next one is counted on its
                    // own.
                    troll.GetSEMan().RemoveStatusEffect(frost, true);
                }
                return n;
            }
            try
            {
                knife = Fight.Give("KnifeCopper");
                Fight.Take("knives", 20, "kn2", "kn2"); // 20% below half health
                // Seeding Unity's random makes the chill rolls repeat from run to run.
                Random.InitState(42);
                // At 80% health the troll is above half, so none of 100 strikes may chill.
                Assert.Equal(0, Chilled(0.8f, 100));
                int chilled = Chilled(0.4f, 200);
                // The expectation is 200 × 20% = 40 chilled strikes, allowed to fall anywhere from
                // 20 to 60.
                Assert.InRange(chilled, 20, 60); // about 40 of 200
            }
            finally
            {
                restore();
                Fight.EmptyHands();
                TheGame.Run("nsg.clear knives");
            }
        }
    }
}
