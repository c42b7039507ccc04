/*
 * Applies one beat for the player: spends its stamina, plays its animation, starts its lunge, and
 * unless it is a pure move with no damage, hits its targets. A beat with a radius hits every enemy
 * within it around the player; otherwise the nearest enemy in front within the beat's range. Each
 * hit is a HitData from the player, built from the held weapon's damage times the beat's damage
 * and given to Character.Damage, so it goes through the same outgoing pipeline as a swing.
 */
using System.Collections.Generic;
using HarmonyLib;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Martial
{
    internal static class MartialStrike
    {
        /// <summary>Blunt damage of a bare-handed beat when the hands carry no damage of their own.</summary>
        private const float UnarmedDamage = 6f;

        /// <summary>Push force per point of stagger, and per point of fear.</summary>
        private const float PushPerStagger = 20f;
        private const float PushPerFear = 30f;

        /// <summary>How far off the look a single target may stand: about 70 degrees each side.</summary>
        private const float FrontDot = 0.35f;

        internal static void Resolve(Player player, Kata kata, KataStep step)
        {
            if (player == null || step == null) return;

            player.UseStamina(step.Stamina);
            Play(player, AnimationVocabulary.Resolve(step.Animations));

            Vector3 look = player.GetLookDir();
            look.y = 0f;
            look = look.normalized;
            KataRunner.Lunge(look, step.Lunge, step.Window);

            // A move with no damage only carries the player; its follow-up does the hitting.
            if (step.Kind == StepKind.Move && step.Damage <= 0f) return;

            List<Character> targets = Targets(player, step, look);
            foreach (Character target in targets) Hit(player, target, step);

            Log.Debug($"{kata?.Name}: {step.Name} hit {targets.Count} target(s).");
        }

        private static List<Character> Targets(Player player, KataStep step, Vector3 look)
        {
            List<Character> found = new List<Character>();
            List<Character> near = new List<Character>();
            Vector3 origin = player.transform.position;
            Character.GetCharactersInRange(origin, step.Radius > 0f ? step.Radius : step.Range, near);

            Character best = null;
            float bestDist = float.MaxValue;
            foreach (Character c in near)
            {
                if (c == null || c == player || c.IsDead()) continue;
                if (!BaseAI.IsEnemy(player, c)) continue;
                if (step.Radius > 0f) { found.Add(c); continue; }

                // Without a radius only the nearest enemy in front is struck.
                Vector3 to = c.transform.position - origin;
                to.y = 0f;
                float dist = to.magnitude;
                if (dist > 0.01f && Vector3.Dot(to / dist, look) < FrontDot) continue;
                if (dist >= bestDist) continue;
                best = c;
                bestDist = dist;
            }

            if (best != null) found.Add(best);
            return found;
        }

        private static void Hit(Player player, Character target, KataStep step)
        {
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();

            HitData hit = new HitData();
            if (weapon != null) hit.m_damage = weapon.GetDamage(weapon.m_quality, 1f);
            if (hit.m_damage.GetTotalDamage() <= 0f) hit.m_damage.m_blunt = UnarmedDamage;
            hit.m_damage.Modify(step.Damage);

            hit.m_point = target.GetCenterPoint();
            hit.m_dir = (target.transform.position - player.transform.position).normalized;
            hit.m_pushForce = PushPerStagger * step.Stagger + PushPerFear * step.Fear;
            hit.m_staggerMultiplier = step.Stagger;
            hit.m_blockable = true;
            hit.m_dodgeable = true;
            hit.m_ranged = false;
            hit.m_skill = weapon?.m_shared != null ? weapon.m_shared.m_skillType : Skills.SkillType.Unarmed;
            hit.SetAttacker(player);

            target.Damage(hit);

            if (step.Fear > 0f && !target.IsDead()) Scare(target);
        }

        /// <summary>
        /// A frightened creature drops its target; with the push of the blow it is sent off.
        /// </summary>
        private static void Scare(Character target)
        {
            MonsterAI ai = target.GetComponent<MonsterAI>();
            if (ai == null) return;
            Traverse setTarget = Traverse.Create(ai).Method("SetTarget", new[] { typeof(Character) });
            if (setTarget.MethodExists()) setTarget.GetValue(new object[] { null });
        }

        /// <summary>Fires the trigger on the player's synced animator, when it has one.</summary>
        private static void Play(Player player, string trigger)
        {
            if (string.IsNullOrEmpty(trigger)) return;
            Traverse setTrigger = Traverse.Create(player).Field("m_zanim")
                .Method("SetTrigger", new[] { typeof(string) });
            if (setTrigger.MethodExists()) setTrigger.GetValue(trigger);
        }
    }
}
