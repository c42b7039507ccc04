/*
 * Prints the lines PatchMap.Report returns for an optional filter. Output stops after
 * ConsoleLineCap lines with a note of how many lines remain and where the full map is written.
 */
namespace Seldenor.Commands
{
    using System.Collections.Generic;
    using Jotunn.Entities;
    using Seldenor.Util;

    /// <summary>
    /// <c>nsg.patches</c> &#8212; which mods have patched which methods. The full map is in
    /// <c>config/Seldenor/patchmap.txt</c> (see <see cref="PatchMap"/>) and this prints at
    /// most a bounded slice. Narrow it with
    /// <c>nsg.patches &lt;text&gt;</c> &#8212; a method name, or part of a GUID.
    /// </summary>
    internal sealed class PatchesCommand : ConsoleCommand
    {
        /// <summary>One console burst, after which the file is named rather than spammed.</summary>
        private const int ConsoleLineCap = 60;

        public override string Name => "nsg.patches";
        public override string Help => "nsg.patches [text] - which mods have patched which methods. Filter by method or GUID.";

        public override void Run(string[] args)
        {
            // Only the first argument is used as the filter, and with no arguments a null filter
            // is passed.
            string filter = args != null && args.Length > 0 ? args[0] : null;
            List<string> lines = PatchMap.Report("brasarex.seldenor", filter);

            int shown = 0;
            foreach (string line in lines)
            {
                // The cap is checked before each print. A 75-line report prints 60 lines and then
                // reports 15 more. A report of exactly 60 lines prints in full with no note.
                if (shown >= ConsoleLineCap)
                {
                    Output.Print(string.Format("... {0} more line(s). ", lines.Count - shown) +
                                 "The full map is in config/Seldenor/patchmap.txt, or narrow it: nsg.patches <text>.");
                    return;
                }

                Output.Print(line);
                shown++;
            }
        }
    }
}
