/*
 * Raises Husbandry when a creature is tamed or a pregnancy is reset. The local player gets credit
 * only if they are the nearest player within CreditRange of the creature. Both postfixes share
 * Credited, do nothing until CustomSkills.Registered is true, and fire a TriggerBus event after
 * the raise. Credit goes by distance, so any tame or breed event that runs on this machine near
 * the player pays out, whoever caused it.
 */
using HarmonyLib;
using Seldenor.Effects;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Progression
{
    /// <summary>
    /// Husbandry, earned from taming and breeding.
    ///
    /// Taming is watched at <c>Tameable.Tame</c>, breeding at
    /// <c>Procreation.ResetPregnancy</c>.
    /// </summary>
    internal static class Husbandry
    {
        /// <summary>
        /// A tame pays four times as much as a birth.
        /// </summary>
        internal const float TameGain = 12f;
        internal const float BreedGain = 3f;

        /// <summary>
        /// The local player is credited only when they are the closest player
        /// within this range of the creature.
        /// </summary>
        internal const float CreditRange = 30f;

        /// <summary>
        /// Returns the local player or null. It also returns null when the component or the local
        /// player is missing, or when no player is in range.
        /// </summary>
        private static Player Credited(UnityEngine.Component thing)
        {
            if (thing == null)
            {
                return null;
            }

            var local = Player.m_localPlayer;
            if (local == null)
            {
                return null;
            }

            // For example, with the local player at 20 units and another player at 10, there is no
            // credit. Alone at 29 units, the local player gets credit. At 31 units, no one does.
            var closest = Player.GetClosestPlayer(thing.transform.position, CreditRange);
            return closest == local ? local : null;
        }

        [HarmonyPatch(typeof(Tameable), "Tame")]
        internal static class TamePatch
        {
            [HarmonyPostfix]
            private static void Postfix(Tameable __instance)
            {
                if (!CustomSkills.Registered)
                {
                    return;
                }

                var player = Credited(__instance);
                if (player == null)
                {
                    return;
                }

                // Paid once per Tame call that reaches this postfix.
                player.RaiseSkill(CustomSkills.Husbandry, TameGain);
                TriggerBus.Fire(TriggerKind.Tamed);
                Seldenor.Util.Log.Debug("Husbandry: something was tamed nearby.");
            }
        }

        [HarmonyPatch(typeof(Procreation), "ResetPregnancy")]
        internal static class BreedPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Procreation __instance)
            {
                if (!CustomSkills.Registered)
                {
                    return;
                }

                var player = Credited(__instance);
                if (player == null)
                {
                    return;
                }

                // Each ResetPregnancy call that reaches this postfix pays BreedGain once.
                player.RaiseSkill(CustomSkills.Husbandry, BreedGain);
                TriggerBus.Fire(TriggerKind.Bred);
                Seldenor.Util.Log.Debug("Husbandry: something was born nearby.");
            }
        }
    }
}
