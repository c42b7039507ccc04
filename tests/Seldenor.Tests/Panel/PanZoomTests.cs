using System.Globalization;
using Seldenor.Config;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Seldenor.Tests.Panel.PanelScreen;

namespace Seldenor.Tests.Panel
{
    public class PanZoomTests
    {
        private static string Xy(float x, float y) =>
            x.ToString(CultureInfo.InvariantCulture) + " " + y.ToString(CultureInfo.InvariantCulture);

        private static void Near(Vector2 expected, Vector2 actual)
        {
            Assert.Equal(expected.x, actual.x, 2);
            Assert.Equal(expected.y, actual.y, 2);
        }

        [Fact]
        public void Job58_wheel_zooms_by_1_18_within_0_45_to_2_5_and_drag_pans_by_distance_over_ui_scale_and_rail_takes_its_wheel()
        {
            // Every tree on the rail, so its tabs overflow and the wheel has something to scroll.
            TheGame.Start();
            bool hide = ModConfig.HideUnlearnedSkills.Value;
            try
            {
                ModConfig.HideUnlearnedSkills.Value = false;
                Open();
                Click("tab_swords");
                var world = (RectTransform)Find(Root, "graph", "world");
                var rail = Find(Root, "rail").GetComponent<ScrollRect>();

                // The panel fills the 1920x1080 screen at the UI scale: canvas point c is screen point c * scale.
                float s = Mathf.Clamp(ModConfig.UiScale.Value, 0.8f, 2.5f);
                float gx = 700f * s, gy = 300f * s;          // inside the graph
                float ry = 1080f - (70f + 29f) * s;          // the middle of the rail, under the header

                // One wheel notch over the graph: zoom x1.18, the pan scaled along so the centre stays put.
                float z0 = world.localScale.x;
                Vector2 p0 = world.anchoredPosition;
                TheGame.Run("mouse " + Xy(gx, gy), "wheel 1");
                float z1 = world.localScale.x;
                Assert.Equal(Mathf.Min(z0 * 1.18f, 2.5f), z1, 3);
                Near(p0 * (z1 / z0), world.anchoredPosition);

                // Clamped at both ends.
                TheGame.Run("wheel 10");
                Assert.Equal(2.5f, world.localScale.x, 3);
                TheGame.Run("wheel -10");
                Assert.Equal(0.45f, world.localScale.x, 3);

                // A drag pans by the pointer's travel in canvas units (pixels / UI scale).
                Vector2 before = world.anchoredPosition;
                TheGame.Run("drag " + Xy(gx + 135f, gy - 81f));
                Near(before + new Vector2(135f, -81f) / s, world.anchoredPosition);
                Assert.Equal(0.45f, world.localScale.x, 3);

                // The wheel over the rail kicks the rail's scroll and leaves the tree's zoom alone.
                Vector2 kick = rail.velocity;
                TheGame.Run("mouse " + Xy(gx, ry), "wheel 1");
                Assert.Equal(0.45f, world.localScale.x, 3);
                Assert.True(rail.velocity.x > kick.x, "rail velocity " + kick.x + " -> " + rail.velocity.x);
                rail.velocity = kick;
            }
            finally
            {
                TheGame.Run("mouse 0 0", "press Escape");
                ModConfig.HideUnlearnedSkills.Value = hide;
            }
        }
    }
}
