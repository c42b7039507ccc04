using System.Linq;
using Seldenor.Data;
using UnityEngine;
using Xunit;
using static Seldenor.Tests.Panel.PanelScreen;

namespace Seldenor.Tests.Panel
{
    [CleanGame]
    public class PanZoomTests
    {
        private static void Near(Vector2 expected, Vector2 actual)
        {
            Assert.InRange(actual.x, expected.x - 1f, expected.x + 1f);
            Assert.InRange(actual.y, expected.y - 1f, expected.y + 1f);
        }

        [Fact]
        public void Wheel_zooms_by_1_18_a_notch_within_0_45_to_2_5_and_drag_pans_by_the_pointers_travel_and_the_rail_takes_its_wheel()
        {
            string gem = "node_" + PerkDatabase.Tree("swords").Nodes.First(n => n.Requires.Count == 0).Id;
            TheGame.Run("nsg.sethw swords 20", "press P", "click tab_swords", "click " + gem + " gem");
            TheGame.Run("mouse " + Xy(Now().At(gem, "gem")), "wheel -10");

            // From all the way out, a notch in makes a node 1.18 times as large, and all the way in 2.5 / 0.45 times
            // (widths are whole pixels).
            float w = Now().Width(gem, "gem");
            TheGame.Run("wheel 1");
            Assert.InRange(Now().Width(gem, "gem"), (w - 0.5f) * 1.18f - 0.5f, (w + 0.5f) * 1.18f + 0.5f);
            TheGame.Run("wheel 10", "wheel 10");
            Assert.InRange(Now().Width(gem, "gem"), (w - 0.5f) * 2.5f / 0.45f - 0.5f, (w + 0.5f) * 2.5f / 0.45f + 0.5f);

            // A drag moves the tree with the pointer.
            TheGame.Run("wheel -10");
            Vector2 from = Now().At(gem, "gem"), by = new Vector2(135f, -81f);
            TheGame.Run("mouse " + Xy(from), "drag " + Xy(from + by));
            Near(from + by, Now().At(gem, "gem"));

            // The wheel over the rail leaves the tree's zoom alone.
            float width = Now().Width(gem, "gem");
            TheGame.Run("mouse " + Xy(Now().At("tab_swords")), "wheel 1");
            Assert.Equal(width, Now().Width(gem, "gem"));
        }
    }
}
