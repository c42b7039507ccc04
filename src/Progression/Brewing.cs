/*
 * Raises the Brewing skill from three Harmony postfixes: loading a fermenter, emptying one, and
 * drinking a configured intoxicant. Each also fires a TriggerBus event. All three act only for the
 * local player, only after the game's own call reported success, and only once
 * CustomSkills.Registered is true. Tapping is detected by comparing the fermenter's content before
 * and after Interact, with the before value carried from prefix to postfix in Harmony's __state.
 */
using HarmonyLib;
using Seldenor.Effects;
using Seldenor.Config;
using UnityEngine;

namespace Seldenor.Progression
{
    /// <summary>
    /// The fermenter and what it makes, earned as the Brewing skill.
    ///
    /// &bull; <b>Load</b> a fermenter (+<see cref="LoadGain"/>) - small, since
    /// it happens often.
    /// &bull; <b>Tap</b> what a fermenter has finished (+<see cref="TapGain"/>).
    /// &bull; <b>Drink</b> one of the mod's intoxicants (+<see cref="DrinkGain"/>).
    /// </summary>
    internal static class Brewing
    {
        /// <summary>
        /// Skill amounts per event as passed to RaiseSkill. A tap pays over three times a load, and
        /// a drink pays about half a load.
        /// </summary>
        internal const float LoadGain = 1.5f;
        internal const float TapGain = 5f;

        internal const float DrinkGain = 0.8f;

        /// <summary>
        /// True only for the player controlled on this machine, so other players' actions seen here
        /// raise nothing.
        /// </summary>
        private static bool IsLocal(Humanoid user)
        {
            return user != null && user == Player.m_localPlayer;
        }

        [HarmonyPatch(typeof(Fermenter), "AddItem")]
        internal static class AddItemPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Humanoid user, bool __result)
            {
                // A false __result means the fermenter refused the item, so nothing was loaded and
                // nothing is paid.
                if (!__result || !IsLocal(user) || !CustomSkills.Registered)
                {
                    return;
                }

                // RaiseSkill is called on Player, so a Humanoid that is not a Player is skipped.
                if (!(user is Player player))
                {
                    return;
                }

                player.RaiseSkill(CustomSkills.Brewing, LoadGain);
                TriggerBus.Fire(TriggerKind.Brewed);
                Seldenor.Util.Log.Debug("Brewing raised: fermenter loaded.");
            }
        }

        [HarmonyPatch(typeof(Fermenter), nameof(Fermenter.Interact))]
        internal static class InteractPatch
        {
            [HarmonyPrefix]
            private static void Prefix(Fermenter __instance, out bool __state)
            {
                // Records whether the barrel held something before Interact runs. The postfix
                // needs this before value because Interact may empty the barrel.
                __state = HasContent(__instance);
            }

            [HarmonyPostfix]
            private static void Postfix(Fermenter __instance, Humanoid user, bool __result, bool __state)
            {
                if (!__result || !IsLocal(user) || !CustomSkills.Registered)
                {
                    return;
                }

                // Only a tap that actually emptied a barrel that had content -
                // not a no-op interaction on an empty one.
                if (!__state || HasContent(__instance))
                {
                    return;
                }

                if (!(user is Player player))
                {
                    return;
                }

                // TapGain is paid only for a change from having content to having none.
                player.RaiseSkill(CustomSkills.Brewing, TapGain);
                TriggerBus.Fire(TriggerKind.Brewed);
                Seldenor.Util.Log.Debug("Brewing raised: fermenter tapped.");
            }

            /// <summary>
            /// A null fermenter counts as empty, so a prefix on a missing instance records false
            /// and the postfix pays nothing.
            /// </summary>
            private static bool HasContent(Fermenter fermenter)
            {
                if (fermenter == null)
                {
                    return false;
                }

                // GetContentName is not public, so it is reached through Traverse.
                return !string.IsNullOrEmpty(
                    Traverse.Create(fermenter).Method("GetContentName").GetValue<string>());
            }
        }

        /// <summary>
        /// Drinking - the mod's own intoxicants only, by item name. Postfix:
        /// a failed call (<c>__result == false</c>) must raise nothing.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem))]
        internal static class ConsumePatch
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                // ConsumeItem is patched on Player itself, so the instance is compared with the
                // local player directly.
                if (!__result || __instance == null || __instance != Player.m_localPlayer)
                {
                    return;
                }

                if (!CustomSkills.Registered || item?.m_shared == null)
                {
                    return;
                }

                // Only names that ModConfig recognises as intoxicants pay. The match uses
                // m_shared.m_name as stored on the item.
                if (!ModConfig.IsIntoxicantName(item.m_shared.m_name))
                {
                    return;
                }

                __instance.RaiseSkill(CustomSkills.Brewing, DrinkGain);
                TriggerBus.Fire(TriggerKind.Drank);
            }
        }
    }
}
