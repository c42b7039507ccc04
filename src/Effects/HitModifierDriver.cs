/*
 * Turns data-defined hit modifiers into changes on a HitData. Rebuild indexes every perk node that
 * carries modifiers. Apply then walks that index on each hit: it reads each node's live rank,
 * filters by skill and hit condition, and sums the rank values into one total per field before
 * writing them onto the hit. Ranks are read on every call, so only a change to perk data needs a
 * fresh Rebuild. Until Rebuild has run, Apply does nothing and returns zero.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using UnityEngine;

namespace Seldenor.Effects;

/// <summary>
/// Applies data-defined hit modifiers from the allocated perks, read live on every swing, so a
/// respec changes the next hit too.
/// </summary>
internal static class HitModifierDriver
{
    /// <summary>
    /// Maps a node id to that node's modifier list. Only nodes with at least one modifier are kept,
    /// so an empty index means there are no data-driven modifiers at all.
    /// </summary>
    private static readonly Dictionary<string, List<HitModifier>> ByNode = new Dictionary<string, List<HitModifier>>();

    internal static int ModifierCount { get; private set; }

    internal static void Rebuild()
    {
        // Cleared first so that a node whose modifiers were removed from the data drops out
        // instead of lingering.
        ByNode.Clear();
        ModifierCount = 0;

        foreach (PerkTree tree in PerkDatabase.Trees.Values)
        {
            foreach (PerkNode node in tree.Nodes)
            {
                if (node.HitModifiers == null || node.HitModifiers.Count == 0)
                {
                    continue;
                }

                ByNode[node.Id] = node.HitModifiers;
                ModifierCount += node.HitModifiers.Count;
            }
        }
    }

    /// <summary>
    /// Applies every allocated modifier to a hit. Returns the summed unblockable percentage.
    /// </summary>
    internal static float Apply(Character target, HitData hit, PerkState state)
    {
        if (ByNode.Count == 0 || target == null || hit == null || state == null)
        {
            return 0f;
        }

        float damagePercent = 0f;
        float staggerPercent = 0f;
        float knockbackPercent = 0f;
        float lifestealPercent = 0f;
        float unblockable = 0f;
        float backstab = 0f;

        foreach (KeyValuePair<string, List<HitModifier>> entry in ByNode)
        {
            // Unallocated nodes are skipped. When several allocated nodes add to the same field,
            // their values simply sum.
            int rank = state.GetRank(entry.Key);
            if (rank <= 0)
            {
                continue;
            }

            foreach (HitModifier modifier in entry.Value)
            {
                // A modifier whose skill is SkillType.None applies to every skill.
                if (modifier.Skill != Skills.SkillType.None && modifier.Skill != hit.m_skill)
                {
                    continue;
                }

                // A factor of zero or less means the hit condition does not hold. Any other factor
                // scales the rank value, so 0.5 halves it.
                float factor = HitConditions.Factor(modifier, target);
                if (factor <= 0f)
                {
                    continue;
                }

                float percent = modifier.ValueAt(rank) * factor;

                switch (modifier.Field)
                {
                    case HitField.Stagger:
                        staggerPercent += percent;
                        break;

                    case HitField.Knockback:
                        knockbackPercent += percent;
                        break;

                    case HitField.Lifesteal:
                        lifestealPercent += percent;
                        break;

                    case HitField.Unblockable:
                        unblockable += percent;
                        break;

                    case HitField.Backstab:
                        backstab += percent;
                        break;

                    // Any field without its own case, damage included, adds to the damage
                    // percentage.
                    default:
                        damagePercent += percent;
                        break;
                }
            }
        }

        if (damagePercent != 0f)
        {
            // Damage is modified before lifesteal is worked out below, so a damage bonus also
            // raises the health returned.
            hit.m_damage.Modify(SafeMultiplier(damagePercent));
        }

        if (staggerPercent != 0f)
        {
            hit.m_staggerMultiplier = Scale(hit.m_staggerMultiplier, staggerPercent);
        }

        // A hit carrying the neutral 1x backstab bonus is left alone, so the percentage only grows
        // a real backstab.
        if (backstab != 0f && CanScaleBackstab(hit.m_backstabBonus))
        {
            hit.m_backstabBonus = Scale(hit.m_backstabBonus, backstab);
        }

        if (knockbackPercent != 0f)
        {
            hit.m_pushForce = Scale(hit.m_pushForce, knockbackPercent);
        }

        if (lifestealPercent != 0f)
        {
            // Example: 50 total damage with 10 percent lifesteal adds 5 to the health returned. A
            // negative total is dropped by the check below.
            float healed = hit.GetTotalDamage() * lifestealPercent / 100f;
            if (healed > 0f)
            {
                hit.m_healthReturn += healed;
            }
        }

        // Unblockable is only summed and returned here; applying it is left to the caller.
        return unblockable;
    }

    internal static float SafeMultiplier(float percent)
    {
        // Converts a percentage to a multiplier floored at zero: +20 gives 1.2, -50 gives 0.5, and
        // -150 gives 0 rather than -0.5.
        float value = 1f + (percent / 100f);
        return value < 0f ? 0f : value;
    }

    /// <summary>
    /// Only a backstab bonus above the neutral 1x is rescaled.
    /// </summary>
    internal static bool CanScaleBackstab(float current)
    {
        return current > 1f;
    }

    private static float Scale(float value, float percent)
    {
        // Uses the same formula as SafeMultiplier but applies it to a value: push force 10 with
        // +30 becomes 13. A result below zero is clamped to 0.
        float scaled = value * (1f + (percent / 100f));
        return scaled < 0f ? 0f : scaled;
    }

    internal static bool Implements(string nodeId)
    {
        // True only for nodes indexed by the last Rebuild.
        return ByNode.ContainsKey(nodeId);
    }
}
