using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Seldenor.Config;
using Seldenor.Data;
using UnityEngine;
using Xunit;
using static Seldenor.Tests.Panel.PanelScreen;

namespace Seldenor.Tests.Panel
{
    [CleanGame]
    public class PerkPanelTests
    {
        private static int Number(string text, string before) =>
            int.Parse(Regex.Match(text, @"(\d+) " + Regex.Escape(before)).Groups[1].Value);

        [Fact]
        public void Job58_key_opens_panel_tree_shows_nodes_take_perk_buys_an_open_node_not_a_locked_one_and_prestige_acts_at_100()
        {
            PerkTree tree = PerkDatabase.Tree("swords");
            PerkNode first = tree.Nodes.First(n => n.Requires.Count == 0);
            PerkNode next = tree.Nodes.First(n => n.Requires.Contains(first.Id) && n.RequiresLevel <= 40);
            TheGame.Run("nsg.sethw swords 40", "nsg.clear swords", "press P", "click tab_swords");
            PanelScreen screen = Now();
            Assert.Equal("Swords", screen.Text("stagehead", "title"));

            // Zoomed out over the tree, the next row shows; its node waits on the first, so TAKE PERK is off and buys nothing.
            TheGame.Run("mouse " + Xy(screen.At("node_" + first.Id, "gem")), "wheel -10", "click node_" + next.Id + " gem", "click detail buy");
            screen = Now();
            Assert.Equal(next.Name, screen.Text("detail", "title"));
            Assert.False(screen.On("detail", "buy"));
            Assert.Equal("0/" + next.MaxRank, screen.Text("node_" + next.Id, "rank"));

            // The first node: TAKE PERK spends a point on it, which the tree command shows too.
            string bought = TheGame.Run("click node_" + first.Id + " gem", "click detail buy", "nsg.tree swords");
            Assert.Contains(first.Name + " (1/" + first.MaxRank + ")", bought);
            Assert.Contains(next.Name + " (0/" + next.MaxRank + ")", bought);
            screen = Now();
            Assert.Equal("1/" + first.MaxRank, screen.Text("node_" + first.Id, "rank"));
            Assert.StartsWith("4 earned    1 spent    3 to spend anywhere", screen.Text("header", "ledger"));
            // The tree's formula gives its own points, not those the other trees earned too.
            TheGame.Run("nsg.sethw axes 30", "click tab_swords");
            Assert.Equal("high-water 40 / interval 10  →  4 points", Now().Text("stagehead", "formula"));

            // PRESTIGE is off below level 100; at 100 (raised with the panel shut) it acts: the skill starts over from 0,
            // plus its permanent 2 levels.
            Assert.False(screen.On("prestige"));
            TheGame.Run("press Escape", "raiseskill Swords 1000000", "press P");
            Assert.True(Now().On("prestige"));
            TheGame.Run("click prestige");
            Assert.Equal("Swords  ✦1", Now().Text("stagehead", "title"));
            Assert.Contains("Swords is now 2", TheGame.Run("raiseskill Swords 0"));

            Assert.Equal("Nothing on the screen.", TheGame.Run("press Escape", "screen").Trim());
        }

        [Fact]
        public void Job13_panel_toggles_by_key_and_command_and_escape_only_closes()
        {
            Func<string[], bool> open = lines => !TheGame.Run(lines.Append("screen").ToArray()).Contains("Nothing on the screen.");
            Assert.True(open(new[] { "press P" }));
            Assert.False(open(new[] { "press P" }));
            Assert.False(open(new[] { "press Escape" }));     // Esc on a closed panel opens nothing
            Assert.True(open(new[] { "nsg.panel" }));
            Assert.False(open(new[] { "nsg.panel" }));
            Assert.False(open(new[] { "click close" }));      // and CLOSE is not on a closed screen
        }

        [Fact]
        public void Right_click_pins_a_tree_to_the_front_and_again_unpins_it_left_click_does_not_and_a_restart_keeps_it()
        {
            TheGame.Run("nsg.sethw axes 10", "press P", "click tab_axes");   // a left click selects, it pins nothing
            Assert.False(Now().Has("pin_axes"));

            TheGame.Run("rclick tab_axes");
            PanelScreen screen = Now();
            Assert.Equal(new List<string> { "g_PINNED", "pin_axes" }, screen.Children("rail", "content").Take(2).ToList());
            Assert.Equal("★ Axes", screen.Text("pin_axes", "name"));
            Assert.Equal("Axes", screen.Text("stagehead", "title"));   // the selection survives the rebuild

            // A new start on these settings shows the pin.
            string again = Path.Combine(Path.GetTempPath(), "seldenor-restart-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(again, "config"));
            foreach (string cfg in Directory.GetFiles(Path.Combine(TheGame.DataDir, "config"), "*.cfg"))
                File.Copy(cfg, Path.Combine(again, "config", Path.GetFileName(cfg)));
            Assert.Contains("pin_axes [button on]", Start.StartTests.RunHost(again, "nsg.sethw axes 10", "press P", "screen"));

            TheGame.Run("rclick pin_axes");
            screen = Now();
            Assert.False(screen.Has("pin_axes"));
            Assert.True(screen.Has("tab_axes"));
        }

        [Fact]
        public void Family_sub_rail_shows_related_trees_and_opens_them()
        {
            PerkTree style = PerkDatabase.Trees.Values.First(t => t.IsStyle && t.RidesKey == "swords");
            TheGame.Run("nsg.sethw swords 20", "press P", "click tab_swords");
            PanelScreen screen = Now();
            List<string> family = screen.Children("subrail", "content");
            Assert.Equal("sub_swords", family[0]);
            Assert.Contains("sub_" + style.Key, family);
            Assert.Equal("· " + style.Name, screen.Text("sub_" + style.Key, "name"));

            // The child tab opens the style tree, whose own family names swords as its parent.
            TheGame.Run("click sub_" + style.Key);
            screen = Now();
            Assert.Equal(style.Name, screen.Text("stagehead", "title"));
            Assert.Equal(new[] { "sub_" + style.Key, "sub_swords" }, screen.Children("subrail", "content").Take(2));
            Assert.Equal("↰ Swords", screen.Text("sub_swords", "name"));

            // And back to the parent.
            TheGame.Run("click sub_swords");
            Assert.Equal("Swords", Now().Text("stagehead", "title"));
        }

        [Fact]
        public void Connector_click_travels_to_the_dependent_node_and_back()
        {
            PerkTree tree = PerkDatabase.Tree("swords");
            PerkNode from = tree.Nodes.First(n => n.Requires.Count == 0);
            PerkNode to = tree.Nodes.First(n => n.Requires.Contains(from.Id));
            TheGame.Run("nsg.sethw swords 20", "press P", "click tab_swords", "click node_" + from.Id + " gem");
            PanelScreen screen = Now();
            TheGame.Run("mouse " + Xy(screen.At("node_" + from.Id, "gem")), "wheel -10");

            // The connector's hit strip is the one whose centre lies nearest the middle of the two nodes.
            screen = Now();
            Vector2 middle = (screen.At("node_" + from.Id, "gem") + screen.At("node_" + to.Id, "gem")) * 0.5f;
            Vector2 strip = screen.AllAt("edge").OrderBy(p => (p - middle).magnitude).First();
            TheGame.Run("click " + Xy(strip));
            Assert.Equal(to.Name, Now().Text("detail", "title"));
            TheGame.Run("click " + Xy(strip));
            Assert.Equal(from.Name, Now().Text("detail", "title"));
        }

        [Fact]
        public void Take_perk_without_points_and_refund_without_rank_change_nothing_refund_returns_the_point()
        {
            PerkTree tree = PerkDatabase.Tree("spears");
            PerkNode node = tree.Nodes.First(n => n.Requires.Count == 0 && n.RequiresLevel <= 10);
            TheGame.Run("nsg.sethw spears 10", "nsg.clear spears", "nsg.rp 3", "press P", "click tab_spears", "click node_" + node.Id + " gem");
            string ledger = Now().Text("header", "ledger");
            int points = Number(ledger, "to spend anywhere"), rp = Number(ledger, "RP");

            // Refund on an untaken perk: off, and nothing moves.
            TheGame.Run("click detail refund");
            PanelScreen screen = Now();
            Assert.False(screen.On("detail", "refund"));
            Assert.Equal(ledger, screen.Text("header", "ledger"));

            // The one point buys a rank; with none left TAKE PERK is off and a click buys nothing more.
            Assert.Equal(1, points);
            TheGame.Run("click detail buy", "click detail buy");
            screen = Now();
            Assert.Equal("1/" + node.MaxRank, screen.Text("node_" + node.Id, "rank"));
            Assert.False(screen.On("detail", "buy"));
            bool free = ModConfig.FreeRespec.Value;
            Assert.Equal("REFUND" + (free ? "" : " · 1 RP"), screen.Text("detail", "refund", "t"));

            TheGame.Run("click detail refund");
            screen = Now();
            Assert.Equal("0/" + node.MaxRank, screen.Text("node_" + node.Id, "rank"));
            Assert.Equal(points, Number(screen.Text("header", "ledger"), "to spend anywhere"));
            Assert.Equal(free ? rp : rp - 1, Number(screen.Text("header", "ledger"), "RP"));
        }
    }
}
