/*
 * Links guardian powers to the Idol Usage skill and to perk ranks. Activating a power raises the
 * skill by 3, stretches the running status effect's ttl, scales down the player's power cooldown
 * by rank percentages and fires PowerUsed. Tick runs each update and adds 0.08 for every full
 * second a power stays active. Its timer is a static field that Reset and any inactive tick set
 * back to zero.
 */
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Progression
{
    // Guardian powers: using them trains Idol Usage, and perk ranks stretch a power's duration
    // and cut its cooldown.
    internal static class GuardianPowers
    {
        /// <summary>
        /// Seconds of the current power counted toward the next award. The field is static and
        /// shared by every call, so it tracks one player.
        /// </summary>
        private static float _activeFor;

        internal static void Reset()
        {
            _activeFor = 0f;
        }

        internal static bool IsActive(Player player)
        {
            // The live status effect is what says a power is running.
            if (player == null) return false;
            // m_guardianSE is private, so it is read by reflection through Traverse.
            return HarmonyLib.Traverse.Create(player).Field<StatusEffect>("m_guardianSE").Value != null;
        }

        // Called every update so the skill keeps rising while a power runs, not only when it is used.
        internal static void Tick(Player player, float dt)
        {
            if (player == null || !CustomSkills.Registered) return;

            if (!IsActive(player))
            {
                _activeFor = 0f;
                return;
            }

            _activeFor += dt;
            // Time past one second is dropped when the timer resets, so a 1.5 s step still gives
            // one award.
            if (_activeFor < 1f) return; // one award a second is plenty for a background skill

            _activeFor = 0f;
            player.RaiseSkill(CustomSkills.IdolUsage, 0.08f);
        }

        private static void ExtendDuration(Player player, Seldenor.Core.PerkState state)
        {
            // The power currently running is a status effect; stretching its ttl is the whole effect.
            var extension = DurationBonus(state);
            if (extension <= 0f) return;

            StatusEffect active = HarmonyLib.Traverse.Create(player).Field<StatusEffect>("m_guardianSE").Value;
            // Nothing changes if no effect is running or its ttl is not positive.
            if (active == null || active.m_ttl <= 0f) return;

            // For example, 2 ranks of id3 and 1 of id7 give 44%, which turns a 300 s ttl into 432
            // s.
            active.m_ttl *= 1f + extension / 100f;
        }

        private static void ShortenCooldown(Player player, Seldenor.Core.PerkState state)
        {
            var refunded = CooldownBonus(state);
            if (refunded <= 0f) return;

            // For example, 3 ranks of id2 and 2 of id6 give 48%, which is cut to the cap; at a cap
            // of 45 the cooldown is multiplied by 0.55. Clamp01 keeps the factor between 0 and 1
            // even when the cap is above 100.
            var refundFactor = Mathf.Clamp01(1f - refunded / 100f);
            player.m_guardianPowerCooldown *= refundFactor;
        }

        // How much the ranks extend a power, in percent.
        internal static float DurationBonus(Seldenor.Core.PerkState state)
        {
            if (state == null) return 0f;
            return 12f * state.GetRank("id3") + 20f * state.GetRank("id7");
        }

        // How much the ranks cut a power's cooldown, in percent, capped by the configured limit.
        internal static float CooldownBonus(Seldenor.Core.PerkState state)
        {
            if (state == null) return 0f;
            var refunded = 8f * state.GetRank("id2") + 12f * state.GetRank("id6");
            // The fallback of 45 applies only when the config entry is null.
            var cap = ModConfig.IdolCooldownCap != null ? ModConfig.IdolCooldownCap.Value : 45f;
            return Mathf.Min(refunded, cap);
        }

        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.ActivateGuardianPower))]
        internal static class ActivatePatch
        {
            [HarmonyLib.HarmonyPostfix]
            private static void Postfix(Player __instance, bool __result)
            {
                if (!__result || __instance == null || __instance != Player.m_localPlayer) return;

                var state = PerkState.Current;

                // Idol Usage is the skill made of using the idol, so using it is what raises it.
                if (CustomSkills.Registered)
                    __instance.RaiseSkill(CustomSkills.IdolUsage, 3f);

                // Both run in the postfix, so they work on the power's state as the game's own
                // activation left it.
                ExtendDuration(__instance, state);
                ShortenCooldown(__instance, state);
                Effects.TriggerBus.Fire(Effects.TriggerKind.PowerUsed);

                Log.Debug("Guardian power used; Idol Usage raised.");
            }
        }
    }
}
