/*
 * Reads a character's style from the ranks spent in per-skill style trees. A skill key maps to a
 * tree prefix, and node ids are that prefix followed by a node number. StyleFrom picks Wide,
 * Narrow or Balanced from which node group has any ranks. CommitmentIn turns the larger group
 * total into a fraction that StyleDirector uses to scale skill level.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Util;

namespace Seldenor.Styles
{
    /// <summary>
    /// Which trained points are the "Wide" and "Narrow" paths.
    /// </summary>
    /// <remarks>
    /// Each styleable skill has a style tree. Ranks in nodes 2-4 of that tree
    /// count towards Wide, ranks in nodes 5-7 towards Narrow.
    /// </remarks>
    internal static class StyleTrees
    {
        /// <summary>
        /// Maps a skill key to a tree prefix. Node ids are the prefix plus a node number, such as
        /// "ysw2". The lookup is case-sensitive.
        /// </summary>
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

        private static readonly int[] WideNodes = { 2, 3, 4 };
        private static readonly int[] NarrowNodes = { 5, 6, 7 };

        internal static bool HasTree(string skillKey)
        {
            return skillKey != null && TreeFor.ContainsKey(skillKey);
        }

        internal static string KeyFor(string skillKey)
        {
            string treeKey;
            if (skillKey == null || !TreeFor.TryGetValue(skillKey, out treeKey)) return null;
            return treeKey;
        }

        /// <summary>
        /// The commitment reached in a skill, from the style tree it reads:
        /// the larger of the Wide and Narrow rank totals over six, capped at 1.0.
        /// </summary>
        internal static float CommitmentIn(PerkState state, string skillKey)
        {
            string key = KeyFor(skillKey);
            if (key == null || state == null) return 0f;

            // With 4 Wide ranks and 2 Narrow ranks, the best total is 4, which gives 4/6 ≈ 0.667.
            // A total of 9 gives 1.5, which is capped at 1.
            int wide = RanksIn(state, key, WideNodes);
            int narrow = RanksIn(state, key, NarrowNodes);
            // Only the larger group counts. Ranks in the other group add nothing.
            int best = wide > narrow ? wide : narrow;

            if (best <= 0) return 0f;

            float share = best / 6f;
            return share > 1f ? 1f : share;
        }

        /// <summary>
        /// The committed style a character has in a skill's tree: Wide if any
        /// Wide node is trained, otherwise Narrow if any Narrow node is,
        /// otherwise Balanced.
        /// </summary>
        internal static AttackStyle StyleFrom(PerkState state, string skillKey)
        {
            string key = KeyFor(skillKey);
            if (key == null || state == null) return AttackStyle.Balanced;

            // Wide is checked first, so a tree with ranks in both groups reads as Wide.
            if (RanksIn(state, key, WideNodes) > 0) return AttackStyle.Wide;
            if (RanksIn(state, key, NarrowNodes) > 0) return AttackStyle.Narrow;

            return AttackStyle.Balanced;
        }

        private static int RanksIn(PerkState state, string prefix, int[] numbers)
        {
            int sum = 0;
            // Each id is the prefix plus the number, for example "yax" plus 5 gives "yax5".
            foreach (int number in numbers) sum += state.GetRank(prefix + number);
            return sum;
        }

        /// <summary>
        /// Yields nodes 1 to 8 for each of the nine trees, 72 ids in all. This is wider than the
        /// 2–7 range that the style groups read.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<string> AllNodeIds()
        {
            foreach (KeyValuePair<string, string> pair in TreeFor)
                for (int n = 1; n <= 8; n++)
                    yield return pair.Value + n;
        }
    }
}
