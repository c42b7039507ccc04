/*
 * A console command that adds respec points to the current perk state and prints the new total,
 * granting the configured per-item amount by default.
 */
using System.Globalization;
using Jotunn.Entities;
using Seldenor.Config;
using Seldenor.Core;

namespace Seldenor.Commands;

internal sealed class GrantRespecCommand : ConsoleCommand
{
    public override string Name => "nsg.rp";
    public override string Help => "nsg.rp [n] - grant respec points. Stands in for the Unwoven Thread until the item exists.";
    public override bool IsCheat => true;

    public override void Run(string[] args)
    {
        int count = ModConfig.RespecPointsPerItem.Value;
        // A first argument that parses as an integer replaces the default; one that fails to parse
        // is silently ignored.
        if (args.Length >= 1 && int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
            count = n;

        Respec.GrantPoints(PerkState.Current, count);
        Console.instance?.Print($"Respec points: {PerkState.Current.RespecPoints}");
    }
}
