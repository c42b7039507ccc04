/*
 * Holds the per-hit modifiers a perk defines and decides, at the moment of a hit, how much of each
 * applies against the struck character. HitModifier stores the parsed condition, the hit field it
 * changes and its per-rank values. HitConditions parses condition and field names through
 * case-insensitive tables, and Factor returns a weight from 0 to 1 for one modifier against one
 * target. Every test reads the target's live state when called: health, stagger, blocking, boss or
 * player flags, AI alert state, status effects and distance to the local player. Nothing is cached
 * between hits.
 */
using System;
using System.Collections.Generic;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Effects {
    using Skills = global::Skills.SkillType;

    /// <summary>
    /// One hit modifier a perk contributes, valid only while the struck target
    /// meets a condition. The target is the opponent - a monster or another
    /// player - read fresh on every hit, so nothing goes stale standing still.
    /// </summary>
    internal sealed class HitModifier {
        /// <summary>
        /// Which target test Factor runs; a kind without a case in Factor always yields 0.
        /// </summary>
        internal HitConditionKind When;
        internal HitField Field;
        /// <summary>
        /// Threshold in percent for the health tests and in world distance for the distance tests.
        /// </summary>
        internal float ConditionValue;
        /// <summary>
        /// For TargetHasStatus, the fragment searched for in the target's status effect names.
        /// </summary>
        internal string ConditionText = string.Empty;
        internal Skills Skill;

        /// <summary>The modifier's value per rank.</summary>
        internal float[] Values = new float[0];

        internal float ValueAt(int rank) {
            // Same rank rule as EffectSpec.ValueAt: an empty array or a rank of 0 or below gives
            // 0.
            if (Values.Length == 0 || rank <= 0) { return 0f; }
            // With values [10, 20], rank 1 gives 10, and rank 2 or any higher rank gives 20.
            return rank < Values.Length ? Values[rank - 1] : Values[Values.Length - 1];
        }

        /// <summary>
        /// The perk node this modifier came from.
        /// </summary>
        internal string NodeId = string.Empty;
    }

    /// <summary>
    /// Evaluates hit modifiers' conditions. Nothing is summed here; a
    /// condition is evaluated against the actual target at the moment of the
    /// hit.
    /// </summary>
    internal static class HitConditions {
        /// <summary>
        /// Parses a hit condition name from the perk JSON.
        /// </summary>
        internal static bool TryParse(string name, out HitConditionKind kind) {
            // Null becomes an empty string so the lookup cannot throw on a null key.
            return Names.TryGetValue(name ?? string.Empty, out kind);
        }

        internal static bool TryParseField(string name, out HitField field) {
            return FieldNames.TryGetValue(name ?? string.Empty, out field);
        }

        internal static float Factor(HitModifier modifier, Character target) {
            // A missing target makes every modifier contribute nothing, Any included.
            if (target == null) { return 0f; }
            switch (modifier.When) {
                case HitConditionKind.Any:             return 1f;
                case HitConditionKind.TargetStaggered: return target.IsStaggering() ? 1f : 0f;
                case HitConditionKind.TargetHealthBelow:
                    // The health fraction is scaled to percent: at 0.25 health and a threshold of
                    // 30, 25 < 30, so the factor is 1.
                    return target.GetHealthPercentage() * 100f < modifier.ConditionValue ? 1f : 0f;
                case HitConditionKind.TargetHealthAbove:
                    return target.GetHealthPercentage() * 100f > modifier.ConditionValue ? 1f : 0f;
                case HitConditionKind.TargetMissingHealth:
                    // The only graded case: a target at 30% health gives 0.7 and a full-health
                    // target 0. Clamp01 keeps the result inside 0 to 1.
                    return Mathf.Clamp01(1f - target.GetHealthPercentage());
                case HitConditionKind.TargetIsBoss:    return target.IsBoss() ? 1f : 0f;
                case HitConditionKind.TargetIsPlayer:  return target.IsPlayer() ? 1f : 0f;
                case HitConditionKind.TargetBlocking:  return target.IsBlocking() ? 1f : 0f;
                case HitConditionKind.TargetHasStatus: return HasStatus(target, modifier.ConditionText) ? 1f : 0f;
                case HitConditionKind.TargetFartherThan:
                    // Farther is strict while closer includes equality, so a target at exactly the
                    // threshold counts as close. With no local player Distance is 0, which fails
                    // FartherThan and passes CloserThan for any threshold of 0 or more.
                    return Distance(target) > modifier.ConditionValue ? 1f : 0f;
                case HitConditionKind.TargetCloserThan:
                    return Distance(target) <= modifier.ConditionValue ? 1f : 0f;
                // Not yet alerted: the target does not know you are there.
                case HitConditionKind.TargetUnaware:
                    return Unaware(target) ? 1f : 0f;
                default: return 0f;
            }
        }

        /// <summary>
        /// True when the target has an AI that is not alerted.
        /// </summary>
        internal static bool Unaware(Character target) {
            // A null target, or one whose GetBaseAI returns null, never counts as unaware.
            if (target == null) { return false; }
            BaseAI ai = target.GetBaseAI();
            return ai != null && !ai.IsAlerted();
        }

        private static float Distance(Character target) {
            // Distance is measured from the local player, whoever dealt the hit.
            Player player = Player.m_localPlayer;
            return player == null
                ? 0f
                : Vector3.Distance(player.transform.position, target.transform.position);
        }

        /// <summary>Matches any active status effect whose name contains the
        /// fragment, case-insensitively - "poison" catches any poison density,
        /// so the perk does not have to list every variant.</summary>
        private static bool HasStatus(Character target, string fragment) {
            // A null or empty fragment never matches.
            if (string.IsNullOrEmpty(fragment)) { return false; }
            SEMan seMan = target.GetSEMan();
            // A null SEMan or a null status list counts as having no status.
            System.Collections.Generic.List<StatusEffect> status = seMan?.GetStatusEffects();
            if (status == null) { return false; }
            foreach (StatusEffect effect in status) {
                // Null entries and effects without a name are skipped; any other name containing
                // the fragment in any case matches.
                if (!ReferenceEquals(effect, null) && effect.m_name != null
                    && effect.m_name.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Condition names for hit modifiers, matched regardless of case; TryParse returns false
        /// for any other name.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, HitConditionKind> Names =
            new System.Collections.Generic.Dictionary<string, HitConditionKind>(System.StringComparer.OrdinalIgnoreCase) {
                { "any", HitConditionKind.Any },
                { "target_staggered", HitConditionKind.TargetStaggered },
                { "target_health_below", HitConditionKind.TargetHealthBelow },
                { "target_health_above", HitConditionKind.TargetHealthAbove },
                { "target_missing_health", HitConditionKind.TargetMissingHealth },
                { "target_is_boss", HitConditionKind.TargetIsBoss },
                { "target_is_player", HitConditionKind.TargetIsPlayer },
                { "target_has_status", HitConditionKind.TargetHasStatus },
                { "target_blocking", HitConditionKind.TargetBlocking },
                { "target_farther_than", HitConditionKind.TargetFartherThan },
                { "target_closer_than", HitConditionKind.TargetCloserThan },
                { "target_unaware", HitConditionKind.TargetUnaware },
            };

        /// <summary>
        /// Field names for hit modifiers, matched regardless of case; TryParseField returns false
        /// for any other name.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, HitField> FieldNames =
            new System.Collections.Generic.Dictionary<string, HitField>(System.StringComparer.OrdinalIgnoreCase) {
                { "damage", HitField.Damage },
                { "stagger", HitField.Stagger },
                { "knockback", HitField.Knockback },
                { "lifesteal", HitField.Lifesteal },
                { "unblockable", HitField.Unblockable },
                { "backstab", HitField.Backstab },
            };
    }
}
