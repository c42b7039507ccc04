/*
 * Keeps the perk state in the player's save record. A Save prefix writes PerkState.Current into
 * the player just before vanilla saves it. A Load postfix either restores a saved state or seeds a
 * new one from the loaded skills, and both paths end by raising the allocation-changed event.
 */
using HarmonyLib;
using UnityEngine;
using Seldenor.Core;
using Seldenor.Util;

namespace Seldenor.Patches
{
    /// <summary>
    /// Writes the perk state into the player record before Player.Save,
    /// and restores or seeds it after Player.Load. Only the local player's
    /// perks are saved.
    /// </summary>
    internal static class PlayerPersistencePatch
    {
        private static bool IsCharacterPreview()
        {
            // When the start screen exists and no local player does, a Save or Load belongs to the
            // menu preview, and perks are left alone.
            return FejdStartup.instance != null && Player.m_localPlayer == null;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Save))]
        internal static class SavePatch
        {
            /// <summary>
            /// Priority.Last places this prefix after any other prefixes on Save, so it runs just
            /// before the vanilla save body.
            /// </summary>
            [HarmonyPrefix, HarmonyPriority(Priority.Last)]
            private static void Prefix(Player __instance)
            {
                if (__instance == null) return;

                if (IsCharacterPreview())
                {
                    Log.Debug("Skipping perk save: character preview, not a live player.");
                    return;
                }

                if (__instance != Player.m_localPlayer) return; // only save own perks

                PerkState state = PerkState.Current;
                if (!state.Ready)
                {
                    Log.Debug("Skipping perk save: state not initialised yet.");
                    return;
                }

                // Ratchet every skill one final time so a level raised late this
                // session is not lost if the game saves before the next Update tick.
                state.RatchetAll(__instance.GetSkills());

                PerkStateStore.SaveInto(__instance, state);
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Load))]
        internal static class LoadPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance)
            {
                if (__instance == null) return;
                if (IsCharacterPreview()) return;

                // Called before any state is installed, on both the loaded path and the
                // new-character path.
                Seldenor.Effects.PerkEffectDriver.OnCharacterChanged();

                if (PerkStateStore.TryLoadInto(__instance, out PerkState loaded))
                {
                    PerkState.Replace(loaded);
                    // Ratchet runs after Replace, so the state that is now current picks up the
                    // skill levels the save holds.
                    loaded.RatchetAll(__instance.GetSkills());
                    Log.Info($"Loaded perks: {loaded.Allocated.Count} allocated node(s), " +
                             $"{PointMath.Earned(loaded)} points earned, " +
                             $"{loaded.RespecPoints} respec point(s).");
                    PerkEvents.RaiseAllocationChanged();
                    return;
                }

                // Seed + defaults for a brand new character with no saved perks.
                PerkState fresh = new PerkState();
                // With no stored perks, the new state is seeded from the current skills before it
                // becomes current.
                fresh.SeedFrom(__instance.GetSkills());
                PerkState.Replace(fresh);
                PerkEvents.RaiseAllocationChanged();
            }
        }
    }
}
