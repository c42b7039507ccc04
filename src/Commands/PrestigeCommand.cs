/*
 * Console command that looks a perk tree up by key and asks Prestige to reset it, printing the
 * outcome text whether or not it succeeds.
 */
using System;
using Jotunn.Entities;
using Seldenor.Core;
using Seldenor.Data;

namespace Seldenor.Commands;

internal sealed class PrestigeCommand : ConsoleCommand
{
    public override string Name => "nsg.prestige";
    public override string Help => "nsg.prestige <treeKey> - at level 100, reset the live skill for permanent bonuses.";

    public override void Run(string[] args)
    {
        if (args.Length < 1) { Console.instance?.Print(Help); return; }

        PerkTree tree = PerkDatabase.Tree(args[0]);
        if (tree == null) { Console.instance?.Print("No tree '" + args[0] + "'."); return; }

        // The out string is printed as is on success and prefixed with "Blocked: " when
        // TryPrestige returns false.
        bool ok = Prestige.TryPrestige(PerkState.Current, tree, out string why);
        Console.instance?.Print(ok ? why : "Blocked: " + why);
    }
}
