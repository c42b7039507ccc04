/*
 * Writes stamina-regen and jump fields on the local player from baseline values captured the first
 * time each player object is ticked, plus the current effect totals. Tick is throttled to four
 * runs a second through a single shared timer. Each run recomputes from the baseline rather than
 * from the current field, so repeated ticks never compound and a removed perk returns the field to
 * its captured value. Reset drops all baselines so the next tick captures them again.
 */
using System.Collections.Generic;
using Seldenor.Effects;
using UnityEngine;

namespace Seldenor.Combat
{
    // The body's own tuning: how soon stamina comes back and what jumping
    // feels like. Vanilla holds these player numbers in plain fields; a perk
    // tree writes them rather than asks for them, so the values the character
    // was born with are captured once and the effect lines are applied on top
    // of them a few times a second.
    internal static class PlayerTuning
    {
        /// <summary>
        /// Seconds between recalculations.
        /// </summary>
        private const float Interval = 0.25f;
        private static float _next;

        /// <summary>
        /// Keyed by Unity instance id, so a new player object gets a fresh capture.
        /// </summary>
        private static readonly Dictionary<int, Baseline> Baselines =
            new Dictionary<int, Baseline>();

        private sealed class Baseline
        {
            internal float StaminaRegenDelay;
            internal float JumpForce;
            internal float JumpForceForward;
            internal float JumpTiredFactor;
        }

        internal static void Reset() => Baselines.Clear();

        internal static int TrackedForTests => Baselines.Count;

        /// <summary>
        /// The first call for a player records its current field values. This has to happen before
        /// Tick first writes those fields, or a modified value would become the baseline.
        /// </summary>
        private static Baseline For(Player player)
        {
            int id = player.GetInstanceID();
            if (Baselines.TryGetValue(id, out Baseline baseline)) return baseline;

            baseline = new Baseline
            {
                StaminaRegenDelay = player.m_staminaRegenDelay,
                JumpForce = player.m_jumpForce,
                JumpForceForward = player.m_jumpForceForward,
                JumpTiredFactor = player.m_jumpForceTiredFactor
            };
            Baselines[id] = baseline;
            Seldenor.Util.Log.Debug(
                $"Captured movement baselines: jump {baseline.JumpForce}, forward {baseline.JumpForceForward}, regen delay {baseline.StaminaRegenDelay}.");
            return baseline;
        }

        internal static void Tick(Player player)
        {
            // Only the local player is tuned.
            if (player == null || player != Player.m_localPlayer) return;
            if (Time.time < _next) return;
            _next = Time.time + Interval;

            Baseline baseline = For(player);

            // This value is subtracted directly rather than used as a percentage: a baseline of 1
            // minus 0.3 gives 0.7, and minus 1.5 is held at 0.
            float delay = baseline.StaminaRegenDelay - EffectAggregator.Pct(EffectKind.StaminaDelayFlat);
            player.m_staminaRegenDelay = delay < 0f ? 0f : delay;

            // Example: a forward force of 2 with +25% becomes 2.5.
            player.m_jumpForceForward = Scale(baseline.JumpForceForward,
                EffectAggregator.Pct(EffectKind.JumpForwardPct));

            // Relief takes away from how much a tired jump is held back.
            float relief = EffectAggregator.Pct(EffectKind.JumpWeightReliefPct);
            if (relief != 0f)
            {
                // Example: relief 40 scales the tired factor by 0.6, and relief of 100 or more
                // scales it by 0.
                float factor = 1f - relief / 100f;
                if (factor < 0f) factor = 0f;
                player.m_jumpForceTiredFactor = baseline.JumpTiredFactor * factor;
                return;
            }
            // With no relief the captured value is written back, which also undoes an earlier
            // relief.
            player.m_jumpForceTiredFactor = baseline.JumpTiredFactor;
        }

        /// <summary>
        /// A zero percent returns the value unchanged; otherwise it scales by 1 + percent/100, with
        /// anything negative held at 0, so -150% gives 0.
        /// </summary>
        private static float Scale(float baseValue, float percent)
        {
            if (percent == 0f) return baseValue;
            float scaled = baseValue * (1f + percent / 100f);
            return scaled < 0f ? 0f : scaled;
        }
    }
}
