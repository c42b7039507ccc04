/*
 * Gives the local player back some of the materials a craft has just consumed, after the game's
 * ConsumeResources has run. For each requirement, every unit spent at the crafted quality is
 * rolled against the MaterialRefundPct aggregate. The units that win are added to the inventory
 * and counted in Refunded. Any exception turns the feature off for the session through Disable,
 * and the craft stays as the game made it.
 */
using System;
using HarmonyLib;
using Seldenor.Effects;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Combat
{
    /// <summary>
    /// Sometimes crafting gives materials back.
    /// <para>
    /// It is a chance rather than a discount, rolled for every unit spent, and capped at 90%.
    /// </para>
    /// </summary>
    internal static class CraftRefund
    {
        /// <summary>
        /// Cleared for good by Disable; the postfix checks it before anything else, and nothing
        /// here sets it back.
        /// </summary>
        internal static bool Available { get; private set; } = true;

        /// <summary>Everything refunded this session.</summary>
        internal static int Refunded { get; private set; }

        internal static void Reset()
        {
            // Only the counter is cleared; Available is not restored.
            Refunded = 0;
        }

        /// <remarks>Failure disables one perk, never the mod.</remarks>
        private static void Disable(string reason)
        {
            // The early return makes the warning appear only once.
            if (!Available) return;
            Available = false;
            Log.Warn("Crafting refunds turned themselves off: " + reason + ".");
        }

        [HarmonyPatch(typeof(Player), "ConsumeResources")]
        internal static class Rebate
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance, Piece.Requirement[] requirements, int qualityLevel)
            {
                if (!Available || __instance == null) return;
                // Crafts by any other player on this client are ignored.
                if (__instance != Player.m_localPlayer) return;
                if (requirements == null) return;

                try
                {
                    float pct = EffectAggregator.Pct(EffectKind.MaterialRefundPct);
                    if (pct <= 0f) return;
                    if (pct > 90f) pct = 90f; // 100% would turn crafting into a free source of infinite resources

                    var inventory = __instance.GetInventory();
                    if (inventory == null) return;

                    foreach (var req in requirements)
                    {
                        if (req == null || req.m_resItem == null) continue;

                        int spent = req.GetAmount(qualityLevel);
                        if (spent <= 0) continue;

                        // Rolled per unit rather than as one block, so that a single bundle is not
                        // simply all refunded or none.
                        int back = 0;
                        // With 4 units spent at 25%, each unit has a 1-in-4 chance, so one comes
                        // back on average, though anywhere from 0 to 4 can.
                        for (int unit = 0; unit < spent; unit++)
                            if (UnityEngine.Random.value * 100f < pct) back++;

                        if (back <= 0) continue;

                        inventory.AddItem(req.m_resItem.gameObject, back);
                        // Refunded counts units across all requirement rows, not crafts.
                        Refunded += back;
                    }
                }
                catch (Exception e)
                {
                    Disable("ConsumeResources changed shape: " + e.Message);
                }
            }
        }
    }
}
