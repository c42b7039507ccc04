namespace Seldenor.Kitchen
{
    using System.Collections.Generic;

    using UnityEngine;

    /// <summary>
    /// Builds pie recipes from the available ingredients: every meat paired
    /// with every vegetable, plus a plain pie per ingredient, ranked by
    /// strength and capped at a limit.
    /// </summary>
    internal static class PieGenerator
    {
        /// <summary>
        /// A pie of meat and vegetable stacks them, so it ranks above both halves.
        /// </summary>
        private const float CombinationBonus = 1.25f;

        /// <summary>
        /// The bonus for a pie made from a single ingredient.
        /// </summary>
        private const float PlainBonus = 1.10f;

        internal static List<PieRecipe> Build(
            List<PieIngredient> ingredients,
            int limit)
        {
            List<PieRecipe> recipes = new List<PieRecipe>();
            if (ingredients == null || ingredients.Count == 0)
            {
                return recipes;
            }

            List<PieIngredient> meats = new List<PieIngredient>();
            List<PieIngredient> greens = new List<PieIngredient>();
            foreach (PieIngredient candidate in ingredients)
            {
                if (candidate == null || string.IsNullOrEmpty(candidate.PrefabName))
                {
                    continue;
                }

                (candidate.IsMeat ? meats : greens).Add(candidate);
            }

            foreach (PieIngredient meat in meats)
            {
                foreach (PieIngredient green in greens)
                {
                    recipes.Add(Combine(meat, green));
                }
            }

            foreach (PieIngredient only in ingredients)
            {
                recipes.Add(Plain(only));
            }

            // Keep the strongest recipes, then order them by prefab name so
            // the same ingredients always yield the same set.
            recipes.Sort((a, b) => (b.Health + b.Stamina).CompareTo(a.Health + a.Stamina));

            if (limit > 0 && recipes.Count > limit)
            {
                recipes.RemoveRange(limit, recipes.Count - limit);
            }

            recipes.Sort((a, b) => string.Compare(a.PrefabName, b.PrefabName, System.StringComparison.Ordinal));
            return recipes;
        }

        private static PieRecipe Combine(PieIngredient meat, PieIngredient green)
        {
            return new PieRecipe
            {
                PrefabName = $"NSG_Pie_{meat.PrefabName}_{green.PrefabName}",
                DisplayName = $"{meat.Shortened} and {green.Shortened} Pie",
                Health = ((meat.Health + green.Health) / 2f) * CombinationBonus,
                Stamina = ((meat.Stamina + green.Stamina) / 2f) * CombinationBonus,
                Duration = Mathf.Max(meat.Duration, green.Duration) * CombinationBonus,
                Colour = Tint(meat.PrefabName + green.PrefabName),
                Ingredients = { meat.PrefabName, green.PrefabName },
            };
        }

        private static PieRecipe Plain(PieIngredient only)
        {
            return new PieRecipe
            {
                PrefabName = $"NSG_Pie_{only.PrefabName}",
                DisplayName = $"{only.Shortened} Pie",
                Health = only.Health * PlainBonus,
                Stamina = only.Stamina * PlainBonus,
                Duration = only.Duration * PlainBonus,
                Colour = Tint(only.PrefabName),
                Ingredients = { only.PrefabName },
            };
        }

        /// <summary>
        /// A stable colour per recipe, so two pies made from the same
        /// ingredients always look the same. Hashed rather than sampled.
        /// </summary>
        internal static Color Tint(string seed)
        {
            if (string.IsNullOrEmpty(seed))
            {
                return Color.white;
            }

            uint hash = 2166136261u;
            foreach (char c in seed)
            {
                hash = (hash ^ c) * 16777619u;
            }

            float hue = (hash % 1000u) / 1000f;
            return Color.HSVToRGB(hue, 0.45f, 0.95f);
        }

        /// <summary>
        /// The short name used inside a pie's own name: "Orange Dandelion"
        /// rather than "Raw Orange Dandelion".
        /// </summary>
        internal static string Shorten(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                return string.Empty;
            }

            string result = displayName.Trim();
            string[] prefixes =
            {
                "Raw ",
                "Cooked ",
                "Grilled ",
                "Uncooked ",
            };

            foreach (string prefix in prefixes)
            {
                if (result.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))
                {
                    result = result.Substring(prefix.Length);
                }
            }

            string[] suffixes = { " meat", " Meat" };
            foreach (string suffix in suffixes)
            {
                if (result.EndsWith(suffix, System.StringComparison.Ordinal) && result.Length > suffix.Length)
                {
                    result = result.Substring(0, result.Length - suffix.Length);
                }
            }

            return result.Trim();
        }
    }
}
