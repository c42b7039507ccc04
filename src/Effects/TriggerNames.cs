/*
 * Turns the trigger and payload names written in the sheet data into their kinds, ignoring case,
 * so "Took_Damage" and "took_damage" give the same kind. For a name not listed, both lookups
 * return false and the out value is left at its default.
 */
using System;
using System.Collections.Generic;

namespace Seldenor.Effects
{
    /// <summary>
    /// Maps the trigger and payload names written in the sheets onto their
    /// kinds, ignoring case.
    /// </summary>
    internal static class TriggerNames
    {
        internal static bool TryKind(string name, out TriggerKind kind)
        {
            // A null name becomes the empty string, which is not in the table. TryKind then
            // returns false instead of throwing on a null key.
            return Kinds.TryGetValue(name ?? string.Empty, out kind);
        }

        internal static bool TryPayload(string name, out TriggerPayload payload)
        {
            return Payloads.TryGetValue(name ?? string.Empty, out payload);
        }

        /// <summary>
        /// "none" is listed and maps to TriggerKind.None. TriggerBus.Fire ignores that kind, so a
        /// row naming it parses but never fires.
        /// </summary>
        private static readonly Dictionary<string, TriggerKind> Kinds
            = new Dictionary<string, TriggerKind>(StringComparer.OrdinalIgnoreCase)
            {
                { "none", TriggerKind.None },
                { "hit", TriggerKind.Hit },
                { "kill", TriggerKind.Kill },
                { "backstab", TriggerKind.Backstab },
                { "stagger", TriggerKind.Stagger },
                { "took_damage", TriggerKind.TookDamage },
                { "blocked", TriggerKind.Blocked },
                { "parried", TriggerKind.Parried },
                { "dodged", TriggerKind.Dodged },
                { "jumped", TriggerKind.Jumped },
                { "tree_felled", TriggerKind.TreeFelled },
                { "vein_mined", TriggerKind.VeinMined },
                { "harvested", TriggerKind.Harvested },
                { "crafted", TriggerKind.Crafted },
                { "built", TriggerKind.Built },
                { "power_used", TriggerKind.PowerUsed },
                { "brewed", TriggerKind.Brewed },
                { "drank", TriggerKind.Drank },
                { "tamed", TriggerKind.Tamed },
                { "bred", TriggerKind.Bred },
            };

        /// <summary>
        /// The _pct payloads carry a percentage of the player's maximum pool rather than a flat
        /// amount. TriggerRuntime.Apply does that scaling.
        /// </summary>
        private static readonly Dictionary<string, TriggerPayload> Payloads
            = new Dictionary<string, TriggerPayload>(StringComparer.OrdinalIgnoreCase)
            {
                { "buff", TriggerPayload.Buff },
                { "health", TriggerPayload.Health },
                { "stamina", TriggerPayload.Stamina },
                { "eitr", TriggerPayload.Eitr },
                { "health_pct", TriggerPayload.HealthPct },
                { "stamina_pct", TriggerPayload.StaminaPct },
                { "eitr_pct", TriggerPayload.EitrPct },
            };
    }
}
