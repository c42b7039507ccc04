/*
 * Extends the range CraftingStation uses to look up stations by a metre bonus from the effect
 * totals, capped at 100000. One patch widens the range passed to FindClosestStationInRange. The
 * other retries HaveBuildStationInRange when it finds nothing, out to 20 metres plus the bonus.
 * Any exception in either patch turns both off for the rest of the session, leaving the vanilla
 * lookups alone.
 */
using System;
using HarmonyLib;
using Seldenor.Effects;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Combat
{
    // A workbench's bubble stops at twenty metres, and this reaches further.
    // It sits at the two static finders on CraftingStation; if either throws,
    // the perks turn themselves off rather than break station lookups.
    internal static class StationReach
    {
        private const float VanillaBuildRange = 20f;
        private const float Anywhere = 100000f;

        /// <summary>
        /// Shared by both patches; once false it stays false.
        /// </summary>
        internal static bool Available { get; private set; } = true;

        private static void Disable(string reason)
        {
            // Only the first failure is logged.
            if (!Available) return;
            Available = false;
            Log.Warn($"Station reach perks turned themselves off: {reason}.");
        }

        // More than this far away is not a station reaching, it is anywhere.
        private static float Bonus()
        {
            // The effect is read as a plain metre amount; zero or negative means no bonus.
            float pct = EffectAggregator.Pct(EffectKind.StationReachMetres);
            if (pct <= 0f) return 0f;
            return pct >= Anywhere ? Anywhere : pct;
        }

        // Every station search looks further by the bonus.
        [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.FindClosestStationInRange))]
        internal static class Closest
        {
            [HarmonyPrefix]
            private static void Prefix(ref float __2)
            {
                if (!Available) return;
                try
                {
                    float bonus = Bonus();
                    if (bonus > 0f) __2 += bonus;
                }
                catch (Exception ex)
                {
                    Disable($"FindClosestStationInRange changed shape: {ex.Message}");
                }
            }
        }

        // When vanilla finds no build station in range, search again out to
        // the vanilla build range plus the bonus. Extends, never shortens.
        [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.HaveBuildStationInRange))]
        internal static class Build
        {
            [HarmonyPostfix]
            private static void Postfix(string name, Vector3 point, ref CraftingStation __result)
            {
                // A station vanilla already found is kept, so this never replaces or narrows a
                // result.
                if (!Available || __result != null) return;
                try
                {
                    float bonus = Bonus();
                    if (bonus <= 0f) return;
                    // Example: a bonus of 15 searches out to 35 metres.
                    // The prefix on FindClosestStationInRange adds the bonus to this range.
                    __result = CraftingStation.FindClosestStationInRange(name, point, VanillaBuildRange);
                }
                catch (Exception ex)
                {
                    Disable($"HaveBuildStationInRange changed shape: {ex.Message}");
                }
            }
        }
    }
}
