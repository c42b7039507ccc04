/*
 * Adjusts a HitData before it is delivered, using effect totals for the hit's skill. Outgoing
 * rolls for unblockable and scales stagger, knockback and backstab. It then sets life and eitr
 * return from the damage total. Incoming scales only the knockback a hit on the bearer carries.
 */
using Seldenor.Effects;
using UnityEngine;

namespace Seldenor.Combat
{
    // The riders a perk can put on a blow of its own, and on the ones that
    // reach its owner, applied to the hit before it is delivered.
    internal static class StrikeRiders
    {
        // Called on the hit the damage path is about to deliver.
        //
        // `extraUnblockableChance` is added to the unblockable roll from the
        // effect lines.
        internal static void Outgoing(HitData hit, float extraUnblockableChance)
        {
            if (hit == null) return;
            Skills.SkillType skill = hit.m_skill;

            // The caller's extra chance is added to the effect-line chance before a single roll.
            Guard.ApplyUnblockable(hit,
                EffectAggregator.Pct(EffectKind.UnblockableChancePct, skill)
                + extraUnblockableChance);

            float stagger = EffectAggregator.Pct(EffectKind.StaggerPowerPct, skill);
            if (stagger != 0f) hit.m_staggerMultiplier = Scale(hit.m_staggerMultiplier, stagger);

            float knockback = EffectAggregator.Pct(EffectKind.KnockbackPowerPct, skill);
            if (knockback != 0f) hit.m_pushForce = Scale(hit.m_pushForce, knockback);

            float backstab = EffectAggregator.Pct(EffectKind.BackstabPct, skill);
            if (backstab != 0f) hit.m_backstabBonus = Scale(hit.m_backstabBonus, backstab);

            // Damage is not changed above, so this total is the damage of the hit as it arrived.
            float total = hit.GetTotalDamage();
            if (total <= 0f) return;

            // The life and the eitr drain off what was dealt.
            float leech = EffectAggregator.Pct(EffectKind.LifestealPct, skill);
            // Example: a 50-damage hit with 10% lifesteal adds 5 to the health returned.
            if (leech > 0f) hit.m_healthReturn += total * leech / 100f;

            float steal = EffectAggregator.Pct(EffectKind.EitrStealPct, skill);
            if (steal > 0f) hit.m_eitrAdd += total * steal / 100f;
        }

        // Called on a hit that reaches the bearer: scales the knockback taken.
        internal static void Incoming(HitData hit)
        {
            if (hit == null) return;
            float pct = EffectAggregator.Pct(EffectKind.KnockbackTakenPct);
            if (pct != 0f) hit.m_pushForce = Scale(hit.m_pushForce, pct);
        }

        /// <summary>
        /// Unlike the percent == 0 guards at the call sites, this always multiplies; -100% or lower
        /// gives 0.
        /// </summary>
        private static float Scale(float value, float percent)
        {
            float scaled = value * (1f + percent / 100f);
            return scaled < 0f ? 0f : scaled;
        }
    }
}
