/*
 * nsg.trees lists every tree with its key, kind, node count and rank total, plus member keys for
 * sector trees. nsg.tree prints one tree's nodes, each with a state tag worked out from the
 * character's rank and PointMath.CanBuy, and flags ranks held while the tree's level is below a
 * node's requirement.
 */
using Jotunn.Entities;
using Seldenor.Core;
using Seldenor.Data;

namespace Seldenor.Commands
{
    /// <summary>
    /// The tree keys another perks.json can reference.
    /// </summary>
    internal sealed class TreesCommand : ConsoleCommand
    {
        public override string Name => "nsg.trees";
        public override string Help => "List every tree key, kind and size.";

        public override void Run(string[] args)
        {
            foreach (var t in PerkDatabase.Trees.Values)
            {
                // Only sector trees get a member list, joined with commas and no spaces.
                var members = t.IsSector
                    ? "  members: " + string.Join(",", t.Members)
                    : "";
                Console.instance?.Print(
                    $"{t.Key,-14} {t.Kind,-7} {t.Nodes.Count,2} nodes / " +
                    $"{t.TotalRanks,2} ranks   {t.Name}{members}");
            }
        }
    }

    /// <summary>A tree's nodes, prerequisites and per-tier costs, so what you type matches what the panel shows.</summary>
    internal sealed class TreeCommand : ConsoleCommand
    {
        public override string Name => "nsg.tree";
        public override string Help => "nsg.tree <key> - every node in a tree with its current state.";

        public override void Run(string[] args)
        {
            if (args.Length < 1) { Console.instance?.Print(Help); return; }
            var t = PerkDatabase.Tree(args[0]);
            if (t == null) { Console.instance?.Print($"No tree '{args[0]}'. Try nsg.trees."); return; }

            var s = PerkState.Current;
            Console.instance?.Print($"--- {t.Name} --- level {PointMath.LevelFor(s, t):0}, "
                + $"{PointMath.SpentIn(s, t)} spent here, "
                + $"{PointMath.Available(s)} available from the shared pool");
            foreach (var n in t.Nodes)
            {
                var rank = s.GetRank(n.Id);
                // Only the gate value is used here; the reason text is discarded.
                var gate = PointMath.CanBuy(s, n, out _);
                // The tags are checked in order: a full rank wins, then any owned rank, then
                // "open" if CanBuy reports no gate, otherwise locked. For example, rank 2 of max 3
                // prints "[ 2  ]" whatever the gate says.
                var state = rank >= n.MaxRank ? "[MAX]"
                    : rank > 0 ? $"[ {rank}  ]"
                    : gate == PointMath.Gate.None ? "[open]" : "[ -- ]";
                // Held below requirement: shown, still active.
                var held = rank > 0 && PointMath.LevelFor(s, t) < n.RequiresLevel
                    ? "  (held below requirement, still applying)" : "";
                // The width specifiers pad the id to 12 characters and the level to 3, which keeps
                // the columns aligned for ids up to 12 characters and levels up to 999.
                Console.instance?.Print($" {state} {n.Id,-12} lv{n.RequiresLevel,3}  {n.Name} ({rank}/{n.MaxRank}){held}");
            }
        }
    }
}
