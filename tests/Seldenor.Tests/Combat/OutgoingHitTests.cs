/*
 * Checks that bought weapon perks change outgoing damage by hitting a spawned troll and comparing
 * each hit with one taken without the perk. Each test records the plain number first, buys the
 * perk with Fight.Take, and clears that skill's perks in finally. As the knife test uses them,
 * Fight.Hit starts a strike chain and each Fight.Strike continues it, so the third call in a row
 * is the finisher.
 */
using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class OutgoingHitTests
    {
        [Fact]
        public void Job40_BoughtSwordDamagePerkRaisesTheHitByItsPercent()
        {
            Fight.Clean();
            TheGame.Run("nsg.clear swords", "spawn Troll");
            Fight.EmptyHands();
            Fight.Give("SwordBronze");
            // The plain hit is measured before the perk is bought, so it serves as the baseline.
            float plain = Fight.Hit("Troll", Skills.SkillType.Swords);
            Fight.Take("swords", 10, "sw1", "sw1"); // Edge Work rank 2: +10%
            try
            {
                // For a plain hit of 20, the perked hit must be 22.
                Assert.Equal(plain * 1.10f, Fight.Hit("Troll", Skills.SkillType.Swords), 2);
            }
            finally { TheGame.Run("nsg.clear swords"); }
        }

        [Fact]
        public void BloodGrooveBleedKeepsTickingAfterTheHit()
        {
            Fight.Clean();
            Fight.EmptyHands();
            Fight.Give("SwordBronze");
            Character troll = Fight.Spawned("Troll");
            Fight.Take("swords", 20, "sw2"); // rank 1: a bleed of 4
            var restore = Fight.FaceFrom(troll);
            try
            {
                float before = troll.GetHealth();
                float dealt = Fight.Hit("Troll", Skills.SkillType.Swords);
                // Right after the hit only the direct damage is gone; none of the bleed has landed
                // yet.
                Assert.Equal(before - dealt, troll.GetHealth(), 2);
                TheGame.Run("wait 10");
                // After ten seconds the bleed has taken exactly its 4 more and has stopped.
                Assert.Equal(before - dealt - 4f, troll.GetHealth(), 2);
            }
            finally { restore(); TheGame.Run("nsg.clear swords"); }
        }

        [Fact]
        public void ThirdCutAddsItsPercentToTheKnifeFinisherOnly()
        {
            Fight.Clean();
            TheGame.Run("nsg.clear knives", "spawn Troll");
            Fight.EmptyHands();
            Fight.Give("KnifeCopper");
            // Without the perk, the first, second and third strikes all deal the same plain
            // damage.
            float first = Fight.Hit("Troll", Skills.SkillType.Knives);
            Fight.Strike("Troll", Skills.SkillType.Knives);
            Assert.Equal(first, Fight.Strike("Troll", Skills.SkillType.Knives), 2); // no perk: level 0 finisher is plain

            Fight.Take("knives", 40, "kn6"); // rank 1: +20% on every third strike
            try
            {
                // Hit starts a fresh chain, so the count toward the third strike restarts here.
                Assert.Equal(first, Fight.Hit("Troll", Skills.SkillType.Knives), 2);
                Assert.Equal(first, Fight.Strike("Troll", Skills.SkillType.Knives), 2);
                // For a first strike of 10, the finisher must deal 12.
                Assert.Equal(first * 1.20f, Fight.Strike("Troll", Skills.SkillType.Knives), 2);

                // A knife perk: a sword's finisher stays plain.
                Fight.Give("SwordBronze");
                // The sword needs its own baseline, since its damage differs from the knife's.
                float sword = Fight.Hit("Troll", Skills.SkillType.Swords);
                Fight.Strike("Troll", Skills.SkillType.Swords);
                Assert.Equal(sword, Fight.Strike("Troll", Skills.SkillType.Swords), 2);
            }
            finally { TheGame.Run("nsg.clear knives"); }
        }
    }
}
