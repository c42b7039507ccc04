/*
 * Trains Armor or Unarmored from damage the local player takes, in a postfix on Player.OnDamaged.
 * A hit with no damage does nothing. Otherwise, empty armour slots decide which skill rises, and
 * SkillCurves works out the gain from the Unarmored level or from the amount credited to armour.
 */
using System;
using Seldenor.Core;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Progression
{
    // Armor and Unarmored, raised from the damage the local player takes.
    //
    // A hit taken with every armour slot empty trains Unarmored; otherwise the armour worn trains
    // Armor. See SkillCurves.UnarmoredGain and SkillCurves.ArmorGain for how much.
    [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.OnDamaged), new Type[] { typeof(HitData) })]
    internal static class DamageTakenPatch
    {
        [HarmonyLib.HarmonyPostfix]
        private static void Postfix(Player __instance, HitData hit)
        {
            if (__instance == null || __instance != Player.m_localPlayer) return;
            if (hit == null || !CustomSkills.Registered) return;

            var damage = hit.GetTotalDamage();
            if (damage <= 0f) return;

            if (IsUnarmored(__instance))
            {
                var skillLevel = __instance.GetSkills().GetSkillLevel(CustomSkills.Unarmored);
                var gain = SkillCurves.UnarmoredGain(damage, skillLevel);
                if (gain > 0f)
                {
                    __instance.RaiseSkill(CustomSkills.Unarmored, gain);
                    Log.Debug($"Unarmored +{gain:0.00} from {damage:0.0} damage at level {skillLevel:0}.");
                }

                // Returning here stops an unarmoured hit from also training Armor.
                return;
            }

            // Armor only counts when there is armour to count.
            var bodyArmor = __instance.GetBodyArmor();
            // If the worn pieces add up to no armour, neither skill rises.
            if (bodyArmor <= 0f) return;

            // The hit's damage, capped at the body armour. For example, 20 armour against 15
            // damage gives min(20, 15) = 15.
            var absorbed = Mathf.Min(bodyArmor, damage);
            var gainArmor = SkillCurves.ArmorGain(absorbed);
            if (gainArmor > 0f)
            {
                __instance.RaiseSkill(CustomSkills.Armor, gainArmor);
                Log.Debug($"Armor +{gainArmor:0.00} from {absorbed:0.0} absorbed.");
            }
        }

        private static bool IsUnarmored(Player player)
        {
            return Util.Equipment.IsUnarmored(player);
        }
    }
}
