/*
 * Lists the pie recipes the kitchen scan planned, filtered by a case-insensitive substring of the
 * display name and capped at 60 printed lines. It then reports the planned total and whether
 * baking is switched on.
 */
using Jotunn.Entities;
using Seldenor.Kitchen;

namespace Seldenor.Commands
{
    /// <summary>
    /// <c>nsg.pies [text]</c> - what the installed game's ingredients would make.
    /// </summary>
    internal sealed class PiesCommand : ConsoleCommand
    {
        public override string Name => "nsg.pies";
        public override string Help => "nsg.pies [text] - every pie the installed game's ingredients would make.";

        public override void Run(string[] args)
        {
            // Until the scan has run, Recipes and Count are not read at all.
            if (!Pies.Scanned)
            {
                Print("The larder has not been read yet - that happens when the item database " +
                      "loads. Run this in a world rather than at the main menu.");
                return;
            }

            var filter = args != null && args.Length > 0 ? args[0].ToLowerInvariant() : null;
            var shown = 0;
            foreach (var r in Pies.Recipes)
            {
                if (filter != null && r.DisplayName.ToLowerInvariant().IndexOf(filter) < 0) continue;
                Print("  " + r.Describe());
                shown++;
                // The cap counts printed recipes, not scanned ones, so with a filter the 60
                // matches may come from anywhere in the list.
                if (shown >= 60) { Print("  ... narrow it: nsg.pies <text>"); break; }
            }

            // The total comes from Pies.Count, not from shown, so it ignores the filter.
            var n = Pies.Count;
            // A null entry, meaning config has not been bound yet, is read as baking off.
            var baking = Seldenor.Config.ModConfig.PiesEnabled != null
                         && Seldenor.Config.ModConfig.PiesEnabled.Value;
            Print($"{n} pie(s) planned from what this modlist has. " +
                  (baking ? "Baking is ON." : "Baking is OFF - these are not real items yet. " +
                   "Turn on Content.Pies to bake them, in single player first."));
        }

        private static void Print(string s) => Console.instance?.Print(s);
    }
}
