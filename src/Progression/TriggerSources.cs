namespace Seldenor.Progression
{
    using HarmonyLib;

    using Seldenor.Combat;
    using Seldenor.Effects;
    using Seldenor.Util;

    using UnityEngine;

    /*
        Raises perk triggers from the events the game already fires for
        its own purposes, and opens the yield window around damage and
        picking calls made by the local player.
    */
    internal static class TriggerSources
    {
        private static bool IsLocal(Character character)
        {
            return character != null && character == Player.m_localPlayer;
        }

        /// <summary>
        /// How long after a block starts it still counts as a parry.
        /// </summary>
        private const float BlockingWindowSeconds = 0.25f;

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack), new[] { typeof(HitData), typeof(Character) })]
        private static class BlockPatch
        {
            private static void Postfix(Humanoid __instance, HitData hit, bool __result)
            {
                // A block the game refused (no stamina, nothing to block with) is no block.
                if (!IsLocal(__instance) || hit == null || !__result)
                {
                    return;
                }

                TriggerBus.Fire(TriggerKind.Blocked);

                if (__instance is Player player
                    && player.IsBlocking()
                    && IsTimedBlock(player))
                {
                    TriggerBus.Fire(TriggerKind.Parried);
                }
            }

            /// <summary>
            /// The block timer is private on Humanoid; a timed block is one
            /// performed within a window of it starting.
            /// </summary>
            private static bool IsTimedBlock(Player player)
            {
                float blockTimer = Traverse.Create(player).Field<float>("m_blockTimer").Value;
                return blockTimer >= 0f && blockTimer <= BlockingWindowSeconds;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnDamaged), new[] { typeof(HitData) })]
        private static class TookDamagePatch
        {
            private static void Postfix(Player __instance, HitData hit)
            {
                if (!IsLocal(__instance) || hit == null)
                {
                    return;
                }

                // A hit that dealt no damage does not count.
                if (hit.GetTotalDamage() <= 0f)
                {
                    return;
                }

                TriggerBus.Fire(TriggerKind.TookDamage);
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Dodge))]
        private static class DodgePatch
        {
            private static void Postfix(Player __instance)
            {
                if (!IsLocal(__instance))
                {
                    return;
                }

                TriggerBus.Fire(TriggerKind.Dodged);
            }
        }

        [HarmonyPatch(typeof(Character), nameof(Character.Jump))]
        private static class JumpPatch
        {
            private static void Postfix(Character __instance)
            {
                if (!IsLocal(__instance))
                {
                    return;
                }

                TriggerBus.Fire(TriggerKind.Jumped);
            }
        }

        [HarmonyPatch(typeof(TreeBase), nameof(TreeBase.Damage))]
        private static class TreeBasePatch
        {
            private static void Prefix(TreeBase __instance, HitData hit, out float __state)
            {
                __state = __instance != null ? __instance.m_health : 0f;
                if (hit != null && hit.GetAttacker() == Player.m_localPlayer)
                {
                    Yields.Open(Yields.Source.Tree);
                }
            }

            private static void Postfix(TreeBase __instance, HitData hit, float __state)
            {
                Yields.Close();

                if (__instance == null || hit == null)
                {
                    return;
                }

                // Comparing health across the call is the felling test.
                if (hit.GetAttacker() != Player.m_localPlayer)
                {
                    return;
                }

                if (__state > 0f && __instance.m_health <= 0f)
                {
                    TriggerBus.Fire(TriggerKind.TreeFelled);
                }
            }
        }

        [HarmonyPatch(typeof(TreeLog), nameof(TreeLog.Damage))]
        private static class TreeLogPatch
        {
            private static void Prefix(TreeLog __instance, HitData hit, out float __state)
            {
                // Logs count too, so finishing a fallen tree is a felling.
                __state = __instance != null ? __instance.m_health : 0f;
                if (hit != null && hit.GetAttacker() == Player.m_localPlayer)
                {
                    Yields.Open(Yields.Source.Tree);
                }
            }

            private static void Postfix(TreeLog __instance, HitData hit, float __state)
            {
                Yields.Close();

                if (__instance == null || hit == null)
                {
                    return;
                }

                if (hit.GetAttacker() != Player.m_localPlayer)
                {
                    return;
                }

                if (__state > 0f && __instance.m_health <= 0f)
                {
                    TriggerBus.Fire(TriggerKind.TreeFelled);
                }
            }
        }

        [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage))]
        private static class MineRockPatch
        {
            private static void Prefix(HitData hit)
            {
                if (hit != null && hit.GetAttacker() == Player.m_localPlayer)
                {
                    Yields.Open(Yields.Source.Ore);
                }
            }

            private static void Postfix(MineRock5 __instance, HitData hit)
            {
                Yields.Close();

                if (__instance == null || hit == null)
                {
                    return;
                }

                if (hit.GetAttacker() != Player.m_localPlayer)
                {
                    return;
                }

                // The trigger is the whole vein being exhausted, not one
                // chunk breaking off.
                if (Traverse.Create(__instance).Method("AllDestroyed").GetValue<bool>())
                {
                    TriggerBus.Fire(TriggerKind.VeinMined);
                }
            }
        }

        /// <summary>
        /// Harvestables - berry bushes, barley, flax, and anything else built
        /// as Pickable. The yield window is open while the pick runs, and
        /// forage extras are granted after a successful pick.
        /// </summary>
        [HarmonyPatch(typeof(Pickable), nameof(Pickable.Interact))]
        private static class HarvestPatch
        {
            private static void Prefix(Humanoid character)
            {
                if (IsLocal(character))
                {
                    Yields.Open(Yields.Source.Forage);
                }
            }

            private static void Postfix(Pickable __instance, Humanoid character, bool __result)
            {
                Yields.Close();

                if (!__result || !IsLocal(character))
                {
                    return;
                }

                TriggerBus.Fire(TriggerKind.Harvested);
                Yields.OnPicked(character as Player, __instance);
            }
        }

        /// <summary>
        /// Crafting through the inventory screen.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
        private static class CraftPatch
        {
            private static void Postfix(Player player)
            {
                if (!IsLocal(player))
                {
                    return;
                }

                TriggerBus.Fire(TriggerKind.Crafted);
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
        private static class BuildPatch
        {
            private static void Postfix(Player __instance)
            {
                if (!IsLocal(__instance))
                {
                    return;
                }

                TriggerBus.Fire(TriggerKind.Built);
            }
        }

        /// <summary>
        /// A kill credited to the local player, read from the attacker of
        /// the last hit, so it covers enemies, bosses and animals with one
        /// patch.
        /// </summary>
        [HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
        private static class DeathPatch
        {
            private static void Prefix(Character __instance)
            {
                Player player = Player.m_localPlayer;
                if (__instance == null || player == null || __instance == player)
                {
                    return;
                }

                HitData lastHit = Traverse.Create(__instance).Field<HitData>("m_lastHit").Value;
                if (lastHit == null || lastHit.GetAttacker() != player)
                {
                    return;
                }

                TriggerBus.Fire(
                    TriggerKind.Kill,
                    new TriggerContext
                    {
                        Target = __instance,
                        Hit = lastHit,
                        Skill = lastHit.m_skill,
                    });
            }
        }
    }
}
