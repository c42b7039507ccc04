using System.Collections.Generic;
using System.Linq;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.UI;
using UnityEngine.UI;
using Xunit;
using static Seldenor.Tests.Panel.PanelScreen;

namespace Seldenor.Tests.Panel
{
    [CleanGame]
    public class PerkPanelTests
    {
        private static PerkState State => PerkState.Current;

        private static int EdgesIn(PerkTree tree) =>
            tree.Nodes.Sum(n => n.Requires.Count(r => tree.Node(r) != null));

        [Fact]
        public void Job58_key_opens_panel_tree_shows_nodes_and_detail_and_take_perk_spends_a_point()
        {
            TheGame.Run("nsg.sethw swords 40", "nsg.clear swords");
            Open();
            Assert.True(Root.gameObject.activeSelf);

            // The rail lists the swords tree; picking it draws its nodes and connectors.
            Click("tab_swords");
            PerkTree tree = PerkDatabase.Tree("swords");
            Assert.Equal("Swords", Text("stagehead", "title"));
            Assert.Equal(tree.Nodes.Select(n => "node_" + n.Id).OrderBy(s => s),
                ChildNames("graph", "nodes").OrderBy(s => s));
            Assert.Equal(EdgesIn(tree), Find(Root, "graph", "edges").GetComponentsInChildren<Button>(true).Length);
            Assert.Equal(2 * EdgesIn(tree), Find(Root, "graph", "edges").childCount);

            // A node shows its detail; TAKE PERK spends one point on it.
            PerkNode node = tree.Nodes.First(n => n.Requires.Count == 0 && n.RequiresLevel <= 40);
            Click("graph", "node_" + node.Id, "gem");
            Assert.Equal(node.Name, Text("detail", "title"));
            Assert.Contains("0 / " + node.MaxRank + " ranks", Text("detail", "meta"));

            int available = PointMath.Available(State);
            Assert.True(available > 0);
            Click("detail", "buy");
            Assert.Equal(1, State.GetRank(node.Id));
            Assert.Equal(available - 1, PointMath.Available(State));
            Assert.Equal("1/" + node.MaxRank, Text("graph", "node_" + node.Id, "rank"));
            Assert.StartsWith(PointMath.Earned(State) + " earned    " + PointMath.Spent(State) + " spent", Text("header", "ledger"));
            Assert.Contains("1 in Swords", Text("header", "ledger"));

            TheGame.Run("press Escape");
            Assert.False(PerkPanel.IsOpen);
            Assert.False(Root.gameObject.activeSelf);
            TheGame.Run("nsg.clear swords");
        }

        [Fact]
        public void Panel_toggles_by_key_and_command_and_escape_only_closes()
        {
            Open();
            TheGame.Run("press P");
            Assert.False(PerkPanel.IsOpen);
            TheGame.Run("press Escape");
            Assert.False(PerkPanel.IsOpen);        // Esc on a closed panel opens nothing
            TheGame.Run("nsg.panel");
            Assert.True(PerkPanel.IsOpen);
            TheGame.Run("nsg.panel");
            Assert.False(PerkPanel.IsOpen);
            TheGame.Run("press P", "press P");
            Assert.False(PerkPanel.IsOpen);        // two presses: open, then closed again
        }

        [Fact]
        public void Right_click_pins_a_tree_to_the_front_and_again_unpins_it_left_click_does_not()
        {
            string saved = ModConfig.FavouriteTrees.Value;
            try
            {
                ModConfig.FavouriteTrees.Value = "";
                TheGame.Run("nsg.sethw axes 10");
                Open();
                Click("tab_axes");               // a left click selects, it pins nothing
                Assert.Null(TryFind(Root, "pin_axes"));

                RightClick("tab_axes");
                Assert.Equal(new List<string> { "axes" }, Favourites.All);
                List<string> rail = ChildNames("rail", "content");
                Assert.Equal("g_PINNED", rail[0]);
                Assert.Equal("pin_axes", rail[1]);
                Assert.Equal("★ Axes", Text("pin_axes", "name"));
                Assert.Equal("Axes", Text("stagehead", "title"));   // the selection survives the rebuild

                RightClick("pin_axes");
                Assert.Empty(Favourites.All);
                Assert.Null(TryFind(Root, "pin_axes"));
                Assert.NotNull(TryFind(Root, "tab_axes"));
            }
            finally
            {
                ModConfig.FavouriteTrees.Value = saved;
                TheGame.Run("press Escape");
            }
        }

        [Fact]
        public void Family_sub_rail_shows_related_trees_and_opens_them()
        {
            TheGame.Run("nsg.sethw swords 20");
            Open();
            Click("tab_swords");

            PerkTree style = PerkDatabase.Trees.Values.First(t => t.IsStyle && t.RidesKey == "swords");
            List<string> family = ChildNames("subrail", "content");
            Assert.Equal("sub_swords", family[0]);
            Assert.Contains("sub_" + style.Key, family);
            Assert.Equal("· " + style.Name, Text("subrail", "sub_" + style.Key, "name"));

            // The child tab opens the style tree, whose own family names swords as its parent.
            Click("subrail", "sub_" + style.Key);
            Assert.Equal(style.Name, Text("stagehead", "title"));
            Assert.Equal(new[] { "sub_" + style.Key, "sub_swords" }, ChildNames("subrail", "content").Take(2));
            Assert.Equal("↰ Swords", Text("subrail", "sub_swords", "name"));
            Assert.Equal(style.Nodes.Count, Find(Root, "graph", "nodes").childCount);

            // And back to the parent, which the rail selects as well.
            Click("subrail", "sub_swords");
            Assert.Equal("Swords", Text("stagehead", "title"));
            Assert.Equal(Palette.Panel2, Find(Root, "rail", "tab_swords").GetComponent<Image>().color);
            TheGame.Run("press Escape");
        }

        [Fact]
        public void Connector_click_travels_to_the_dependent_node_and_back()
        {
            TheGame.Run("nsg.sethw swords 20");
            Open();
            Click("tab_swords");
            PerkTree tree = PerkDatabase.Tree("swords");
            PerkNode to = tree.Nodes.First(n => n.Requires.Any(r => tree.Node(r) != null));
            PerkNode from = tree.Node(to.Requires.First(r => tree.Node(r) != null));

            Click("graph", "node_" + from.Id, "gem");
            // Find the hit strip of this edge: the edges' buttons are laid in node order, one per requirement.
            int index = 0;
            foreach (PerkNode n in tree.Nodes)
            {
                foreach (string r in n.Requires.Where(r => tree.Node(r) != null))
                {
                    if (n == to && r == from.Id) goto found;
                    index++;
                }
            }
            found:
            Button[] strips = Find(Root, "graph", "edges").GetComponentsInChildren<Button>(true);
            strips[index].onClick.Invoke();
            Assert.Equal(to.Name, Text("detail", "title"));
            Find(Root, "graph", "edges").GetComponentsInChildren<Button>(true)[index].onClick.Invoke();
            Assert.Equal(from.Name, Text("detail", "title"));
            TheGame.Run("press Escape");
        }

        [Fact]
        public void Take_perk_without_points_and_refund_without_rank_change_nothing_refund_returns_the_point()
        {
            TheGame.Run("nsg.sethw spears 20", "nsg.clear spears", "nsg.rp 3");
            Open();
            Click("tab_spears");
            PerkTree tree = PerkDatabase.Tree("spears");
            PerkNode node = tree.Nodes.First(n => n.Requires.Count == 0 && n.RequiresLevel <= 20);
            Click("graph", "node_" + node.Id, "gem");

            // Refund on an untaken perk: nothing moves.
            int rp = State.RespecPoints;
            Click("detail", "refund");
            Assert.Equal(0, State.GetRank(node.Id));
            Assert.Equal(rp, State.RespecPoints);

            Click("detail", "buy");
            Assert.Equal(1, State.GetRank(node.Id));
            int available = PointMath.Available(State);
            bool free = ModConfig.FreeRespec.Value;
            Assert.Equal("REFUND" + (free ? "" : " · 1 RP"), Text("detail", "refund", "t"));
            Click("detail", "refund");
            Assert.Equal(0, State.GetRank(node.Id));
            Assert.Equal(available + 1, PointMath.Available(State));
            Assert.Equal(free ? rp : rp - 1, State.RespecPoints);

            // With every point spent elsewhere, TAKE PERK is off and a click buys nothing.
            State.Allocated["zz_panel_spent"] = PointMath.Available(State);
            try
            {
                TheGame.Run("wait 0.05");
                Click("graph", "node_" + node.Id, "gem");
                Assert.False(Find(Root, "detail", "buy").GetComponent<Button>().interactable);
                Click("detail", "buy");
                Assert.Equal(0, State.GetRank(node.Id));
            }
            finally { State.Allocated.Remove("zz_panel_spent"); }
            TheGame.Run("press Escape");
        }

        [Fact]
        public void Prestige_acts_only_at_level_100_and_resets_the_skill()
        {
            try
            {
                TheGame.Run("nsg.sethw polearms 30", "nsg.clear polearms");
                Open();
                Click("tab_polearms");
                float level = TheGame.Player.GetSkills().GetSkillLevel(Skills.SkillType.Polearms);
                Assert.True(level < 100f);
                Click("prestige");
                Assert.Equal(0, State.GetPrestige("polearms"));

                TheGame.Run("raiseskill Polearms 1000000");
                Assert.True(TheGame.Player.GetSkills().GetSkillLevel(Skills.SkillType.Polearms) >= 100f);
                PerkPanel.RefreshAll();
                Assert.True(Find(Root, "prestige").GetComponent<Button>().interactable);
                Click("prestige");
                Assert.Equal(1, State.GetPrestige("polearms"));
                // The skill starts over from 0, plus the permanent bonus prestige grants.
                Assert.Equal(Prestige.EffectiveLevelBonus(State, Skills.SkillType.Polearms),
                    TheGame.Player.GetSkills().GetSkillLevel(Skills.SkillType.Polearms));
                Assert.Equal("Polearms  ✦1", Text("stagehead", "title"));
                Assert.Equal("PRESTIGE ✦1/" + ModConfig.PrestigeCap.Value, Text("prestige", "t"));
            }
            finally
            {
                State.Prestige.Remove("polearms");
                TheGame.Run("press Escape");
            }
        }
    }
}
