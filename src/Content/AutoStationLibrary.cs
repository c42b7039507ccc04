/*
 * Lists the automation stations. Three adopt a vanilla piece, and four are built on a cloned chest
 * or cauldron, taking their chains from a fixed list, from the fryer, or from the crop library.
 * Each AutoStationDef carries cost, skill, cycle length and grid size, and it derives per-tier
 * prefab and display names. Find looks entries up by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldenor.Config;
using Seldenor.Kitchen;
using Seldenor.Progression;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Content
{
    static class AutoStationLibrary
    {
        /// <summary>
        /// Keys must be unique, because NameFor builds prefab names from them.
        /// </summary>
        internal static readonly List<AutoStationDef> All = new List<AutoStationDef>
        {

            // The three adopted: each counts as the vanilla piece it names.
            new AutoStationDef
            {
                // The adopted entries set neither OwnChains nor DerivedChains here.
                Key = "cookingchute", Display = "Cooking Chute",
                Blurb = "Drops raw food in the top. Takes cooked food out the bottom.",
                Source = "piece_cookingstation", Adopts = "piece_cookingstation",
                CostItems = new[] { "Wood", "Stone" }, CostAmounts = new[] { 20, 10 },
                SkillId = CustomSkills.AutomationistId, SecondsPerCycle = 420f,
            },
            new AutoStationDef
            {
                Key = "cauldronsloop", Display = "Cauldron Sloop",
                Blurb = "A cauldron that does not need you standing over it.",
                Source = "piece_cauldron", Adopts = "piece_cauldron",
                CostItems = new[] { "Iron", "Wood" }, CostAmounts = new[] { 8, 20 },
                SkillId = CustomSkills.AutomationistId, SecondsPerCycle = 600f,
                Width = 8, Height = 4,
            },
            new AutoStationDef
            {
                Key = "meadmasher", Display = "Mead Masher",
                Blurb = "Barrels, on a rack, unattended. Everything ferments eventually.",
                Source = "fermenter", Adopts = "fermenter",
                CostItems = new[] { "Bronze", "FineWood" }, CostAmounts = new[] { 6, 20 },
                SkillId = CustomSkills.BrewingId, SecondsPerCycle = 900f,
            },

            // The four we build ourselves.
            
            new AutoStationDef
            {
                Key = "hydroponics", Display = "Hydroponics",
                Blurb = "Grows indoors, out of season, and does not care what biome it is in.",
                Source = "piece_chest_wood", Adopts = null,
                DerivedChains = HydroponicChains,
                CostItems = new[] { "Iron", "Stone", "Wood" }, CostAmounts = new[] { 10, 20, 20 },
                SkillId = CustomSkills.AutomationistId, SecondsPerCycle = 1200f,
                Width = 6, Height = 6,
            },
            // Derived rather than written out: the fryer's own chains.
            new AutoStationDef
            {
                Key = "deepfryer", Display = "Deep Fryer Basin",
                Blurb = "Anything that is food goes in. The next kind of it comes out.",
                Source = "piece_cauldron", Adopts = null,
                DerivedChains = Seldenor.Kitchen.Fryer.Chains,
                CostItems = new[] { "Bronze", "Stone" }, CostAmounts = new[] { 4, 10 },
                SkillId = CustomSkills.DeepFryId, SecondsPerCycle = 300f,
                Width = 6, Height = 4,
            },
            new AutoStationDef
            {
                Key = "fishfarm", Display = "Fish Farm",
                Blurb = "A netted pen. Bait goes in, fish come out, nobody has to stand there.",
                Source = "piece_chest_wood", Adopts = null,
                OwnChains = new[]
                {
                    new ConversionDef { From = "FishingBait", To = "FishRaw", Note = "bait becomes fish, slowly" },
                },
                CostItems = new[] { "FineWood", "LeatherScraps" }, CostAmounts = new[] { 20, 10 },
                SkillId = CustomSkills.AutomationistId, SecondsPerCycle = 900f,
            },
            new AutoStationDef
            {
                Key = "animalhovel", Display = "Animal Hovel",
                Blurb = "Feed goes in. What animals produce comes out. No pen to repair.",
                Source = "piece_chest_wood", Adopts = null,
                OwnChains = new[]
                {
                    new ConversionDef { From = "Carrot", To = "RawMeat",      Note = "fed vegetables, returns meat" },
                    new ConversionDef { From = "Turnip", To = "LeatherScraps", Note = "fed vegetables, returns hide" },
                },
                CostItems = new[] { "Wood", "LeatherScraps" }, CostAmounts = new[] { 30, 15 },
                SkillId = CustomSkills.HusbandryId, SecondsPerCycle = 900f,
            },
        };

        /// <summary>
        /// Builds a fresh list on every call, with one chain per crop, mapping the crop's planting
        /// cost name to its item name.
        /// </summary>
        internal static IEnumerable<ConversionDef> HydroponicChains()
        {
            var chains = new List<ConversionDef>();
            // The crop's own planting cost stands in for a seed: every crop
            // already declares one.
            foreach (var crop in CropLibrary.All)
                chains.Add(new ConversionDef
                {
                    From = crop.PlantingCostName, To = crop.ItemName,
                    Note = crop.Display + " grown indoors",
                });
            return chains;
        }

        internal static AutoStationDef Find(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            // Matching ignores case and returns the first match; a null or empty key returns null.
            foreach (var d in All) if (string.Equals(d.Key, key, StringComparison.OrdinalIgnoreCase)) return d;
            return null;
        }

    }

    /// <summary>
    /// Data for one station. Chains come from OwnChains when they are fixed and from DerivedChains
    /// when they must be computed.
    /// </summary>
    sealed class AutoStationDef
    {
        internal string Key;
        internal string Display;
        internal string Blurb;
        internal string Source;        // prefab cloned for the visuals
        internal string Adopts;        // vanilla piece to count as; null = none
        internal ConversionDef[] OwnChains;
        internal Func<IEnumerable<ConversionDef>> DerivedChains;  // computed on demand rather than stored
        internal string[] CostItems;
        internal int[] CostAmounts;

        /// <summary>
        /// The tier name is lowercased. Key fishfarm with a tier printing as Iron gives
        /// nsg_station_fishfarm_iron.
        /// </summary>
        internal string NameFor(StationTier tier) { return "nsg_station_" + Key + "_" + tier.ToString().ToLowerInvariant(); }
        /// <summary>
        /// The tier keeps its case here, for example "Fish Farm (Iron)".
        /// </summary>
        internal string DisplayFor(StationTier tier) { return Display + " (" + tier.ToString() + ")"; }
        // Skill raised for the cycles this station runs.
        internal string SkillId;
        /// <summary>
        /// Seconds of game time per cycle, so 420 means a cycle every seven minutes of the world
        /// clock.
        /// </summary>
        internal float SecondsPerCycle = 600f;
        internal int Width = 6, Height = 4;          // two input rows and output rows
    }
}
