/*
 * Reports the deep fryer's plan: how many fried foods were built out of those planned, then either
 * every planned result or the list of foods it skipped with reasons. The result listing can be
 * filtered by a substring of either the fried or the source name.
 */
using Jotunn.Entities;
using Seldenor.Kitchen;

namespace Seldenor.Commands
{
    internal sealed class FryerCommand : ConsoleCommand
    {
        public override string Name => "nsg.fryer";
        public override string Help => "nsg.fryer [text] - what the deep fryer would turn each food into. nsg.fryer skipped - what it refused, and why.";

        public override void Run(string[] args)
        {
            // HasPlanned stays false until the item database has loaded, so every count below would
            // be meaningless before then.
            if (!Fryer.HasPlanned)
            {
                Output.Print("The larder has not been read yet - that happens when the item database loads. Run this in a world rather than at the main menu.");
                return;
            }

            Output.Print("--- deep fryer ---");
            Output.Print($"  {Fryer.BuiltCount} of {Fryer.Count} made; the rest are planned only. Build a Deep Fryer Basin to use them.");
            Output.Print("Frying is a trade, not an upgrade: +35% health and stamina, and 30% of the duration gone. Harder and shorter.");
            Output.Print("Eitr passes through untouched - a building made of bones should not be a shortcut to a progression tier.");

            string filter = args != null && args.Length > 0 ? args[0].ToLowerInvariant() : null;

            // The word "skipped" is a keyword, so it can never be used as a name filter.
            if (filter == "skipped")
            {
                Output.Print($"{Fryer.SkippedCount} food(s) left out:");
                foreach (string line in Fryer.Skipped) Output.Print("  " + line);
                return;
            }

            int shown = 0;
            foreach (FryResult fried in Fryer.Results)
            {
                // Both names are lower-cased and compared ordinally, and a match on either the
                // fried name or the source food keeps the row.
                if (filter != null
                    && fried.DisplayName.ToLowerInvariant().IndexOf(filter, System.StringComparison.Ordinal) < 0
                    && fried.SourceName.ToLowerInvariant().IndexOf(filter, System.StringComparison.Ordinal) < 0)
                    continue;
                Output.Print("  " + fried.Describe());
                shown++;
            }

            // Unlike nsg.pies there is no cap here, so shown equals every match.
            Output.Print($"{shown} of {Fryer.Count} shown. Nothing is built yet - the basin is still station work.");
        }
    }
}
