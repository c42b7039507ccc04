/*
 * Holds the fixed list of crop definitions that Crops builds from, and a case-insensitive lookup
 * by key. Every entry names vanilla donor prefabs for its sapling, pickable, item and, optionally,
 * seed, plus tint, scale, food stats and grow time. Several crops share a donor; each gets its own
 * clones under its own Key-derived names, so donors may repeat but Keys must not. Entries with a
 * null SeedSource are planted from the crop itself, and their wild patches give the crop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Seldenor.Content
{
    /// <summary>
    /// The content itself, as data.
    ///
    /// Eight crops, each cloned from a vanilla prefab, so every donor ships
    /// with the game.
    /// </summary>
    internal static class CropLibrary
    {
        /// <summary>
        /// Converts 0-255 channel values to Unity's 0-1 floats at full opacity: Rgb(0, 51, 255)
        /// gives (0, 0.2, 1, 1). Values outside 0-255 are not clamped here.
        /// </summary>
        private static Color Rgb(int r, int g, int b)
        {
            return new Color(r / 255f, g / 255f, b / 255f, 1f);
        }

        /// <summary>Look one up by its key.</summary>
        internal static CropDef Find(string key)
        {
            // Null or empty keys return null without scanning.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // Linear scan in list order; the first match is returned.
            foreach (var crop in All)
            {
                // Ignores case, so "WHEAT" finds the wheat entry, but surrounding spaces are not
                // trimmed.
                if (string.Equals(crop.Key, key, System.StringComparison.OrdinalIgnoreCase))
                {
                    return crop;
                }
            }

            // No match returns null, so callers must handle a missing crop.
            return null;
        }

        /// <summary>
        /// List order is the order in which Crops.Build builds crops and the order in which
        /// Crops.DonorAssets reports donors. The list is a mutable static, so any entry added
        /// before Build runs is built too.
        /// </summary>
        internal static readonly List<CropDef> All = new List<CropDef>
        {
            new CropDef
            {
                // Crops reads these numbers directly. GrowMinutes 3000 becomes a grow time of
                // 180000 seconds with a maximum of 243000 seconds, and Scale 1.05 is passed to the
                // pickable and sapling tinting. Eitr is set only in the last entry, so it stays at
                // the int default of zero everywhere else.
                Key = "wheat",
                Display = "Wheat",
                Blurb = "Threshes into flour. The reason a bakery is worth building.",
                SaplingSource = "sapling_barley",
                PickableSource = "Pickable_Barley",
                ItemSource = "Barley",
                SeedSource = null, // replants itself from the crop
                WildBiome = Heightmap.Biome.Plains,
                WildMin = 2,
                WildMax = 5,
                Tint = Rgb(0xde, 0xb8, 0x60),
                Scale = 1.05f,
                Health = 8,
                Stamina = 18,
                Duration = 1500f,
                Regen = 1f,
                GrowMinutes = 3000f,
            },
            new CropDef
            {
                Key = "sugarcane",
                Display = "Sugar Cane",
                Blurb = "Tall, sweet and faintly ridiculous. Cut low, crush hard.",
                SaplingSource = "sapling_barley",
                PickableSource = "Pickable_Barley",
                ItemSource = "Barley",
                SeedSource = null,
                WildBiome = Heightmap.Biome.Plains,
                WildMin = 1,
                WildMax = 4,
                Tint = Rgb(0x96, 0xc4, 0x6e),
                Scale = 1.35f, // reads taller than wheat without a new mesh
                Health = 6,
                Stamina = 26,
                Duration = 1200f,
                Regen = 1f,
                GrowMinutes = 3300f,
            },
            new CropDef
            {
                Key = "boarvine",
                Display = "Boar Vine",
                Blurb = "Boars dig for the roots and leave the vine. So can you.",
                SaplingSource = "sapling_flax",
                PickableSource = "Pickable_Flax",
                ItemSource = "Flax",
                SeedSource = null,
                WildBiome = Heightmap.Biome.BlackForest,
                WildMin = 2,
                WildMax = 6,
                Tint = Rgb(0x60, 0x78, 0x44),
                Scale = 1.1f,
                Health = 14,
                Stamina = 8,
                Duration = 1600f,
                Regen = 2f,
                GrowMinutes = 2700f,
            },
            new CropDef
            {
                Key = "beet",
                Display = "Beet",
                Blurb = "Stains everything it touches. Worth it.",
                SaplingSource = "sapling_carrot",
                PickableSource = "Pickable_Carrot",
                ItemSource = "Carrot",
                SeedSource = "CarrotSeeds",
                WildBiome = Heightmap.Biome.Meadows,
                WildMin = 2,
                WildMax = 5,
                Tint = Rgb(0x7a, 0x1e, 0x3a),
                Scale = 0.95f,
                Health = 16,
                Stamina = 10,
                Duration = 1500f,
                Regen = 2f,
                GrowMinutes = 2400f,
            },
            new CropDef
            {
                Key = "cucumber",
                Display = "Cucumber",
                Blurb = "Mostly water, and after a long climb that is the point.",
                SaplingSource = "sapling_carrot",
                PickableSource = "Pickable_Carrot",
                ItemSource = "Carrot",
                SeedSource = "CarrotSeeds",
                WildBiome = Heightmap.Biome.Meadows,
                WildMin = 1,
                WildMax = 4,
                Tint = Rgb(0x4a, 0x8a, 0x42),
                Scale = 1.15f,
                Health = 10,
                Stamina = 20,
                Duration = 1400f,
                Regen = 3f,
                GrowMinutes = 2100f,
            },
            new CropDef
            {
                Key = "cabbage",
                Display = "Cabbage",
                Blurb = "Keeps through a winter. Tastes like it, too.",
                SaplingSource = "sapling_turnip",
                PickableSource = "Pickable_Turnip",
                ItemSource = "Turnip",
                SeedSource = "TurnipSeeds",
                WildBiome = Heightmap.Biome.Meadows,
                WildMin = 2,
                WildMax = 4,
                Tint = Rgb(0xb0, 0xca, 0x96),
                Scale = 1.2f,
                Health = 20,
                Stamina = 8,
                Duration = 1800f,
                Regen = 2f,
                GrowMinutes = 2700f,
            },
            new CropDef
            {
                Key = "pearl",
                Display = "Pearl",
                Blurb = "A fat white root. Biting one is like biting into pure oil.",
                SaplingSource = "sapling_turnip",
                PickableSource = "Pickable_Turnip",
                ItemSource = "Turnip",
                SeedSource = "TurnipSeeds",
                WildBiome = Heightmap.Biome.BlackForest,
                WildMin = 1,
                WildMax = 3,
                Tint = Rgb(0xee, 0xe8, 0xd6),
                Scale = 0.9f,
                Health = 6,
                Stamina = 42,
                Duration = 2400f,
                Regen = 1f,
                GrowMinutes = 3600f,
            },
            new CropDef
            {
                Key = "eggplant",
                Display = "Eggplant",
                Blurb = "Bitter raw, extraordinary fried. The fryer knows what to do.",
                SaplingSource = "sapling_onion",
                PickableSource = "Pickable_Onion",
                ItemSource = "Onion",
                SeedSource = "OnionSeeds",
                WildBiome = Heightmap.Biome.BlackForest,
                WildMin = 1,
                WildMax = 4,
                Tint = Rgb(0x48, 0x2a, 0x60),
                Scale = 1.1f,
                Health = 12,
                Stamina = 16,
                Eitr = 6,
                Duration = 1500f,
                Regen = 2f,
                GrowMinutes = 2400f,
            },
        };
    }
}
