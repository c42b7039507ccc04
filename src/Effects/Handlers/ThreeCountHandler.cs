using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Effects.Handlers;

/// <summary>
/// Every third punch hits harder, and at rank 2 pushes harder too.
/// </summary>
internal sealed class ThreeCountHandler : PerkHandler
{
    internal override string NodeId { get { return "uw2"; } }
    internal override global::Skills.SkillType HitSkill { get { return global::Skills.SkillType.Unarmed; } }

    internal override void OnHit(Character target, HitData hit, int rank)
    {
        if (ComboCounter.Current % 3 != 0)
        {
            return;
        }

        hit.ApplyModifier(rank >= 2 ? 1.25f : 1.15f);

        if (rank >= 2)
        {
            hit.m_pushForce += 20f;
        }
    }
}
