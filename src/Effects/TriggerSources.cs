/*
 * Turns vanilla combat, movement, gathering, crafting and building calls into TriggerBus events,
 * and each Harmony patch fires only for the local player. The gathering patches bracket the
 * vanilla Damage or Interact call with Yields.Open in the prefix and Yields.Close in the postfix.
 * Any drop list generated inside that call is then credited to a tree, ore or forage source. The
 * tree patches pass the pre-hit health to the postfix through Harmony's __state, so a felling hit
 * can be told from an ordinary chop. Kills are found in a prefix on Character.OnDeath by reading
 * the victim's last hit.
 */
using HarmonyLib;
using UnityEngine;

namespace Seldenor.Effects
{
    /// <summary>
    /// Where the game's combat events get announced to the rest of Seldenor.
    /// One file so it is easy to change HOW an event is detected without
    /// touching what anything DOES about it - which is the whole point of
    /// <see cref="TriggerBus"/> existing.
    /// </summary>
    internal static class TriggerSources
    {
        /// <summary>
        /// Upper bound, in seconds, that m_blockTimer may have for a block to count as a parry.
        /// </summary>
        private const float BlockingWindowSeconds = 0.25f;

        /// <summary>
        /// Local only. Vanilla runs these same methods on every client it
        /// replicates a combatant to, and firing from a copy of someone
        /// else's character would do it to YOU.
        /// </summary>
        private static bool IsLocal(Character character)
        {
            // This is a reference comparison with the local player, so when there is no local
            // player every check returns false.
            return character != null && character == Player.m_localPlayer;
        }

        [HarmonyLib.HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack),
            new[] { typeof(HitData), typeof(Character) })]
        private static class BlockPatch
        {
            // Fires Blocked for each BlockAttack on the local player that the game let through, then
            // also Parried when the timed-block test passes, so a Parried always comes after its Blocked.
            private static void Postfix(Humanoid __instance, HitData hit, bool __result)
            {
                if (!IsLocal(__instance) || hit == null || !__result) return;

                TriggerBus.Fire(TriggerKind.Blocked);

                // "Parried" is a block raised recently enough to read as one,
                // decided by the game's own m_blockTimer rather than a
                // second key.
                Player player = __instance as Player;
                if (player != null && player.IsBlocking() && IsTimedBlock(player)) TriggerBus.Fire(TriggerKind.Parried);
            }

            private static bool IsTimedBlock(Player player)
            {
                // m_blockTimer is private; a low value means the block was
                // raised just now.
                float age = Traverse.Create(player).Field<float>("m_blockTimer").Value;
                // A negative timer is rejected as well as one past the window: 0.1 passes, 0.3
                // fails and -1 fails.
                return age >= 0f && age <= BlockingWindowSeconds;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.OnDamaged), new[] { typeof(HitData) })]
        private static class TookDamagePatch
        {
            private static void Postfix(Player __instance, HitData hit)
            {
                if (!IsLocal(__instance) || hit == null) return;

                // A hit that deals no damage is not a damage trigger.
                if (hit.GetTotalDamage() <= 0f) return;

                TriggerBus.Fire(TriggerKind.TookDamage);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.Dodge))]
        private static class DodgePatch
        {
            private static void Postfix(Player __instance)
            {
                if (!IsLocal(__instance)) return;
                TriggerBus.Fire(TriggerKind.Dodged);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Character), nameof(Character.Jump))]
        private static class JumpPatch
        {
            // Character, not Player: Jump lives on the base class.
            private static void Postfix(Character __instance)
            {
                if (!IsLocal(__instance)) return;
                TriggerBus.Fire(TriggerKind.Jumped);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(TreeBase), nameof(TreeBase.Damage))]
        private static class TreeBasePatch
        {
            /// <summary>
            /// __state carries the health read here into the postfix; a null tree leaves 0, which
            /// later fails the felling test.
            /// </summary>
            private static void Prefix(TreeBase __instance, HitData hit, out float __state)
            {
                // Captured BEFORE the hit.
                __state = __instance != null ? __instance.m_health : 0f;

                // Bracket EVERY chop, not just a felling one.
                if (hit != null && hit.GetAttacker() == Player.m_localPlayer) Yields.Open(Yields.Source.Tree);
            }

            /// <summary>
            /// With 30 health before the hit and -5 after, TreeFelled fires once; a later hit on a
            /// tree already at 0 does not fire, because __state is then not positive.
            /// </summary>
            private static void Postfix(TreeBase __instance, HitData hit, float __state)
            {
                // Close runs first and on every hit, whoever the attacker is, so a source opened
                // in the prefix never outlives this call.
                Yields.Close();
                if (__instance == null || hit == null) return;
                if (hit.GetAttacker() != Player.m_localPlayer) return;

                // "Felled" means THIS hit took health from positive to zero or below.
                if (__state > 0f && __instance.m_health <= 0f) TriggerBus.Fire(TriggerKind.TreeFelled);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(TreeLog), nameof(TreeLog.Damage))]
        private static class TreeLogPatch
        {
            /// <summary>
            /// Logs open the tree source as well, so their extra drops use the tree yield chance.
            /// </summary>
            private static void Prefix(TreeLog __instance, HitData hit, out float __state)
            {
                __state = __instance != null ? __instance.m_health : 0f;
                if (hit != null && hit.GetAttacker() == Player.m_localPlayer) Yields.Open(Yields.Source.Tree);
            }

            private static void Postfix(TreeLog __instance, HitData hit, float __state)
            {
                Yields.Close();
                if (__instance == null || hit == null) return;
                if (hit.GetAttacker() != Player.m_localPlayer) return;
                if (__state > 0f && __instance.m_health <= 0f) TriggerBus.Fire(TriggerKind.TreeFelled);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage))]
        private static class MineRockPatch
        {
            /// <summary>
            /// Ore has no pre-hit health to carry; only the source is opened.
            /// </summary>
            private static void Prefix(HitData hit)
            {
                if (hit != null && hit.GetAttacker() == Player.m_localPlayer) Yields.Open(Yields.Source.Ore);
            }

            private static void Postfix(MineRock5 __instance, HitData hit)
            {
                // AllDestroyed is private and is called by name through Traverse, after vanilla
                // Damage has applied the hit.
                Yields.Close();
                if (__instance == null || hit == null) return;
                if (hit.GetAttacker() != Player.m_localPlayer) return;

                // MineRock5's own destruction test, asked after the hit.
                if (Traverse.Create(__instance).Method("AllDestroyed").GetValue<bool>())
                    TriggerBus.Fire(TriggerKind.VeinMined);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Pickable), nameof(Pickable.Interact))]
        private static class HarvestPatch
        {
            // Only the LOCAL player's harvests announce themselves.
            private static void Prefix(Humanoid character)
            {
                // Opening before Interact runs means any drop list built inside the interaction is
                // credited to foraging.
                if (IsLocal(character)) Yields.Open(Yields.Source.Forage);
            }

            // `__result` is the vanilla success flag.
            private static void Postfix(Pickable __instance, Humanoid character, bool __result)
            {
                Yields.Close();
                // A failed interaction still closes the source, but it fires nothing and grants no
                // extra items.
                if (!__result || !IsLocal(character)) return;

                TriggerBus.Fire(TriggerKind.Harvested);
                // Forage extras come from Yields.OnPicked, which adds them straight to the
                // inventory only after the pick has succeeded.
                Yields.OnPicked(character as Player, __instance);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting))]
        private static class CraftPatch
        {
            /// <summary>
            /// The crafter is identified by the player argument that vanilla passes to DoCrafting.
            /// </summary>
            private static void Postfix(Player player)
            {
                if (!IsLocal(player)) return;
                TriggerBus.Fire(TriggerKind.Crafted);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
        private static class BuildPatch
        {
            private static void Postfix(Player __instance)
            {
                if (!IsLocal(__instance)) return;
                TriggerBus.Fire(TriggerKind.Built);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
        private static class DeathPatch
        {
            /// <summary>
            /// A KILL is another character's death whose last hit came from
            /// the local player; the player's own death is not one.
            /// Prefix, so the last hit is read before the death runs.
            /// </summary>
            private static void Prefix(Character __instance)
            {
                Player local = Player.m_localPlayer;
                // Excludes the local player's own death, and every death while there is no local
                // player.
                if (__instance == null || local == null || __instance == local) return;

                // m_lastHit is private and is read by name; a death with no recorded hit, or whose
                // last hit came from anyone else, fires no Kill.
                HitData hit = Traverse.Create(__instance).Field<HitData>("m_lastHit").Value;
                if (hit == null || hit.GetAttacker() != local) return;

                // The context carries the victim, the final hit and that hit's skill type.
                TriggerBus.Fire(TriggerKind.Kill, new TriggerContext
                {
                    Target = __instance,
                    Hit    = hit,
                    Skill  = hit.m_skill
                });
            }
        }
    }
}
