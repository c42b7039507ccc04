/*
 * Plans fried versions of larder foods and later clones them into game items. Plan copies the
 * larder, keeps the generator's results and records a reason for every food the generator refuses.
 * Build does nothing until Plan has set HasPlanned; it skips names the forge already holds and
 * writes the planned nutrition onto each clone. Chains and For read the same planned list, so Plan
 * must run before any of them returns anything.
 */
using System.Collections.Generic;
using Seldenor.Content;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Kitchen
{
    /// <summary>
    /// The fryer. Plans, from the larder, a fried counterpart for every food the
    /// generator accepts, and builds those foods as conversions of the originals.
    /// </summary>
    internal static class Fryer
    {
        /// <summary>
        /// Replaced as a whole by each Plan, and kept in the generator's order, which is sorted by
        /// prefab name.
        /// </summary>
        private static readonly List<FryResult> Planned = new List<FryResult>();
        /// <summary>
        /// Each entry reads "prefab - reason", sorted ordinally; a food with no prefab name shows
        /// as "?".
        /// </summary>
        private static readonly List<string> Excluded = new List<string>();

        /// <summary>The planned conversions. Empty until <see cref="Plan"/> has run.</summary>
        internal static IEnumerable<FryResult> Results => Planned;

        /// <summary>Labels of the foods left out, each with why.</summary>
        internal static IEnumerable<string> Skipped => Excluded;

        internal static int SkippedCount => Excluded.Count;

        internal static int Count => Planned.Count;

        /// <summary>True once the plan has run, even if it came out empty.</summary>
        internal static bool HasPlanned { get; private set; }

        /// <summary>
        /// Works out which foods fry, from the larder. Reads values only - no
        /// recipes, no crafting-station activity.
        /// </summary>
        internal static void Plan()
        {
            // A copy of the larder, so refilling the larder cannot change the list walked below.
            List<PieIngredient> foods = Larder.Snapshot();

            Planned.Clear();
            // Clearing first makes a repeated Plan replace the earlier plan instead of appending
            // to it.
            Planned.AddRange(FryGenerator.Build(foods));

            Excluded.Clear();
            foreach (PieIngredient food in foods)
            {
                // Excuse is the same test the generator used to drop foods, so the planned and
                // excluded lists split the larder between them.
                string why = FryGenerator.Excuse(food);
                if (why != null) Excluded.Add((food.PrefabName ?? "?") + " - " + why);
            }
            Excluded.Sort(System.StringComparer.Ordinal);

            HasPlanned = true;
            Log.Info("Fryer: " + Planned.Count + " food(s) could be fried, " +
                "" + Excluded.Count + " left out. Run nsg.fryer, or nsg.fryer skipped. " +
                "The basin itself is still station work.");
        }

        /// <summary>Registers <see cref="Build"/> with the forge.</summary>
        internal static void Arm()
        {
            ForgePatches.Register(Build);
        }

        /// <summary>Fried foods the forge has built this session.</summary>
        internal static int BuiltCount { get; private set; }

        /// <summary>
        /// Builds the fried foods, each cloned from the food it is made from.
        /// </summary>
        internal static void Build(System.Func<string, GameObject> find)
        {
            // Before Plan there is nothing to build, so an early forge pass does nothing.
            if (!HasPlanned) return;

            int built = 0;
            foreach (FryResult result in Planned)
            {
                // Skipping names the forge already holds lets Build run more than once without
                // making duplicates.
                if (PrefabForge.Has(result.PrefabName)) continue;

                GameObject source = find(result.SourceName);
                if (source == null) continue; // gone since the plan was made - never crash over a detail

                GameObject prefab = PrefabForge.MakeItem(source, result.PrefabName, derived: true);
                if (prefab == null) continue;

                ItemDrop item = prefab.GetComponent<ItemDrop>();
                // If the clone has no ItemDrop or item data, it still counts as built but keeps
                // the source's name and food values.
                ItemDrop.ItemData.SharedData shared = item != null && item.m_itemData != null
                    ? item.m_itemData.m_shared : null;
                if (shared != null)
                {
                    shared.m_name = result.DisplayName;
                    shared.m_description =
                        "Hot, and briefly perfect. Worth more now and less later than what went in.";
                    // Values come straight from the plan; for example, health 20 has already
                    // become 27 and a burn time of 1200 has become 840.
                    shared.m_food = result.Health;
                    shared.m_foodStamina = result.Stamina;
                    shared.m_foodEitr = result.Eitr;
                    shared.m_foodBurnTime = result.Duration;
                }

                built++;
            }

            // Recounted over the whole plan, so it includes foods built in an earlier pass, while
            // `built` counts only this pass.
            BuiltCount = 0;
            foreach (FryResult result in Planned)
            {
                if (PrefabForge.Has(result.PrefabName)) BuiltCount++;
            }
            if (built > 0) Log.Info("Fried " + built + " kind(s) of food.");
        }

        /// <summary>The conversions for the fried foods that were built.</summary>
        internal static IEnumerable<ConversionDef> Chains()
        {
            List<ConversionDef> chains = new List<ConversionDef>();
            foreach (FryResult result in Planned)
            {
                // Only foods the forge actually holds get a conversion, so no chain points at a
                // prefab that was never made.
                if (!PrefabForge.Has(result.PrefabName)) continue;
                chains.Add(new ConversionDef
                {
                    From = result.SourceName,
                    To = result.PrefabName,
                    Note = result.DisplayName,
                });
            }
            return chains;
        }

        /// <summary>The planned result for a source prefab, or null.</summary>
        internal static FryResult For(string prefabName)
        {
            // A linear search with an exact comparison; the first planned entry whose source
            // matches is returned.
            if (string.IsNullOrEmpty(prefabName)) return null;
            foreach (FryResult r in Planned)
            {
                if (r.SourceName == prefabName) return r;
            }
            return null;
        }
    }
}
