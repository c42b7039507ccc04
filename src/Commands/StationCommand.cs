/*
 * Reports the automation stations: how many tiered buildables were made out of all definitions
 * times all tiers, how many tiers each definition built, the conversions adopted and the batches
 * finished. It ends with any stations that refused to build. It stops early with reasons in safe
 * mode.
 */
using System;
using System.Linq;
using Jotunn.Entities;
using Seldenor.Content;
using Seldenor.Safety;

namespace Seldenor.Commands
{
    internal sealed class StationCommand : ConsoleCommand
    {
        public override string Name => "nsg.stations";
        public override string Help => "The automation stations: what built, what they adopted, what they have run.";

        public override void Run(string[] args)
        {
            Output.Print("--- Seldenor stations ---");

            if (SafeMode.Active)
            {
                Output.Print("  SAFE MODE - nothing was made. Reasons:");
                foreach (string why in SafeMode.Why) Output.Print("    " + why);
                return;
            }

            // Expected total is definitions times tiers; five definitions with four tiers give 20.
            int wanted = AutoStationLibrary.All.Count
                       * StationTiers.Count;
            Output.Print($"  {Stations.BuiltCount} of {wanted} buildable(s) made.");

            foreach (AutoStationDef def in AutoStationLibrary.All)
            {
                int tiers = 0;
                // Each tier's prefab name is checked, and only prefabs that exist are counted.
                foreach (StationTier tier in Enum.GetValues(typeof(StationTier)))
                    if (PrefabForge.Has(def.NameFor(tier))) tiers++;
                Output.Print($"  {def.Display,-16} {tiers}/4 tiers   {Source(def)}");
            }

            // Adopted conversions are the ones copied from this install's own stations.
            Output.Print($"  adopted    {Stations.AdoptedChains} conversion(s) copied from this install's own stations");
            Output.Print($"  cycles     {AutoStation.CyclesThisSession} batch(es) finished this session");

            var refused = Stations.RefusedStations;
            if (refused.Count > 0)
            {
                Output.Print($"  {refused.Count} did not build:");
                foreach (var pair in refused)
                    Output.Print($"    {pair.Key}  ->  {pair.Value}");
            }

            Output.Print("  Top rows are input, bottom rows are output. Tiers scale how MUCH a batch makes, never how fast - that is deliberate.");
        }

        /// <summary>
        /// A definition with Adopts set is reported as adopting, whatever its Source says.
        /// </summary>
        private static string Source(AutoStationDef def) =>
            !string.IsNullOrEmpty(def.Adopts) ? "adopts " + def.Adopts : "its own chains, from " + def.Source;
    }
}
