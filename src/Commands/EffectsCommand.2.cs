/*
 * Lists the status effect names Afflictions knows, optionally filtered by a case-insensitive
 * substring, and ends with a total line so the match count can be set against the whole list.
 */
using Jotunn.Entities;
using Seldenor.Effects;

namespace Seldenor.Commands
{
    /// <summary>
    /// <c>nsg.effects [text]</c> - every status effect name this exact build has,
    /// so an <c>"applies"</c> clause is pasted rather than transcribed.
    /// </summary>
    internal sealed class EffectsCommand : ConsoleCommand
    {
        public override string Name => "nsg.effects";
        public override string Help => "nsg.effects [text] - every status effect name this game has, for perks.json.";

        public override void Run(string[] args)
        {
            var names = Afflictions.KnownNames();
            // An empty list is taken to mean the object database is not loaded yet, so the command
            // stops before any filtering or totals.
            if (names.Count == 0)
            {
                Print("No status effects visible. ObjectDB is not loaded yet - run this in a world " +
                      "rather than at the main menu.");
                return;
            }

            // Both the filter and each name are lowered with the invariant culture, so "BURN"
            // matches a name containing "burn". Only the first argument is used.
            var filter = args != null && args.Length > 0 ? args[0].ToLowerInvariant() : null;
            var shown = 0;
            foreach (var n in names)
            {
                if (filter != null && n.ToLowerInvariant().IndexOf(filter) < 0) continue;
                Print("  " + n);
                shown++;
            }

            // Without a filter, shown would equal names.Count, so shown is reported only when
            // filtering.
            Print(filter == null
                ? $"{names.Count} status effect(s). Use any of these names in an \"applies\" clause in perks.json."
                : $"{shown} of {names.Count} match '{filter}'.");
        }

        private static void Print(string s) => Console.instance?.Print(s);
    }
}
