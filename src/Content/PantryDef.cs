/*
 * Declares the pantry as data. Each PantryDef names a prefab to clone, the text, tint and food
 * stats to give the clone, and whether the player crafts, mills or ferments it. Pantry reads All
 * to build the items and recipes. Chains turns the milled and fermented entries into
 * ConversionDefs for the same build. IsCrafted and IsIntermediate are computed from the other
 * fields, not stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Seldenor.Content
{
    // The pantry: one item for every raw ingredient.
    //
    // Each entry derives FROM a prefab this install obviously has, through
    // PrefabForge - so a build that lacks a source gets one absent ingredient
    // rather than a broken game.
    //
    // The split that matters: ITEM TIER vs RECIPE TIER. Those tiers are
    // deliberately separate so the food can be good to eat without the path
    // to it having to be complete.
    internal sealed class PantryDef
    {
        /// <summary>
        /// Short id. Name prefixes it with nsg_, so Key "flour" becomes the prefab name nsg_flour,
        /// and Find matches the key ignoring case.
        /// </summary>
        internal string Key;
        internal string Display;
        internal string Blurb;

        // The prefab to copy.
        internal string Source;

        /// <summary>
        /// Colour handed to Tinting when the item is dressed. Entries build it with Rgb from 0 to
        /// 255 channels.
        /// </summary>
        internal Color Tint;

        // RECIPE TIER. Null Station = craftable without a station.
        internal string Station;
        /// <summary>
        /// Parallel to CostAmounts: entry i charges CostAmounts[i] of CostItems[i], or 1 when
        /// CostAmounts is shorter.
        /// </summary>
        internal string[] CostItems;
        internal int[] CostAmounts;

        // ITEM TIER. Milled and fermented items come from a station
        // conversion, not from a recipe.
        internal bool Milled;
        /// <summary>
        /// MillStation and MillFrom become the Station and From of the ConversionDef that Chains
        /// emits. The Ferment fields do the same for fermented entries.
        /// </summary>
        internal string MillStation;
        internal string MillFrom;
        internal bool Fermented;
        internal string FermentStation;
        internal string FermentFrom;

        // Stats. All food, none of them armour.
        internal int Health;
        internal int Stamina;
        /// <summary>
        /// Written into the clone's m_food, m_foodStamina and m_foodEitr. Eitr defaults to 0, and
        /// no entry here sets it.
        /// </summary>
        internal int Eitr;

        internal string Name { get { return "nsg_" + Key; } }
        /// <summary>
        /// Milled or fermented entries never count as crafted, even if they list cost items. So
        /// flour, which has Milled set and no CostItems, gets no recipe, while sugar gets one.
        /// </summary>
        internal bool IsCrafted { get { return !Milled && !Fermented && CostItems != null && CostItems.Length > 0; } }

        // An ingredient, not a meal: no health, no stamina, no duration.
        internal bool IsIntermediate { get { return Health <= 0 && Stamina <= 0 && Duration <= 0f; } }
        /// <summary>
        /// Used as the recipe output count, and as the Produced count for fermented entries. Pantry
        /// treats zero or less as 1.
        /// </summary>
        internal int Produces = 1;
        /// <summary>
        /// Burn time and health regen, written into m_foodBurnTime and m_foodRegen on the clone.
        /// </summary>
        internal float Duration = 1500f;
        internal float Regen = 1f;
    }

    // Every ingredient a recipe can reach - flour, bread, sugar, pearl oil and
    // the two brews with their bases.
    internal static class PantryLibrary
    {
        /// <summary>
        /// Flour and Bread form one chain: wheat is milled to flour at the windmill, and flour is
        /// baked to bread in the oven. Each brew base is a cauldron recipe whose output ferments
        /// into its brew, six per batch. Find returns the first matching key in this order.
        /// </summary>
        internal static readonly List<PantryDef> All = new List<PantryDef>
        {
            new PantryDef { Key = "flour", Display = "Wheat Flour",
                Blurb = "Ground fine. Keeps badly, bakes beautifully.",
                Source = "BarleyFlour", Tint = Rgb(238, 228, 200),
                // Milled from wheat at the windmill.
                Milled = true, MillStation = "windmill", MillFrom = "nsg_wheat",
                Health = 2, Stamina = 2, Duration = 600f },

            new PantryDef { Key = "bread", Display = "Bread",
                Blurb = "The whole point of a field. Best within the hour.",
                Source = "Bread", Tint = Rgb(198, 150, 92),
                // Baked from flour in the oven.
                Milled = true, MillStation = "piece_oven", MillFrom = "nsg_flour",
                Health = 30, Stamina = 30, Duration = 1800f, Regen = 2f },

            new PantryDef { Key = "sugar", Display = "Sugar",
                Blurb = "Crushed, boiled and dried. Worth the Plains.",
                // Three cane make two sugar.
                Source = "Honey", Tint = Rgb(246, 244, 238),
                Station = "piece_cauldron", CostItems = new[] { "nsg_sugarcane" },
                CostAmounts = new[] { 3 }, Produces = 2,
                Health = 4, Stamina = 20, Duration = 900f },

            new PantryDef { Key = "pearl_oil", Display = "Pearl Oil",
                Blurb = "Pressed from the fat root. Half a jar is a day's walking.",
                Source = "Honey", Tint = Rgb(232, 218, 160),
                Station = "piece_cauldron", CostItems = new[] { "nsg_pearl" },
                CostAmounts = new[] { 2 },
                Health = 4, Stamina = 46, Duration = 2400f, Regen = 1f },

            new PantryDef { Key = "red_brew_base", Display = "Red Brew Base",
                Blurb = "Meat, blood and thistle. Do not drink it yet.",
                Source = "MeadBaseTasty", Tint = Rgb(96, 18, 28),
                Station = "piece_cauldron",
                CostItems = new[] { "RawMeat", "BloodBag", "Thistle" },
                CostAmounts = new[] { 4, 2, 2 }, Produces = 1,
                // An ingredient, not a meal.
                Health = 0, Stamina = 0, Duration = 0f },

            new PantryDef { Key = "red_brew", Display = "Red Brew",
                Blurb = "Iron-tasting and warm. Sits where a meal would.",
                Source = "MeadTasty", Tint = Rgb(126, 24, 34),
                Fermented = true, FermentFrom = "nsg_red_brew_base",
                FermentStation = "fermenter", Produces = 6,
                Health = 24, Stamina = 6, Duration = 1500f, Regen = 4f },

            new PantryDef { Key = "gore_brew_base", Display = "Gore Brew Base",
                Blurb = "Entrails, and something that was recently upset.",
                Source = "MeadBaseTasty", Tint = Rgb(64, 30, 40),
                Station = "piece_cauldron",
                CostItems = new[] { "Entrails", "BloodBag", "Honey" },
                CostAmounts = new[] { 3, 2, 4 },
                Health = 0, Stamina = 0, Duration = 0f },

            new PantryDef { Key = "gore_brew", Display = "Gore Brew",
                Blurb = "Nobody enjoys it. Everybody finishes it.",
                Source = "MeadTasty", Tint = Rgb(88, 40, 52),
                Fermented = true, FermentFrom = "nsg_gore_brew_base",
                FermentStation = "fermenter", Produces = 6,
                Health = 8, Stamina = 34, Duration = 1500f, Regen = 1f },
        };

        /// <summary>
        /// Maps 0 to 255 channels to Unity's 0 to 1 floats with full alpha. For example, 255 gives
        /// 1.0 and 238 gives about 0.933.
        /// </summary>
        private static Color Rgb(int r, int g, int b) { return new Color(r / 255f, g / 255f, b / 255f, 1f); }

        // The station conversions behind the milled and fermented items.
        internal static IEnumerable<ConversionDef> Chains()
        {
            List<ConversionDef> chains = new List<ConversionDef>();
            foreach (PantryDef def in All)
            {
                // Milled conversions set no Produced value, so they keep the ConversionDef
                // default. The Bread entry yields a piece_oven chain from nsg_flour to nsg_bread.
                if (def.Milled)
                    chains.Add(new ConversionDef
                    {
                        Station = def.MillStation, From = def.MillFrom, To = def.Name,
                        Note = def.Display + " is milled or baked, not crafted",
                    });
                // Fermented conversions carry the entry's Produces, so one Red Brew Base makes six
                // Red Brew. An entry with both flags set would emit both chains.
                if (def.Fermented)
                    chains.Add(new ConversionDef
                    {
                        Station = def.FermentStation, From = def.FermentFrom,
                        To = def.Name, Produced = def.Produces,
                        Note = def.Display + " ferments like mead",
                    });
            }
            return chains;
        }

        internal static PantryDef Find(string key)
        {
            // A null or empty key, or a key with no match, returns null.
            if (string.IsNullOrEmpty(key)) return null;
            foreach (PantryDef def in All)
                if (string.Equals(def.Key, key, StringComparison.OrdinalIgnoreCase)) return def;
            return null;
        }
    }
}
