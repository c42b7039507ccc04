/*
 * Plans and builds dried-meat versions of larder meats. Scan walks the larder and keeps each meat
 * that passes its checks; for each meat it drops, it records a reason keyed by prefab name, while
 * non-meats are passed over with no reason. Build, which does nothing until Scanned is set, clones
 * each kept meat under the jerky prefix with smaller food values and a longer burn time. Chains
 * lists one conversion for every kept meat. ResetForTests empties the kept list and the reasons
 * and clears Scanned.
 */
using System;
using System.Collections.Generic;
using Seldenor.Content;
using Seldenor.Martial;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Kitchen
{
    /// <summary>
    /// Hangable meat, as ordinary conversions.
    ///
    /// Every meat in the larder that is not already prepared or preserved, and
    /// not made by this mod, gets a jerky counterpart cloned from the raw meat.
    /// A hanging conversion is identified by its prefix, nothing else.
    /// </summary>
    internal static class Jerky
    {
        /// <summary>The prefix that says "hung and preserved". Nothing else uses it.</summary>
        internal const string Prefix = "NSG_Jerky_";

        /// <summary>
        /// Counts the meats kept by the last Scan, whether or not they have been built.
        /// </summary>
        internal static int Count => Planned.Count;
        internal static IEnumerable<PieIngredient> All => Planned;

        /// <summary>
        /// For example, "Fish" becomes "NSG_Jerky_Fish".
        /// </summary>
        internal static string NameFor(PieIngredient meat) => Prefix + meat.PrefabName;

        /// <summary>
        /// The display name the hung food gets, made from the shortened name so
        /// the player sees what it is.
        /// </summary>
        internal static string DisplayFor(PieIngredient meat)
        {
            // An empty shortened name gives plain "Jerky", so several such meats can share one
            // display name.
            return string.IsNullOrEmpty(meat.Shortened) ? "Jerky" : meat.Shortened + " Jerky";
        }

        /// <summary>
        /// Decides which meats can be hung, from the larder. It reads values,
        /// never recipes.
        /// </summary>
        internal static void Scan()
        {
            // Both collections are cleared, so a rescan replaces the earlier result.
            Planned.Clear();
            Skipped.Clear();

            // Reads the larder directly, so Pies.Scan must have filled it first.
            foreach (PieIngredient food in Larder.All)
            {
                if (!food.IsMeat) continue;

                // The mod's own items are never hung, ignoring case; unlike FryGenerator.IsOurs,
                // there is no exemption for declared ingredients.
                if (food.PrefabName.StartsWith("nsg_", StringComparison.OrdinalIgnoreCase) ||
                    food.PrefabName.StartsWith("NSG_", StringComparison.Ordinal))
                {
                    Skipped[food.PrefabName] = "this mod made it";
                    continue;
                }

                // Tested before the unbaked check, so a name matching both reports "a prepared
                // dish, or already preserved".
                if (IsNotHangable(food))
                {
                    Skipped[food.PrefabName] = "a prepared dish, or already preserved";
                    continue;
                }

                if (FryGenerator.IsNotFood(food.PrefabName))
                {
                    Skipped[food.PrefabName] = "an unbaked intermediate, not a dish";
                    continue;
                }

                // A meat is refused only when both health and stamina are zero or below.
                if (food.Health <= 0f && food.Stamina <= 0f) { Skipped[food.PrefabName] = "no nutrition to preserve"; continue; }

                // Kept meats stay in larder order.
                Planned.Add(food);
            }

            Scanned = true;
            Log.Info("Jerky: " + Planned.Count + " meat(s) can be hung, " + Skipped.Count + " left out.");
        }

        /// <summary>Any of these in the prefab or shortened name marks a prepared or preserved food.</summary>
        internal static readonly string[] NotHangable =
        {
            "jerky", "smoked", "stew", "soup", "pie", "wrap", "platter",
            "sausage", "skewer", "sauce", "supreme", "glazed", "bread",
            "omelette", "roll", "pudding", "porridge", "salad", "vine",
        };

        internal static bool IsNotHangable(PieIngredient food)
        {
            if (food == null) return true;
            // Each fragment is tried against the prefab name and then the shortened name, as a
            // substring in any case, so "pie" matches any name that merely contains those letters.
            foreach (string fragment in NotHangable)
            {
                if (food.PrefabName.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0) return true;
                if (!string.IsNullOrEmpty(food.Shortened) &&
                    food.Shortened.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set only by Scan and cleared by ResetForTests; Build returns early while it is false.
        /// </summary>
        internal static bool Scanned { get; private set; }

        /// <summary>
        /// Why each meat could not be hung, keyed by prefab name.
        /// </summary>
        internal static IReadOnlyDictionary<string, string> SkippedMeats => Skipped;

        private static readonly List<PieIngredient> Planned = new List<PieIngredient>();

        /// <summary>
        /// Compared exactly; a meat listed twice under one prefab name keeps its last reason.
        /// </summary>
        private static readonly Dictionary<string, string> Skipped =
            new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// The hanging conversions, one per meat.
        /// </summary>
        internal static IEnumerable<ConversionDef> Chains()
        {
            List<ConversionDef> chains = new List<ConversionDef>();
            // Covers every kept meat, built or not, unlike Fryer.Chains, which lists only foods
            // the forge holds.
            foreach (PieIngredient meat in Planned)
            {
                chains.Add(new ConversionDef
                {
                    From = meat.PrefabName,
                    To = NameFor(meat),
                    Note = DisplayFor(meat) + ", hung and smoked",
                });
            }
            return chains;
        }

        /// <summary>Builds the jerky prefabs, each cloned from its raw meat.</summary>
        internal static void Build(Func<string, GameObject> find)
        {
            if (!Scanned) return;

            int built = 0;
            foreach (PieIngredient meat in Planned)
            {
                string name = NameFor(meat);
                // Skipping names the forge already holds lets repeated forge passes run without
                // duplicates.
                if (PrefabForge.Has(name)) continue;

                GameObject source = find(meat.PrefabName);
                // A meat the lookup no longer finds is skipped without a log line.
                if (source == null) continue;

                GameObject prefab = PrefabForge.MakeItem(source, name, derived: true);
                if (prefab == null) continue;

                ItemDrop item = prefab.GetComponent<ItemDrop>();
                ItemDrop.ItemData.SharedData shared = item != null && item.m_itemData != null
                    ? item.m_itemData.m_shared : null;
                if (shared != null)
                {
                    shared.m_name = DisplayFor(meat);
                    shared.m_description = "Dried until it stops being perishable. Less in a bite, far more in a week.";
                    // Not rounded: health 40 gives 28, and a burn time of 1200 gives 3000.
                    shared.m_food = meat.Health * Kept;
                    shared.m_foodStamina = meat.Stamina * Kept;
                    shared.m_foodBurnTime = meat.Duration * DurationGain;
                    // Eitr is copied unchanged, not scaled like health and stamina.
                    shared.m_foodEitr = meat.Eitr;
                }

                built++;
            }

            if (built > 0) Log.Info("Hung " + built + " kind(s) of jerky.");
        }

        /// <summary>
        /// What is kept of the food - deliberately less than 1. Jerky is not a
        /// replacement for a cooked meal, it is a different currency: a meal
        /// that does not need a fire to be waiting for you.
        /// </summary>
        internal const float Kept = 0.7f;

        /// <summary>How much longer that smaller dose lasts.</summary>
        internal const float DurationGain = 2.5f;

        /// <summary>
        /// The tests do not need a world.
        /// </summary>
        internal static void ResetForTests()
        {
            // Clearing Scanned as well means Build does nothing until the next Scan.
            Planned.Clear();
            Skipped.Clear();
            Scanned = false;
        }
    }
}
