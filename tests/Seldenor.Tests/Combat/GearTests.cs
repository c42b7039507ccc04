using System.Linq;
using UnityEngine;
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
            TheGame.Run("nsg.clear automationist", "spawn piece_workbench");
            var bench = Object.FindObjectsOfType<CraftingStation>().Last();
            Vector3 at = bench.transform.position;
            try
            {
                Assert.NotNull(CraftingStation.HaveBuildStationInRange(bench.m_name, at + new Vector3(0f, 0f, 20f)));
                Assert.Null(CraftingStation.HaveBuildStationInRange(bench.m_name, at + new Vector3(0f, 0f, 24f)));

                Fight.Take("automationist", 10, "au1"); // +5 m: 25 m
                Assert.NotNull(CraftingStation.HaveBuildStationInRange(bench.m_name, at + new Vector3(0f, 0f, 24.9f)));
                Assert.Null(CraftingStation.HaveBuildStationInRange(bench.m_name, at + new Vector3(0f, 0f, 26f)));
            }
            finally { TheGame.Run("nsg.clear automationist"); }
        }
    }
}
