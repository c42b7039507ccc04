/*
 * Raises the two added skills from real combat outcomes. OnHitWith grants Torch progress when a
 * hit lands with a torch-type item. A postfix on Humanoid.BlockAttack grants Shield progress when
 * a block succeeds for the local player. Both do nothing until CustomSkills reports the skills as
 * registered.
 */
using BepInEx;
using Seldenor.Core;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Progression
{
    /// <summary>
    /// Two skills the game never had, raised off things that actually
    /// happened: damage dealt with a torch, and damage taken on a block.
    /// </summary>
    internal static class TorchAndShieldSkills
    {
        /// <summary>Damage dealt with the torch.</summary>
        internal static void OnHitWith(Player player, ItemDrop.ItemData weapon, float damage)
        {
            if (player == null || weapon?.m_shared == null) return;
            if (!CustomSkills.Registered) return;

            // itemType is the test of "a torch".
            if (weapon.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch) return;

            // Progress is 4% of the damage, held between 0.05 and 1.2: 10 damage gives 0.4, 50
            // gives 2.0 and is cut to 1.2, and 0.5 gives 0.02 and is raised to 0.05.
            player.RaiseSkill(CustomSkills.Torch, Mathf.Clamp(damage * 0.04f, 0.05f, 1.2f));
        }

        /// <summary>
        /// Blocking an attack levels Shield, scaled by how hard it was hit,
        /// so many weak blocked hits do not count like many strong ones.
        /// </summary>
        [HarmonyLib.HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack),
            new System.Type[] { typeof(HitData), typeof(Character) })]
        internal static class BlockAttackPatch
        {
            [HarmonyLib.HarmonyPostfix]
            private static void Postfix(Humanoid __instance, HitData hit, bool __result)
            {
                if (!__result || hit == null) return;
                if (!CustomSkills.Registered) return;

                Player player = __instance as Player;
                // Remote copies of players run BlockAttack too, so only the local player is
                // credited.
                if (player == null || player != Player.m_localPlayer) return;

                float damage = hit.GetTotalDamage();
                if (damage <= 0f) return;

                // The square root flattens big hits: 100 damage gives 10 × 0.1 = 1.0, 400 gives
                // 2.0 and is cut to 1.5, and 0.01 gives 0.01 and is raised to 0.02.
                player.RaiseSkill(CustomSkills.Shield,
                    Mathf.Clamp(Mathf.Sqrt(damage) * 0.1f, 0.02f, 1.5f));

                Log.Debug($"Shield skill from blocking {damage:0.0}.");
            }
        }
    }
}
