/*
 * Holds the world's foods in one shared list. Pies.Scan clears and refills it, and the fryer and
 * jerky planners read it afterwards, either directly or through a copy.
 */
using System.Collections.Generic;

namespace Seldenor.Kitchen
{
    /// <summary>
    /// What is actually in this world, read from ObjectDB once it has loaded.
    /// Filled by <see cref="Pies.Scan"/>.
    /// </summary>
    internal static class Larder
    {
        /// <summary>Everything that is food in this world, in ObjectDB order.</summary>
        internal static IEnumerable<PieIngredient> All => Foods;

        /// <summary>How many single foods the larder holds.</summary>
        internal static int Count => Foods.Count;

        /// <summary>
        /// A copy of the larder, so each consumer works on its own list.
        /// </summary>
        internal static List<PieIngredient> Snapshot()
        {
            // The list is new, but it holds the same PieIngredient objects, so adding or removing
            // entries leaves the larder alone while editing an entry changes it.
            return new List<PieIngredient>(Foods);
        }

        internal static void Clear() { Foods.Clear(); }

        internal static void Add(PieIngredient food)
        {
            // Nulls are dropped; duplicates are kept.
            if (food != null) Foods.Add(food);
        }

        private static readonly List<PieIngredient> Foods = new List<PieIngredient>();
    }
}
