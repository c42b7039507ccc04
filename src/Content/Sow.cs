/*
 * Puts forged wild crops into the world generator's vegetation table. A Harmony prefix on
 * ZoneSystem.PlaceVegetation calls Ensure before each placement. Ensure appends one entry from
 * Entry for each forged crop the table lacks. Available starts true and only Disable clears it, so
 * one failure stops every later attempt.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Seldenor.Config;
using Seldenor.Util;

using Log = Seldenor.Util.Log;

namespace Seldenor.Content
{
    // Adds each forged wild crop to ZoneSystem's vegetation table, so it grows
    // in land generated from now on. Runs ahead of every vegetation placement
    // and adds each crop only on its first arrival.
    internal static class Sow
    {
        /// <summary>
        /// Running total of entries added across all calls.
        /// </summary>
        internal static int Sown { get; private set; }
        /// <summary>
        /// True once Ensure gets past its guards, even if it added nothing.
        /// </summary>
        internal static bool Ran { get; private set; }
        internal static bool Available { get; private set; } = true;

        // A failed sow turns wild crops off for the session, logged once.
        // Planting still works.
        private static void Disable(string reason)
        {
            // After the first failure, later failures are silent.
            if (!Available) return;
            Available = false;
            Log.Warn("Wild crops turned themselves off: " + reason +
                ". Planting still works; they just will not grow on their own.");
        }

        internal static void Ensure(ZoneSystem zones)
        {
            if (!Available) return;
            if (zones == null || zones.m_vegetation == null) return;
            if (ModConfig.WildCropsEnabled == null || !ModConfig.WildCropsEnabled.Value) return;

            Ran = true;

            try
            {
                int added = 0;
                foreach (CropDef crop in CropLibrary.All)
                {
                    // Looks up only this mod's clones, by the crop's WildName.
                    GameObject prefab = PrefabForge.Find(crop.WildName);
                    // A crop whose prefab never forged contributes NOTHING, rather
                    // than a null entry Valheim would NRE over.
                    if (prefab == null) continue;
                    // Compares by prefab reference, so repeated PlaceVegetation calls add each
                    // crop once.
                    if (Holds(zones, prefab)) continue;   // first arrival only

                    zones.m_vegetation.Add(Entry(crop, prefab));
                    added++;
                }
                // A call that adds nothing stays silent, so only the pass that adds crops logs.
                if (added > 0)
                {
                    Sown += added;
                    Log.Info("Sowed " + added + " crop(s) into world generation. " +
                        "They will appear in land generated from here on, not in ground you have already explored.");
                }
            }
            catch (System.Exception ex)
            {
                // Anything wrong here would throw on every call, so disable
                // rather than retry.
                Disable("appending to the vegetation table threw: " + ex.Message);
                Log.Error("Sow failed: " + ex);
            }
        }

        // First-arrival guard: is this prefab already in the table?
        private static bool Holds(ZoneSystem zones, GameObject prefab)
        {
            List<ZoneSystem.ZoneVegetation> list = zones.m_vegetation;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != null && list[i].m_prefab == prefab) return true;
            }
            return false;
        }

        /// <summary>
        /// Most settings are fixed and shared by all crops; only the name, prefab, count range and
        /// biome come from the CropDef. Each spawn is a group of two to five within radius 6,
        /// scaled 0.9 to 1.1, on slopes up to 25 degrees and at altitudes from 1 to 1000.
        /// </summary>
        private static ZoneSystem.ZoneVegetation Entry(CropDef crop, GameObject prefab)
        {
            return new ZoneSystem.ZoneVegetation
            {
                m_name = crop.WildName,
                m_prefab = prefab,
                m_enable = true,

                m_min = crop.WildMin,
                m_max = crop.WildMax,
                m_biome = crop.WildBiome,
                m_biomeArea = Heightmap.BiomeArea.Everything,

                m_blockCheck = true,
                m_forcePlacement = false,
                m_scaleMin = 0.9f, m_scaleMax = 1.1f,
                m_randTilt = 6f, m_chanceToUseGroundTilt = 1f,

                // Altitude is set explicitly, above the water line.
                m_minAltitude = 1f,
                m_maxAltitude = 1000f,

                // `m_maxTilt` is degrees.
                m_maxTilt = 25f, m_minTilt = 0f,

                m_groupSizeMin = 2, m_groupSizeMax = 5, m_groupRadius = 6f,

                m_inForest = true,
                m_forestTresholdMin = 0f, m_forestTresholdMax = 1.15f,
            };
        }

        /// <summary>
        /// Re-enables wild crops and zeroes the counters.
        /// </summary>
        internal static void ResetForTests() { Available = true; Sown = 0; Ran = false; }

        [HarmonyPatch(typeof(ZoneSystem), "PlaceVegetation")]
        internal static class PlaceVegetationPatch
        {
            [HarmonyPrefix]
            private static void Prefix(ZoneSystem __instance)
            {
                // Skips the call once wild crops are disabled. Ensure also checks the same flag.
                if (!Sow.Available) return;
                Sow.Ensure(__instance);
            }
        }
    }
}
