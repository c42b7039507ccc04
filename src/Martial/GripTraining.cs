/*
 * Raises the three grip skills from the local player's landed hits: one hand, two-handed or sword
 * and board, whichever grip the hit was dealt with. Empty hands and dual wield train other skills.
 * Does nothing until CustomSkills reports the skills as registered.
 */
using Seldenor.Progression;
using UnityEngine;

namespace Seldenor.Martial
{
    internal static class GripTraining
    {
        internal static void OnHit(Player player, HitData hit)
        {
            if (player == null || hit == null) return;
            if (!CustomSkills.Registered) return;

            Skills.SkillType skill;
            switch (Grips.Of(player))
            {
                case Grip.OneHand:       skill = CustomSkills.OneHand; break;
                case Grip.TwoHanded:     skill = CustomSkills.TwoHanded; break;
                case Grip.SwordAndBoard: skill = CustomSkills.SwordAndBoard; break;
                default: return;
            }

            // Progress is 3% of the damage, held between 0.05 and 1: 20 damage gives 0.6.
            player.RaiseSkill(skill, Mathf.Clamp(hit.GetTotalDamage() * 0.03f, 0.05f, 1f));
        }
    }
}
