/*
 * Prints the status effect names that Afflictions.KnownNames returns, optionally narrowed by a
 * case-insensitive substring. It also shows whether the Pie Counter has been built, and ends with
 * either the total or the match count.
 */
namespace Seldenor.Commands
{
    using System.Collections.Generic;
    using Jotunn.Entities;

    /// <summary>
    /// <c>nsg.effects</c> &#8212; every status effect name this game will actually resolve,
    /// with an optional filter. The whole point is that a guessed name in
    /// <c>perks.json</c> is a silent no-op, so this is the way to find out the real one.
    /// <c>nsg.effects poison</c> narrows it.
    /// </summary>
    internal sealed class EffectsCommand : ConsoleCommand
    {
        public override string Name => "nsg.effects";
        public override string Help => "nsg.effects [text] - every status effect name this game has, for perks.json.";

        public override void Run(string[] args)
        {
            List<string> names = Effects.Afflictions.KnownNames();
            // An empty list is taken as ObjectDB not loaded yet, and the command stops before
            // printing anything else.
            if (names.Count == 0)
            {
                Output.Print("No status effects visible. ObjectDB is not loaded yet - run this in a world rather than at the main menu.");
                return;
            }

            string madeAt = Content.PieCounter.Built ? "Pie Counter - build one to make any of these" : "NOT BUILT - no pie is craftable until the Pie Counter exists";
            Output.Print("  made at    " + madeAt);

            // The filter is lowercased once here, so the closing line echoes it in lower case.
            string filter = args != null && args.Length > 0 ? args[0].ToLowerInvariant() : null;
            int shown = 0;
            foreach (string name in names)
            {
                // Both sides are lowercased with the invariant culture, so poison matches a name
                // containing Poison. Four matches out of 90 names prints "4 of 90 match 'poison'".
                if (filter == null || name.ToLowerInvariant().IndexOf(filter) >= 0)
                {
                    Output.Print("  " + name);
                    shown++;
                }
            }

            Output.Print(filter == null
                ? string.Format("{0} status effect(s). Use any of these names in an ", names.Count) + "\"applies\" clause in perks.json."
                : string.Format("{0} of {1} match '{2}'.", shown, names.Count, filter));
        }
    }
}
