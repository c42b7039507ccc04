/*
 * Describes one crop as data. It holds donor prefab names to clone, a tint and scale, food stats,
 * grow time and wild-patch settings, plus derived names for every prefab built from it. All
 * derived names come from Key with a fixed prefix, so two crops sharing a Key would produce
 * clashing names. SelfSeeding decides whether the seed item or the crop item is planted and
 * offered by wild patches.
 */
using UnityEngine;

namespace Seldenor.Content
{
    /// <summary>
    /// One new crop, as a description rather than as an asset.
    ///
    /// Everything here names existing material - a donor prefab to clone and a
    /// tint to dress it in - so the set ships no model file.
    /// </summary>
    internal sealed class CropDef
    {
        /// <summary>
        /// Key the crop's prefab names are built from.
        /// </summary>
        internal string Key;

        /// <summary>In-game name of the food.</summary>
        internal string Display;

        internal string Blurb;

        // Donor prefabs, cloned. These are vanilla Valheim names.
        internal string SaplingSource;
        internal string PickableSource;
        internal string ItemSource;

        /// <summary>
        /// Donor for the seed item, or null for a crop that is planted from
        /// the crop itself.
        /// </summary>
        internal string SeedSource;

        /// <summary>
        /// True for a null or empty SeedSource. In that case SeedDisplay is the plain Display, and
        /// PlantingCostName is ItemName.
        /// </summary>
        internal bool SelfSeeding { get { return string.IsNullOrEmpty(SeedSource); } }

        /// <summary>
        /// Where this crop turns up without being grown.
        /// </summary>
        internal Heightmap.Biome WildBiome;

        /// <summary>Fruit a wild patch offers.</summary>
        internal int WildMin;
        internal int WildMax;

        /// <summary>
        /// Colour put over the donor.
        /// </summary>
        internal Color Tint;

        internal float Scale = 1f;

        /// <summary>
        /// Food stats, written onto the item's shared data.
        /// </summary>
        internal int Health;
        internal int Stamina;
        internal int Eitr;
        /// <summary>
        /// Duration and Regen are copied unchanged onto the item's shared food data by
        /// Crops.DressFood, Duration as the burn time.
        /// </summary>
        internal float Duration = 1500f;
        internal float Regen = 1f;

        /// <summary>Minutes to ripen.</summary>
        internal float GrowMinutes = 3000f;

        /// <summary>
        /// Key "beet" gives nsg_beet, nsg_beet_seed, nsg_sapling_beet, nsg_pickable_beet and
        /// nsg_wild_beet.
        /// </summary>
        internal string ItemName { get { return "nsg_" + Key; } }

        internal string SeedName { get { return "nsg_" + Key + "_seed"; } }

        internal string SaplingName { get { return "nsg_sapling_" + Key; } }

        internal string PickableName { get { return "nsg_pickable_" + Key; } }

        internal string WildName { get { return "nsg_wild_" + Key; } }

        /// <summary>
        /// What the seed is called, so it is not called the same as the food
        /// when the seed is a separate item.
        /// </summary>
        internal string SeedDisplay { get { return SelfSeeding ? Display : Display + " Seeds"; } }

        /// <summary>What the sapling costs to plant: the seed, or the crop itself.</summary>
        internal string PlantingCostName { get { return SelfSeeding ? ItemName : SeedName; } }
    }
}
