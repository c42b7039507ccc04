/*
 * Console front ends for the perk rules: buying, refunding, clearing, prestiging, granting respec
 * points, setting high-water marks, reloading the database and opening the panel. Each command
 * resolves its argument against PerkDatabase, prints a not-found line on a miss, and hands the
 * work to PointMath, Respec or Prestige, acting on PerkState.Current. The Try methods return a
 * message either way, and a failed one is printed with a "Blocked:" prefix.
 */
using System.Globalization;
using Jotunn.Entities;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.UI;
using Seldenor.Util;

namespace Seldenor.Commands
{
    internal sealed class BuyCommand : ConsoleCommand
    {
        public override string Name => "nsg.buy";
        public override string Help => "nsg.buy <perkId> - spend a point on one rank.";

        public override void Run(string[] args)
        {
            // A missing perk id prints the usage line instead.
            if (args.Length < 1) { Output.Print(Help); return; }

            PerkNode node = PerkDatabase.Node(args[0]);
            if (node == null) { Output.Print($"No perk '{args[0]}'."); return; }

            // The message comes from TryBuy whether it succeeds or fails; only the prefix differs.
            Output.Print(PointMath.TryBuy(PerkState.Current, node, out string message) ? message : "Blocked: " + message);
        }
    }

    internal sealed class RefundCommand : ConsoleCommand
    {
        public override string Name => "nsg.refund";
        public override string Help => "nsg.refund <perkId> - refund one rank, cascading anything downstream.";

        public override void Run(string[] args)
        {
            if (args.Length < 1) { Output.Print(Help); return; }

            PerkNode node = PerkDatabase.Node(args[0]);
            if (node == null) { Output.Print($"No perk '{args[0]}'."); return; }

            // Per its help text, the refund cascades into anything downstream of this rank.
            Output.Print(Respec.TryRefund(PerkState.Current, node, out string message) ? message : "Blocked: " + message);
        }
    }

    internal sealed class ClearCommand : ConsoleCommand
    {
        public override string Name => "nsg.clear";
        public override string Help => "nsg.clear <treeKey> - refund a whole tree for free.";
        /// <summary>
        /// Marked as a cheat because it refunds without spending respec points.
        /// </summary>
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (args.Length < 1) { Output.Print(Help); return; }

            PerkTree tree = PerkDatabase.Tree(args[0]);
            if (tree == null) { Output.Print($"No tree '{args[0]}'."); return; }

            // The returned count is the number of ranks removed; zero means the tree was already
            // empty.
            int cleared = Respec.ClearTree(PerkState.Current, tree);
            Output.Print($"Cleared {cleared} rank(s) from {tree.Name}.");
        }
    }

    internal sealed class PrestigeCommand : ConsoleCommand
    {
        public override string Name => "nsg.prestige";
        public override string Help => "nsg.prestige <treeKey> - at level 100, reset the live skill for permanent bonuses.";

        public override void Run(string[] args)
        {
            if (args.Length < 1) { Output.Print(Help); return; }

            PerkTree tree = PerkDatabase.Tree(args[0]);
            if (tree == null) { Output.Print($"No tree '{args[0]}'."); return; }

            // The level-100 requirement and the reset itself are checked and done inside
            // TryPrestige.
            Output.Print(Prestige.TryPrestige(PerkState.Current, tree, out string message) ? message : "Blocked: " + message);
        }
    }

    internal sealed class GrantRespecCommand : ConsoleCommand
    {
        public override string Name => "nsg.rp";
        public override string Help => "nsg.rp [n] - grant respec points. Stands in for the Unwoven Thread until the item exists.";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            // The config's per-item amount is the default.
            int points = ModConfig.RespecPointsPerItem.Value;
            // An argument that does not parse leaves the default in place, while a parsed value is
            // used as given, including zero or negatives.
            if (args.Length >= 1 && int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int asked))
                points = asked;

            Respec.GrantPoints(PerkState.Current, points);
            // Prints the running total after the grant, not the amount added.
            Output.Print($"Respec points: {PerkState.Current.RespecPoints}");
        }
    }

    internal sealed class SetHighWaterCommand : ConsoleCommand
    {
        public override string Name => "nsg.sethw";
        public override string Help => "nsg.sethw <skillKey> <level> - set a high-water mark for testing.";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (args.Length < 2) { Output.Print(Help); return; }

            // Invariant culture makes "1.5" parse on every locale, while "1,5" is rejected.
            if (!float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float level))
            {
                Output.Print($"'{args[1]}' is not a number.");
                return;
            }

            // The key is lower-cased once, so the stored mark and the tree lookup use the same
            // spelling.
            string key = args[0].ToLowerInvariant();
            PerkState state = PerkState.Current;
            // This overwrites unconditionally, so it can also lower a mark.
            state.HighWater[key] = level;

            PerkTree tree = PerkDatabase.Tree(key);
            // The mark is stored even when no tree matches. When a tree does match, the earned and
            // open points are recomputed from the whole state, not from this tree alone.
            Output.Print(tree == null
                ? $"High-water for '{key}' set to {level:0}. No tree by that key, so no points."
                : $"{tree.Name} high-water {level:0} -> {PointMath.Earned(state)} points "
                  + $"({PointMath.Available(state)} open).");
        }
    }

    internal sealed class ReloadCommand : ConsoleCommand
    {
        public override string Name => "nsg.reload";
        public override string Help => "Re-read perks.json from the config folder.";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            // The outcome is read afterwards from PerkDatabase.Loaded.
            PerkDatabase.Load(Plugin.ConfigDirectory);
            // As at a fresh start: the character's skills give back the generated trees and the
            // record of other mods' skills, and the guard takes the reloaded fingerprint as ours.
            Patches.SkillsAwakePatch.Postfix(Player.m_localPlayer?.GetSkills());
            DatabaseGuard.Rearm();
            Output.Print(PerkDatabase.Loaded
                ? $"Reloaded: {PerkDatabase.Trees.Count} trees."
                : "Reload failed - see the BepInEx log.");
            Log.Info("Perk database reloaded from console.");
        }
    }

    internal sealed class OpenPanelCommand : ConsoleCommand
    {
        public override string Name => "nsg.panel";
        public override string Help => "Open the perk panel. Same as the hotkey.";

        public override void Run(string[] args)
        {
            // This toggles, so running it while the panel is open closes it.
            PerkPanel.Toggle();
        }
    }
}
