/*
 * Prefixes on TreeBase.Damage, TreeLog.Damage and MineRock5.Damage scale the local player's hit
 * before the world object takes it. Each prefix hands the hit and an effect kind to Boost, which
 * reads the percentage for the hit's skill and multiplies only the chop and pickaxe components.
 * Any exception turns all three prefixes off for the session. The tree and log prefixes also note
 * the frame of the hit, so Durability can tell chopping wear (TakeChop).
 */
using System;
using HarmonyLib;
using Seldenor.Effects;
using Seldenor.Util;

namespace Seldenor.Combat
{
    /// <summary>
    /// Axe and pickaxe damage into the world: trees, logs and rock veins.
    /// <para>
    /// Scaled by damage type rather than by tool, so only the chop and pickaxe parts of a
    /// hit change.
    /// </para></summary>
    internal static class HarvestDamage
    {
        internal static bool Available { get; private set; } = true;

        /// <summary>The frame of the local player's last hit on a tree or log, until its wear is taken.</summary>
        private static int _choppedOnFrame = -1;

        private static void NoteChop(HitData hit)
        {
            if (hit != null && hit.GetAttacker() == Player.m_localPlayer) _choppedOnFrame = UnityEngine.Time.frameCount;
        }

        /// <summary>True once after the local player hits a tree or log, in that frame: the wear that follows is chopping wear.</summary>
        internal static bool TakeChop()
        {
            bool chopped = _choppedOnFrame == UnityEngine.Time.frameCount;
            _choppedOnFrame = -1;
            return chopped;
        }

        private static void Disable(string reason)
        {
            if (!Available) return;
            Available = false;
            Log.Warn("Harvest damage perks turned themselves off: " + reason + ".");
        }

        private static void Boost(HitData hit, EffectKind kind)
        {
            if (hit == null) return;

            // Only the player's swings.
            var player = Player.m_localPlayer;
            // A hit from any other attacker, or from none, passes unchanged.
            if (player == null || hit.GetAttacker() != player) return;

            // Read for the hit's own skill.
            float pct = EffectAggregator.Pct(kind, hit.m_skill);
            if (pct == 0f) return;

            // +20% turns 50 chop and 10 pickaxe into 60 and 12; -100% or lower zeroes both.
            float m = 1f + pct / 100f;
            if (m < 0f) m = 0f;

            // Every other damage type in the hit keeps its value.
            hit.m_damage.m_chop *= m;
            hit.m_damage.m_pickaxe *= m;
        }

        [HarmonyPatch(typeof(TreeBase), nameof(TreeBase.Damage))]
        internal static class Trees
        {
            [HarmonyPrefix]
            private static void Prefix(HitData hit)
            {
                NoteChop(hit);
                if (!Available) return;
                // Trees and logs share ChopDamagePct and veins use MineDamagePct, but Boost scales
                // both components whichever kind it is given.
                try { Boost(hit, EffectKind.ChopDamagePct); }
                catch (Exception e) { Disable("TreeBase.Damage changed shape: " + e.Message); }
            }
        }

        [HarmonyPatch(typeof(TreeLog), nameof(TreeLog.Damage))]
        internal static class Logs
        {
            [HarmonyPrefix]
            private static void Prefix(HitData hit)
            {
                NoteChop(hit);
                if (!Available) return;
                try { Boost(hit, EffectKind.ChopDamagePct); }
                catch (Exception e) { Disable("TreeLog.Damage changed shape: " + e.Message); }
            }
        }

        [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage))]
        internal static class Veins
        {
            [HarmonyPrefix]
            private static void Prefix(HitData hit)
            {
                if (!Available) return;
                try { Boost(hit, EffectKind.MineDamagePct); }
                catch (Exception e) { Disable("MineRock5.Damage changed shape: " + e.Message); }
            }
        }
    }
}
