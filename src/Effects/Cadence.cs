/*
 * Decides whether an "every Nth time" clause fires on this call. Due advances the counter for the
 * clause's scope and answers true on each Nth count. Reset clears the running and per-target
 * counters, but not the combo counter that the String scope reads.
 */
using System.Collections.Generic;
using Seldenor.Core;
using UnityEngine;

namespace Seldenor.Effects
{
    /// <summary>
    /// The "every Nth time" counters a clause uses.
    ///
    /// One running number per clause key for the default scope; the String scope reads the
    /// combo counter, and the Target scope keeps a counter per clause that counts per target.
    /// </summary>
    internal static class Cadence
    {
        private static readonly Dictionary<string, int> Running = new Dictionary<string, int>();
        private static readonly Dictionary<string, Handlers.HitCounter> PerTarget = new Dictionary<string, Handlers.HitCounter>();

        internal static void Reset()
        {
            Running.Clear();
            PerTarget.Clear();
        }

        /// <summary>Whether this clause is due to fire now, and has therefore been consumed.</summary>
        internal static bool Due(EffectSpec spec, string key, TriggerContext context)
        {
            switch (spec.TriggerScope)
            {
                case TriggerScope.String:
                {
                    int count = Handlers.ComboCounter.Current;
                    // Reads the combo counter without advancing it, so with TriggerEvery 4 the
                    // clause is due whenever the combo stands at 4, 8 or 12, however often it is
                    // asked.
                    return count > 0 && count % spec.TriggerEvery == 0;
                }

                case TriggerScope.Target:
                {
                    if (context.Target == null) { return false; }
                    if (!PerTarget.TryGetValue(key, out Handlers.HitCounter counter))
                    {
                        // A counter is created on first use of a key with that clause's
                        // TriggerEvery, and a later change of TriggerEvery for the same key is not
                        // seen until Reset.
                        counter = new Handlers.HitCounter(spec.TriggerEvery, 20f);
                        PerTarget[key] = counter;
                    }
                    return counter.Advance(context.Target);
                }

                default:
                {
                    // A missing key reads as zero, so with TriggerEvery 3 the clause fires on the
                    // 3rd, 6th and 9th call.
                    Running.TryGetValue(key, out int n);
                    n++;
                    Running[key] = n;
                    return n % spec.TriggerEvery == 0;
                }
            }
        }

        internal static int RunningCountForTests(string key) => Running.TryGetValue(key, out int n) ? n : 0;
    }
}
