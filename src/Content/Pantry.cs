/*
 * Builds the pantry items listed in PantryLibrary when the forge hook runs, then hands their mill,
 * oven and fermenter steps to Conversions. Arm must run first: it registers Build with
 * ForgePatches and declares every edible entry to FryGenerator. Each entry is cloned through
 * PrefabForge.MakeItem and given display text, food stats and a tint, and crafted entries also get
 * a single recipe. Built and Refused persist across calls, so a repeat Build skips keys that are
 * already done, and a key stays refused only until it succeeds.
 */
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Seldenor.Config;
using Seldenor.Kitchen;
using UnityEngine;
using Log = Seldenor.Util.Log;

namespace Seldenor.Content
{
    // One item per ingredient, each cloned from a vanilla prefab this install
    // already has.
    //
    //   Wheat Flour    -> milled, and the Bread ingredient (baked in the oven).
    //   Red Brew Base  -> fermented into Red Brew.
    //   Gore Brew Base -> fermented into Gore Brew.
    //
    // Food-only stats, never m_damageModifiers.
    internal static class Pantry
    {
        internal static IEnumerable<string> BuiltKeys => Built;
        /// <summary>
        /// Maps each skipped key to the first reason recorded for it. The key is removed once it
        /// builds.
        /// </summary>
        internal static IReadOnlyDictionary<string, string> RefusedKeys => Refused;
        internal static int BuiltCount => Built.Count;

        private static readonly List<string> Built = new List<string>();
        private static readonly Dictionary<string, string> Refused =
            new Dictionary<string, string>(StringComparer.Ordinal);

        internal static void Arm()
        {
            ForgePatches.Register(Build);
            // Every edible pantry item is declared to FryGenerator as an ingredient.
            foreach (PantryDef def in PantryLibrary.All)
                if (!def.IsIntermediate)
                    FryGenerator.DeclareIngredient(def.Name);
        }

        private static void Build(Func<string, GameObject> find)
        {
            if (ModConfig.PantryEnabled == null || !ModConfig.PantryEnabled.Value)
                return;

            // Each entry is built inside its own try. An entry that throws is recorded in Refused,
            // and the other entries still build.
            foreach (PantryDef def in PantryLibrary.All)
                try
                {
                    BuildOne(def, find);
                }
                catch (Exception ex)
                {
                    Refuse(def.Key, "threw while building: " + ex.Message);
                    Log.Error("Pantry item '" + def.Key + "' failed: " + ex);
                }

            // Conversions are applied for every milled and fermented entry, whether or not their
            // items built.
            Conversions.Apply(PantryLibrary.Chains(), find);
        }

        // One source, one recipe. Item tier and recipe tier stay separate: the
        // food is good to eat even if the path to it turns out unobtainable.
        private static void BuildOne(PantryDef def, Func<string, GameObject> find)
        {
            if (Built.Contains(def.Key))
                return;

            GameObject source = find(def.Source);
            if (source == null)
            {
                Refuse(def.Key, def.Source);
                return;
            }

            // A null here, from safe mode or a name that fails the seal, puts the key in neither
            // Built nor Refused, so a later Build tries it again.
            GameObject made = PrefabForge.MakeItem(source, def.Name, false);
            if (made == null)
                return;

            Dress(made, def);

            // Only entries that are neither milled nor fermented and list at least one cost item
            // get a recipe. The others come from station conversions.
            if (def.IsCrafted)
                Recipe(made, def, find);

            Built.Add(def.Key);
            Refused.Remove(def.Key);
        }

        private static void Refuse(string key, string missing)
        {
            // Only the first reason for a key is kept and warned about, so repeated failed passes
            // log once per key.
            if (Refused.ContainsKey(key))
                return;

            Refused[key] = missing;
            Log.Warn("Pantry item '" + key + "' skipped: no prefab named '" + missing
                     + "'. Everything else still builds.");
        }

        // Writes the name, blurb, food stats and tint onto the clone's own shared data.
        private static void Dress(GameObject go, PantryDef def)
        {
            ItemDrop drop = go.GetComponent<ItemDrop>();
            // A missing ItemDrop or missing item data stops here with a warning. The clone then
            // keeps its donor's text and stats.
            ItemDrop.ItemData.SharedData shared = drop == null || drop.m_itemData == null
                ? null : drop.m_itemData.m_shared;
            if (shared == null)
            {
                Log.Warn("'" + def.Name + "' has no ItemDrop - '" + def.Source + "' is not the prefab this expected.");
                return;
            }

            shared.m_name = def.Display;
            shared.m_description = def.Blurb;

            shared.m_food = def.Health;
            shared.m_foodStamina = def.Stamina;
            shared.m_foodEitr = def.Eitr;
            shared.m_foodBurnTime = def.Duration;
            shared.m_foodRegen = def.Regen;

            Tinting.Dress(go, def.Tint, 1f, def.Name);
        }

        // A crafted item gets one recipe; a missing ingredient means no recipe
        // at all, never a partial one.
        private static void Recipe(GameObject made, PantryDef def, Func<string, GameObject> find)
        {
            ItemDrop drop = made.GetComponent<ItemDrop>();
            if (drop == null)
                return;

            List<Piece.Requirement> resources = new List<Piece.Requirement>();
            for (int i = 0; i < def.CostItems.Length; i++)
            {
                // A missing amount defaults to 1. For Red Brew Base the pairs give 4 RawMeat, 2
                // BloodBag and 2 Thistle.
                int amount = i < def.CostAmounts.Length ? def.CostAmounts[i] : 1;
                // Each cost item is looked up among this mod's own clones first and then in the
                // game, so one pantry item can cost another, as Sugar costs nsg_sugarcane.
                Piece.Requirement[] charged = PrefabForge.Cost(
                    n => PrefabForge.Find(n) ?? find(n), def.CostItems[i], amount);
                if (charged.Length == 0)
                {
                    Log.Warn("No recipe for '" + def.Display + "': this install has no '" + def.CostItems[i] + "'.");
                    // Returning here drops the whole recipe, even when the earlier cost items were
                    // found.
                    return;
                }
                resources.Add(charged[0]);
            }

            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + def.Name;
            recipe.m_item = drop;
            // A Produces of zero or less still yields one. Sugar's Produces of 2 makes two per
            // craft.
            recipe.m_amount = def.Produces > 0 ? def.Produces : 1;
            recipe.m_enabled = true;
            recipe.m_minStationLevel = 1;
            recipe.m_resources = resources.ToArray();

            if (!string.IsNullOrEmpty(def.Station))
            {
                GameObject station = find(def.Station);
                CraftingStation cs = station == null ? null : station.GetComponent<CraftingStation>();
                // A named station that is missing, or that has no CraftingStation, leaves
                // m_craftingStation unset; the recipe is still added.
                if (cs == null)
                {
                    Log.Warn("'" + def.Display + "' wanted station '" + def.Station
                             + "', which is not here - it will be craftable bare-handed.");
                    PrefabForge.WantStation(recipe, def.Station);
                }
                else
                    recipe.m_craftingStation = cs;
            }

            PrefabForge.AddRecipe(recipe);
        }
        internal static void ResetForTests() { Built.Clear(); Refused.Clear(); }
    }
}
