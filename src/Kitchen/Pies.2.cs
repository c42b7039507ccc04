/*
 * Plans pies from the food items already in the item database when that database wakes. The
 * ObjectDB.Awake postfix calls Scan. Scan keeps each food whose prefab matches the configured meat
 * or vegetable fragments, turns it into a PieIngredient, and hands the list to PieGenerator.Build
 * with the configured cap. The result replaces the planned list, so scanning again never
 * duplicates recipes. Recipes and Count expose that list to the rest of the program.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Util;

namespace Seldenor.Kitchen
{
    /// <summary>
    /// A pie planned from two or more foods the game already has.
    /// </summary>
    internal sealed class PieRecipe
    {
        internal string PrefabName = string.Empty;
        internal string DisplayName = string.Empty;
        internal readonly List<string> Ingredients = new List<string>();

        internal float Health;
        internal float Stamina;
        internal float Duration;
        internal global::UnityEngine.Color Colour = global::UnityEngine.Color.white;

        /// <summary>
        /// Duration is held in seconds and shown in minutes. For example, hp 25.4, stamina 40 and
        /// duration 1800 read as "hp 25 st 40 for 30min".
        /// </summary>
        internal string Describe()
        {
            return DisplayName + " [" + string.Join(" + ", Ingredients.ToArray()) + "] "
                   + string.Format("hp {0:0} st {1:0} for {2:0}min", Health, Stamina, Duration / 60f);
        }
    }

    /// <summary>One named ingredient, already chosen from its matched statistics.</summary>
    internal sealed class PieIngredient
    {
        internal string PrefabName = string.Empty;
        internal string DisplayName = string.Empty;
        internal string Shortened = string.Empty;
        internal float Health;
        internal float Stamina;
        internal float Duration;
        /// <summary>
        /// True when the prefab matched the meat fragments; an item on both lists is kept as meat.
        /// </summary>
        internal bool IsMeat;
    }

    internal static class Pies
    {
        private static readonly List<PieRecipe> Planned = new List<PieRecipe>();

        internal static bool Scanned { get; private set; }
        internal static IEnumerable<PieRecipe> Recipes { get { return Planned; } }
        internal static int Count { get { return Planned.Count; } }

        /// <summary>Read the larder after every item has spawned. Idempotent.</summary>
        internal static void Scan()
        {
            ObjectDB db = global::ObjectDB.instance;
            // Before the database exists nothing changes, so the old plan and Scanned stay as they
            // were.
            if (db == null || db.m_items == null)
            {
                return;
            }

            List<PieIngredient> found = new List<PieIngredient>();
            foreach (global::UnityEngine.GameObject go in db.m_items)
            {
                if (go == null)
                {
                    continue;
                }

                ItemDrop.ItemData.SharedData shared = go.GetComponent<ItemDrop>()?.m_itemData?.m_shared;
                // Only items with a positive food (health) value count as ingredients.
                if (shared == null || shared.m_food <= 0f)
                {
                    continue;
                }

                string prefab = go.name;
                // Neither our meals nor our pies are worth baking into a pie.
                if (prefab.StartsWith("NSG_", StringComparison.Ordinal))
                {
                    continue;
                }

                // Food whose prefab matches neither fragment list is left out.
                bool isMeat = ModConfig.MatchesFragment(prefab, ModConfig.PieMeats?.Value);
                bool isVegetable = ModConfig.MatchesFragment(prefab, ModConfig.PieVegetables?.Value);
                if (!isMeat && !isVegetable)
                {
                    continue;
                }

                found.Add(new PieIngredient
                {
                    PrefabName = prefab,
                    DisplayName = shared.m_name,
                    Shortened = PieGenerator.Shorten(Localised(shared.m_name)),
                    Health = shared.m_food,
                    Stamina = shared.m_foodStamina,
                    Duration = shared.m_foodBurnTime,
                    IsMeat = isMeat,
                });
            }

            Planned.Clear();
            // The cap falls back to 40 when the limit setting is not bound.
            Planned.AddRange(PieGenerator.Build(found, ModConfig.PieLimit?.Value ?? 40));
            // Scanned only becomes true once a scan has actually read the database.
            Scanned = true;

            Log.Info("Larder: " + found.Count + " ingredient(s) found, "
                     + Planned.Count + " pie(s) planned. "
                     + (ModConfig.PiesEnabled != null && ModConfig.PiesEnabled.Value
                           ? "Baking is ON."
                           : "Baking is off - run nsg.pies to see the list, and turn on Content.Pies to bake them."));
        }

        /// <summary>
        /// "$item_raspberry" reads as Raspberry; a name without a leading "$"
        /// is returned as it is.
        /// </summary>
        private static string Localised(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return string.Empty;
            }

            if (!token.StartsWith("$", StringComparison.Ordinal))
            {
                return token;
            }

            string body = token.TrimStart('$');
            // For "$item_raspberry": removing the $ gives item_raspberry, the text after the last
            // underscore is raspberry, and its first letter is raised. A trailing underscore, as
            // in "$item_", keeps the whole body.
            int cut = body.LastIndexOf('_');
            if (cut >= 0 && cut + 1 < body.Length)
            {
                body = body.Substring(cut + 1);
            }

            return body.Length == 0 ? body : char.ToUpperInvariant(body[0]) + body.Substring(1);
        }

        // -- hook ---------------------------------------------------------

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        internal static class ScanOnLoad
        {
            [HarmonyPostfix]
            private static void Postfix()
            {
                // An exception is logged rather than escaping into the game's ObjectDB.Awake.
                try { Scan(); }
                catch (Exception ex) { Log.Warn("Could not read the larder: " + ex.Message); }
            }
        }
    }
}
