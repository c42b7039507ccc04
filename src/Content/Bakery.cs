/*
 * The prefab test: a Bakery Counter built with the hammer and a Raspberry Pie crafted at it, both
 * cloned from things the game ships (Content.BakeryCounterSource and Content.BakeryPieSource) and
 * each costing one of the configured item. Arm registers Build with ForgePatches; Build does
 * nothing unless Content.Bakery is on, and a prefab already forged is not made again, so repeat
 * passes add nothing twice; a pie made before its counter gets its recipe in the first pass that
 * has the counter. nsg.bakery reads the result.
 */
using System;
using System.Linq;
using UnityEngine;
using Log = Seldenor.Util.Log;
using ModConfig = Seldenor.Config.ModConfig;

namespace Seldenor.Content
{
    internal static class Bakery
    {
        internal const string CounterName = "nsg_bakery_counter";
        internal const string PieName = "nsg_raspberry_pie";
        internal const string CounterDisplay = "Bakery Counter";
        internal const string PieDisplay = "Raspberry Pie";

        internal static void Arm()
        {
            ForgePatches.Register(Build);
        }

        private static void Build(Func<string, GameObject> find)
        {
            if (ModConfig.BakeryEnabled == null || !ModConfig.BakeryEnabled.Value) return;
            try
            {
                // Costs resolve against this mod's clones first, then the game's prefabs.
                Func<string, GameObject> real = n => PrefabForge.Find(n) ?? find(n);
                if (!PrefabForge.Has(CounterName)) MakeCounter(find, real);
                if (!PrefabForge.AllRecipes.Any(r => r.name == "Recipe_" + PieName)) MakePie(find, real);
            }
            catch (Exception ex)
            {
                Log.Error("Bakery failed: " + ex);
            }
        }

        private static void MakeCounter(Func<string, GameObject> find, Func<string, GameObject> real)
        {
            string sourceName = ModConfig.BakeryCounterSource?.Value ?? "piece_cauldron";
            GameObject source = find(sourceName);
            if (source == null)
            {
                Log.Warn("Bakery: no buildable named '" + sourceName + "' to clone the counter from - set Content.BakeryCounterSource.");
                return;
            }

            GameObject counter = PrefabForge.MakePiece(source, CounterName, false, PrefabForge.Hammer);
            if (counter == null) return;

            CraftingStation station = counter.GetComponent<CraftingStation>();
            if (station != null) station.m_name = CounterDisplay;
            else Log.Warn("Bakery: '" + sourceName + "' has no CraftingStation - no pie can be crafted at the counter.");

            Piece piece = counter.GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_name = CounterDisplay;
                piece.m_enabled = true;
                Piece.Requirement[] cost = PrefabForge.Cost(real, ModConfig.BakeryCounterCost?.Value ?? "Wood", 1);
                // An unknown cost item leaves the cost the counter was cloned with.
                if (cost.Length > 0) piece.m_resources = cost;
            }
            Log.Info("Bakery: made '" + CounterName + "' from '" + sourceName + "'.");
        }

        private static void MakePie(Func<string, GameObject> find, Func<string, GameObject> real)
        {
            string sourceName = ModConfig.BakeryPieSource?.Value ?? "QueensJam";
            GameObject source = find(sourceName);
            if (source == null)
            {
                Log.Warn("Bakery: no item named '" + sourceName + "' to clone the pie from - set Content.BakeryPieSource.");
                return;
            }

            GameObject pie = PrefabForge.MakeItem(source, PieName, false);
            if (pie == null) return;

            ItemDrop drop = pie.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = drop == null ? null : drop.m_itemData?.m_shared;
            if (shared != null) shared.m_name = PieDisplay;

            GameObject counter = PrefabForge.Find(CounterName);
            CraftingStation station = counter == null ? null : counter.GetComponent<CraftingStation>();
            Piece.Requirement[] cost = PrefabForge.Cost(real, ModConfig.BakeryPieCost?.Value ?? "Raspberry", 1);
            // The pie exists either way; without its station or its ingredient it has no recipe.
            if (drop == null || station == null || cost.Length == 0)
            {
                Log.Warn("Bakery: '" + PieName + "' was made but has no recipe - the counter or the pie's ingredient is missing.");
                return;
            }

            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + PieName;
            recipe.m_item = drop;
            recipe.m_amount = 1;
            recipe.m_enabled = true;
            recipe.m_craftingStation = station;
            recipe.m_minStationLevel = 1;
            recipe.m_resources = cost;
            PrefabForge.AddRecipe(recipe);
            Log.Info("Bakery: made '" + PieName + "' from '" + sourceName + "', crafted at the counter.");
        }
    }
}
