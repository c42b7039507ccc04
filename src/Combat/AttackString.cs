/*
 * Works out per-swing damage and stamina multipliers for a repeating three-beat attack string.
 * LinkAt takes a combo position, which is read from the combo counter through Position rather than
 * stored here, and folds it onto beat 1, 2 or 3. It scales the bonus by skill level and by the
 * style's escalation and economy weights. Beat one is plain, beat two adds a little damage and
 * trims stamina, and beat three is a finisher with more damage and a fixed stamina surcharge.
 */
using Seldenor.Config;
using UnityEngine;

namespace Seldenor.Combat
{
    /// <summary>
    /// One link of an attack string.
    /// </summary>
    internal struct StringLink
    {
        internal float Damage;
        internal float Stamina;
        internal bool IsFinisher;

        /// <summary>
        /// Approximately lets float noise near 1 still count as neutral; a finisher is never
        /// neutral, even when its numbers are both 1.
        /// </summary>
        internal bool IsNeutral => Mathf.Approximately(Damage, 1f)
                                && Mathf.Approximately(Stamina, 1f)
                                && !IsFinisher;

        /// <summary>
        /// IsFinisher is left at its default of false, so this link changes nothing.
        /// </summary>
        internal static readonly StringLink Neutral = new StringLink { Damage = 1f, Stamina = 1f };
    }

    /// <summary>
    /// How an attack string weighs a link: the damage it gives and what it
    /// costs.
    /// </summary>
    internal struct AttackStyleWeight
    {
        internal float Escalation;
        internal float Economy;

        /// <summary>
        /// Weights of 1 apply the base coefficients in LinkAt unchanged.
        /// </summary>
        internal static readonly AttackStyleWeight Even =
            new AttackStyleWeight { Escalation = 1f, Economy = 1f };
    }

    /// <summary>
    /// The sequencing itself. Where it sits in the chain is NOT held here: the
    /// combo counter already tracks that.
    /// </summary>
    internal static class AttackString
    {
        internal const int Length = 3;

        /// <summary>
        /// The link the swing in progress gives a skill, or
        /// <see cref="StringLink.Neutral"/> when there is no string to apply.
        /// </summary>
        internal static StringLink LinkAt(int position, float skillLevel, AttackStyleWeight weight)
        {
            // A position of zero or below means no combo is running, and the config switch can
            // turn the whole string off; both give a link that changes nothing.
            if (position <= 0 || !ModConfig.AttackStringsEnabled.Value)
                return StringLink.Neutral;

            // Skill 50 gives a ramp of 0.5; skill 150 is clamped to 1 and a negative level to 0,
            // so bonuses never grow past their level-100 size.
            float ramp = Mathf.Clamp01(skillLevel / 100f);
            // Folds any positive position onto 1..3: position 4 gives ((4-1)%3)+1 = 1 and position
            // 5 gives 2, so the string repeats every three swings.
            int beat = ((position - 1) % Length) + 1;

            switch (beat)
            {
                case 1:
                    return StringLink.Neutral;

                // At skill 50 with even weights: damage 1 + 0.10*0.5 = 1.05 and stamina 1 -
                // 0.20*0.5 = 0.9.
                case 2:
                    return new StringLink
                    {
                        Damage  = 1f + 0.10f * ramp * weight.Escalation,
                        Stamina = 1f - 0.20f * ramp * weight.Economy
                    };

                // Beat is always 1 to 3, so only beat three reaches here. At skill 100 with even
                // weights, damage is 1.35, while stamina is 1.1 whatever the skill or weight.
                default:
                    return new StringLink
                    {
                        Damage     = 1f + 0.35f * ramp * weight.Escalation,
                        Stamina    = 1.1f,
                        IsFinisher = true
                    };
            }
        }

        /// <summary>
        /// The combo counter's current count.
        /// </summary>
        internal static int Position => Effects.Handlers.ComboCounter.Current;

        /// <summary>
        /// True when the next link will be the finisher rather than
        /// just stronger.
        /// </summary>
        internal static bool NextFinishes => Position % Length + 1 == Length;
    }
}
