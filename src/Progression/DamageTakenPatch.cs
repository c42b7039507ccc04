/*
 * After the game applies a hit to the local player, raises either Unarmored or Armor from that
 * hit, never both. Equipment.IsUnarmored decides which skill applies. SkillCurves supplies the
 * amount, and the Unarmored curve also takes the current Unarmored level.
 */
using HarmonyLib;
using UnityEngine;

namespace Seldenor.Progression
{
    /// <summary>
    /// Earns Seldenor's two armour skills from being hit: Unarmored when
    /// every armour slot is empty, Armor otherwise.
    /// </summary>
    [HarmonyPatch(typeof(Player), "OnDamaged", typeof(HitData))]
    internal static class DamageTakenPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance, HitData hit)
        {
            if (__instance == null || __instance != Player.m_localPlayer)
            {
                return;
            }

            if (hit == null || !CustomSkills.Registered)
            {
                return;
            }

            var damage = hit.GetTotalDamage();
            // A hit with no total damage pays nothing to either skill.
            if (damage <= 0f)
            {
                return;
            }

            if (IsUnarmored(__instance))
            {
                // The current level feeds the curve, so the same hit pays more as the skill grows.
                // For example, 16 damage gives 0.14 at level 10 and 1.4 at level 80.
                var unarmoredLevel = __instance.GetSkills().GetSkillLevel(CustomSkills.Unarmored);
                var gain = SkillCurves.UnarmoredGain(damage, unarmoredLevel);
                if (gain > 0f)
                {
                    __instance.RaiseSkill(CustomSkills.Unarmored, gain);
                    Seldenor.Util.Log.Debug($"Unarmored +{gain:0.00} from {damage:0.0} damage at level {unarmoredLevel:0}.");
                }

                // Returning here keeps an unarmoured hit from also reaching the Armor branch.
                return;
            }

            var armor = __instance.GetBodyArmor();
            // With no body armour value there is nothing to absorb, so Armor is not raised even if
            // some slots are filled.
            if (armor <= 0f)
            {
                return;
            }

            // What the armour absorbed, capped at the armour itself.
            var absorbed = Mathf.Min(armor, damage);
            // For example, with 25 armour a 5-damage hit counts 5 absorbed, and ArmorGain gives the
            // square root of 5 times 0.12, or about 0.27; a 30-damage hit counts 25, or 0.6.
            var armorGain = SkillCurves.ArmorGain(absorbed);
            if (armorGain > 0f)
            {
                __instance.RaiseSkill(CustomSkills.Armor, armorGain);
                Seldenor.Util.Log.Debug($"Armor +{armorGain:0.00} from {absorbed:0.0} absorbed.");
            }
        }

        /// <summary>
        /// Every armour slot empty.
        /// </summary>
        private static bool IsUnarmored(Player player)
        {
            return Seldenor.Util.Equipment.IsUnarmored(player);
        }
    }
}
