/*
 * OnHit takes the blow's total damage at the time it runs and scales it by rank. It deals that
 * amount as a separate unblockable, undodgeable blunt hit to each living non-player character
 * within Radius of the target, other than the target itself.
 */
using System.Collections.Generic;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Effects.Handlers;

/// <summary>
/// A quarter (rank 1) or forty percent (rank 2) of the blow lands as blunt
/// damage on other characters near the target. Players are never hit.
/// </summary>
internal sealed class ShockwaveHandler : PerkHandler
{
    private const float Radius = 2f;

    internal override string NodeId { get { return "cl5"; } }
    internal override global::Skills.SkillType HitSkill { get { return global::Skills.SkillType.Clubs; } }

    internal override void OnHit(Character target, HitData hit, int rank)
    {
        if (target == null)
        {
            return;
        }

        float fraction = rank >= 2 ? 0.4f : 0.25f;
        // A 50-damage hit at rank 2 gives a bonus of 20. A hit with no damage gives 0, and nothing
        // is splashed.
        float bonus = hit.GetTotalDamage() * fraction;
        if (bonus <= 0f)
        {
            return;
        }

        List<Character> all = Character.GetAllCharacters();
        if (all == null)
        {
            return;
        }

        Vector3 at = target.transform.position;
        Character attacker = hit.GetAttacker();
        foreach (Character other in all)
        {
            if (other == null || other == target ||
                other.IsPlayer() ||
                other.IsDead())
            {
                continue;
            }
            // Comparing squared distances avoids a square root: the limit is 4, so a character 2.1
            // away (4.41) is skipped.
            if ((other.transform.position - at).sqrMagnitude > Radius * Radius)
            {
                continue;
            }

            HitData splash = new HitData();
            splash.m_damage.m_blunt = bonus;
            splash.m_point = other.transform.position;
            splash.m_dir = (other.transform.position - at).normalized;
            splash.m_blockable = false;
            splash.m_dodgeable = false;
            splash.m_skill = global::Skills.SkillType.None;
            // The splash carries the blow's attacker only when one is known.
            if (attacker != null)
            {
                splash.SetAttacker(attacker);
            }
            other.Damage(splash);
        }
    }
}
