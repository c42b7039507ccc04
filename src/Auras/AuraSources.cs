/*
 * Computes each aura's magnitude from the local perk ranks by summing, over the nodes that feed
 * that aura, each node's rank times its per-rank worth. Gated auras are zero until the root lt1 is
 * taken, and they gain the capstone's ×1.5 from lt12; Guard and Vigour skip both. NodeIds lists
 * every id these lookups touch.
 */
using System.Collections.Generic;
using Seldenor.Core;
using UnityEngine;

namespace Seldenor.Auras
{
    // The single place a tree node's PerkState ranks are read to decide how
    // strong the local player's auras are. Everything else asks MagnitudeOf,
    // so retiering an aura is a change here rather than a hunt through
    // several files.
    internal static class AuraSources
    {
        // The capstone multiplies every aura that needs the root.
        private const string CapstoneId = "lt12";
        private const float CapstoneMultiplier = 1.5f;

        // The node that opens the gated auras. Ungated auras skip it.
        private const string RootId = "lt1";

        // Sums each feeding node's rank times its per-rank worth, rounded to
        // one decimal.
        internal static float MagnitudeOf(PerkState state, AuraKind kind)
        {
            if (state == null) { return 0f; }
            // The root check comes before the sum, so ranks bought in feeding nodes count for
            // nothing while lt1 is at zero.
            if (NeedsRoot(kind) && state.GetRank(RootId) <= 0) { return 0f; }

            // An aura with no Feeds entry is always zero.
            if (!Feeds.TryGetValue(kind, out var nodes)) { return 0f; }

            var total = 0f;
            foreach (var node in nodes)
            {
                total += state.GetRank(node.Key) * node.Value;
            }
            if (total <= 0f) { return 0f; }

            // Example: lt2 at rank 2 and lt3 at rank 1 give 3 + 2 = 5, or 7.5 with lt12 taken;
            // Guard with bl7 and sh12 at rank 1 is 17 with or without lt12.
            if (NeedsRoot(kind) && state.GetRank(CapstoneId) > 0)
            {
                total *= CapstoneMultiplier;
            }
            // Rounding to one decimal matches the one-decimal text the broadcast writes.
            return Mathf.Round(total * 10f) / 10f;
        }

        /// <summary>
        /// Any kind not listed in Ungated, None included, counts as gated.
        /// </summary>
        private static bool NeedsRoot(AuraKind kind)
        {
            foreach (var ungated in Ungated)
            {
                if (ungated == kind) { return false; }
            }
            return true;
        }

        // The union of every node id this file's lookups can read.
        internal static IEnumerable<string> NodeIds()
        {
            // The root and capstone are yielded although no Feeds entry names them; a node feeding
            // two auras would be yielded twice.
            yield return RootId;
            foreach (var feed in Feeds)
            {
                foreach (var node in feed.Value)
                {
                    yield return node.Key;
                }
            }
            yield return CapstoneId;
        }

        // Which node ids feed each aura, and what each rank is worth.
        private static readonly Dictionary<AuraKind, KeyValuePair<string, float>[]> Feeds =
            new Dictionary<AuraKind, KeyValuePair<string, float>[]>
            {
                { AuraKind.Crafting, new[] {
                    new KeyValuePair<string, float>("lt2", 1.5f),
                    new KeyValuePair<string, float>("lt3", 2f),
                } },
                { AuraKind.Gathering, new[] {
                    new KeyValuePair<string, float>("lt4", 2f),
                    new KeyValuePair<string, float>("lt5", 2.5f),
                } },
                { AuraKind.Building, new[] {
                    new KeyValuePair<string, float>("lt6", 1f),
                    new KeyValuePair<string, float>("lt7", 1.5f),
                } },
                { AuraKind.Comfort, new[] {
                    new KeyValuePair<string, float>("lt8", 2f),
                    new KeyValuePair<string, float>("lt9", 2.5f),
                } },
                { AuraKind.Guard, new[] {
                    new KeyValuePair<string, float>("bl7", 5f),
                    new KeyValuePair<string, float>("sh12", 12f),
                } },
                { AuraKind.Vigour, new[] {
                    new KeyValuePair<string, float>("tr9", 10f),
                } },
            };

        // Auras that need neither the root nor get the capstone's multiplier.
        private static readonly AuraKind[] Ungated =
        {
            AuraKind.Guard,
            AuraKind.Vigour,
        };
    }
}
