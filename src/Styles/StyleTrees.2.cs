/*
 * Reads a weapon skill's style tree from perk ranks. Each styleable skill key maps to a tree
 * prefix, and node ids are that prefix plus 1 to 8. Ranks in nodes 2 to 4 count toward Wide, and
 * ranks in nodes 5 to 7 count toward Narrow. StyleFrom turns those sums into a style and
 * CommitmentIn turns them into a strength from 0 to 1, and StyleDirector uses both on every hit.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Styles
{
    // The style trees.
    //
    // A weapon skill's tree decides how someone fights with that weapon when no style has been
    // chosen directly: Wide or Narrow from the tree is the same styling the row chooses.
    internal static class StyleTrees
    {
        // The tree prefix for each styleable skill.
        private static readonly Dictionary<string, string> TreeFor = new Dictionary<string, string>
        {
            { "swords", "ysw" },
            { "knives", "ykn" },
            { "clubs", "ycl" },
            { "polearms", "ypa" },
            { "spears", "ysp" },
            { "axes", "yax" },
            { "unarmed", "yuw" },
            { "bows", "ybw" },
            { "crossbows", "ycb" }
        };

        // Layout, by where each tree keeps its styling: Wide is 2-4, Narrow 5-7.
        private static readonly int[] WideNodes = { 2, 3, 4 };
        private static readonly int[] NarrowNodes = { 5, 6, 7 };

        /// <summary>
        /// The dictionary uses the default comparer, so keys here must match in case exactly.
        /// </summary>
        internal static bool HasTree(string skillKey) => skillKey != null && TreeFor.ContainsKey(skillKey);

        internal static string KeyFor(string skillKey)
        {
            return skillKey != null && TreeFor.TryGetValue(skillKey, out var key) ? key : null;
        }

        // The shape this tree calls for, from what the character has taken. A tree with no ranks in a
        // side says nothing about that side. Ranks on both at once read as Wide.
        internal static AttackStyle StyleFrom(PerkState state, string skillKey)
        {
            var key = KeyFor(skillKey);
            if (key == null || state == null) return AttackStyle.Balanced;

            if (RanksIn(state, key, WideNodes) > 0) return AttackStyle.Wide;
            if (RanksIn(state, key, NarrowNodes) > 0) return AttackStyle.Narrow;
            return AttackStyle.Balanced;
        }

        // How settled the character's hand is in this tree's shape, 0 to 1 at the full commit: read
        // from the same ranks as the shape, so the choice and the commitment come from one place.
        internal static float CommitmentIn(PerkState state, string skillKey)
        {
            var key = KeyFor(skillKey);
            if (key == null || state == null) return 0f;

            var wide = RanksIn(state, key, WideNodes);
            var narrow = RanksIn(state, key, NarrowNodes);
            // The larger side sets the commitment. For example, 3 Narrow ranks give 0.5, and 6 or
            // more give 1.
            var ranks = wide > narrow ? wide : narrow;
            if (ranks <= 0) return 0f;

            var tiers = ranks / 6f; // six ranks to the top
            return tiers > 1f ? 1f : tiers;
        }

        private static int RanksIn(PerkState state, string prefix, int[] numbers)
        {
            var ranks = 0;
            // A node id is the prefix followed by the number, such as "yax3".
            foreach (var number in numbers) ranks += state.GetRank(prefix + number);
            return ranks;
        }

        // Every node the trees define, for checks that walk them as a set.
        internal static IEnumerable<string> AllNodeIds()
        {
            // Nine trees of eight nodes give 72 ids, including nodes 1 and 8, which hold no
            // styling.
            foreach (var pair in TreeFor)
                for (var n = 1; n <= 8; n++) yield return pair.Value + n;
        }
    }
}
