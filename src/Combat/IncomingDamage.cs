/*
 * Applies a player's defensive perks to a hit, in the fixed order set by Apply. A deflect roll can
 * zero the hit and stop everything else. Otherwise, thorns reflect a share of the damage as dealt,
 * the damage-taken percentage scales the hit, and the cap limits the total to a share of max
 * health. ForgiveShortFall is a separate check for fall hits that zeroes them when they are small
 * enough.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using Seldenor.Config;
using Seldenor.Effects;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Combat
{
    /// <summary>
    /// Everything a perk does to damage taken, in one place.
    /// </summary>
    /// <remarks>
    /// The order is fixed: a deflected hit stops here, otherwise thorns, then the reduction,
    /// then the cap.
    /// </remarks>
    internal static class IncomingDamage
    {
        internal static void Apply(Player player, HitData hit)
        {
            if (player == null || hit == null) return;

            // A deflected hit is already zero, so thorns, reduction and cap would have nothing
            // left to act on.
            if (Deflected(player, hit)) return;

            // Thorns runs before Reduce, so the reflection is based on the hit as the attacker
            // dealt it, not on what remains after the player's reduction.
            Thorns(player, hit);
            Reduce(hit);
            // The cap runs last, so it bounds what is left after the reduction.
            Cap(player, hit);
        }

        private static bool Deflected(Player player, HitData hit)
        {
            float pct = EffectAggregator.Pct(EffectKind.DeflectChancePct);
            if (pct <= 0f) return false;
            // With pct 15, the hit is deflected when the roll lands at 15 or below out of 100; at
            // 100 or more it is always deflected.
            if (UnityEngine.Random.value * 100f > pct) return false;

            hit.m_damage.Modify(0f);
            // The push is cleared as well, so a deflected hit neither hurts nor knocks back.
            hit.m_pushForce = 0f;

            player.Message(MessageHud.MessageType.TopLeft, "Deflected");
            TriggerBus.Fire(TriggerKind.Blocked, new TriggerContext { Hit = hit });
            return true;
        }

        private static void Thorns(Player player, HitData hit)
        {
            float pct = EffectAggregator.Pct(EffectKind.ThornsPct);
            if (pct <= 0f) return;

            Character attacker = hit.GetAttacker();
            // A hit without an attacker, or from the player itself, reflects nothing.
            if (attacker == null || attacker == player) return;

            // A 40-point hit at 25% sends 10 back.
            float reflected = hit.GetTotalDamage() * pct / 100f;
            if (reflected <= 0f) return;

            // Blunt, whatever weapon was used, and it can be neither dodged nor blocked.
            var back = new HitData();
            back.m_damage.m_blunt = reflected;
            back.m_point = attacker.transform.position;
            back.m_dir = (attacker.transform.position - player.transform.position).normalized;
            back.SetAttacker(player);
            back.m_dodgeable = false;
            back.m_blockable = false;

            attacker.Damage(back);

            Log.Debug("Thorns returned " + reflected.ToString("0.0") + ".");
        }

        private static void Reduce(HitData hit)
        {
            float pct = EffectAggregator.Pct(EffectKind.DamageTakenPct);
            if (pct == 0f) return;

            // Clamped at zero.
            float m = 1f + pct / 100f;
            // -30% scales damage by 0.7, -120% would give -0.2 and is clamped to 0, and a positive
            // percentage increases damage.
            hit.m_damage.Modify(m < 0f ? 0f : m);
        }

        private static void Cap(Player player, HitData hit)
        {
            float pct = EffectAggregator.Pct(EffectKind.DamageCapPct);
            if (pct <= 0f) return;

            float maxHealth = player.GetMaxHealth();
            // A max health of 120 at 25% caps hits at 30; a 60-point hit is then scaled by 0.5,
            // which keeps the ratio between its damage types.
            float cap = maxHealth * pct / 100f;
            if (cap <= 0f) return;

            float total = hit.GetTotalDamage();
            if (total <= cap) return;

            hit.m_damage.Modify(cap / total);
            Log.Debug("Capped a " + total.ToString("0") + " hit to " + cap.ToString("0") + ".");
        }

        internal static bool ForgiveShortFall(HitData hit)
        {
            // Only fall hits are considered; anything else returns false and is untouched.
            if (hit == null || hit.m_hitType != HitData.HitType.Fall) return false;

            float grace = EffectAggregator.Pct(EffectKind.FallGraceMetres);
            if (grace <= 0f) return false;

            // A fall is forgiven when its damage is no more than the square of the grace.
            float limit = grace * grace;
            // A grace of 3 forgives falls dealing up to 9 damage. The true result tells the caller
            // the hit was cleared.
            if (hit.GetTotalDamage() > limit) return false;

            hit.m_damage.Modify(0f);
            return true;
        }

    }
}
