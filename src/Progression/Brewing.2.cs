/*
 * Raises Brewing from three game actions through Harmony postfixes. Each counts only for the local
 * player, only when the game reports success and only after the custom skills are registered.
 * Loading and tapping fire the Brewed trigger, and drinking fires Drank. A tap is detected by
 * comparing the fermenter's content across the interaction: the prefix records it, and Harmony
 * passes that value to the postfix through __state.
 */
using Seldenor.Config;
using UnityEngine;

namespace Seldenor.Progression
{
    // Brewing, trained on the brew itself rather than on who drinks it.
    //
    // Loading a fermenter raises it a little, tapping one raises it more, and drinking an
    // intoxicant raises it least of all.
    internal static class Brewing
    {
        internal const float LoadGain = 1.5f;
        internal const float TapGain = 5f;

        // Well below either: a single drink never says anyone has learned the whole craft.
        internal const float DrinkGain = 0.8f;

        private static bool IsLocal(Humanoid user)
        {
            return user != null && user == Player.m_localPlayer;
        }

        [HarmonyLib.HarmonyPatch(typeof(Fermenter), nameof(Fermenter.AddItem))]
        internal static class AddItemPatch
        {
            [HarmonyLib.HarmonyPostfix]
            private static void Postfix(Humanoid user, bool __result)
            {
                // A false __result means the fermenter did not take the item, so a failed load
                // raises nothing.
                if (!__result || !IsLocal(user) || !CustomSkills.Registered) return;
                if (!(user is Player player)) return;

                player.RaiseSkill(CustomSkills.Brewing, LoadGain);
                Effects.TriggerBus.Fire(Effects.TriggerKind.Brewed);
                Util.Log.Debug("Brewing raised: fermenter loaded.");
            }
        }

        // Whether content actually goes away is read by comparing whether the fermenter held a
        // brew before and after the interaction.
        [HarmonyLib.HarmonyPatch(typeof(Fermenter), nameof(Fermenter.Interact))]
        internal static class InteractPatch
        {
            [HarmonyLib.HarmonyPrefix]
            private static void Prefix(Fermenter __instance, out bool __state)
            {
                __state = HasContent(__instance);
            }

            [HarmonyLib.HarmonyPostfix]
            private static void Postfix(Fermenter __instance, Humanoid user, bool __result, bool __state)
            {
                if (!__result || !IsLocal(user) || !CustomSkills.Registered) return;
                // Only a change from holding a brew to being empty counts. An interaction that
                // leaves content in place, or that starts with none, raises nothing.
                if (!__state || HasContent(__instance)) return;
                if (!(user is Player player)) return;

                player.RaiseSkill(CustomSkills.Brewing, TapGain);
                Effects.TriggerBus.Fire(Effects.TriggerKind.Brewed);
                Util.Log.Debug("Brewing raised: fermenter tapped.");
            }

            private static bool HasContent(Fermenter fermenter)
            {
                if (fermenter == null) return false;
                // GetContentName is called by reflection through Traverse, and a null or empty
                // name counts as no content.
                return !string.IsNullOrEmpty(HarmonyLib.Traverse.Create(fermenter)
                    .Method("GetContentName").GetValue<string>());
            }
        }

        // Drinking an intoxicant, judged by the drink itself.
        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem))]
        internal static class ConsumePatch
        {
            [HarmonyLib.HarmonyPostfix]
            private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                if (!__result || __instance == null || __instance != Player.m_localPlayer) return;
                if (!CustomSkills.Registered || item?.m_shared == null) return;
                // ModConfig decides whether a consumable is an intoxicant from its shared item
                // name.
                if (!ModConfig.IsIntoxicantName(item.m_shared.m_name)) return;

                __instance.RaiseSkill(CustomSkills.Brewing, DrinkGain);
                Effects.TriggerBus.Fire(Effects.TriggerKind.Drank);
            }
        }
    }
}
