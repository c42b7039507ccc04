using HarmonyLib;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Effects.Handlers
{
    /// <summary>
    /// AX-4 Lodged Deep: every axe hit bleeds the target, more from rank two.
    /// </summary>
    internal sealed class LodgedDeepHandler : PerkHandler
    {
        internal override string NodeId => "ax4";

        internal override Skills.SkillType HitSkill => Skills.SkillType.Axes;

        internal override void OnHit(Character target, HitData hit, int rank)
        {
            Bleed.Apply(
                target,
                rank >= 2 ? 8f : 4f,
                hit.GetAttacker());
        }
    }

    /// <summary>
    /// SW-2 Blood Groove: sword hits bleed the target, more at higher ranks.
    /// Below the top rank a bleed already holding at least as much is left
    /// alone.
    /// </summary>
    internal sealed class BloodGrooveHandler : PerkHandler
    {
        internal override string NodeId => "sw2";

        internal override Skills.SkillType HitSkill => Skills.SkillType.Swords;

        internal override void OnHit(Character target, HitData hit, int rank)
        {
            float damage = rank >= 3 ? 12f : rank == 2 ? 8f : 4f;

            if (rank < 3)
            {
                SE_DamageOverTime current = Bleed.On(target);
                if (current != null && current.Remaining >= damage) return;
            }

            Bleed.Apply(target, damage, hit.GetAttacker());
        }
    }

    /// <summary>
    /// SW-4 Red Harvest: the sword strikes a bleeding target for more, and
    /// at the top rank adds to the bleed.
    /// </summary>
    internal sealed class RedHarvestHandler : PerkHandler
    {
        internal override string NodeId => "sw4";

        internal override Skills.SkillType HitSkill => Skills.SkillType.Swords;

        internal override void OnHit(Character target, HitData hit, int rank)
        {
            var bleed = Bleed.On(target);
            if (bleed == null || bleed.Remaining <= 0f) return;

            float bonus = rank >= 3 ? 0.18f : rank == 2 ? 0.12f : 0.06f;
            hit.ApplyModifier(1f + bonus);

            if (rank >= 3)
            {
                Bleed.Apply(target, 4f, hit.GetAttacker());
            }
        }
    }

    /// <summary>
    /// SW-11 Blood Debt: a share of every bleed damage tick returns to the
    /// player as health.
    /// </summary>
    internal sealed class BloodDebtHandler : PerkHandler
    {
        internal override string NodeId => "sw11";

        internal override void OnActivate(int rank)
        {
            BleedLedger.BleedTicked -= OnBleedTick;
            BleedLedger.BleedTicked += OnBleedTick;
        }

        internal override void OnDeactivate()
        {
            BleedLedger.BleedTicked -= OnBleedTick;
        }

        private static void OnBleedTick(Character source, float amount)
        {
            var player = Player.m_localPlayer;
            if (player == null || source != player || amount <= 0f) return;

            // 20% back as health.
            player.Heal(amount * 0.2f, showText: false);
        }
    }

    /// <summary>
    /// SW-12 Nine Cuts: every ninth sword hit on the same target hits two and
    /// a half times as hard and, when the target is bleeding, collects the
    /// whole rest of the bleed in one slash.
    /// </summary>
    internal sealed class NineCutsHandler : PerkHandler
    {
        internal override string NodeId => "sw12";

        internal override Skills.SkillType HitSkill => Skills.SkillType.Swords;

        internal override void OnDeactivate()
        {
            _counter.Clear();
        }

        internal override void OnHit(Character target, HitData hit, int rank)
        {
            if (!_counter.Advance(target)) return;

            hit.ApplyModifier(2.5f);

            var bleed = Bleed.On(target);
            if (bleed == null || bleed.Remaining <= 0f) return;

            hit.m_damage.m_slash += bleed.Remaining;
            bleed.Consume();
        }

        private readonly HitCounter _counter = new HitCounter(9);
    }
}
