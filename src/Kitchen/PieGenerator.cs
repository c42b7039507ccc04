/*
 * Turns a list of ingredients into pie plans. Build splits the ingredients into meats and greens,
 * makes one combined pie per meat-and-green pair and one plain pie per ingredient, ranks them to
 * apply the limit, and returns the survivors sorted by prefab name. Combine and Plain set the food
 * values, and Tint gives each pie a colour derived from its name. Shorten makes the short
 * ingredient names that the pie names are built from.
 */
using System;
using System.Collections.Generic;
using Seldenor.Safety;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Kitchen
{
    /// <summary>
    /// Decides what the pies are, from the foods that exist.
    ///
    /// Every meat is paired with every green in one crust, named after both
    /// ingredients; every ingredient also gets a plain pie of its own, named
    /// after it.
    /// </summary>
    internal static class PieGenerator
    {
        /// <summary>
        /// The whole of the idea, in one multiplier: a pie is meant to be better
        /// than either of its parts.
        ///
        /// Applied to the MEAN of the two ingredients' health and stamina, not
        /// their sum, and to the longer of their two durations. Eitr is not
        /// carried into a pie.
        /// </summary>
        private const float CombinationBonus = 1.25f;

        /// <summary>Lifts health, stamina and duration of a one-ingredient pie.</summary>
        private const float PlainBonus = 1.1f;

        /// <summary>
        /// Plans the pies, in a deterministic, sorted order.
        ///
        /// Pies that <see cref="DerivedSeal"/> says were made before rank first,
        /// then the rest by combined health and stamina; the first
        /// <paramref name="limit"/> are kept and returned sorted by prefab name.
        /// </summary>
        internal static List<PieRecipe> Build(List<PieIngredient> ingredients, int limit)
        {
            List<PieRecipe> plan = new List<PieRecipe>();
            // Null or empty input gives an empty plan.
            if (ingredients == null || ingredients.Count == 0) return plan;

            List<PieIngredient> meats = new List<PieIngredient>();
            List<PieIngredient> greens = new List<PieIngredient>();
            foreach (PieIngredient food in ingredients)
            {
                // Entries with no prefab name are left out of pairing; anything not marked as meat
                // counts as a green.
                if (food == null || string.IsNullOrEmpty(food.PrefabName)) continue;
                (food.IsMeat ? meats : greens).Add(food);
            }

            // Every meat with every green.
            foreach (PieIngredient meat in meats)
            {
                // Three meats and four greens give 12 combined pies, and with 7 plain pies that
                // makes 19 before the limit.
                foreach (PieIngredient green in greens)
                {
                    plan.Add(Combine(meat, green));
                }
            }

            // Every ingredient also sits alone under a plain pie crust, so that
            // nothing in the larder goes unused.
            foreach (PieIngredient food in ingredients)
            {
                // Walks the original list, not the split lists.
                plan.Add(Plain(food));
            }

            // Ranked for the limit, then re-sorted by name below.
            plan.Sort((a, b) =>
            {
                bool aMadeBefore = DerivedSeal.WasMadeBefore(a.PrefabName);
                bool bMadeBefore = DerivedSeal.WasMadeBefore(b.PrefabName);
                // Pies the seal reports as made before sort ahead of all the others, so they are
                // the last to be cut by the limit.
                if (aMadeBefore != bMadeBefore) return aMadeBefore ? -1 : 1;

                // Comparing b to a gives descending order, with the highest health plus stamina
                // first.
                return (b.Health + b.Stamina).CompareTo(a.Health + a.Stamina);
            });

            // A limit of zero or less keeps every pie; 19 pies with a limit of 10 lose the 9
            // lowest-ranked.
            if (limit > 0 && plan.Count > limit) plan.RemoveRange(limit, plan.Count - limit);

            // The final order is by prefab name alone; the ranking only decides which pies are
            // kept.
            plan.Sort((a, b) => string.Compare(a.PrefabName, b.PrefabName, StringComparison.Ordinal));
            return plan;
        }

        private static PieRecipe Combine(PieIngredient meat, PieIngredient green)
        {
            return new PieRecipe
            {
                PrefabName = "NSG_Pie_" + meat.PrefabName + "_" + green.PrefabName,
                DisplayName = meat.Shortened + " and " + green.Shortened + " Pie",
                Health = (meat.Health + green.Health) / 2f * CombinationBonus,
                Stamina = (meat.Stamina + green.Stamina) / 2f * CombinationBonus,
                Duration = Mathf.Max(meat.Duration, green.Duration) * CombinationBonus,
                Colour = Tint(meat.PrefabName + green.PrefabName),
                Ingredients = { meat.PrefabName, green.PrefabName },
            };
        }

        private static PieRecipe Plain(PieIngredient only)
        {
            return new PieRecipe
            {
                PrefabName = "NSG_Pie_" + only.PrefabName,
                DisplayName = only.Shortened + " Pie",
                Health = only.Health * PlainBonus,
                Stamina = only.Stamina * PlainBonus,
                Duration = only.Duration * PlainBonus,
                Colour = Tint(only.PrefabName),
                Ingredients = { only.PrefabName },
            };
        }

        /// <summary>
        /// A stable per-pie tint. Keyed off the prefab name, so the same pie is
        /// always the same colour.
        /// </summary>
        internal static Color Tint(string seed)
        {
            // A null or empty seed gives white instead of a hashed colour.
            if (string.IsNullOrEmpty(seed)) return Color.white;

            // Hash by hand rather than trust string.GetHashCode, which is seeded per process.
            uint hash = 2166136261u;
            foreach (char c in seed)
            {
                // Each character is mixed in by XOR and then a multiply that wraps around in uint,
                // so the same seed gives the same number in every process.
                hash ^= c;
                hash *= 16777619u;
            }

            // The remainder after dividing by 1000 gives a hue from 0 to 0.999 in steps of 0.001;
            // saturation and brightness are fixed.
            float hue = (float)(hash % 1000u) / 1000f;
            return Color.HSVToRGB(hue, 0.45f, 0.95f);
        }

        /// <summary>
        /// The shortened ingredient name, which is what the player sees in a
        /// pie's name: leading "Raw", "Cooked", "Grilled" or "Uncooked" and a
        /// trailing "meat" are dropped.
        /// </summary>
        internal static string Shorten(string displayName)
        {
            if (string.IsNullOrEmpty(displayName)) return string.Empty;

            // Prefixes are stripped from the front, in this order.
            string name = displayName.Trim();
            // Each prefix is tried once, in this order, so "Raw Cooked X" loses both but "Cooked
            // Raw X" keeps its "Raw".
            foreach (string prefix in new[] { "Raw ", "Cooked ", "Grilled ", "Uncooked " })
            {
                if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    name = name.Substring(prefix.Length);
            }

            foreach (string suffix in new[] { " meat", " Meat" })
            {
                // The length check stops a name equal to the suffix from being cut to nothing:
                // "Raw  Meat" becomes " Meat" after the prefix pass, stays whole here, and ends as
                // "Meat".
                if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
                    name = name.Substring(0, name.Length - suffix.Length);
            }

            // The final trim removes spaces left over from stripping.
            return name.Trim();
        }
    }
}
