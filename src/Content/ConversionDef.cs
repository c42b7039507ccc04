/*
 * Describes one conversion: the prefab it takes, the prefab it makes, and an optional station,
 * count, cook time and note. Stations match their inputs by From and add To.
 */
using Seldenor.Effects;
using Seldenor.Kitchen;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Content
{
    sealed class ConversionDef
    {
        internal string Station;                   // crafting station name, e.g. piece_cauldron
        internal string From, To;                  // prefab names
        internal int    Produced = 1;              // how many come out
        internal float  CookTime;                  // 0 = instant
        internal string Note;                      // shown so nobody is surprised by what "cook" means
    }
}
