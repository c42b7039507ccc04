namespace Seldenor.Effects.Handlers;

/// <summary>
/// Every knife hit poisons the target, 10 damage at rank 1 and 20 from rank 2.
/// </summary>
internal sealed class VenomWorkHandler : PerkHandler
{
    internal override string NodeId { get { return "kn5"; } }
    internal override global::Skills.SkillType HitSkill { get { return global::Skills.SkillType.Knives; } }

    internal override void OnHit(Character target, HitData hit, int rank)
    {
        DamageOverTime.Apply(target, DotKind.Poison, rank >= 2 ? 20f : 10f, hit.GetAttacker());
    }
}
