/*
 * Reports the pantry: the item definitions and whether each one built, with the chain it enters,
 * and then the station conversions that were added or refused. Safe mode cuts the report short
 * with its reasons, because nothing was made.
 */
using Jotunn.Entities;
using Seldenor.Content;
using Seldenor.Safety;

namespace Seldenor.Commands
{
    internal sealed class PantryCommand : ConsoleCommand
    {
        public override string Name => "nsg.pantry";
        public override string Help => "What the crops turn into: the items, and the mill, oven and barrel chains.";

        public override void Run(string[] args)
        {
            Output.Print("--- Seldenor pantry ---");

            // In safe mode no item or chain exists, so the only useful output is why.
            if (SafeMode.Active)
            {
                Output.Print("  SAFE MODE - nothing was made. Reasons:");
                foreach (string why in SafeMode.Why) Output.Print("    " + why);
                return;
            }

            // BuiltCount is set against the full library, so refused and not-yet-built items both
            // count as missing.
            Output.Print($"  {Pantry.BuiltCount} of {PantryLibrary.All.Count} item(s) built.");
            foreach (PantryDef def in PantryLibrary.All)
            {
                // Refused items are checked first and report the missing ingredient instead of a
                // build state.
                if (Pantry.RefusedKeys.TryGetValue(def.Key, out string missing))
                {
                    Output.Print($"  {def.Display,-16} NO    needs '{missing}', " +
                        "which this install does not have");
                    continue;
                }
                // Install-safety: only report what really built. A placeholder
                // should never look like a working item in the report.
                Output.Print(PrefabForge.Has(def.Name)
                    ? $"  {def.Display,-16} ok    {Route(def)}"
                    : $"  {def.Display,-16} -     not built yet - run this in a world");
            }

            // After the item rows, the report turns to the conversions placed on this install's
            // stations.
            Output.Print($"  chains     {Conversions.Added} added to stations");
            var refused = Conversions.RefusedChains;
            // With no refusals the report ends here.
            if (refused.Count == 0)
            {
                Output.Print("  Every mill, oven and barrel chain went in.");
                return;
            }
            Output.Print($"  {refused.Count} chain(s) did not:");
            foreach (var pair in refused)
                Output.Print($"    {pair.Key}  ->  {pair.Value}");
        }

        /// <summary>
        /// Checks run in order, so an item marked both milled and fermented is reported as milled.
        /// </summary>
        private static string Route(PantryDef def)
        {
            // What this item IS - the chain it enters - and nothing later.
            if (def.Milled)    return $"milled from {def.MillFrom} at {def.MillStation}";
            if (def.Fermented) return $"fermented from {def.FermentFrom}";
            // A null station means the item is crafted by hand.
            return $"crafted at {def.Station ?? "bare hands"}";
        }
    }
}
