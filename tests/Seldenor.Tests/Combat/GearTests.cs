using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class GearTests
    {
        [Fact]
        public void TheLongHaulSparesOnlyChoppingSoAnAxeStrikingACreatureWears()
        {
            TheGame.Run("nsg.clear axes", "spawn Troll");
            Fight.EmptyHands();
            var axe = Fight.Give("AxeStone");
            Fight.Take("axes", 100, "ax5");
            try
            {
                Assert.True(Seldenor.Effects.Handlers.LongHaulHandler.SparesAxeDurability);
                float before = axe.m_durability;
                Fight.Hit("Troll", Skills.SkillType.Axes);
                Assert.Equal(before - 1f, axe.m_durability, 3); // a swing at a creature wears the axe by 1
            }
            finally
            {
                TheGame.Run("nsg.clear axes");
                Fight.EmptyHands();
            }
        }

        [Fact]
        public void StationReachAddsItsMetresOnceToTheBuildRange()
        {
            TheGame.Run("nsg.clear automationist", "spawn piece_workbench", "spawn Bronze 4", "spawn Wood 8");
            try
            {
                // The bench stands 2 m ahead; the player backs away from it.
                Assert.Contains("20 m away", TheGame.Run("walk -18", "craft nsg_carving_fork"));
                Assert.Contains("No piece_workbench in reach.", TheGame.Run("walk -4", "craft nsg_carving_fork"));

                Fight.Take("automationist", 10, "au1"); // +5 m: 25 m
                Assert.Contains("24.9 m away", TheGame.Run("walk -0.9", "craft nsg_carving_fork"));
                Assert.Contains("No piece_workbench in reach.", TheGame.Run("walk -1.1", "craft nsg_carving_fork"));
            }
            finally { TheGame.Run("nsg.clear automationist"); }
        }
    }
}
