/*
 * Reports the smoke hooks: whether the hook and the steel tier built, which meats can be hung and
 * whether each jerky item exists, and which meats were left out with reasons. It stops early in
 * safe mode or before the larder has been scanned.
 */
using Jotunn.Entities;
using Seldenor.Content;
using Seldenor.Kitchen;
using Seldenor.Safety;

namespace Seldenor.Commands
{
    internal sealed class SmokeCommand : ConsoleCommand
    {
        public override string Name => "nsg.smoke";
        public override string Help => "The smoke hooks: which meats can be hung, and which were left out.";

        public override void Run(string[] args)
        {
            Output.Print("--- Seldenor smoking ---");

            // In safe mode nothing was made, so only the reasons are printed.
            if (SafeMode.Active)
            {
                Output.Print("  SAFE MODE - nothing was made. Reasons:");
                foreach (string why in SafeMode.Why) Output.Print("    " + why);
                return;
            }

            // The meat list stays empty until Jerky has scanned the item database.
            if (!Jerky.Scanned)
            {
                Output.Print("  larder not read yet - run this in a world.");
                return;
            }

            Output.Print($"  hook       {(SmokeHook.HookBuilt ? "built" : "NOT built")}");
            Output.Print($"  steel      {(SmokeHook.SteelBuilt ? "built - the Nordic Steel tier is priced in it" : "NOT built - the top station tier drops that cost instead")}");
            Output.Print($"  {Jerky.Count} meat(s) can be hung:");
            foreach (PieIngredient meat in Jerky.All)
            {
                // Both markers are padded to three characters so the names line up.
                string state = PrefabForge.Has(Jerky.NameFor(meat)) ? "ok " : "-  ";
                Output.Print($"    {state} {Jerky.DisplayFor(meat),-22} from {meat.DisplayName}");
            }

            var skipped = Jerky.SkippedMeats;
            // Either branch falls through to the closing note about the hook layout.
            if (skipped.Count == 0)
            {
                Output.Print("  Nothing was left out.");
            }
            else
            {
                Output.Print($"  {skipped.Count} left out:");
                foreach (var pair in skipped)
                    Output.Print($"    {pair.Key}  ->  {pair.Value}");
            }

            Output.Print("  A hook is two by two: meat in the top row, jerky in the bottom. Build more rather than bigger.");
        }
    }
}
