/*
 * Holds the one kata in progress. Advance hands out the next beat of a kata: the first beat when
 * it is not the running one or its window has lapsed, the following beat otherwise. After the last
 * beat nothing is active any more. Tick drops a kata whose window has lapsed and carries the
 * player along an open lunge.
 */
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Martial
{
    /// <summary>
    /// Which kata is mid-chain, which beat comes next and until when.
    /// </summary>
    internal static class KataRunner
    {
        /// <summary>
        /// The shortest time the next beat may follow, for a beat whose own window is 0.
        /// </summary>
        private const float MinFollow = 1f;

        /// <summary>A lunge with no window of its own is spread over this many seconds.</summary>
        private const float MinLunge = 0.25f;

        /// <summary>The kata waiting for its next beat; null when none is.</summary>
        internal static Kata Active { get; private set; }

        private static int _next;
        private static float _deadline;

        private static Vector3 _lungeDir;
        private static float _lungeSpeed;
        private static float _lungeUntil;

        /// <summary>
        /// The beat a press on <paramref name="kata"/> gets now, or null when it gets none (no
        /// player, no beats, not enough stamina). Advancing never spends anything: MartialStrike
        /// does that when it resolves the beat.
        /// </summary>
        internal static KataStep Advance(Player player, Kata kata)
        {
            if (player == null || kata == null || kata.Steps.Count == 0) return null;

            int index = ReferenceEquals(Active, kata) && Time.time <= _deadline ? _next : 0;
            if (index >= kata.Steps.Count) index = 0;
            KataStep step = kata.Steps[index];

            if (!player.HaveStamina(step.Stamina))
            {
                player.Message(MessageHud.MessageType.Center, "Not enough stamina for " + step.Name);
                return null;
            }

            if (index + 1 < kata.Steps.Count)
            {
                Active = kata;
                _next = index + 1;
                _deadline = Time.time + Mathf.Max(step.Window, MinFollow);
            }
            else
            {
                // The last beat ends the kata, which is what starts an ability's cooldown.
                Active = null;
                _next = 0;
            }
            return step;
        }

        /// <summary>
        /// Carries the player <paramref name="metres"/> along <paramref name="dir"/> over
        /// <paramref name="seconds"/>, one frame at a time in Tick.
        /// </summary>
        internal static void Lunge(Vector3 dir, float metres, float seconds)
        {
            if (metres <= 0f) return;
            float time = Mathf.Max(seconds, MinLunge);
            _lungeDir = dir;
            _lungeSpeed = metres / time;
            _lungeUntil = Time.time + time;
        }

        internal static void Tick(Player player)
        {
            if (player == null) return;

            if (Active != null && Time.time > _deadline)
            {
                Log.Debug($"Kata {Active.Name} lapsed before beat {_next + 1}.");
                Active = null;
                _next = 0;
            }

            if (Time.time < _lungeUntil)
                player.transform.position += _lungeDir * (_lungeSpeed * Time.deltaTime);
        }

        internal static string Describe()
        {
            if (Active == null) return "nothing";
            float left = Mathf.Max(0f, _deadline - Time.time);
            return $"{Active.Name}, beat {_next + 1} of {Active.Length} next ({Active.Steps[_next].Name}), {left:0.0}s to press";
        }
    }
}
