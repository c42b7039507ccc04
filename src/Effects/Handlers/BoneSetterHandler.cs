using Seldenor.Util;

namespace Seldenor.Effects.Handlers;

/// <summary>
/// A share of the target's own body armour is added to the punch, scaling
/// every damage type of the hit alike.
/// </summary>
internal sealed class BoneSetterHandler : PerkHandler
{
    internal override string NodeId { get { return "uw7"; } }
    internal override global::Skills.SkillType HitSkill { get { return global::Skills.SkillType.Unarmed; } }

    internal override void OnHit(Character target, HitData hit, int rank)
    {
        if (target == null)
        {
            return;
        }

        float armour = target.GetBodyArmor();
        if (armour <= 0f)
        {
            return;
        }

        float bonus = armour * (rank >= 2 ? 0.3f : 0.15f);

        float total = hit.GetTotalDamage();
        if (total <= 0f)
        {
            return;
        }

        hit.ApplyModifier((total + bonus) / total);
    }
}
