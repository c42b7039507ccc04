/*
 * Clones the vanilla cauldron into a hammer-built station for pies. Arm registers Build with
 * ForgePatches, and Built becomes true once the counter exists, whether it was made by this call
 * or an earlier one.
 */
using System;
using Jotunn.Configs;
using UnityEngine;
using UnityEngine.UI;
using Seldenor.Util;

using Seldenor.Config;
using Log = Seldenor.Util.Log;
using ModConfig = Seldenor.Config.ModConfig;
namespace Seldenor.Content
{
    // A bench for the pies, cloned from the vanilla cauldron. It needs no fire
    // and no roof, and is built with the plain hammer from wood and stone.
    internal static class PieCounter
    {
        internal const string Name = "nsg_pie_counter";
        internal const string Display = "Pie Counter";

        internal static bool Built { get; private set; }

        internal static void Arm()
        {
            ForgePatches.Register(Build);
        }

        // The setting is checked before the already-built guard: with pies off,
        // there is no counter at all.
        private static void Build(Func<string, GameObject> find)
        {
            if (ModConfig.PiesEnabled == null || !ModConfig.PiesEnabled.Value) return;
            // A counter forged on an earlier pass only restores the flag, so nothing is cloned
            // twice.
            if (PrefabForge.Has(Name)) { Built = true; return; }
            try
            {
                Make(find);
            }
            catch (Exception ex)
            {
                Log.Error("Pie counter failed: " + ex);
            }
        }

        private static void Make(Func<string, GameObject> find)
        {
            GameObject source = find("piece_cauldron");
            if (source == null)
            {
                Log.Warn("No 'piece_cauldron' to base the Pie Counter on - pies will fall back to whatever Content.PieStation names.");
                return;
            }

            // Null when PrefabForge refuses the clone, through safe mode or a failed seal. Built
            // then stays false.
            GameObject counter = PrefabForge.MakePiece(source, Name, false, PrefabForge.Hammer);
            if (counter == null) return;

            CraftingStation station = counter.GetComponent<CraftingStation>();
            if (station != null)
            {
                station.m_name = Display;
                // A pie needs no fire and no roof here.
                station.m_craftRequireFire = false;
                station.m_craftRequireRoof = false;
            }
            else Log.Warn("'" + Name + "' has no CraftingStation - 'piece_cauldron' is not the prefab this expected, and no pie will be craftable at it.");

            Piece piece = counter.GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_name = Display;
                piece.m_description = "A long bench with a cold slab. Every pie this kitchen knows how to make, in one place.";
                piece.m_enabled = true;

                // Costs resolve against this mod's clones first, then the game's prefabs.
                Func<string, GameObject> real = n => PrefabForge.Find(n) ?? find(n);
                Piece.Requirement[] wood = PrefabForge.Cost(real, "Wood", 10);
                Piece.Requirement[] stone = PrefabForge.Cost(real, "Stone", 4);
                // The cost of 10 Wood and 4 Stone replaces the cauldron's only when both items
                // resolve. Otherwise the counter keeps the cost it was cloned with.
                if (wood.Length > 0 && stone.Length > 0)
                    piece.m_resources = new[] { wood[0], stone[0] };
            }

            // Set even when the CraftingStation or Piece was missing, because the prefab itself
            // exists.
            Built = true;
        }

        internal static void ResetForTests() { Built = false; }
    }
}
