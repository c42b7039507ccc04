/*
 * Runs once before every Character.Damage call and passes the hit to each of the mod's combat
 * handlers in a fixed sequence. Damage to the local player takes the incoming path and ends there.
 * Damage the local player deals with a skill-carrying hit takes the outgoing path. Both paths stop
 * early until PerkState.Current reports Ready. Because this is a prefix, each handler can still
 * change the HitData before the game applies it, and later handlers see what earlier ones changed.
 */
using HarmonyLib;
using Seldenor.Combat;
using Seldenor.Core;
using Seldenor.Effects;
using Seldenor.Effects.Handlers;
using Seldenor.Martial;
using Seldenor.Styles;
using Seldenor.Util;

namespace Seldenor.Progression
{
    /// <summary>
    /// The one prefix on <c>Character.Damage</c> every combat effect hangs off.
    ///
    /// <para>
    /// One dispatcher makes the ordering of the effects the order of the calls
    /// below. Adding an effect is adding one line.
    /// </para>
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    internal static class OnHitDispatcher
    {
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Normal)]
        private static void Prefix(Character __instance, HitData hit)
        {
            if (hit == null || __instance == null)
            {
                return;
            }

            // The local player serves both as the possible victim and as the attacker whose hits
            // are processed. With no local player, nothing is done.
            var player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            var state = PerkState.Current;
            // Until the perk state is ready neither path runs, so early hits pass through
            // unchanged.
            if (!state.Ready)
            {
                return;
            }

            if (__instance == player)
            {
                // When ForgiveShortFall returns true, the hit goes to the game without the
                // incoming modifiers or riders.
                if (IncomingDamage.ForgiveShortFall(hit))
                {
                    return;
                }
                IncomingDamage.Apply(player, hit);

                // The riders see the hit after Apply has changed it.
                StrikeRiders.Incoming(hit);
                // Returning here keeps a hit on the local player out of the outgoing handlers,
                // even when the attacker check below would also match it.
                return;
            }

            // Only hits the local player dealt go further. Hits from any other attacker return
            // here.
            if (hit.GetAttacker() != player)
            {
                return;
            }

            // Hits that carry no skill are left alone.
            if (hit.m_skill == Skills.SkillType.None)
            {
                return;
            }

            // The combo is advanced before any handler runs, so AttackStringDriver gets a count
            // that includes this hit.
            var combo = ComboCounter.Advance(hit.m_skill);

            StyleDirector.Apply(__instance, hit);
            AttackStringDriver.Apply(player, hit, combo);
            // Third Cut (kn6): a percent bonus on the finisher of each knife string.
            float finisher = hit.m_skill == Skills.SkillType.Knives ? AttackStringDriver.BonusForNode("kn6", combo) : 0f;
            if (finisher > 0f) hit.m_damage.Modify(1f + finisher / 100f);

            // The total returned by HitModifierDriver is what StrikeRiders.Outgoing uses, so the
            // riders come after all modifiers.
            var total = HitModifierDriver.Apply(__instance, hit, state);
            StrikeRiders.Outgoing(hit, total);
            GripTraining.OnHit(player, hit);

            TriggerBus.Fire(TriggerKind.Hit, new TriggerContext { Target = __instance, Hit = hit, Skill = hit.m_skill });
            // The damage has not been applied yet, so this reads the target's stagger state from
            // before this hit lands.
            if (__instance.IsStaggering())
            {
                TriggerBus.Fire(TriggerKind.TargetStaggered, new TriggerContext { Target = __instance, Hit = hit, Skill = hit.m_skill });
            }

            // Uses the total damage as the handlers above have modified it.
            TorchAndShieldSkills.OnHitWith(player, player.GetCurrentWeapon(), hit.GetTotalDamage());
            OffhandStrike.OnMainHandHit(player, __instance, hit);

            Afflictions.FromHit(__instance, hit, state);

            PerkHandlerRegistry.Hit(__instance, hit, state);

            // Splash comes last, after every other handler has had the hit.
            Splash.FromHit(player, __instance, hit, state);
        }
    }
}
