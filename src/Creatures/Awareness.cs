/*
 * Lets the local player shake off pursuers. Once a second, while the perk total AggroShedMetres is
 * above zero, every monster whose target is the local player and who is farther away than that many
 * metres loses its target through MonsterAI.SetTarget(null), found with Harmony's Traverse. Shed
 * counts those for the session. Available turns false for good if SetTarget cannot be found or
 * throws.
 */
using System;
using Seldenor.Effects;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Creatures
{
    // A pursuer left far enough behind forgets who it was chasing. The perk
    // total is the distance: beyond it, the player is shed.
    internal static class Awareness
    {
        internal static bool Available { get; private set; } = true;

        /// <summary>Pursuers shed this session.</summary>
        internal static int Shed { get; private set; }

        // How often the pursuers are judged.
        const float Interval = 1f;

        static float _next;

        static void Disable(string reason)
        {
            if (!Available) return;
            Available = false;
            Log.Warn("Pursuer shedding turned itself off: " + reason + ".");
        }

        internal static void Tick(Player player)
        {
            if (!Available || player == null || player != Player.m_localPlayer) return;
            if (Time.time < _next) return;
            _next = Time.time + Interval;

            float metres = EffectAggregator.Pct(EffectKind.AggroShedMetres);
            if (metres <= 0f) return;

            var all = Character.GetAllCharacters();
            if (all == null) return;

            foreach (var chr in all)
            {
                if (chr == null || chr == player || chr.IsPlayer()) continue;

                var ai = chr.GetComponent<MonsterAI>();
                if (ai == null || ai.GetTargetCreature() != player) continue;

                // Close pursuers keep their grip; only those left beyond the distance lose it.
                if (Vector3.Distance(player.transform.position, chr.transform.position) <= metres) continue;

                if (!Lose(ai)) return;
                Shed++;
            }
        }

        static bool Lose(MonsterAI ai)
        {
            try
            {
                var setTarget = HarmonyLib.Traverse.Create(ai).Method("SetTarget", new[] { typeof(Character) });
                if (!setTarget.MethodExists())
                {
                    Disable("MonsterAI.SetTarget is not where it used to be");
                    return false;
                }

                setTarget.GetValue(new object[] { null });
                return true;
            }
            catch (Exception e)
            {
                Disable("shedding a pursuer threw: " + e.Message);
                Log.Error("Pursuer shed failed: " + e);
                return false;
            }
        }
    }
}
