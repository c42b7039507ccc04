/*
 * Sorts every TriggerKind value into fired or silent by its TriggerBus count. It prints the fired
 * kinds with their count and seconds since the last report, and lists the silent ones on one line.
 * It then prints the session counters for yields, afflictions, projectiles and splash. The
 * afflictions and splash lines also show their clause figures, split between yours and shipped.
 */
namespace Seldenor.Commands
{
    using System;
    using System.Collections.Generic;
    using Jotunn.Entities;

    /// <summary>
    /// <c>nsg.triggers</c> &#8212; which trigger hooks have reported this session, with how
    /// often and how recently. A kind staying at zero is the signal that the hook is wired
    /// but the game stopped calling it.
    /// </summary>
    internal sealed class TriggersCommand : ConsoleCommand
    {
        public override string Name => "nsg.triggers";
        public override string Help => "Which trigger hooks have fired this session, and how long ago.";

        public override void Run(string[] args)
        {
            List<string> fired = new List<string>();
            List<string> quiet = new List<string>();

            // Enumerating the enum itself means a kind that has never reported still appears, as
            // silent, instead of being left out.
            foreach (Effects.TriggerKind kind in Enum.GetValues(typeof(Effects.TriggerKind)))
            {
                int count = Effects.TriggerBus.CountOf(kind);
                if (count == 0)
                {
                    quiet.Add(kind.ToString());
                    continue;
                }

                // SecondsSince is read only for kinds with a nonzero count.
                float since = Effects.TriggerBus.SecondsSince(kind);
                fired.Add(string.Format("  {0,-14} {1,4}x   last {2:0.0}s ago", kind, count, since));
            }

            if (fired.Count == 0)
            {
                Output.Print("Nothing has fired yet. Chop a tree, land a parry, tap a fermenter.");
            }
            else
            {
                // The total is fired plus quiet, which is every enum value; 3 fired and 9 silent
                // prints "3 of 12 trigger kinds".
                Output.Print(string.Format("--- fired this session --- {0} of ", fired.Count) +
                             string.Format("{0} trigger kinds", fired.Count + quiet.Count));
                foreach (string line in fired)
                {
                    Output.Print(line);
                }
            }

            if (quiet.Count > 0)
            {
                Output.Print("silent: " + string.Join(", ", quiet.ToArray()));
            }

            // These counters print whether or not any trigger has fired.
            Output.Print("yield bonus items granted this session: " +
                         string.Format("{0}", Progression.Yields.GrantedThisSession));
            Output.Print("status effects applied to targets this session: " +
                         string.Format("{0} ", Effects.Afflictions.AppliedThisSession) +
                         string.Format("({0} clause(s) yours, ", Effects.Afflictions.LiveCount) +
                         string.Format("{0} shipped)", Effects.Afflictions.ClauseCount));
            Output.Print("shots shaped in flight this session: " +
                         string.Format("{0}", Combat.Projectiles.ShotsShapedThisSession));
            Output.Print("splash hits thrown this session: " +
                         string.Format("{0} ", Combat.Splash.HitsThisSession) +
                         string.Format("({0} clause(s) yours, ", Combat.Splash.LiveCount) +
                         string.Format("{0} shipped)", Combat.Splash.ClauseCount));
        }
    }
}
