/*
 * Harmony prefix on Character.Damage, run early and before the game applies the hit, and only once
 * the perk state is ready. When the local player is the target, it scales incoming damage and runs
 * the incoming riders. When the local player is the attacker with a skilled hit, it advances the
 * combo, runs the hit drivers in a fixed order, fires triggers, and passes the hit on to the
 * skill, affliction, handler and splash hooks.
 */
namespace Seldenor.Progression
{
    using HarmonyLib;

    using Seldenor.Combat;
    using Seldenor.Core;
    using Seldenor.Effects;
    using Seldenor.Effects.Handlers;
    using Seldenor.Styles;

    /// <summary>
    /// Skill gain and combat triggers, split by who was hit: the local
    /// player taking damage, or the local player dealing it.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    internal static class OnHitDispatcher
    {
        [HarmonyPrefix]
        [HarmonyPriority(Priority.High)]
        private static void Prefix(Character __instance, HitData hit)
        {
            if (hit == null || __instance == null)
            {
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            PerkState state = PerkState.Current;
            // Before the perk state is ready, every hit passes through unchanged.
            if (!state.Ready)
            {
                return;
            }

            if (__instance == player)
            {
                float taken = EffectAggregator.Pct(EffectKind.DamageTakenPct);
                if (taken != 0f)
                {
                    // Worked example: a DamageTakenPct of -25 gives 0.75; -150 gives -0.5, which
                    // becomes 0, so the hit deals no damage.
                    float multiplier = 1f + (taken / 100f);
                    hit.m_damage.Modify(multiplier < 0f ? 0f : multiplier);
                }

                StrikeRiders.Incoming(hit);
                return;
            }

            if (hit.GetAttacker() != player)
            {
                return;
            }

            // Skill-less hits skip everything below, so they never advance the combo.
            if (hit.m_skill == Skills.SkillType.None)
            {
                return;
            }

            // The combo index must be advanced first, because AttackStringDriver needs it.
            int attackIndex = ComboCounter.Advance(hit.m_skill);

            StyleDirector.Apply(__instance, hit);
            AttackStringDriver.Apply(player, hit, attackIndex);
            float modifier = HitModifierDriver.Apply(__instance, hit, state);

            // The outgoing riders receive the modifier returned by HitModifierDriver, so they must
            // run after it.
            StrikeRiders.Outgoing(hit, modifier);

            TriggerBus.Fire(TriggerKind.Hit, new TriggerContext
            {
                Target = __instance,
                Hit = hit,
                Skill = hit.m_skill,
            });

            // The prefix runs before the game applies this hit, so this checks whether the target
            // was already staggering.
            if (__instance.IsStaggering())
            {
                TriggerBus.Fire(TriggerKind.TargetStaggered, new TriggerContext
                {
                    Target = __instance,
                    Hit = hit,
                    Skill = hit.m_skill,
                });
            }

            // Torch mastery grows from use, never through allocation.
            TorchAndShieldSkills.OnHitWith(
                player,
                player.GetCurrentWeapon(),
                hit.GetTotalDamage());

            OffhandStrike.OnMainHandHit(player, __instance, hit);

            Afflictions.FromHit(__instance, hit, state);
            PerkHandlerRegistry.Hit(__instance, hit, state);
            Splash.FromHit(player, __instance, hit, state);
        }
    }
}
