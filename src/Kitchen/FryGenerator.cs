/*
 * Decides which foods get a fried version and what that version is worth. Excuse is the single
 * gate: it refuses foods with no prefab, this mod's own items unless they are declared
 * ingredients, names that look like unbaked intermediates, and foods with neither health nor
 * stamina. Build turns every accepted food into a FryResult with health and stamina scaled up,
 * duration scaled down and Eitr unchanged. It then renames clashing display names and sorts the
 * results by prefab name.
 */
using System;
using System.Collections.Generic;
using Seldenor.Util;

namespace Seldenor.Kitchen
{
    /// <summary>
    /// Works out what the fryer turns into, from the larder.
    ///
    /// Every food gets a fried counterpart unless it has no prefab, was made by
    /// this mod, is an unbaked intermediate, or has no nutrition to multiply.
    /// A fried food is worth more per bite and runs for a shorter time.
    /// </summary>
    internal static class FryGenerator
    {
        /// <summary>Every fried food carries this prefix.</summary>
        internal const string Prefix = "NSG_Fried_";

        /// <summary>Applied to health and stamina.</summary>
        internal const float Gain = 1.35f;

        /// <summary>
        /// Applied to the effect's duration, not its size: the fried food runs
        /// shorter than the food it was made from.
        /// </summary>
        internal const float DurationKept = 0.7f;

        /// <summary>
        /// Matched case-insensitively at the start of a name in IsOurs.
        /// </summary>
        private static readonly string[] OwnPrefixes = { "NSG_" };

        /// <summary>
        /// The mod's own ingredients that DO get a fried form, as declared through
        /// <see cref="DeclareIngredient"/>.
        /// </summary>
        private static readonly HashSet<string> OwnIngredients =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Registers one of the mod's own items so it becomes fryable.</summary>
        internal static void DeclareIngredient(string prefabName)
        {
            // Null or empty names are ignored, and the set ignores case, so "NSG_X" and "nsg_x"
            // count once; a name must be declared before the plan is made, or it is refused as the
            // mod's own.
            if (!string.IsNullOrEmpty(prefabName)) OwnIngredients.Add(prefabName);
        }

        /// <summary>
        /// Counts distinct declared names, compared without regard to case.
        /// </summary>
        internal static int IngredientCount => OwnIngredients.Count;

        /// <summary>
        /// Things that are food in the effect-data sense but not something anyone
        /// cooks dinner with: a mix that had not been baked yet. Matched against
        /// the prefab name.
        /// </summary>
        internal static readonly string[] NotFood =
        {
            "uncooked", "unbaked", "dough", "batter", "raw_", "_raw",
        };

        /// <summary>
        /// The Eitr a fried food carries for the food it was made from - carried
        /// over unchanged rather than scaled like health and stamina.
        /// </summary>
        internal static float EitrOf(float sourceEitr) => sourceEitr;

        /// <summary>
        /// Why a food gets no fried counterpart. Null when it does.
        /// </summary>
        internal static string Excuse(PieIngredient food)
        {
            // The checks run in this order and the first match is the reason reported; for
            // example, an NSG_ name containing "dough" reads "this mod made it".
            if (food == null || string.IsNullOrEmpty(food.PrefabName)) return "no prefab";
            if (IsOurs(food.PrefabName)) return "this mod made it";
            if (IsNotFood(food.PrefabName)) return "an unbaked intermediate, not a dish";
            // A food with health 0 and stamina 5 passes; it is refused only when both are zero or
            // below.
            if (food.Health <= 0f && food.Stamina <= 0f)
                return "no nutrition to multiply";
            return null;
        }

        internal static bool IsOurs(string prefabName)
        {
            // An empty name is not counted as the mod's own.
            if (string.IsNullOrEmpty(prefabName)) return false;

            // Our declared ingredients ARE fryable - that is the whole point of having
            // them. Anything else carrying our prefix is ours.
            if (OwnIngredients.Contains(prefabName)) return false;

            foreach (string prefix in OwnPrefixes)
            {
                // "nsg_fish" and "NSG_Fish" both count as the mod's own.
                if (prefabName.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        internal static bool IsNotFood(string prefabName)
        {
            // Each fragment is matched anywhere in the name, ignoring case, so "Bread_Dough" is
            // caught by "dough".
            foreach (string fragment in NotFood)
            {
                if (prefabName.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        /// <summary>
        /// The fried foods for this larder, in a deterministic order.
        /// </summary>
        internal static List<FryResult> Build(List<PieIngredient> foods)
        {
            List<FryResult> planned = new List<FryResult>();
            // Null input gives an empty list rather than an exception.
            if (foods == null) return planned;

            foreach (PieIngredient food in foods)
            {
                // This is the same gate Fryer.Plan uses to list the foods it leaves out.
                if (Excuse(food) != null) continue;

                planned.Add(new FryResult
                {
                    SourceName = food.PrefabName,
                    PrefabName = Prefix + food.PrefabName,
                    DisplayName = "Fried " + FoodNames.FromPrefab(food.PrefabName),

                    Health = Round(food.Health * Gain),
                    Stamina = Round(food.Stamina * Gain),
                    Eitr = EitrOf(food.Eitr),

                    Duration = Round(food.Duration * DurationKept),
                    DurationLostPct = (1f - DurationKept) * 100f,
                });
            }

            // Only display names change here, and the sort below is keyed on prefab names, so the
            // order does not depend on renaming.
            Disambiguate(planned);
            planned.Sort((a, b) => string.Compare(a.PrefabName, b.PrefabName, StringComparison.Ordinal));
            return planned;
        }

        /// <summary>
        /// No display name may appear twice: it is how a player picks a menu entry.
        /// Any duplicate is told apart by the ingredient's tagged name; nothing
        /// else is touched.
        /// </summary>
        private static void Disambiguate(List<FryResult> results)
        {
            // Counting every name first means each member of a clashing group is renamed,
            // including the first one met.
            Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (FryResult r in results)
            {
                counts.TryGetValue(r.DisplayName, out int seen);
                counts[r.DisplayName] = seen + 1;
            }

            foreach (FryResult r in results)
            {
                if (counts[r.DisplayName] <= 1) continue;
                // Renamed names are not counted again, so this single pass acts only on the
                // clashes present before it.
                r.DisplayName = "Fried " + FoodNames.FromPrefabKeepingTag(r.SourceName);
            }
        }

        /// <summary>
        /// Rounds to the nearest whole number through Math.Round on a double, where a midpoint goes
        /// to the even neighbour.
        /// </summary>
        private static float Round(float value) => (float)Math.Round(value);
    }

    /// <summary>One planned fried food.</summary>
    internal sealed class FryResult
    {
        internal string SourceName = string.Empty;
        internal string PrefabName = string.Empty;
        internal string DisplayName = string.Empty;

        internal float Health;
        internal float Stamina;
        internal float Eitr;
        internal float Duration;
        internal float DurationLostPct;

        /// <summary>One line for the console listing.</summary>
        internal string Describe()
        {
            // For a Duration of 840 seconds this gives "Fried X <- X  hp 27 st 54 for 14min
            // (-30%)"; the Eitr part appears only when Eitr is above zero.
            return string.Format("{0} <- {1}  hp {2:0} st {3:0}", DisplayName, SourceName, Health, Stamina) +
                (Eitr > 0f ? string.Format(" ei {0:0}", Eitr) : string.Empty) +
                string.Format(" for {0:0}min (-{1:0}%)", Duration / 60f, DurationLostPct);
        }
    }
}
