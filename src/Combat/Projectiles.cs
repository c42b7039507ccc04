/*
 * Patches Projectile.Setup for shots whose owner is the local player, using effect totals for the
 * shot's skill. Before Setup runs it scales the incoming velocity and the hit's damage. After
 * Setup it scales the projectile's gravity and may make it stop only on terrain. The session
 * counter records shots changed in either step.
 */
using HarmonyLib;
using Seldenor.Effects;
using UnityEngine;

namespace Seldenor.Combat
{
    // Shapes the local player's shots as they are set up: speed and damage
    // before, drop and pierce-through once the projectile exists.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    internal static class Projectiles
    {
        internal static int ShotsShapedThisSession { get; private set; }

        private static bool IsOurs(Character owner) =>
            owner != null && owner == Player.m_localPlayer;

        /// <summary>
        /// Velocity is passed by ref, so the scaled value is the one Setup receives.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(Character owner, ref Vector3 velocity, HitData hitData, out bool __state)
        {
            // Whether this step changed the shot, for the postfix's count.
            __state = false;
            if (!IsOurs(owner) || hitData == null) return;
            Skills.SkillType skill = hitData.m_skill;

            float speed = EffectAggregator.Pct(EffectKind.ProjectileSpeedPct, skill);
            if (speed != 0f)
            {
                // Example: +20% speed multiplies velocity by 1.2; -100% or lower gives a factor of
                // 0, which stops the shot.
                float factor = 1f + speed / 100f;
                velocity = velocity * (factor < 0f ? 0f : factor);
                __state = true;
            }

            float damage = EffectAggregator.Pct(EffectKind.ProjectileDamagePct, skill);
            if (damage != 0f)
            {
                float factor = 1f + damage / 100f;
                // Every damage type on the hit is scaled by the same factor, held at 0 or above.
                hitData.m_damage.Modify(factor < 0f ? 0f : factor);
                __state = true;
            }
        }

        /// <summary>
        /// Runs after Setup, so it changes the projectile object itself rather than the arguments.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(Projectile __instance, Character owner, HitData hitData, bool __state)
        {
            if (__instance == null || !IsOurs(owner) || hitData == null) return;
            Skills.SkillType skill = hitData.m_skill;
            bool shaped = __state;

            // A shot with no gravity has no drop to change.
            float drop = EffectAggregator.Pct(EffectKind.ProjectileDropPct, skill);
            if (drop != 0f && __instance.m_gravity != 0f)
            {
                float factor = 1f + drop / 100f;
                // Example: -30% drop multiplies gravity by 0.7.
                __instance.m_gravity *= factor < 0f ? 0f : factor;
                shaped = true;
            }

            float pierce = EffectAggregator.Pct(EffectKind.ProjectilePiercePct, skill);
            // Example: 30 pierce is a 30% roll on each shot; 100 or more always applies and skips
            // the roll.
            if (pierce > 0f && (pierce >= 100f || Random.Range(0f, 100f) < pierce))
            {
                __instance.m_onlyStopOnTerrain = true;
                shaped = true;
            }

            // Counts a shot once, even when several of speed, damage, drop and pierce applied.
            if (shaped) ShotsShapedThisSession++;
        }
    }
}
