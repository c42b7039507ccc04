/*
 * Builds the smoking content when the forge hook runs: the Nordic Steel item and its recipe, the
 * jerky through Jerky.Build, and the smoke hook piece that runs Jerky's chains. Arm registers
 * Build with ForgePatches. All steps share one try, so a throw in one step skips the steps after
 * it. RefreshChains goes last because it reads the hook back from PrefabForge. HookBuilt and
 * SteelBuilt report what finished; on repeat passes the hook's flag is restored by its
 * PrefabForge.Has check, and the steel's once its recipe is in PrefabForge.
 */
using System;
using System.Linq;
using Jotunn.Configs;
using Seldenor.Config;
using Seldenor.Kitchen;
using UnityEngine;
using Log = Seldenor.Util.Log;

namespace Seldenor.Content
{
    // Two things this file makes.
    //
    // THE HOOK - a piece cloned from the wooden chest, with a small container
    // and an AutoStation at `StationTier.Stone` that runs the jerky chains.
    // `SecondsPerCycle` is 1800.
    //
    // THE STEEL - Nordic Steel, iron forged with bone at the forge.
    internal static class SmokeHook
    {
        internal const string HookName = "nsg_smoke_hook";
        internal const string SteelName = "nsg_nordic_steel";

        /// <summary>
        /// Seconds per smoking cycle on the hook's AutoStation. 1800 seconds is thirty minutes.
        /// </summary>
        private const float SmokeSeconds = 1800f;

        internal static bool HookBuilt { get; private set; }
        internal static bool SteelBuilt { get; private set; }

        internal static void Arm()
        {
            ForgePatches.Register(Build);
        }

        private static void Build(Func<string, GameObject> find)
        {
            // A null setting counts as off.
            if (ModConfig.SmokingEnabled == null || !ModConfig.SmokingEnabled.Value) return;
            try
            {
                BuildSteel(find);
                Jerky.Build(find);
                BuildHook(find);
                RefreshChains();
            }
            catch (Exception ex)
            {
                Log.Error("Smoke hook failed: " + ex);
            }
        }

        private static void BuildSteel(Func<string, GameObject> find)
        {
            // A steel whose recipe an earlier pass added only restores the flag, and no recipe is
            // added again here; one made without a recipe gets it on a later pass.
            if (PrefabForge.AllRecipes.Any(r => r.name == "Recipe_nsg_nordic_steel")) { SteelBuilt = true; return; }

            GameObject iron = find("Iron");
            if (iron == null)
            {
                Log.Warn("No 'Iron' to base Nordic Steel on - the top station tier will keep charging its inputs directly, which costs the same.");
                return;
            }

            // Null when PrefabForge refuses the clone.
            GameObject made = PrefabForge.MakeItem(iron, SteelName, false);
            if (made == null) return;

            ItemDrop drop = made.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = drop == null || drop.m_itemData == null ? null : drop.m_itemData.m_shared;
            if (shared != null)
            {
                shared.m_name = "Nordic Steel";
                shared.m_description = "Iron smelted with bone, which nobody meant to do the first time. Harder than either.";
            }

            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_nsg_nordic_steel";
            recipe.m_item = drop;
            recipe.m_amount = 1;
            recipe.m_enabled = true;
            recipe.m_minStationLevel = 1;

            // Both inputs, or no recipe at all.
            Func<string, GameObject> real = n => PrefabForge.Find(n) ?? find(n);
            Piece.Requirement[] irons = PrefabForge.Cost(real, "Iron", 2);
            Piece.Requirement[] bones = PrefabForge.Cost(real, "BoneFragments", 4);
            // Two Iron and four BoneFragments make one steel. If either is missing, the item still
            // exists but gets no recipe, and SteelBuilt stays false.
            if (irons.Length == 0 || bones.Length == 0)
            {
                Log.Warn("No recipe for Nordic Steel: this install is missing Iron or BoneFragments.");
                return;
            }
            recipe.m_resources = new[] { irons[0], bones[0] };

            GameObject forge = find("forge");
            CraftingStation where = forge == null ? null : forge.GetComponent<CraftingStation>();
            // Without a forge CraftingStation, the recipe is added with no station until a later
            // pass finds one.
            if (where != null) recipe.m_craftingStation = where;
            else PrefabForge.WantStation(recipe, "forge");

            PrefabForge.AddRecipe(recipe);
            // Set only once the recipe is registered.
            SteelBuilt = true;
        }

        // Cloned from the vanilla `piece_chest_wood`. A hook is wood and a piece
        // of leather: it hangs.
        private static void BuildHook(Func<string, GameObject> find)
        {
            if (PrefabForge.Has(HookName)) { HookBuilt = true; return; }

            GameObject source = find("piece_chest_wood");
            if (source == null)
            {
                Log.Warn("No 'piece_chest_wood' to base the smoke hook on.");
                return;
            }

            // Listed under the hammer. Null when PrefabForge refuses the clone.
            GameObject made = PrefabForge.MakePiece(source, HookName, false, PrefabForge.Hammer);
            if (made == null) return;

            Piece piece = made.GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_name = "Smoke Hook";
                piece.m_description = "Hang meat on it. Come back much later. Cheap enough to build a wall of them.";
                piece.m_enabled = true;

                Func<string, GameObject> real = n => PrefabForge.Find(n) ?? find(n);
                Piece.Requirement[] wood = PrefabForge.Cost(real, "Wood", 3);
                Piece.Requirement[] skin = PrefabForge.Cost(real, "LeatherScraps", 1);
                // The cost of three Wood and one LeatherScraps replaces the chest's only when both
                // items resolve.
                if (wood.Length > 0 && skin.Length > 0) piece.m_resources = new[] { wood[0], skin[0] };
            }

            // A container: the raw meat goes IN. 2x2 is deliberate, this is a
            // smokehouse not a chest.
            Container box = made.GetComponent<Container>() ?? made.AddComponent<Container>();
            box.m_name = "Smoke Hook";
            box.m_width = 2;
            box.m_height = 2;

            // Uses the same reuse-or-add pattern. The station runs at the stone tier with one
            // 1800-second cycle, reads one input row, and carries the given SkillId.
            AutoStation auto = made.GetComponent<AutoStation>() ?? made.AddComponent<AutoStation>();
            auto.Tier = StationTier.Stone;
            auto.SecondsPerCycle = SmokeSeconds;
            auto.InputRows = 1;
            auto.SkillId = Progression.CustomSkills.SmokemasterId;

            // Set even if the Piece component was missing, because the prefab exists.
            HookBuilt = true;
        }

        // Rebuilds the hook's chain list from Jerky's - cleared first, never
        // appended to.
        private static void RefreshChains()
        {
            GameObject made = PrefabForge.Find(HookName);
            AutoStation auto = made == null ? null : made.GetComponent<AutoStation>();
            if (auto == null) return;

            // Clearing first keeps repeat build passes from stacking duplicate chains.
            auto.Chains.Clear();
            foreach (ConversionDef def in Jerky.Chains()) auto.Chains.Add(def);
        }

        internal static void ResetForTests()
        {
            HookBuilt = false;
            SteelBuilt = false;
        }
    }
}
