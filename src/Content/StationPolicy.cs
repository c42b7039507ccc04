/*
 * Lists, by prefab name, the stations tied to this mod's own pieces, each with the reason it needs
 * one.
 */
using System.Collections.Generic;

namespace Seldenor.Content
{
    // The stations that require this mod's own pieces, each with the reason
    // it needs one.
    internal static class StationPolicy
    {
        // At most three gated stations.
        internal const int MaxGated = 3;

        /// <summary>
        /// Counts the entries in RequiresOurs. With three listed, it equals MaxGated.
        /// </summary>
        internal static int GatedCount { get { return RequiresOurs.Count; } }

        internal static readonly IReadOnlyDictionary<string, string> RequiresOurs =
            new Dictionary<string, string>
            {
                { "nsg_pie_counter",            "the pies - forty of them, and a cauldron menu they were burying" },
                { "nsg_smoke_hook",             "the jerky - a hook IS the smoking, so there is nothing to gate behind" },
                { "nsg_station_deepfryer_stone", "the fried food - 'any food becomes the next kind' is what the basin DOES, and there is no vanilla building that does it" },
            };
    }
}
