/*
 * Prints the shared point pool. Then, for each tree kind, it lists the trees where points were
 * spent or a prestige was taken. Everything is read from PerkState.Current through PointMath.
 */
using Jotunn.Entities;
using Seldenor.Core;
using Seldenor.Data;

namespace Seldenor.Commands
{
    /// <summary>Live dump of the pool and every tree the character has touched.</summary>
    internal sealed class StatusCommand : ConsoleCommand
    {
        public override string Name => "nsg.status";
        public override string Help => "Perk points earned, spent and open across every tree.";

        public override void Run(string[] args)
        {
            var s = PerkState.Current;
            // When Ready is false no character is loaded, and nothing else is printed.
            if (!s.Ready) { Print("No character loaded yet."); return; }

            Print($"--- Seldenor Skill Growth --- {PointMath.CombinedLevels(s):0} combined "
                + $"skill levels / {PerkDatabase.PointInterval} = {PointMath.Earned(s)} points, "
                + $"{PointMath.Spent(s)} spent, "
                + $"<{PointMath.Available(s)} to spend anywhere>, "
                + $"{s.RespecPoints} respec point(s). "
                + $"{PointMath.ToNextPoint(s):0} levels to the next point.");

            // Kinds are walked in this set order, so output groups by kind whatever order the tree
            // dictionary holds. A tree whose kind is not in this array is never listed.
            foreach (var kind in new[] { TreeKind.Skill, TreeKind.New, TreeKind.Sector, TreeKind.Stub })
            {
                var lines = new System.Collections.Generic.List<string>();
                foreach (var t in PerkDatabase.Trees.Values)
                {
                    if (t.Kind != kind) continue;
                    var spent = PointMath.SpentIn(s, t);
                    var prestige = s.GetPrestige(t.Key);
                    // Untouched trees are skipped, and a kind whose trees are all untouched prints
                    // no header.
                    if (spent == 0 && prestige == 0) continue;
                    lines.Add($"  {t.Name,-18} {spent,3} spent"
                        + (prestige > 0 ? $"   prestige {prestige}" : ""));
                }
                if (lines.Count == 0) continue;
                Print($"[{kind}]");
                foreach (var l in lines) Print(l);
            }
        }

        private static void Print(string s) => Console.instance?.Print(s);
    }
}
