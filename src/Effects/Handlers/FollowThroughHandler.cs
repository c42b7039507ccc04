using Seldenor.Util;

namespace Seldenor.Effects.Handlers;

/// <summary>
/// The fourth punch of a run hits harder, pushes and staggers more, and gives
/// back some stamina.
/// </summary>
internal sealed class FollowThroughHandler : PerkHandler
{
    internal override string NodeId { get { return "uw10"; } }
    internal override global::Skills.SkillType HitSkill { get { return global::Skills.SkillType.Unarmed; } }

    internal override void OnHit(Character target, HitData hit, int rank)
    {
        if (ComboCounter.Current % 4 != 0)
        {
            return;
        }

        hit.ApplyModifier(1.5f);
        hit.m_pushForce += 35f;
        hit.m_staggerMultiplier += 0.5f;

        Player player = Player.m_localPlayer;
        if (player != null)
        {
            player.AddStamina(8f);
        }

        Log.Debug("Follow-Through on punch " + ComboCounter.Current + ".");
    }
}
