/*
 * Pays Idol Usage for activating a guardian power and, through Tick, for keeping one running. It
 * also applies perk ranks to the power's length and to the player's cooldown. ActivatePatch runs
 * after a successful ActivateGuardianPower: it raises the skill, stretches the status effect's
 * m_ttl, shrinks m_guardianPowerCooldown and fires PowerUsed. Private fields are read through
 * Traverse. _activeFor is a single shared timer for the whole process, so it serves only the one
 * player passed to Tick.
 */
using HarmonyLib;
using Seldenor.Core;
using Seldenor.Effects;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Progression
{
    /// <summary>
    /// Idol Usage, earned from guardian powers, and the perk bonuses that
    /// lengthen a power and shorten its cooldown.
    ///
    /// The active power lives in <c>Player.m_guardianSE</c>; its
    /// <c>m_ttl</c> is what the duration bonus scales, and
    /// <c>m_guardianPowerCooldown</c> is what the cooldown bonus shortens.
    /// </summary>
    internal static class GuardianPowers
    {
        /// <summary>
        /// Seconds of running power accumulated since the last payout. It is zeroed whenever no
        /// power is active.
        /// </summary>
        private static float _activeFor;

        internal static void Reset()
        {
            _activeFor = 0f;
        }

        /// <summary>Whether the player is currently under any guardian power.</summary>
        internal static bool IsActive(Player player)
        {
            if (player == null)
            {
                return false;
            }

            // Reads the private m_guardianSE field by name. Any non-null effect there counts as
            // active.
            return Traverse.Create(player).Field<StatusEffect>("m_guardianSE").Value != null;
        }

        /// <summary>
        /// Earn a little <see cref="CustomSkills.IdolUsage"/> for simply having a
        /// power running - once a second, while one is.
        ///
        /// Deliberately small next to the flat 3.0 paid for activating one:
        /// keeping a power on is a small edge, not a second progression path.
        /// </summary>
        internal static void Tick(Player player, float dt)
        {
            if (player == null || !CustomSkills.Registered)
            {
                return;
            }

            if (!IsActive(player))
            {
                // Losing the power throws away partial time, so two half-second stretches
                // separated by a gap pay nothing.
                _activeFor = 0f;
                return;
            }

            _activeFor += dt;
            // For example, at 60 frames a second, about 60 calls pass before the total reaches 1
            // and one payout happens.
            if (_activeFor < 1f)
            {
                return;
            }

            // The timer is reset to zero rather than reduced by 1, so time beyond the second is
            // dropped. A single call with a dt of 2.5 still pays only once.
            _activeFor = 0f;
            // This pays 0.08 per second against 3.0 per activation, so about 37 seconds of running
            // power equal one use.
            player.RaiseSkill(CustomSkills.IdolUsage, 0.08f);
        }

        private static void ExtendDuration(Player player, PerkState state)
        {
            var bonus = DurationBonus(state);
            if (bonus <= 0f)
            {
                return;
            }

            var power = Traverse.Create(player).Field<StatusEffect>("m_guardianSE").Value;
            // Powers without a positive lifetime are left untouched, so a zero or negative m_ttl
            // is never multiplied.
            if (power == null || power.m_ttl <= 0f)
            {
                return;
            }

            // For example, rank 1 of id3 and rank 1 of id7 give 32, so a 300-second power becomes
            // 396 seconds.
            power.m_ttl *= 1f + bonus / 100f;
        }

        private static void ShortenCooldown(Player player, PerkState state)
        {
            var bonus = CooldownBonus(state);
            if (bonus <= 0f)
            {
                return;
            }

            // Clamp01 keeps the factor between 0 and 1, so even a bonus above 100 cannot make the
            // cooldown negative. With the default cap of 45, a cooldown of 1200 drops to 660.
            var factor = Mathf.Clamp01(1f - bonus / 100f);
            player.m_guardianPowerCooldown *= factor;
        }

        /// <summary>Percent added to the power's duration, from the perk tree.</summary>
        internal static float DurationBonus(PerkState state)
        {
            if (state == null)
            {
                return 0f;
            }

            // Each rank of id3 adds 12 percent and each rank of id7 adds 20 percent, with no cap
            // here.
            return 12f * state.GetRank("id3") +
                   20f * state.GetRank("id7");
        }

        /// <summary>
        /// Percent taken off the power's cooldown, from the perk tree. The cap
        /// is what stops the power from becoming continuous.
        /// </summary>
        internal static float CooldownBonus(PerkState state)
        {
            if (state == null)
            {
                return 0f;
            }

            // For example, rank 2 of id2 and rank 3 of id6 give 16 plus 36, or 52, which the
            // default cap lowers to 45.
            var raw = 8f * state.GetRank("id2") +
                      12f * state.GetRank("id6");
            // When the config entry is not bound, a fixed cap of 45 applies.
            var cap = Seldenor.Config.ModConfig.IdolCooldownCap != null
                ? Seldenor.Config.ModConfig.IdolCooldownCap.Value
                : 45f;
            return Mathf.Min(raw, cap);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.ActivateGuardianPower))]
        internal static class ActivatePatch
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance, bool __result)
            {
                if (!__result || __instance == null || __instance != Player.m_localPlayer)
                {
                    return;
                }

                // Read once, so both bonus steps use the same state. A null state gives no bonus.
                var state = PerkState.Current;

                // When skills are not registered only the raise is skipped; the perk bonuses below
                // still apply.
                if (CustomSkills.Registered)
                {
                    __instance.RaiseSkill(CustomSkills.IdolUsage, 3f);
                }

                // Scales the power and cooldown as they stand once the game's call has returned,
                // and only when that call reported success.
                GuardianPowers.ExtendDuration(__instance, state);
                GuardianPowers.ShortenCooldown(__instance, state);
                TriggerBus.Fire(TriggerKind.PowerUsed);
                Seldenor.Util.Log.Debug($"Guardian power used; Idol Usage raised.");
            }
        }
    }
}
