/*
 * Goes through each TriggerKind value, reads its count and age from TriggerBus, and sorts the
 * kinds into fired and silent. It then appends the per-session counters kept by the yields,
 * afflictions, projectile and splash code.
 */
using Jotunn.Entities;
using Seldenor.Combat;
using Seldenor.Effects;

namespace Seldenor.Commands
{
    /// <summary>
    /// Every trigger this mod listens for, whether anything has fired it this
    /// session, and how long ago.
    /// </summary>
    internal sealed class TriggersCommand : ConsoleCommand
    {
        public override string Name => "nsg.triggers";
        public override string Help => "Which trigger hooks have fired this session, and how long ago.";

        public override void Run(string[] args)
        {
            var seen = new System.Collections.Generic.List<string>();
            var quiet = new System.Collections.Generic.List<string>();
            // Enum.GetValues covers every declared kind, so a new TriggerKind appears here without
            // editing this command.
            foreach (TriggerKind k in System.Enum.GetValues(typeof(TriggerKind)))
            {
                var n = TriggerBus.CountOf(k);
                // SecondsSince is only asked for kinds with a nonzero count, so a kind that never
                // fired gets no age line.
                if (n == 0) quiet.Add(k.ToString());
                else
                {
                    var age = TriggerBus.SecondsSince(k);
                    seen.Add($"  {k,-14} {n,4}x   last {age:0.0}s ago");
                }
            }
            // With nothing fired, the header is replaced by the hint, but the silent list and the
            // counters below still print.
            if (seen.Count == 0)
                Print("Nothing has fired yet. Chop a tree, land a parry, tap a fermenter.");
            else
            {
                // Each enum value lands in exactly one of the two lists, so their combined size is
                // the total number of kinds.
                Print($"--- fired this session --- {seen.Count} of " +
                      $"{seen.Count + quiet.Count} trigger kinds");
                foreach (var l in seen) Print(l);
            }
            if (quiet.Count > 0) Print("silent: " + string.Join(", ", quiet.ToArray()));
            Print($"yield bonus items granted this session: {Progression.Yields.GrantedThisSession}");
            Print($"status effects applied to targets this session: " +
                  $"{Afflictions.AppliedThisSession} (from {Afflictions.ClauseCount} clause(s))");
            Print($"shots shaped in flight this session: {Projectiles.ShotsShapedThisSession}");
            Print($"splash hits thrown this session: {Splash.HitsThisSession} (from {Splash.ClauseCount} clause(s))");
        }

        private static void Print(string s) => Console.instance?.Print(s);
    }
}
