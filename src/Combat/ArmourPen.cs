/*
 * A Harmony prefix on HitData.ApplyArmor lowers the armour value passed in before the game uses
 * it. It does this only for hits whose attacker is the local player, and only by the percentage
 * that EffectAggregator reports for that hit's skill, capped at MaxPenetration. Any exception
 * inside the prefix clears Available, after which every later hit passes through untouched for the
 * rest of the session.
 */
using System;
using HarmonyLib;
using Seldenor.Effects;
using Seldenor.Util;

namespace Seldenor.Combat
{
    /// <summary>
    /// Armour penetration for any perk that wants blows of a given skill to
    /// ignore armour. It lets you put your own damage onto a target past the
    /// armour that is meant to stop it.
    ///
    /// A percentage, not a flat figure: "ignores half your armour" reads sensibly
    /// whether the target wears leather or plate.
    ///
    /// Capped well below 100.
    /// </summary>
    internal static class ArmourPen
    {
        /// <summary>
        /// Hard ceiling.
        /// </summary>
        private const float MaxPenetration = 90f;

        /// <summary>
        /// Starts true and is only ever set false, through Disable; nothing here turns it back on.
        /// </summary>
        internal static bool Available { get; private set; } = true;

        private static void Disable(string reason)
        {
            // Guards against repeats so the warning is logged once, however many hits fail
            // afterwards.
            if (!Available) return;
            Available = false;
            Log.Warn("Armour penetration turned itself off: " + reason + ".");
        }

        /// <summary>
        /// Lowers the armour a hit is measured against when the local player
        /// dealt it. A failure turns the feature off for the session.
        /// </summary>
        [HarmonyPatch(typeof(HitData), nameof(HitData.ApplyArmor))]
        internal static class Pierce
        {
            [HarmonyPrefix]
            private static void Prefix(HitData __instance, ref float __0)
            {
                if (!Available || __instance == null) return;
                // Zero or negative armour has nothing to pierce.
                if (__0 <= 0f) return;

                try
                {
                    Player local = Player.m_localPlayer;
                    // Hits from anyone else, including other players, keep their full armour.
                    if (local == null || __instance.GetAttacker() != local) return;

                    float pen = EffectAggregator.Pct(EffectKind.ArmourPenPct,
                        __instance.m_skill);
                    if (pen <= 0f) return;
                    // With pen 120, armour 50 is clamped to 90% and becomes 5. With pen 40, armour
                    // 50 becomes 50 * 0.6 = 30.
                    if (pen > MaxPenetration) pen = MaxPenetration;

                    __0 *= 1f - pen / 100f;
                }
                catch (Exception ex)
                {
                    // The prefix returns normally, so the original ApplyArmor still runs on the
                    // unchanged armour value.
                    Disable("ApplyArmor changed shape: " + ex.Message);
                }
            }
        }
    }
}
