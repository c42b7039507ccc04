/*
 * Prints one tree by key. A header gives the tree's level, the points spent in it and the shared
 * available pool. Then one row per node shows a state tag, the required level, rank out of max
 * rank, and a note when a held rank sits below the node's level requirement. The tag comes from
 * the node's rank and from the gate that PointMath.CanBuy returns.
 */
namespace Seldenor.Commands
{
    using Jotunn.Entities;

    /// <summary>
    /// <c>nsg.tree &lt;key&gt;</c> &#8212; every node in one tree with its current state and
    /// whether it is buyable right now.
    /// </summary>
    internal sealed class TreeCommand : ConsoleCommand
    {
        public override string Name => "nsg.tree";
        public override string Help => "nsg.tree <key> - every node in a tree with its current state.";

        public override void Run(string[] args)
        {
            // With no argument the help text doubles as the usage line.
            if (args.Length < 1)
            {
                Output.Print(Help);
                return;
            }

            Data.PerkTree tree = Data.PerkDatabase.Tree(args[0]);
            if (tree == null)
            {
                Output.Print("No tree '" + args[0] + "'. Try nsg.trees.");
                return;
            }

            Core.PerkState state = Core.PerkState.Current;
            Output.Print(string.Format("--- {0} --- level {1:0}, ", tree.Name, Core.PointMath.LevelFor(state, tree)) +
                         string.Format("{0} spent here, ", Core.PointMath.SpentIn(state, tree)) +
                         string.Format("{0} available from the shared pool", Core.PointMath.Available(state)));

            foreach (Data.PerkNode node in tree.Nodes)
            {
                int rank = state.GetRank(node.Id);
                string why;
                // CanBuy runs for every node, but its gate decides the tag only for unranked
                // nodes, and the reason string it returns is not printed.
                Core.PointMath.Gate gate = Core.PointMath.CanBuy(state, node, out why);

                string tag;
                // Tag precedence is maxed, then partly ranked, then open or closed by the gate.
                // Rank 2 of max 3 prints "[ 2  ]"; rank 3 of 3 prints "[MAX]".
                if (rank >= node.MaxRank)
                {
                    tag = "[MAX]";
                }
                else if (rank > 0)
                {
                    tag = "[ " + rank + "  ]";
                }
                else
                {
                    tag = gate == Core.PointMath.Gate.Ok ? "[open]" : "[ -- ]";
                }

                // A bought node keeps applying when the tree's level is under its requirement, and
                // this flags it; rank 1 on a lv 20 node in a level-15 tree gets the note.
                string heldBelow = rank > 0 && Core.PointMath.LevelFor(state, tree) < node.RequiresLevel
                    ? "  (held below requirement, still applying)"
                    : string.Empty;

                Output.Print(string.Format(" {0} {1,-12} lv{2,3}  {3} ", tag, node.Id, node.RequiresLevel, node.Name) +
                             string.Format("({0}/{1}){2}", rank, node.MaxRank, heldBelow));
            }
        }
    }
}
