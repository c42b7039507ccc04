namespace Seldenor.Progression
{
    using HarmonyLib;

    using Seldenor.Combat;
    using Seldenor.Util;

    using UnityEngine;

    /// <summary>
    /// Torch mastery grows from damage dealt with a torch equipped; Shield
    /// training grows from blocking. Neither is allocated.
    /// </summary>
    internal static class TorchAndShieldSkills
    {
        /// <summary>
        /// Raises Torch mastery from a hit dealt while a torch is equipped.
        /// </summary>
        internal static void OnHitWith(Player player, ItemDrop.ItemData weapon, float damage)
        {
            if (player == null || weapon?.m_shared == null)
            {
                return;
            }

            if (!CustomSkills.Registered)
            {
                return;
            }

            if (weapon.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch)
            {
                return;
            }

            player.RaiseSkill(CustomSkills.Torch, Mathf.Clamp(damage * 0.04f, 0.05f, 1.2f));
        }

        /// <summary>
        /// Training for actually using the shield, whatever the weapon.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack), new[] { typeof(HitData), typeof(Character) })]
        internal static class BlockAttackPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Humanoid __instance, HitData hit, bool __result)
            {
                if (!__result || hit == null)
                {
                    return;
                }

                if (!CustomSkills.Registered)
                {
                    return;
                }

                // Local only: remote humanoids share this class, and raising
                // a client-only skill on their behalf would desync.
                Player player = __instance as Player;
                if (player == null || player != Player.m_localPlayer)
                {
                    return;
                }

                float damage = hit.GetTotalDamage();
                if (damage <= 0f)
                {
                    return;
                }

                player.RaiseSkill(
                    CustomSkills.Shield,
                    Mathf.Clamp(Mathf.Sqrt(damage) * 0.10f, 0.02f, 1.5f));

                Log.Debug($"Shield skill from blocking {damage:0.0}.");
            }
        }
    }
}
