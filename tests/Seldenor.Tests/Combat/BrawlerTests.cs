/*
 * One test checks that the item readied with J is swung by H for 4 plus 3 times its weight and
 * thrown by K for 1.25 times that with perk tb3. Before any perk is taken, pressing H names the
 * perk it needs. Ready presses J until the printed line names the item, and fails with an
 * inventory dump otherwise. The hotbar setting and the player's facing are changed for the test
 * and restored in finally.
 */
using System;
using Seldenor.Config;
using Seldenor.Progression;
using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class BrawlerTests
    {
        /// <summary>Presses J until the readied item is the one named; fails after a full round.</summary>
        private static void Ready(string name)
        {
            string printed = "";
            // At most 40 presses; the failure message lists each item's name, grid row and
            // equipped flag.
            for (int i = 0; i < 40; i++)
                if ((printed = TheGame.Run("press J")).Contains("To hand: " + name + " ")) return;
            Assert.Fail("J never readied " + name + ": " + printed + string.Join(",", TheGame.Player.GetInventory().GetAllItems().ConvertAll(i => i.m_shared.m_name + i.m_gridPos.y + i.m_equipped)));
        }

        [Fact]
        public void Job44_ReadiedItemSwingsForItsWeightAndThrowsHarderWithTheThrowPerk()
        {
            TheGame.Run();
            bool spare = ModConfig.BrawlerSpareHotbar.Value;
            ModConfig.BrawlerSpareHotbar.Value = false;
            Fight.EmptyHands();
            TheGame.Run("spawn Stone 3"); // a swing may use one up
            Character troll = Fight.Spawned("Troll");
            Action restore = Fight.FaceFrom(troll);
            try
            {
                TheGame.Run("nsg.clear brawler");
                TheGame.Player.GetSkills().SetSkillLevel(CustomSkills.Brawler, 0f);
                // The output of two presses is joined, so the perk's name may come from either.
                Assert.Contains("Anything Goes", TheGame.Run("press H") + TheGame.Run("press H")); // locked: told which perk

                Fight.Take("brawler", 30, "tb1", "tb3");
                var stone = TheGame.Player.GetInventory().GetAllItems().Find(i => i.m_shared.m_name == "Stone");
                // For a stone weighing 2, the swing takes 4 + 6 = 10 health, and the throw with
                // tb3 takes 12.5.
                float weightDamage = 4f + 3f * stone.m_shared.m_weight; // blunt from weight, no authored damage

                Ready("Stone");
                TheGame.Run("wait 2");
                // The skill level is reset before each blow, since the expected damage has no
                // skill term.
                TheGame.Player.GetSkills().SetSkillLevel(CustomSkills.Brawler, 0f);
                float before = troll.GetHealth();
                TheGame.Run("press H");
                Assert.Equal(weightDamage, before - troll.GetHealth(), 2);

                Ready("Stone");
                TheGame.Run("wait 2");
                TheGame.Player.GetSkills().SetSkillLevel(CustomSkills.Brawler, 0f);
                before = troll.GetHealth();
                TheGame.Run("press K");
                Assert.Equal(weightDamage * 1.25f, before - troll.GetHealth(), 2); // tb3 rank 1
            }
            finally
            {
                restore();
                ModConfig.BrawlerSpareHotbar.Value = spare;
                TheGame.Run("nsg.clear brawler");
            }
        }
    }
}
