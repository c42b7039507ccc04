/*
 * Makes the Clown Boots pull monsters onto the local player. Tick, once per call, gates on time
 * and distance moved and checks that the boots are worn, then Squeak draws every untargeted
 * monster in range by invoking SetTarget and SetAlerted through Harmony's Traverse. The timer,
 * last position and Drawn count are shared static state that Reset clears. Available stays false
 * after any failure, so one structural problem switches the squeak off for the rest of the
 * session.
 */
using System;
using Seldenor.Effects;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Content
{
    // The squeak the Clown Boots make.
    //
    // Every step draws nearby monsters that have no target yet onto the
    // wearer, through two doors: SetTarget, then SetAlerted.
    //
    // Either can refuse to land. So we do not trust the return and do not
    // get annoyed when it is false - the next step does it again.
    static class ClownBoots
    {
        // The whole feature is one false away.
        internal static bool Available { get; private set; } = true;

        /// <summary>
        /// Distance from the wearer; a monster exactly at 22 units still counts.
        /// </summary>
        const float Radius     = 22f;

        // How often the foot is allowed to do anything at all, and how far
        // the wearer must have moved in that time to count as a step.
        const float Interval   = 1.5f;
        const float StepDistance = 1.2f;

        /// <summary>
        /// Returned by ComfortFrom whenever the boots are worn.
        /// </summary>
        internal const float ComfortMagnitude = 2f;

        /// <summary>
        /// The next time a step may be judged. Position is sampled only when this gate opens.
        /// </summary>
        static float _next;
        static Vector3 _lastPosition;
        static bool _hadPosition;

        /// <summary>
        /// Creatures drawn since the last Reset.
        /// </summary>
        internal static int Drawn { get; private set; }

        /// <summary>
        /// Only the first reason is logged, because later calls return early.
        /// </summary>
        static void Disable(string reason)
        {
            if (!Available) return;
            Available = false;
            Log.Warn("The clown boots' squeak turned itself off: " + reason + ". They are still armour, and still lift the people near you.");
        }

        // Availability is deliberately NOT touched here.
        internal static void Reset()
        {
            Drawn = 0;
            _next = 0f;
            _hadPosition = false;
        }

        /// <summary>
        /// Looks for an equipped Legs item whose shared name equals the def's Display, which is the
        /// name Dress writes. Any equipped legs item named "Clown Boots" counts.
        /// </summary>
        internal static bool Worn(Player player)
        {
            if (player == null) return false;
            var def = ArsenalLibrary.Find("clown_boots");
            if (def == null) return false;
            var inventory = player.GetInventory();
            var items = inventory == null ? null : inventory.GetAllItems();
            if (items == null) return false;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item == null || !item.m_equipped) continue;
                var shared = item.m_shared;
                if (shared == null || shared.m_itemType != ItemDrop.ItemData.ItemType.Legs) continue;
                if (shared.m_name == def.Display) return true;
            }
            return false;
        }

        internal static float ComfortFrom(Player player)
        {
            return Worn(player) ? ComfortMagnitude : 0f;
        }

        internal static void Tick(Player player)
        {
            if (!Available || player == null || player != Player.m_localPlayer) return;

            Vector3 now = player.transform.position;
            // The first call only records a starting position.
            if (!_hadPosition) { _lastPosition = now; _hadPosition = true; return; }

            if (Time.time < _next) return;
            // The gate is moved before the distance test, so even a standing player is judged only
            // once per 1.5 seconds.
            _next = Time.time + Interval;

            // Distance is measured over the whole interval. Walking 3 units in 1.5 seconds passes
            // the 1.2 threshold; shuffling 0.5 units does not.
            float moved = Vector3.Distance(now, _lastPosition);
            _lastPosition = now;
            if (moved < StepDistance) return;

            // The inventory scan runs only after the cheaper time and distance checks pass.
            if (!Worn(player)) return;

            Squeak(player);
        }

        static void Squeak(Player player)
        {
            var all = Character.GetAllCharacters();
            if (all == null) return;

            foreach (var chr in all)
            {
                if (chr == null || chr == player || chr.IsPlayer()) continue;
                if (Vector3.Distance(player.transform.position, chr.transform.position) > Radius) continue;

                var ai = chr.GetComponent<MonsterAI>();
                if (ai == null) continue;

                // ALREADY ON SOMEONE - including us. Left alone.
                if (ai.GetTargetCreature() != null) continue;

                // This also skips the remaining creatures for this step, and because Available is
                // now false, every later Tick does nothing.
                if (!Draw(ai, player)) return;     // something is structurally wrong - stop for good
                Drawn++;
            }
        }

        /// <summary>
        /// The lookup is repeated for every creature. A missing SetAlerted is tolerated, while a
        /// missing SetTarget disables the feature; the invoked methods' results are ignored.
        /// </summary>
        static bool Draw(MonsterAI ai, Player player)
        {
            // Traverse IS the compatibility test for the signal we pay on: a
            // game update that moved it turns the squeak off rather than
            // breaking anything.
            try
            {
                var monsterAi   = HarmonyLib.Traverse.Create(ai);
                var setTarget   = monsterAi.Method("SetTarget", new[] { typeof(Character) });
                var setAlerted  = monsterAi.Method("SetAlerted", new[] { typeof(bool) });

                if (!setTarget.MethodExists())
                {
                    Disable("MonsterAI.SetTarget is not where it used to be");
                    return false;
                }

                // GetValue invokes the method with the player as its argument.
                setTarget.GetValue(player);

                // Alerted AS WELL, every time - not as a fallback when the target
                // is refused.
                if (setAlerted.MethodExists()) setAlerted.GetValue(true);

                return true;
            }
            catch (Exception e)
            {
                Disable("drawing a creature threw: " + e.Message);
                Log.Error("Clown boot squeak failed: " + e);
                return false;
            }
        }
    }
}
