/*
 * Scales the block power and deflection force the game computes for the local player's held items,
 * and widens the window in which a block counts as a parry. The two postfixes run after the game's
 * item calculators and change results only for items IsOurs matches. The parry prefix runs ahead
 * of other patches on BlockAttack and rewrites the block timer before the game compares it with
 * the perfect block interval. That interval is read once and kept in _interval. ApplyUnblockable
 * marks a hit unblockable by chance.
 */
using HarmonyLib;
using Seldenor.Effects;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Combat
{
    /// <summary>
    /// What a held guard posture is worth.
    /// <para>
    /// Written against vanilla's own calculators (ItemDrop.ItemData.GetBlockPower and
    /// GetDeflectionForce), scaling their results for the local player's own items.
    /// </para></summary>
    internal static class Guard
    {
        /// <summary>
        /// Whether the item is the local player's offhand item or current weapon.
        /// </summary>
        private static bool IsOurs(ItemDrop.ItemData item)
        {
            if (item == null) return false;

            var player = Player.m_localPlayer;
            if (player == null) return false;

            // Compared by reference, so an identical item elsewhere in the inventory does not
            // count; the offhand read may be up to 0.2 seconds old.
            return ReferenceEquals(item, Offhand.ItemOf(player))
                || ReferenceEquals(item, player.GetCurrentWeapon());
        }

        internal static bool ParryWindowAvailable => !_windowUnavailable;

        /// <summary>
        /// Set when the interval cannot be read or is not positive, and never cleared.
        /// </summary>
        private static bool _windowUnavailable;

        /// <summary>
        /// Marks a hit unblockable with the given chance, in percent. Everything else in the
        /// hit is left alone.
        /// </summary>
        internal static void ApplyUnblockable(HitData hit, float chance)
        {
            if (hit == null || chance <= 0f) return;
            // A chance of 100 or more applies without rolling; at 30, the roll leaves the hit
            // alone when it lands at 30 or above, about 70% of the time.
            if (chance < 100f && Random.Range(0f, 100f) >= chance) return;
            hit.m_blockable = false;
        }

        /// <summary>
        /// Widens the parry window: a block whose timer is past the game's perfect block
        /// interval but within the interval widened by the perk's percentage has its timer
        /// set to 0, so it counts as a parry.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "BlockAttack",
                      new[] { typeof(HitData), typeof(Character) })]
        internal static class ParryWindowPatch
        {
            [HarmonyPrefix]
            [HarmonyPriority(Priority.First)]
            private static void Prefix(Humanoid __instance)
            {
                if (_windowUnavailable) return;

                var player = __instance as Player;
                if (player == null || player != Player.m_localPlayer) return;

                float pct = EffectAggregator.Pct(EffectKind.ParryWindowPct);
                if (pct <= 0f) return;

                // _interval starts at -1, so the first call reads it; after a successful read it
                // is positive and is not read again.
                if (_interval < 0f && !ReadInterval()) return;

                var timer = Traverse.Create(player).Field<float>("m_blockTimer");
                float value = timer.Value;

                // Negative is left alone, and at or under the interval is already a parry.
                if (value < 0f || value <= _interval) return;
                // With an interval of 0.25 and pct 40, the window widens to 0.35: a timer of 0.3
                // becomes 0, and a timer of 0.4 is left.
                if (value <= _interval * (1f + pct / 100f)) timer.Value = 0f;
            }

            private static bool ReadInterval()
            {
                var field = Traverse.Create(typeof(Humanoid)).Field("m_perfectBlockInterval");
                if (!field.FieldExists())
                {
                    _windowUnavailable = true;
                    Log.Warn("Parry window widening turned itself off: Humanoid.m_perfectBlockInterval "
                        + "is not where it used to be. Every other block perk is unaffected.");
                    return false;
                }

                // Read as a static field of Humanoid.
                _interval = field.GetValue<float>();
                if (_interval > 0f) return true;

                // Zero or negative cannot be widened.
                _windowUnavailable = true;
                Log.Warn("Parry window widening turned itself off: the game reports a parry window of "
                    + _interval + ", which cannot be widened.");
                return false;
            }
        }

        /// <summary>
        /// -1 means the interval has not been read yet.
        /// </summary>
        private static float _interval = -1f;

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBlockPower),
                      new[] { typeof(int), typeof(float) })]
        internal static class BlockPowerPatch
        {
            [HarmonyPostfix]
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                if (__result <= 0f) return;

                float pct = EffectAggregator.Pct(EffectKind.BlockPowerPct);
                // Negative percentages are applied as well; -100% or below clamps the result to 0.
                if (pct == 0f || !IsOurs(__instance)) return;

                // A block power of 40 with +25% becomes 50.
                float v = __result * (1f + pct / 100f);
                __result = v < 0f ? 0f : v;
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDeflectionForce),
                      new[] { typeof(int) })]
        internal static class DeflectionPatch
        {
            [HarmonyPostfix]
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                if (__result <= 0f) return;

                float pct = EffectAggregator.Pct(EffectKind.DeflectionPct);
                if (pct == 0f || !IsOurs(__instance)) return;

                // Same scaling as block power: a force of 100 with -10% becomes 90.
                float v = __result * (1f + pct / 100f);
                __result = v < 0f ? 0f : v;
            }
        }
    }
}
