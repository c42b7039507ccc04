/*
 * Lists the pie recipes planned from the loaded ingredients, optionally filtered by a
 * case-insensitive substring of the display name. It prints at most 60, then the total count and
 * whether baking is switched on.
 */
using Jotunn.Entities;
using UnityEngine;
using Seldenor.Kitchen;
namespace Seldenor.Commands
{
    internal sealed class PiesCommand : ConsoleCommand
    {
        public override string Name => "nsg.pies";
        public override string Help => "nsg.pies [text] - every pie the installed game's ingredients would make.";

        public override void Run(string[] args)
        {
            // Pies.Scanned gates the listing, because Recipes is empty or incomplete until the
            // item database has loaded.
            if (!Pies.Scanned)
            {
                Output.Print("The larder has not been read yet - that happens when the item database loads. Run this in a world rather than at the main menu.");
                return;
            }

            // Only the first argument is used as the filter; any further words are ignored.
            string filter = args != null && args.Length > 0 ? args[0].ToLowerInvariant() : null;
            int shown = 0;
            foreach (PieRecipe recipe in Pies.Recipes)
            {
                if (filter != null && recipe.DisplayName.ToLowerInvariant().IndexOf(filter) < 0) continue;
                Output.Print("  " + recipe.Describe());
                shown++;
                // The stop comes after the 60th match is printed, so the hint appears even if that
                // was the last match.
                if (shown >= 60) { Output.Print("  ... narrow it: nsg.pies <text>"); break; }
            }

            int total = Pies.Count;
            // A config entry that was never bound counts as baking off.
            bool live = Seldenor.Config.ModConfig.PiesEnabled != null && Seldenor.Config.ModConfig.PiesEnabled.Value;
            Output.Print($"{total} pie(s) planned from what this modlist has. "
                + (live ? "Baking is ON." : "Baking is OFF - these are not real items yet. Turn on Content.Pies to bake them, in single player first."));
        }
    }
}
