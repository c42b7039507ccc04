/*
 * The arts: one free kata per grip, built once by the static constructor in the same chained form
 * as AbilityLibrary. MartialInput runs the art that matches the player's grip.
 */
using System.Collections.Generic;

namespace Seldenor.Martial
{
    /// <summary>
    /// The arts that exist, in the order nsg.martial lists them.
    /// </summary>
    internal static class KataLibrary
    {
        /// <summary>
        /// Arts are kept in the order they are added below, and MartialInput.ArtFor takes the first
        /// owned art for a grip, so the earlier of two arts sharing a grip would win.
        /// </summary>
        private static readonly List<Kata> Arts = new List<Kata>();

        internal static IEnumerable<Kata> All { get { return Arts; } }

        /// <summary>
        /// Add returns the new kata so the Beat calls can chain onto it. RequiresPerk is left null,
        /// which Owned treats as free.
        /// </summary>
        private static Kata Add(string id, string name, Grip grip, string blurb)
        {
            Kata kata = new Kata { Id = id, Name = name, Grip = grip, Blurb = blurb };
            Arts.Add(kata);
            return kata;
        }

        /// <summary>
        /// Runs once, before All is first read, so every art exists by the time any art key press
        /// looks for one.
        /// </summary>
        static KataLibrary()
        {
            // Each animation list names item attacks first and a literal trigger last. If the item
            // attack was not harvested, AnimationVocabulary.Resolve falls back to the trigger, so
            // the beat still plays something.
            Add("openhand", "Open Hand", Grip.Empty, "Nothing in your hands, so nothing slows them.")
                .Beat("Jab", StepKind.Strike, new[] { "Club", "swing" }, 0.8f, 8f, 0.5f, 0.8f)
                .Beat("Hook", StepKind.Strike, new[] { "Club_secondary", "swing" }, 1f, 10f, 0f, 0.8f)
                .Beat("Sweep", StepKind.Finisher, new[] { "dodge", "stagger" }, 1.4f, 12f, 1f, 0f, 2.5f, 2.2f);

            Add("steadyblade", "Steady Blade", Grip.OneHand, "Three cuts, each one earned by the last.")
                .Beat("Cut", StepKind.Strike, new[] { "SwordIron", "swing" }, 1f, 10f, 0.5f, 0.8f)
                .Beat("Return", StepKind.Strike, new[] { "SwordIron", "swing" }, 1.1f, 10f, 0f, 0.8f)
                .Beat("Thrust", StepKind.Finisher, new[] { "SwordIron_secondary", "swing" }, 1.6f, 14f, 1.5f, 0f, 2f, 2.8f);

            Add("wallandedge", "Wall and Edge", Grip.SwordAndBoard, "The board opens them; the edge finishes it.")
                .Beat("Bash", StepKind.Guard, new[] { "ShieldBanded", "interact" }, 0.6f, 10f, 1.5f, 0.8f, 2.5f)
                .Beat("Cut", StepKind.Strike, new[] { "SwordIron", "swing" }, 1.2f, 10f, 0f, 0.8f)
                .Beat("Riposte", StepKind.Finisher, new[] { "SwordIron_secondary", "swing" }, 1.6f, 14f, 0.5f, 0f, 2f);

            // Reap lists two secondary attacks before "swing". The first one found in the harvest
            // is played.
            Add("longarc", "Long Arc", Grip.TwoHanded, "All the weight, all the way round.")
                .Beat("Cleave", StepKind.Strike, new[] { "Battleaxe", "swing" }, 1.3f, 16f, 0.5f, 1f, 1.5f, 3f)
                .Beat("Reap", StepKind.Finisher, new[] { "Battleaxe_secondary", "AtgeirIron_secondary", "swing" },
                    1.8f, 22f, 0f, 0f, 2f, 3f, 3f);

            // Grips.Of returns DualWield only after ruling out a shield, so this art never runs
            // while a shield is held.
            Add("twinfangs", "Twin Fangs", Grip.DualWield, "One hand asks, the other answers.")
                .Beat("Left", StepKind.Strike, new[] { "SwordIron", "swing" }, 0.8f, 8f, 0.5f, 0.6f)
                .Beat("Right", StepKind.Strike, new[] { "SwordIron_secondary", "swing" }, 0.8f, 8f, 0f, 0.6f)
                .Beat("Scissor", StepKind.Finisher, new[] { "Club_secondary", "stagger" }, 1.5f, 14f, 1f, 0f, 2f, 2.6f);
        }
    }
}
