using Seldenor.Util;

namespace Seldenor.Effects.Handlers;

/// <summary>
/// Axe hits against a staggering target deal more damage, by an amount that
/// grows with rank.
/// </summary>
internal sealed class ExecutionerHandler : PerkHandler
{
    internal override string NodeId { get { return "ax9"; } }
    internal override global::Skills.SkillType HitSkill { get { return global::Skills.SkillType.Axes; } }

    internal override void OnHit(Character target, HitData hit, int rank)
    {
        if (target == null || !target.IsStaggering())
        {
            return;
        }

        hit.ApplyModifier(1f + (rank >= 3 ? 0.3f : rank == 2 ? 0.2f : 0.1f));
    }
}
