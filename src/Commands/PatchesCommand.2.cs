using Jotunn.Entities;
using Seldenor.Util;

namespace Seldenor.Commands
{
    /// <summary>
    /// <c>nsg.patches [text]</c> - which mods have patched which methods, so a
    /// BepInEx error can be turned into something actionable.
    ///
    /// The whole map is long, so filter first:
    /// <c>nsg.patches item_crafter</c>, <c>nsg.patches set_fuel</c>.
    /// </summary>
    internal sealed class PatchesCommand : ConsoleCommand
    {
        private const int ConsoleLineCap = 60;

        public override string Name => "nsg.patches";
        public override string Help => "nsg.patches [text] - which mods have patched which methods. Filter by method or GUID.";

        public override void Run(string[] args)
        {
            var filter = args != null && args.Length > 0 ? args[0] : null;
            var lines = PatchMap.Report("brasarex.seldenor", filter);
            var shown = 0;
            foreach (var l in lines)
            {
                if (shown >= ConsoleLineCap)
                {
                    Print($"... {lines.Count - shown} more line(s). " +
                          "The full map is in config/Seldenor/patchmap.txt, " +
                          "or narrow it: nsg.patches <text>.");
                    return;
                }
                Print(l);
                shown++;
            }
        }

        private static void Print(string s) => Console.instance?.Print(s);
    }
}
