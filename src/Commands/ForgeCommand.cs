/*
 * Reports what PrefabForge produced this session and what DerivedSeal says was produced on an
 * earlier run but not now. It prints the total count, then counts items, pieces per build tool and
 * recipes by enumerating each PrefabForge sequence. Every name is listed when the first argument
 * is all. The report ends with the DerivedSeal.Missing names and what their absence means for
 * objects in the world. Safe mode ends the report before any of this.
 */
namespace Seldenor.Commands
{
    using System;
    using Jotunn.Entities;
    using UnityEngine;

    /// <summary>
    /// <c>nsg.forge</c> &#8212; everything this mod has made, and any prefab it made before
    /// that is no longer being made.
    /// </summary>
    internal sealed class ForgeCommand : ConsoleCommand
    {
        public override string Name => "nsg.forge";
        public override string Help => "Every prefab this mod created, and any it used to create and no longer does.";

        public override void Run(string[] args)
        {
            Output.Print("--- Seldenor forge ---");

            if (Safety.SafeMode.Active)
            {
                Output.Print("  SAFE MODE - nothing was forged. Reasons:");
                foreach (string why in Safety.SafeMode.Why)
                {
                    Output.Print("    " + why);
                }
                return;
            }

            Output.Print("  " + Content.PrefabForge.Count + " prefab(s) made this session.");

            // The sequences are walked only to count them, so these figures come from the
            // enumerations themselves rather than from PrefabForge.Count.
            int items = 0;
            foreach (GameObject _ in Content.PrefabForge.AllItems)
            {
                items++;
            }

            int recipes = 0;
            foreach (Recipe _ in Content.PrefabForge.AllRecipes)
            {
                recipes++;
            }

            Output.Print("    items    " + items);

            // One pieces line is printed per tool in PieceTools, lowercased for display, and a
            // tool with no pieces still prints 0.
            foreach (string tool in Content.PrefabForge.PieceTools)
            {
                int pieces = 0;
                foreach (GameObject _ in Content.PrefabForge.PiecesFor(tool))
                {
                    pieces++;
                }
                Output.Print("    pieces   " + pieces + " on the " + tool.ToLowerInvariant());
            }

            Output.Print("    recipes  " + recipes);

            // The match on all ignores case, so ALL or All works too; any other argument only gets
            // the hint line.
            if (args != null && args.Length > 0 && args[0].Equals("all", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string name in Content.PrefabForge.Names)
                {
                    Output.Print("      " + name);
                }
            }
            else if (Content.PrefabForge.Count > 0)
            {
                Output.Print("    (nsg.forge all to list them)");
            }

            // When nothing is missing the command ends here, and the dormancy note below is
            // skipped.
            if (Safety.DerivedSeal.Missing.Count == 0)
            {
                Output.Print("  Nothing this install has made before has stopped being made.");
                return;
            }

            Output.Print("  " + Safety.DerivedSeal.Missing.Count + " prefab(s) this install has made before are NOT being made now:");
            foreach (string name in Safety.DerivedSeal.Missing)
            {
                Output.Print("    " + name);
            }
            Output.Print("  Anything built from these in the world is dormant, not destroyed, and");
            Output.Print("  comes back if whatever they were derived from comes back. Items sitting");
            Output.Print("  in inventories and chests are the exception and do not survive a save.");
        }
    }
}
