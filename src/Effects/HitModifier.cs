using System;
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using UnityEngine;

namespace Seldenor.Effects
{
    /// <summary>One conditional hit rule, on damage we are dealing. Data,
    /// not code, and checked when the hit is applied, because only there is
    /// the target actually known.</summary>
    sealed class HitModifier
    {
        internal HitConditionKind When;
        internal HitField Field;
        internal float ConditionValue;
        internal string ConditionText = string.Empty;
        internal float[] Values = new float[0];
        internal string NodeId = string.Empty;
        internal Skills.SkillType Skill;

        internal float ValueAt(int rank)
        {
            if (Values.Length == 0 || rank <= 0) { return 0f; }
            return rank < Values.Length ? Values[rank - 1] : Values[Values.Length - 1];
        }
    }

    /// <summary>The conditions a hit can be checked against: facts about the
    /// target and the player's distance to it.</summary>
    internal static class HitConditions
    {
        private static readonly Dictionary<string, HitConditionKind> Names =
            new Dictionary<string, HitConditionKind>(StringComparer.OrdinalIgnoreCase)
        {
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
            { "target_closer_than", HitConditionKind.TargetCloserThan }
        };

        internal static bool TryParse(string name, out HitConditionKind kind)
        {
            return Names.TryGetValue(name ?? string.Empty, out kind);
        }

        private static readonly Dictionary<string, HitField> FieldNames =
            new Dictionary<string, HitField>(StringComparer.OrdinalIgnoreCase)
        {
            { "damage", HitField.Damage },
            { "stagger", HitField.Stagger },
            { "knockback", HitField.Knockback },
            { "lifesteal", HitField.Lifesteal },
            { "unblockable", HitField.Unblockable },
            { "backstab", HitField.Backstab }
        };

        internal static bool TryParseField(string name, out HitField field)
        {
            return FieldNames.TryGetValue(name ?? string.Empty, out field);
        }

        /// <summary>How strongly the condition holds against this target -
        /// 0 or 1 for a fact, a 0-1 fraction where the condition gives the
        /// bonus: missing health reaches its full bonus only as the target
        /// nears death.</summary>
        internal static float Factor(HitModifier modifier, Character target)
        {
            if (target == null) { return 0f; }
            switch (modifier.When)
            {
                case HitConditionKind.Any:
                    return 1f;
                case HitConditionKind.TargetStaggered:
                    return target.IsStaggering() ? 1f : 0f;
                case HitConditionKind.TargetHealthBelow:
                    return target.GetHealthPercentage() * 100f < modifier.ConditionValue ? 1f : 0f;
                case HitConditionKind.TargetHealthAbove:
                    return target.GetHealthPercentage() * 100f > modifier.ConditionValue ? 1f : 0f;
                case HitConditionKind.TargetMissingHealth:
                    return Mathf.Clamp01(1f - target.GetHealthPercentage());
                case HitConditionKind.TargetIsBoss:
                    return target.IsBoss() ? 1f : 0f;
                case HitConditionKind.TargetIsPlayer:
                    return target.IsPlayer() ? 1f : 0f;
                case HitConditionKind.TargetBlocking:
                    return target.IsBlocking() ? 1f : 0f;
                case HitConditionKind.TargetHasStatus:
                    return HasStatus(target, modifier.ConditionText) ? 1f : 0f;
                case HitConditionKind.TargetFartherThan:
                    return Distance(target) > modifier.ConditionValue ? 1f : 0f;
                case HitConditionKind.TargetCloserThan:
                    return Distance(target) <= modifier.ConditionValue ? 1f : 0f;
                default:
                    return 0f;
            }
        }

        private static float Distance(Character target)
        {
            Player local = Player.m_localPlayer;
            return local == null ? 0f : Vector3.Distance(local.transform.position, target.transform.position);
        }

        private static bool HasStatus(Character target, string fragment)
        {
            if (string.IsNullOrEmpty(fragment)) { return false; }
            SEMan man = target.GetSEMan();
            if (man == null) { return false; }
            List<StatusEffect> statuses = man.GetStatusEffects();
            if (statuses == null) { return false; }
            foreach (StatusEffect status in statuses)
            {
                if (status != null && status.m_name != null &&
                    status.m_name.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Allocated nodes' conditional hit modifiers, active only while the
    /// condition really holds - every hit that does not match is left
    /// untouched.
    /// </summary>
    static class HitModifierDriver
    {
        private static readonly Dictionary<string, List<HitModifier>> ByNode =
            new Dictionary<string, List<HitModifier>>();

        internal static int ModifierCount { get; private set; }

        /// <summary>Reads the catalog's nodes that declare any.</summary>
        internal static void Rebuild()
        {
            ByNode.Clear();
            ModifierCount = 0;
            foreach (PerkTree tree in PerkDatabase.Trees.Values)
            {
                foreach (PerkNode node in tree.Nodes)
                {
                    if (node.HitModifiers == null || node.HitModifiers.Count == 0) { continue; }
                    ByNode[node.Id] = node.HitModifiers;
                    ModifierCount += node.HitModifiers.Count;
                }
            }
        }

        /// <summary>Applies every satisfied modifier to one outgoing hit and
        /// returns the summed unblockable chance.</summary>
        internal static float Apply(Character target, HitData hit, PerkState state)
        {
            if (ByNode.Count == 0 || target == null || hit == null || state == null) { return 0f; }
            // Unblockable chance is not applied here: its total is handed
            // back so the caller can decide whether the blow goes through.
            float damagePct = 0f;
            float staggerPct = 0f;
            float knockbackPct = 0f;
            float lifestealPct = 0f;
            float unblockablePct = 0f;
            float backstabPct = 0f;
            foreach (KeyValuePair<string, List<HitModifier>> entry in ByNode)
            {
                int rank = state.GetRank(entry.Key);
                if (rank <= 0) { continue; }
                foreach (HitModifier modifier in entry.Value)
                {
                    if (modifier.Skill != Skills.SkillType.None && modifier.Skill != hit.m_skill) { continue; }
                    float factor = HitConditions.Factor(modifier, target);
                    if (factor <= 0f) { continue; }
                    float delta = modifier.ValueAt(rank) * factor;
                    switch (modifier.Field)
                    {
                        case HitField.Stagger:
                            staggerPct += delta;
                            break;
                        case HitField.Knockback:
                            knockbackPct += delta;
                            break;
                        case HitField.Lifesteal:
                            lifestealPct += delta;
                            break;
                        case HitField.Unblockable:
                            unblockablePct += delta;
                            break;
                        case HitField.Backstab:
                            backstabPct += delta;
                            break;
                        default:
                            damagePct += delta;
                            break;
                    }
                }
            }
            if (damagePct != 0f)
            {
                // The clamp keeps a harsh negative weighting from inverting
                // the hit - damage lands on zero at worst, never healing
                // through the back door.
                float multiplier = 1f + damagePct / 100f;
                hit.m_damage.Modify(multiplier < 0f ? 0f : multiplier);
            }
            if (staggerPct != 0f) { hit.m_staggerMultiplier = Scale(hit.m_staggerMultiplier, staggerPct); }
            // Only a real backstab (above the neutral 1x) is rescaled.
            if (backstabPct != 0f && hit.m_backstabBonus > 1f) { hit.m_backstabBonus = Scale(hit.m_backstabBonus, backstabPct); }
            if (knockbackPct != 0f) { hit.m_pushForce = Scale(hit.m_pushForce, knockbackPct); }
            if (lifestealPct != 0f)
            {
                // Only a positive return is added.
                float heal = hit.GetTotalDamage() * lifestealPct / 100f;
                if (heal > 0f) { hit.m_healthReturn += heal; }
            }
            return unblockablePct;
        }

        private static float Scale(float value, float percent)
        {
            // Clamped at zero like the damage multiplier, so a negative
            // effect only ever shaves the value down.
            float scaled = value * (1f + percent / 100f);
            return scaled < 0f ? 0f : scaled;
        }

        /// <summary>True when the catalog gives the node any hit modifiers.</summary>
        internal static bool Implements(string nodeId)
        {
            return ByNode.ContainsKey(nodeId);
        }
    }
}
