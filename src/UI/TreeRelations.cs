/*
 * Works out which perk trees are related to a given tree by scanning PerkDatabase.Trees, so
 * nothing has to be kept in step by hand. FamilyOf builds an ordered list of the tree itself, then
 * its parent, then its children, then any sectors that contain it, then its own members if it is a
 * sector. Every addition except the first goes through Add, which applies the caller's visibility
 * filter and drops trees already in the list.
 */
using System.Collections.Generic;
using Seldenor.Data;

namespace Seldenor.UI
{
    /// <summary>
    /// How perk trees relate to each other, derived from the trees themselves
    /// rather than from a list that has to be kept in step with them.
    ///
    /// Three kinds of relationship recur:
    ///
    /// - PARENT. The tree rides another skill, and the tree for that skill is
    ///   its parent.
    ///
    /// - CHILD. Another tree rides this tree's skill.
    ///
    /// - OVERLAP. A sector tree lists this tree among its members, or this tree
    ///   is a sector and the other is one of its members.
    /// </summary>
    internal static class TreeRelations
    {
        internal enum Relation { Self, Parent, Child, Overlap }

        internal struct Entry
        {
            internal PerkTree Tree;
            internal Relation Relation;
        }

        /// <summary>
        /// The order of the list is fixed: Self, Parent, Children, sectors containing the tree,
        /// then the tree's own members. Because Add keeps only the first entry for a key, a tree
        /// that matches two relations is shown with the earlier one. For example, a child that is
        /// also a member of this sector stays Child. A null tree gives an empty list.
        /// </summary>
        internal static List<Entry> FamilyOf(PerkTree tree, System.Func<PerkTree, bool> visible)
        {
            List<Entry> family = new List<Entry>();
            if (tree == null) return family;

            // Self is added directly, so it skips the visibility filter and always comes first.
            family.Add(new Entry { Tree = tree, Relation = Relation.Self });

            PerkTree parent;
            // A parent is looked up only when RidesKey is set and names a tree that exists.
            // Otherwise the family has no Parent entry.
            if (tree.RidesAnotherSkill && !string.IsNullOrEmpty(tree.RidesKey) &&
                PerkDatabase.Trees.TryGetValue(tree.RidesKey, out parent))
                Add(family, parent, Relation.Parent, visible);

            foreach (KeyValuePair<string, PerkTree> pair in PerkDatabase.Trees)
            {
                PerkTree candidate = pair.Value;
                if (candidate.RidesAnotherSkill && candidate.RidesKey == tree.Key)
                    Add(family, candidate, Relation.Child, visible);
            }

            foreach (KeyValuePair<string, PerkTree> pair in PerkDatabase.Trees)
            {
                PerkTree candidate = pair.Value;
                if (candidate.IsSector && candidate.Members.Contains(tree.Key))
                    Add(family, candidate, Relation.Overlap, visible);
            }

            // Member keys that are not in the database are skipped silently.
            if (tree.IsSector)
                foreach (string key in tree.Members)
                    if (PerkDatabase.Trees.TryGetValue(key, out PerkTree member))
                        Add(family, member, Relation.Overlap, visible);

            return family;
        }

        internal static bool HasFamily(PerkTree tree, System.Func<PerkTree, bool> visible)
        {
            // Self is always present for a non-null tree, so a family exists only when at least
            // one other visible tree was added. A null tree gives a count of 0, which returns
            // false.
            return FamilyOf(tree, visible).Count > 1;
        }

        /// <summary>
        /// Returns without adding when the tree is null, when the filter rejects it, or when an
        /// entry with the same Key is already in the list. The last case also stops a sector that
        /// lists itself from appearing twice.
        /// </summary>
        private static void Add(List<Entry> family, PerkTree tree, Relation relation, System.Func<PerkTree, bool> visible)
        {
            if (tree == null) return;
            if (visible != null && !visible(tree)) return;
            foreach (Entry existing in family)
                if (existing.Tree.Key == tree.Key) return;
            family.Add(new Entry { Tree = tree, Relation = relation });
        }
    }
}
