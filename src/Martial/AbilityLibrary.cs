/*
 * Holds the fixed set of active abilities, built once by the static constructor, and filters it
 * with a perk test supplied by the caller. Add creates a Kata and registers it. The Beat extension
 * appends a KataStep and returns the same Kata, so each ability is written as one chain of its
 * steps.
 */
using System;
using System.Collections.Generic;

namespace Seldenor.Martial
{
    /// <summary>
    /// The active abilities that exist, and which of them are available to
    /// the local player. Each is gated by one perk.
    /// </summary>
    internal static class AbilityLibrary
    {
        /// <summary>
        /// Filled only by Add, during the static constructor; its order is the order in which
        /// abilities are listed and cycled.
        /// </summary>
        private static readonly List<Kata> Abilities = new List<Kata>();

        internal static IEnumerable<Kata> All { get { return Abilities; } }

        internal static int Count { get { return Abilities.Count; } }

        /// <summary>
        /// The abilities whose gating perk passes the given unlock test, in
        /// the order they are defined.
        ///
        /// <para>Takes an unlock test so this library does not read perk
        /// state itself; the caller supplies "has this perk" and nothing
        /// else.</para>
        /// </summary>
        internal static List<Kata> Available(Func<string, bool> unlocked)
        {
            List<Kata> result = new List<Kata>();
            // A null test gives an empty list, not every ability; each call returns a new list.
            if (unlocked == null) return result;

            foreach (Kata kata in Abilities)
            {
                // Every entry is tested, so several abilities may share one perk and all pass
                // together.
                if (unlocked(kata.RequiresPerk)) result.Add(kata);
            }

            return result;
        }

        private static Kata Add(string id, string name, string perk, float cooldown,
            Grip grip, string blurb)
        {
            Kata kata = new Kata
            {
                Id = id,
                Name = name,
                RequiresPerk = perk,
                Cooldown = cooldown,
                Grip = grip,
                Blurb = blurb
            };
            Abilities.Add(kata);
            return kata;
        }

        /// <summary>
        /// The arguments after animations are positional: damage, stamina, lunge, window, then the
        /// optional stagger 1, range 2.4, radius 0 and fear 0.
        /// </summary>
        internal static Kata Beat(this Kata kata, string name, StepKind kind,
            string[] animations, float damage, float stamina, float lunge, float window,
            float stagger = 1f, float range = 2.4f,
            float radius = 0f, float fear = 0f)
        {
            kata.Steps.Add(new KataStep
            {
                Name = name,
                Kind = kind,
                Animations = animations,
                Damage = damage,
                Stamina = stamina,
                Lunge = lunge,
                Window = window,
                Stagger = stagger,
                Range = range,
                Radius = radius,
                Fear = fear
            });
            return kata;
        }

        static AbilityLibrary()
        {
            // Whirlwind reads as damage 2.2, stamina 25, no lunge or window, stagger 2, range 3,
            // radius 4 and the default fear 0.
            Add("whirlwind", "Whirlwind", "ax13", 18f, Grip.TwoHanded,
                    "Everything within the arc, at once, and then you are somewhere else.")
                .Beat("Whirlwind", StepKind.Strike, new[] { "AtgeirIron_secondary", "Battleaxe", "swing" },
                    2.2f, 25f, 0f, 0f, 2f, 3f, 4f);

            Add("thunderfoot", "Thunderfoot", "jp11", 20f, Grip.Empty,
                    "You arrive before the sound does.")
                .Beat("Slam", StepKind.Strike, new[] { "jump", "Battleaxe", "swing" },
                    2f, 22f, 0f, 0f, 2.5f, 3f, 5f);

            Add("himinfall", "Himinfall", "jp12", 30f, Grip.Empty,
                    "The drop does the work. You only have to aim it.")
                .Beat("Himinfall", StepKind.Finisher, new[] { "jump", "AtgeirIron_secondary", "stagger" },
                    3f, 18f, 0f, 0f, 4f, 3.5f, 6.5f);

            // War Cry deals no damage; its trailing values give stagger 3, range 3, radius 10 and
            // fear 4.
            Add("warcry", "War Cry", "wf9", 45f, Grip.Empty,
                    "Not a threat. An announcement.")
                .Beat("War Cry", StepKind.Guard, new[] { "gpower", "shake" },
                    0f, 20f, 0f, 0f, 3f, 3f, 10f, 4f);

            // The two beats run in order: Charge moves with lunge 12 in a 0.6 window at the
            // default stagger 1, then Impact strikes for 1.8 with stagger 3 and range 3.
            Add("shieldcharge", "Shield Charge", "sh8", 16f, Grip.SwordAndBoard,
                    "The wall, at speed, with you behind it.")
                .Beat("Charge", StepKind.Move, new[] { "ShieldBanded", "interact" },
                    0f, 10f, 12f, 0.6f, 1f, 2.4f)
                .Beat("Impact", StepKind.Strike, new[] { "SwordIron", "stagger" },
                    1.8f, 12f, 0f, 0f, 3f, 3f);

            // Seize moves with lunge 4 in a 0.8 window; Throw then finishes for 2 damage with
            // stagger 4 and range 2.2.
            Add("grapple", "Grapple", "uw9", 22f, Grip.Empty,
                    "You have decided where they are going to be.")
                .Beat("Seize", StepKind.Move, new[] { "interact", "dodge" },
                    0f, 12f, 4f, 0.8f, 1f, 2.4f)
                .Beat("Throw", StepKind.Finisher, new[] { "Club_secondary", "stagger" },
                    2f, 16f, 0f, 0f, 4f, 2.2f);

            Add("twofisted", "Two Fisted", "tb10", 12f, Grip.Empty,
                    "Both hands, both directions, no plan beyond that.")
                .Beat("Two Fisted", StepKind.Strike, new[] { "Club", "swing" },
                    1.2f, 14f, 0f, 0f, 1.5f, 2.6f, 2.6f);
        }
    }
}
