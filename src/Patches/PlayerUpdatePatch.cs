/*
 * Drives every per-frame Seldenor system from one postfix on Player.Update. Each Tick is called
 * with the local player in a fixed order: perk effects first, then the input handlers, then the
 * combat, creature and content systems.
 */
using HarmonyLib;
using UnityEngine;

namespace Seldenor.Patches
{
    /// <summary>
    /// Ticks the per-frame systems after the local player's Update;
    /// runs nothing for remote players.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    internal static class PlayerUpdatePatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance)
        {
            // Remote players get no ticks, so each system runs at most once per local Update.
            if (__instance == null || __instance != Player.m_localPlayer) return;
            Seldenor.Effects.PerkEffectDriver.Tick(__instance);
            UI.PerkPanelInput.Tick(__instance);
            Brawler.BrawlerInput.Tick(__instance);
            Combat.OffhandPicker.Tick(__instance);
            Martial.KataRunner.Tick(__instance);
            Martial.MartialInput.Tick(__instance);
            Martial.AbilityInput.Tick(__instance);
            Seldenor.Effects.Immunities.Tick(__instance);
            Combat.PlayerTuning.Tick(__instance);
            Seldenor.Creatures.Awareness.Tick(__instance);
            Seldenor.Content.ClownBoots.Tick(__instance);
        }
    }
}
