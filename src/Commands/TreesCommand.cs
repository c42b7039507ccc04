/*
 * Lists every tree in PerkDatabase with its key, kind, node count, total ranks, a visibility
 * reason and its name, and appends member keys for sector trees. TreeVisibility supplies the
 * reason: it asks UI.SkillRail.Visible first and only then picks a hidden explanation.
 */
namespace Seldenor.Commands
{
    using Jotunn.Entities;

    /// <summary>
    /// <c>nsg.trees</c> &#8212; the directory of tree keys. The visibility column is the
    /// rail's own rule, so it cannot drift from what the menu actually shows.
    /// </summary>
    internal sealed class TreesCommand : ConsoleCommand
    {
        public override string Name => "nsg.trees";
        public override string Help => "List every tree key, kind and size.";

        public override void Run(string[] args)
        {
            Core.PerkState state = Core.PerkState.Current;

            foreach (Data.PerkTree tree in Data.PerkDatabase.Trees.Values)
            {
                // Only sector trees print a members list, joined with commas.
                string members = tree.IsSector
                    ? "  members: " + string.Join(",", tree.Members)
                    : string.Empty;

                Output.Print(string.Format("{0,-14} {1,-7} {2,2} nodes / ", tree.Key, tree.Kind, tree.Nodes.Count) +
                             string.Format("{0,2} ranks  ", tree.TotalRanks) +
                             string.Format("{0,-26} {1}{2}", TreeVisibility.Describe(tree, state), tree.Name, members));
            }
        }
    }

    /// <summary>
    /// Why a tree is or is not in the rail, in the words answering "why isn't my X here".
    /// It asks <see cref="UI.SkillRail.Visible"/> first, so the two cannot answer differently
    /// about whether a tree is shown.
    /// </summary>
    internal static class TreeVisibility
    {
        /// <summary>
        /// Hidden reasons are tried in a fixed order and the first that applies wins: foreign,
        /// sector, riding another skill, an explicit reveal list, and finally the tree's own key. A
        /// hidden sector tree that also has a RevealWith list therefore reports no member levelled.
        /// </summary>
        internal static string Describe(Data.PerkTree tree, Core.PerkState state)
        {
            if (UI.SkillRail.Visible(tree, state))
            {
                return tree.AlwaysShown ? "shown (always)" : "shown";
            }

            if (tree.IsForeign)
            {
                return "hidden: mod not installed";
            }

            if (tree.IsSector)
            {
                return "hidden: no member levelled";
            }

            if (tree.RidesAnotherSkill)
            {
                return "hidden: needs " + tree.RidesKey;
            }

            if (tree.RevealWith.Count > 0)
            {
                // RevealWith keys are joined with slashes, so keys a and b read "needs a/b".
                return "hidden: needs " + string.Join("/", tree.RevealWith.ToArray());
            }

            return "hidden: needs " + tree.Key;
        }
    }
}
