/*
 * Scales melee swings by where they fall in a chain of consecutive attacks.
 * AttackStringDriver.Apply takes a hit and its position and asks AttackString.LinkAt for that
 * position's damage and stamina factors, using the attacker's skill level and style weight. It
 * then changes the hit's damage in place, stores the stamina factor in PendingStaminaScale and
 * fires a stagger trigger on a finisher. Reset must run before each swing so a stale factor is
 * never read. AttackStringStamina separately multiplies the game's stamina cost for the local
 * player, predicting the swing's position as ComboCounter.Current + 1 and using the same per-style
 * weights.
 */
using HarmonyLib;
using Seldenor.Core;
using Seldenor.Effects;
using Seldenor.Effects.Handlers;
using Seldenor.Styles;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Combat
{
    /// <summary>
    /// Puts the position of a swing within its string on the hit it dealt. It does this by
    /// changing a <see cref="HitData"/>'s own damage, and it records what the swing's stamina
    /// should be scaled by.
    /// </summary>
    internal static class AttackStringDriver
    {
        /// <summary>What to multiply this swing's stamina by. Set by <see cref="Apply"/> and
        /// put back to 1 by <see cref="Reset"/>.</summary>
        internal static float PendingStaminaScale { get; private set; } = 1f;

        /// <summary>
        /// Reset before a swing starts handling damage at all, because a swing that hits nothing
        /// never reaches this layer and the last value must not be read by the next one.
        /// </summary>
        internal static void Reset()
        {
            PendingStaminaScale = 1f;
        }

        internal static void Apply(Player player, HitData hit, int position)
        {
            // A null player or hit leaves both the hit and PendingStaminaScale untouched, so the 1
            // written by Reset stays in force.
            if (player == null || hit == null) return;

            // The skill comes from the hit itself, so the level and style follow the weapon that
            // actually dealt it.
            var level = player.GetSkillLevel(hit.m_skill);
            var link = AttackString.LinkAt(position, level, WeightFor(hit.m_skill));

            // Recorded even when it is 1, so every applied swing overwrites whatever the previous
            // swing left.
            PendingStaminaScale = link.Stamina;

            // A factor of about 1 is skipped; otherwise the hit's damage is scaled by it, so
            // link.Damage 1.2 turns a 50-point hit into 60.
            if (!Mathf.Approximately(link.Damage, 1f))
                hit.m_damage.Modify(link.Damage);

            // Only a finisher raises Stagger, and it carries the hit and its skill to whatever
            // listens on the bus.
            if (link.IsFinisher)
                TriggerBus.Fire(TriggerKind.Stagger, new TriggerContext { Hit = hit, Skill = hit.m_skill });
        }

        /// <summary>
        /// How much escalation and economy matter for this skill's style: a wide swing weights
        /// economy, a narrow one escalation, and everything else is even.
        /// </summary>
        private static AttackStyleWeight WeightFor(Skills.SkillType skill)
        {
            // Wide trades escalation for economy (0.7 against 1.35) and Narrow does the reverse.
            // Any other style gets Even. The copy in AttackStringStamina must match, or the
            // stamina charged and the damage dealt would use different weights.
            switch (StyleDirector.StyleFor(skill))
            {
                case AttackStyle.Wide:   return new AttackStyleWeight { Escalation = 0.7f, Economy = 1.35f };
                case AttackStyle.Narrow: return new AttackStyleWeight { Escalation = 1.35f, Economy = 0.7f };
                default:                 return AttackStyleWeight.Even;
            }
        }

        /// <summary>
        /// The string perks, as per-position bonuses. Only the finisher of each group of three
        /// gets one.
        /// </summary>
        internal static float BonusForNode(string nodeId, int position)
        {
            int rank = PerkState.Current.GetRank(nodeId);
            // A rank of 0 or below means the perk is not taken, and no position gets a bonus.
            if (rank <= 0) return 0f;

            // A position is 1-3 within its group, and the third of each group is the finisher.
            if ((position - 1) % AttackString.Length + 1 != AttackString.Length) return 0f;

            // Position 6 maps to (6 - 1) % 3 + 1 = 3 and gets a bonus; position 4 maps to 1 and
            // gets 0. C# keeps the sign of a remainder, so position 0 or below never maps to 3.
            // Rank 1 of kn6 gives 20 and any higher rank 35; every other node id gives 0.
            switch (nodeId)
            {
                case "kn6": return rank == 1 ? 20f : 35f;
                case "uw12": return 0f;
                default: return 0f;
            }
        }
    }

    /// <summary>
    /// Makes later strings cost a different amount of stamina: the chain changes what each
    /// swing is worth and what it costs.
    /// </summary>
    /// <remarks>
    /// A postfix on GetAttackStamina rather than an edit to the value everything reads. The
    /// character check keeps everyone but the local player out, and the skill comes from the
    /// current weapon.
    /// </remarks>
    [HarmonyPatch(typeof(Attack), "GetAttackStamina")]
    internal static class AttackStringStamina
    {
        [HarmonyPostfix]
        private static void Postfix(Attack __instance, ref float __result)
        {
            // A cost of zero or less is returned as the game computed it.
            if (__result <= 0f) return;
            if (!Config.ModConfig.AttackStringsEnabled.Value) return;

            // The owner is read from Attack's m_character by reflection; every character other
            // than the local player keeps the game's cost.
            var player = Player.m_localPlayer;
            if (player == null) return;

            Character owner = new Traverse(__instance).Field<Character>("m_character").Value;
            if (owner == null || owner != player) return;

            Skills.SkillType skill = SkillOfCurrentWeapon(player);
            // A bare hand, or a weapon without shared data, yields skill 0 and leaves the cost
            // alone.
            if (skill == Skills.SkillType.None) return;

            // The swing being charged lands at Current + 1.
            var link = AttackString.LinkAt(ComboCounter.Current + 1,
                player.GetSkillLevel(skill), WeightFor(skill));

            // With Current at 2, the swing is charged by link 3; a stamina factor of 0.8 turns a
            // cost of 10 into 8.
            if (!Mathf.Approximately(link.Stamina, 1f))
                __result *= link.Stamina;
        }

        private static Skills.SkillType SkillOfCurrentWeapon(Player player)
        {
            var weapon = player.GetCurrentWeapon();
            return weapon != null && weapon.m_shared != null ? weapon.m_shared.m_skillType : Skills.SkillType.None;
        }

        /// <summary>
        /// Same weighting as AttackStringDriver.WeightFor, so cost and damage read the same link
        /// for a given style.
        /// </summary>
        private static AttackStyleWeight WeightFor(Skills.SkillType skill)
        {
            switch (StyleDirector.StyleFor(skill))
            {
                case AttackStyle.Wide:   return new AttackStyleWeight { Escalation = 0.7f, Economy = 1.35f };
                case AttackStyle.Narrow: return new AttackStyleWeight { Escalation = 1.35f, Economy = 0.7f };
                default:                 return AttackStyleWeight.Even;
            }
        }
    }
}
