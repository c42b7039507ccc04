/*
 * Console command that writes a skill's high-water mark straight into the current perk state, then
 * reports the point totals when a tree shares that key.
 */
using System.Globalization;
using Jotunn.Entities;
using Seldenor.Core;
using Seldenor.Data;

namespace Seldenor.Commands;

internal sealed class SetHighWaterCommand : ConsoleCommand
{
    public override string Name => "nsg.sethw";
    public override string Help => "nsg.sethw <skillKey> <level> - set a high-water mark for testing.";
    public override bool IsCheat => true;

    public override void Run(string[] args)
    {
        if (args.Length < 2) { Console.instance?.Print(Help); return; }

        // Parsed with the invariant culture, so a decimal point works in any locale; for example
        // "72.4" is stored as 72.4 and printed as 72.
        if (!float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float hw))
        { Console.instance?.Print($"'{args[1]}' is not a number."); return; }

        // Lowercased so the HighWater entry and the tree lookup use the same key; the mark is
        // stored even when no tree matches.
        string key = args[0].ToLowerInvariant();
        PerkState state = PerkState.Current;
        state.HighWater[key] = hw;

        PerkTree tree = PerkDatabase.Tree(key);
        string msg = tree == null
            ? $"High-water for '{key}' set to {hw:0}. No tree by that key, so no points."
            : $"{tree.Name} high-water {hw:0} -> {PointMath.Earned(state)} points " +
              $"({PointMath.Available(state)} open).";

        Console.instance?.Print(msg);
    }
}
