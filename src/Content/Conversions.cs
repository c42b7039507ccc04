/*
 * Attaches item conversions to existing Smelter, CookingStation and Fermenter prefabs. Apply walks
 * the chains. ApplyOne resolves the station and both items through the supplied lookup, with items
 * preferring forged prefabs. AddTo then appends a row to whichever conversion list the station
 * carries. Each chain has its own try/catch, so one throwing chain does not stop the rest.
 * Failures go to the shared Refused map, keyed by KeyOf and recorded once, and a later successful
 * pass removes the entry. Added and Refused are static and persist across calls until
 * ResetForTests.
 */
using System;
using System.Collections.Generic;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Content
{
    /// <summary>
    /// Conversions added to existing crafting stations.
    ///
    /// A chain defined as "station X converts item A into item B" needs no
    /// recipe at all: it is one row on the station's own conversion list
    /// (Smelter, CookingStation or Fermenter). This file adds those rows.
    /// </summary>
    internal static class Conversions
    {
        /// <summary>How many rows last registered.</summary>
        internal static int Added { get; private set; }

        /// <summary>
        /// Chains that could not be registered, and why, keyed by the whole
        /// chain.
        /// </summary>
        private static readonly Dictionary<string, string> Refused =
            new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Read-only view over the same Refused dictionary, so callers see later changes but cannot
        /// edit entries themselves.
        /// </summary>
        internal static IReadOnlyDictionary<string, string> RefusedChains
        {
            get { return Refused; }
        }

        /// <summary>For tests.</summary>
        internal static void ResetForTests()
        {
            // Clears both pieces of static state, which otherwise accumulate across every Apply
            // call.
            Added = 0;
            Refused.Clear();
        }

        /// <summary>One chain is one row.</summary>
        internal static string KeyOf(ConversionDef def)
        {
            // Builds the identity used for refusals: From "a", To "b", Station "s" gives "a->b@s".
            // A null def yields an empty key rather than throwing, so the catch block in Apply can
            // always report it.
            return def == null ? string.Empty : def.From + "->" + def.To + "@" + def.Station;
        }

        /// <summary>
        /// Attach each chain to its station's own conversion list.
        ///
        /// A chain whose station, input or output cannot be resolved is
        /// refused as that chain and reported as that chain; the other
        /// chains are still applied.
        /// </summary>
        internal static void Apply(
            IEnumerable<ConversionDef> chains,
            Func<string, GameObject> find)
        {
            // Without chains or a lookup, nothing is applied and nothing is refused or logged.
            if (chains == null || find == null)
            {
                return;
            }

            foreach (var def in chains)
            {
                // Each chain is isolated, so an exception refuses only that chain and the loop
                // continues with the next.
                try
                {
                    ApplyOne(def, find);
                }
                catch (Exception ex)
                {
                    // Refuse keeps only the first reason per key, while the full exception goes to
                    // the error log.
                    Refuse(def, "threw: " + ex.Message);
                    Log.Error("Conversion " + KeyOf(def) + " failed: " + ex);
                }
            }
        }

        /// <summary>
        /// Resolves in a fixed order, station then input then output, and stops at the first miss,
        /// so each refusal names exactly one missing piece. A null def is skipped without any
        /// refusal.
        /// </summary>
        private static void ApplyOne(ConversionDef def, Func<string, GameObject> find)
        {
            if (def == null)
            {
                return;
            }

            // The station is looked up only through the supplied find, never through PrefabForge,
            // so it must be a prefab the caller's lookup knows.
            var station = find(def.Station);
            if (station == null)
            {
                Refuse(def, "no station '" + def.Station + "'");
                return;
            }

            var from = Resolve(def.From, find);
            if (from == null)
            {
                Refuse(def, "no item '" + def.From + "'");
                return;
            }

            var to = Resolve(def.To, find);
            if (to == null)
            {
                Refuse(def, "no item '" + def.To + "'");
                return;
            }

            // Added changes only when AddTo really appended a row; a duplicate row or a station
            // with no conversion component leaves it unchanged.
            if (AddTo(station, from, to, def))
            {
                // Counts rows across every Apply since the last ResetForTests, not only the latest
                // call.
                Added++;
                // It works this time, so it is no longer a standing refusal.
                Refused.Remove(KeyOf(def));
            }
        }

        /// <summary>Our own forged prefab first, then anything loaded.</summary>
        private static ItemDrop Resolve(string name, Func<string, GameObject> find)
        {
            // PrefabForge.Find comes first, so a forged prefab wins over a loaded prefab of the
            // same name; find is consulted only when the forge has none.
            var go = PrefabForge.Find(name) ?? find(name);
            // A prefab without an ItemDrop counts as unresolved, and ApplyOne refuses the chain as
            // having no item of that name.
            return go == null ? null : go.GetComponent<ItemDrop>();
        }

        /// <summary>
        /// Say, once, why a chain changed nothing.
        /// </summary>
        private static void Refuse(ConversionDef def, string why)
        {
            var key = KeyOf(def);
            // First reason wins: a chain already refused is neither re-recorded nor re-logged, so
            // repeated Apply passes do not repeat the warning.
            if (Refused.ContainsKey(key))
            {
                return;
            }

            Refused[key] = why;
            Log.Warn("Chain " + key + " skipped: " + why + ". Everything else still works.");
        }

        /// <summary>
        /// Add a row to a station's conversion list. Which component the
        /// station carries decides which list the row goes into.
        ///
        /// Returns false when the row already exists, so repeated calls
        /// cannot grow the list.
        /// </summary>
        private static bool AddTo(
            GameObject station, ItemDrop from, ItemDrop to, ConversionDef def)
        {
            // Components are tried as Smelter, then CookingStation, then Fermenter; a station
            // carrying more than one gets a row only in the first list found.
            var smelter = station.GetComponent<Smelter>();
            if (smelter != null)
            {
                // A null list is replaced with an empty one before scanning, so the duplicate
                // check and the Add below never see null.
                if (smelter.m_conversion == null)
                {
                    smelter.m_conversion = new List<Smelter.ItemConversion>();
                }

                foreach (var c in smelter.m_conversion)
                {
                    // Duplicates are judged by ItemDrop reference at both ends, and null rows in
                    // the list are skipped. If the pair is already there, the method returns false
                    // without refusing.
                    if (c != null && c.m_from == from && c.m_to == to)
                    {
                        return false;
                    }
                }

                smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = from, m_to = to });
                return true;
            }

            var cooking = station.GetComponent<CookingStation>();
            if (cooking != null)
            {
                if (cooking.m_conversion == null)
                {
                    cooking.m_conversion = new List<CookingStation.ItemConversion>();
                }

                foreach (var c in cooking.m_conversion)
                {
                    if (c != null && c.m_from == from && c.m_to == to)
                    {
                        return false;
                    }
                }

                var row = new CookingStation.ItemConversion { m_from = from, m_to = to };
                // Any value at or below zero, negative included, leaves the new row's own default.
                if (def.CookTime > 0f)
                {
                    // 0 means "keep the row's default cook time".
                    row.m_cookTime = def.CookTime;
                }

                cooking.m_conversion.Add(row);
                return true;
            }

            var fermenter = station.GetComponent<Fermenter>();
            if (fermenter != null)
            {
                if (fermenter.m_conversion == null)
                {
                    fermenter.m_conversion = new List<Fermenter.ItemConversion>();
                }

                foreach (var c in fermenter.m_conversion)
                {
                    if (c != null && c.m_from == from && c.m_to == to)
                    {
                        return false;
                    }
                }

                // Produced falls back to 1 when zero or negative: Produced 0 gives one item per
                // conversion, and Produced 6 gives six.
                fermenter.m_conversion.Add(new Fermenter.ItemConversion
                {
                    m_from = from,
                    m_to = to,
                    m_producedItems = def.Produced > 0 ? def.Produced : 1,
                });
                return true;
            }

            // Reached only when none of the three components exist. This case is refused and
            // logged, unlike the duplicate case, which returns false silently.
            Refuse(def, "'" + def.Station + "' converts nothing - it has no Smelter, CookingStation or Fermenter on it");
            return false;
        }
    }
}
