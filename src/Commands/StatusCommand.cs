/*
 * Prints the shared perk point figures for the current character, then every tree where points
 * were spent or prestige earned, grouped by tree kind in a fixed order. The headline is built from
 * PointMath: combined skill levels divided by PerkDatabase.PointInterval give the earned points,
 * followed by spent, available, respec points and levels to the next point. A kind with no
 * qualifying tree prints no group header.
 */
namespace Seldenor.Commands
{
    using System.Collections.Generic;
    using Jotunn.Entities;

    /// <summary>
    /// <c>nsg.status</c> &#8212; what you have, what you could do, and where points went.
    /// Points are account-wide by design: there is one spendable pool, so one figure, and
    /// trees are listed below it for where points were spent.
    /// </summary>
    internal sealed class StatusCommand : ConsoleCommand
    {
        public override string Name => "nsg.status";
        public override string Help => "Perk points earned, spent and open across every tree.";

        public override void Run(string[] args)
        {
            Core.PerkState state = Core.PerkState.Current;
            // Nothing past this line prints until a character is ready, since every figure below
            // reads state.
            if (!state.Ready)
            {
                Output.Print("No character loaded yet.");
                return;
            }

            Output.Print(
                string.Format("--- Seldenor Skill Growth --- {0:0} combined ", Core.PointMath.CombinedLevels(state)) +
                string.Format("skill levels / {0} = {1} points, ", Data.PerkDatabase.PointInterval, Core.PointMath.Earned(state)) +
                string.Format("{0} spent, ", Core.PointMath.Spent(state)) +
                string.Format("<{0} to spend anywhere>, ", Core.PointMath.Available(state)) +
                string.Format("{0} respec point(s). ", state.RespecPoints) +
                string.Format("{0:0} levels to the next point.", Core.PointMath.ToNextPoint(state)));

            // This array fixes the print order, and a tree whose Kind is not one of these four
            // never appears.
            Data.TreeKind[] order = { Data.TreeKind.Skill, Data.TreeKind.New, Data.TreeKind.Sector, Data.TreeKind.Stub };
            foreach (Data.TreeKind kind in order)
            {
                List<string> lines = new List<string>();
                foreach (Data.PerkTree tree in Data.PerkDatabase.Trees.Values)
                {
                    if (tree.Kind != kind)
                    {
                        continue;
                    }

                    int spent = Core.PointMath.SpentIn(state, tree);
                    int prestige = state.GetPrestige(tree.Key);

                    // A tree with prestige but nothing spent is still listed, showing 0 spent; the
                    // prestige figure is appended only when it is positive.
                    if (spent != 0 || prestige != 0)
                    {
                        lines.Add(string.Format("  {0,-18} {1,3} spent", tree.Name, spent) +
                                  (prestige > 0 ? string.Format("   prestige {0}", prestige) : string.Empty));
                    }
                }

                if (lines.Count == 0)
                {
                    continue;
                }

                Output.Print(string.Format("[{0}]", kind));
                foreach (string line in lines)
                {
                    Output.Print(line);
                }
            }
        }
    }
}
