/*
 * Console command that reloads the perk database from the plugin's config folder and reports
 * either the tree count or a failure.
 */
using Jotunn.Entities;
using Seldenor.Data;
using Seldenor.Util;

namespace Seldenor.Commands;

internal sealed class ReloadCommand : ConsoleCommand
{
    public override string Name => "nsg.reload";
    public override string Help => "Re-read perks.json from the config folder.";
    public override bool IsCheat => true;

    public override void Run(string[] args)
    {
        PerkDatabase.Load(Plugin.ConfigDirectory);

        // Success is judged by PerkDatabase.Loaded as it stands after the load call.
        Console.instance?.Print(PerkDatabase.Loaded
            ? $"Reloaded: {PerkDatabase.Trees.Count} trees."
            : "Reload failed - see the BepInEx log.");

        Log.Info("Perk database reloaded from console.");
    }
}
