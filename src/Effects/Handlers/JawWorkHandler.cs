using Seldenor.Util;

namespace Seldenor.Effects.Handlers;

/// <summary>
/// Punches stagger more, by an amount that grows with rank.
/// </summary>
internal sealed class JawWorkHandler : PerkHandler
{
    internal override string NodeId { get { return "uw5"; } }
    internal override global::Skills.SkillType HitSkill { get { return global::Skills.SkillType.Unarmed; } }

    internal override void OnHit(Character target, HitData hit, int rank)
    {
        float stagger = rank >= 3 ? 0.6f : rank == 2 ? 0.4f : 0.2f;

        hit.m_staggerMultiplier += stagger;
    }
}
