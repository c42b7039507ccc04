/*
 * Computes each aura's magnitude from perk ranks. The root node must have a rank, each kind sums
 * rank times a per-rank value over its feeding nodes, and a rank in the capstone node multiplies
 * the sum. AuraBroadcast.Build calls MagnitudeOf once per kind, and NodeIds lists every node
 * involved.
 */
using System.Collections.Generic;
using Seldenor.Core;
using UnityEngine;

namespace Seldenor.Auras
{
    /// <summary>
    /// Maps aura nodes to the stats they project.
    /// </summary>
    internal static class AuraSources
    {
        private static readonly Dictionary<AuraKind, KeyValuePair<string, float>[]> Feeds =
            new Dictionary<AuraKind, KeyValuePair<string, float>[]>
            {
                // value is per rank of each listed node
                {
                    AuraKind.Crafting, new[]
                    {
                        new KeyValuePair<string, float>("lt2", 1.5f),
                        new KeyValuePair<string, float>("lt3", 2f)
                    }
                },
                {
                    AuraKind.Gathering, new[]
                    {
                        new KeyValuePair<string, float>("lt4", 2f),
                        new KeyValuePair<string, float>("lt5", 2.5f)
                    }
                },
                {
                    AuraKind.Building, new[]
                    {
                        new KeyValuePair<string, float>("lt6", 1f),
                        new KeyValuePair<string, float>("lt7", 1.5f)
                    }
                },
                {
                    AuraKind.Comfort, new[]
                    {
                        new KeyValuePair<string, float>("lt8", 2f),
                        new KeyValuePair<string, float>("lt9", 2.5f)
                    }
                }
            };

        private const string CapstoneId = "lt12";
        private const float CapstoneMultiplier = 1.5f;
        private const string RootId = "lt1";

        internal static float MagnitudeOf(PerkState state, AuraKind kind)
        {
            if (state == null) return 0f;
            if (state.GetRank(RootId) <= 0) return 0f;   // every aura needs the root

            if (!Feeds.TryGetValue(kind, out KeyValuePair<string, float>[] feeds)) return 0f;

            // Example: rank 2 in lt2 and rank 1 in lt3 give 2*1.5 + 1*2 = 5 for Crafting. With
            // lt12 taken, that becomes 7.5.
            float total = 0f;
            foreach (KeyValuePair<string, float> feed in feeds)
                total += state.GetRank(feed.Key) * feed.Value;

            if (total <= 0f) return 0f;

            if (state.GetRank(CapstoneId) > 0)
                total *= CapstoneMultiplier;

            // Rounds to one decimal, matching the one-decimal payload format. Unity's Mathf.Round
            // sends halves to the even digit, so 2.25 becomes 2.2.
            return Mathf.Round(total * 10f) / 10f;
        }

        /// <summary>
        /// Yields the root first, then the feed nodes in the dictionary's enumeration order, then
        /// the capstone. Nothing is deduplicated, so a node listed under two kinds would be yielded
        /// twice.
        /// </summary>
        internal static IEnumerable<string> NodeIds()
        {
            yield return RootId;
            foreach (KeyValuePair<AuraKind, KeyValuePair<string, float>[]> kvp in Feeds)
                foreach (KeyValuePair<string, float> feed in kvp.Value)
                    yield return feed.Key;
            yield return CapstoneId;
        }
    }
}
