/*
 * Three console commands that look up a perk or tree key in PerkDatabase and hand the current
 * character's PerkState to the point or respec logic, then print the message that comes back. Buy
 * and refund each move one rank of one perk. Clear refunds every rank in a tree. A missing
 * argument prints the help text and an unknown key prints a not-found line, so nothing changes in
 * either case.
 */
using Jotunn.Entities;
using Seldenor.Core;
using Seldenor.Data;

namespace Seldenor.Commands
{
    /// <summary>Buys one rank of a perk.</summary>
    internal sealed class BuyCommand : ConsoleCommand
    {
        public override string Name => "nsg.buy";
        public override string Help => "nsg.buy <perkId> - spend a point on one rank.";

        public override void Run(string[] args)
        {
            if (args.Length < 1) { Console.instance?.Print(Help); return; }
            var def = PerkDatabase.Node(args[0]);
            if (def == null) { Console.instance?.Print($"No perk '{args[0]}'."); return; }
            // TryBuy reports through reason on both outcomes: on success reason is printed as it
            // is, and on refusal it gets the prefix "Blocked: ".
            Console.instance?.Print(
                PointMath.TryBuy(PerkState.Current, def, out var reason) ? reason : "Blocked: " + reason);
        }
    }

    /// <summary>Refunds one rank, removing anything downstream that no longer qualifies.</summary>
    internal sealed class RefundCommand : ConsoleCommand
    {
        public override string Name => "nsg.refund";
        public override string Help => "nsg.refund <perkId> - refund one rank, cascading anything downstream.";

        public override void Run(string[] args)
        {
            if (args.Length < 1) { Console.instance?.Print(Help); return; }
            var def = PerkDatabase.Node(args[0]);
            if (def == null) { Console.instance?.Print($"No perk '{args[0]}'."); return; }
            Console.instance?.Print(
                Respec.TryRefund(PerkState.Current, def, out var reason) ? reason : "Blocked: " + reason);
        }
    }

    /// <summary>Clears a whole tree in one go, refunding everything spent there. A cheat, and marked as one.</summary>
    internal sealed class ClearCommand : ConsoleCommand
    {
        public override string Name => "nsg.clear";
        public override string Help => "nsg.clear <treeKey> - refund a whole tree for free.";
        /// <summary>
        /// IsCheat makes Jotunn treat this as a cheat command, unlike buy and refund.
        /// </summary>
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (args.Length < 1) { Console.instance?.Print(Help); return; }
            var t = PerkDatabase.Tree(args[0]);
            if (t == null) { Console.instance?.Print($"No tree '{args[0]}'."); return; }
            // ClearTree returns how many ranks it removed, and zero still prints, so clearing an
            // untouched tree reports 0 rank(s).
            var removed = Respec.ClearTree(PerkState.Current, t);
            Console.instance?.Print($"Cleared {removed} rank(s) from {t.Name}.");
        }
    }
}
