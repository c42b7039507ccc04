/*
 * Prints the crop report. When safe mode is active it lists only SafeMode's reasons and stops.
 * Otherwise it shows the built count against the library size, then one row per CropDef, then the
 * state of wild sowing into world generation. A row reads NO with the missing donor when
 * Crops.RefusedKeys holds the crop's key, ok with its donor chain when PrefabForge has its item,
 * and otherwise not built yet.
 */
namespace Seldenor.Commands
{
    using Jotunn.Entities;

    /// <summary>
    /// <c>nsg.crops</c> &#8212; what the crop sleeve built, and the vanilla plant each
    /// bean was cloned from. Read it before ever judging a balance.
    /// </summary>
    internal sealed class CropCommand : ConsoleCommand
    {
        public override string Name => "nsg.crops";
        public override string Help => "Which crops were built, and which vanilla plants they needed.";

        public override void Run(string[] args)
        {
            Output.Print("--- Seldenor crops ---");

            if (Safety.SafeMode.Active)
            {
                Output.Print("  SAFE MODE - no crops were made. Reasons:");
                foreach (string why in Safety.SafeMode.Why)
                {
                    Output.Print("    " + why);
                }
                return;
            }

            int built = Content.Crops.BuiltCount;
            int total = Content.CropLibrary.All.Count;
            Output.Print("  " + built + " of " + total + " crop(s) built.");

            foreach (Content.CropDef crop in Content.CropLibrary.All)
            {
                string missing;
                // Refusals are checked first, so a refused crop never reaches the PrefabForge
                // lookup.
                if (Content.Crops.RefusedKeys.TryGetValue(crop.Key, out missing))
                {
                    Output.Print(string.Format("  {0,-12} NO     needs a prefab named ", crop.Display)
                        + "'" + missing + "', which this install does not have");
                    continue;
                }
                // The built test uses the crop's ItemName, not its Key.
                Output.Print(Content.PrefabForge.Has(crop.ItemName)
                    ? string.Format("  {0,-12} ok     {1}", crop.Display, Chain(crop))
                    : string.Format("  {0,-12} -      not built yet - run this in a world", crop.Display));
            }

            // The checks run in order: Sow unavailable wins, then not run yet, then the sown
            // count. Sown is shown only once Sow.Ran is true.
            Output.Print("  wild       " + (!Content.Sow.Available ? "OFF - the vegetation table changed shape; planting still works"
                : !Content.Sow.Ran ? "not asked for yet - world generation has not built a new zone since you loaded. Walk somewhere you have never been and run this again."
                : Content.Sow.Sown + " sown into world generation"));

            Output.Print("  The plant names above are Unity assets and are the only part of this nothing offline can check. A 'NO' is one line in the config.");
        }

        private static string Chain(Content.CropDef crop)
        {
            // The chain reads sapling source, then pickable source, then seeding. A crop with
            // SaplingSource A, PickableSource B and SeedSource C that does not self-seed prints "A
            // -> B, seeds from C".
            string seeding = crop.SelfSeeding ? "replants itself" : "seeds from " + crop.SeedSource;
            return crop.SaplingSource + " -> " + crop.PickableSource + ", " + seeding;
        }
    }
}
