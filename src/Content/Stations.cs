/*
 * Hands Build to ForgePatches.Register, which later calls it with a prefab lookup; for every
 * station definition and every StationTier it clones the source piece, names and prices it, gives
 * it a Container and an AutoStation driver, and records the result. The container's height is
 * settled before the driver reads it, so the top half holds inputs and the bottom half outputs. A
 * driver's chains come from the definition's own list, then a derived list, then conversions
 * copied from a named cooking, fermenting or smelting station, re-derived on every pass. Built and
 * Refused are static and persist across builds until ResetForTests clears them; AdoptedChains is
 * recounted on each pass. StationTiers supplies
 * output stacks and descriptions, and Tinting gives cloned prefabs their own recoloured material
 * copies and a new scale.
 */
using System;
using System.Collections.Generic;
using Seldenor.Config;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Content
{
    /// <summary>
    /// Six buildings, four tiers, each a <see cref="Container"/> split top-to-bottom.
    ///
    /// Inputs go in the top half. Outputs appear in the bottom half.
    /// </summary>
    internal static class Stations
    {
        /// <summary>
        /// Names of stations that finished building; a repeat Build only re-derives their chains.
        /// </summary>
        static readonly List<string> Built = new List<string>();
        /// <summary>
        /// Station name to the reason it was skipped. The first reason recorded is kept, and a
        /// later successful build removes the entry.
        /// </summary>
        static readonly Dictionary<string, string> Refused = new Dictionary<string, string>(StringComparer.Ordinal);

        internal static IEnumerable<string> BuiltNames => Built;
        internal static IReadOnlyDictionary<string, string> RefusedStations => Refused;
        internal static int BuiltCount => Built.Count;

        /// <summary>Chains taken from other stations' own conversion lists at build time.</summary>
        internal static int AdoptedChains { get; private set; }

        /// <summary>
        /// Only registers Build; no station is made here.
        /// </summary>
        internal static void Arm()
        {
            ForgePatches.Register(Build);
        }

        static void Build(Func<string, GameObject> find)
        {
            // An unbound entry counts as disabled, so nothing builds.
            if (ModConfig.StationsEnabled == null || !ModConfig.StationsEnabled.Value) return;
            // Every pass re-adopts, so the count is this pass's total.
            AdoptedChains = 0;

            // One piece per definition per StationTier value, each named by NameFor(tier).
            foreach (AutoStationDef def in AutoStationLibrary.All)
                foreach (StationTier tier in (StationTier[])Enum.GetValues(typeof(StationTier)))
                {
                    // An exception is confined to this definition and tier: it is recorded as
                    // refused with its message, and the loop goes on.
                    try { BuildOne(def, tier, find); }
                    catch (Exception ex)
                    {
                        Refuse(def.NameFor(tier), "threw: " + ex.Message);
                        Log.Error("Station '" + def.NameFor(tier) + "' failed: " + ex);
                    }
                }
        }

        static void BuildOne(AutoStationDef def, StationTier tier, Func<string, GameObject> find)
        {
            string name = def.NameFor(tier);
            // Makes Build idempotent: pieces that already succeeded are not cloned again, but their
            // chains are re-derived on each pass, as SmokeHook.RefreshChains does, since the fryer
            // plan and the brews can come after the first pass.
            if (Built.Contains(name))
            {
                GameObject have = PrefabForge.Find(name);
                if (have != null) DressDriver(have, def, tier, have.GetComponent<Container>(), find);
                return;
            }

            GameObject source = find(def.Source);
            if (source == null) { Refuse(name, "no prefab '" + def.Source + "'"); return; }

            // A null clone returns without a refusal, so the name ends up in neither Built nor
            // Refused.
            GameObject go = PrefabForge.MakePiece(source, name, false, PrefabForge.Hammer);
            if (go == null) return;

            // An incomplete cost leaves the piece dressed but not in Built, so a later Build call
            // tries it again.
            if (!Dress(go, def, tier, find)) return;

            Built.Add(name);
            // Clears a reason left by an earlier failed attempt.
            Refused.Remove(name);
        }

        static void Refuse(string name, string why)
        {
            if (Refused.ContainsKey(name)) return;
            Refused[name] = why;
            Log.Warn("Station '" + name + "' skipped: " + why + ". The others still build.");
        }

        /// <summary>Container first, then the driver - the driver reads the container's size.</summary>
        static bool Dress(GameObject go, AutoStationDef def, StationTier tier,
            Func<string, GameObject> find)
        {
            // All three steps run even when a cost is missing; only the cost result decides
            // whether the station counts as built.
            bool costsOk = DressPiece(go, def, tier, find);
            Container box = DressContainer(go, def);
            DressDriver(go, def, tier, box, find);
            return costsOk;
        }

        static bool DressPiece(GameObject go, AutoStationDef def, StationTier tier,
            Func<string, GameObject> find)
        {
            Piece piece = go.GetComponent<Piece>();
            if (piece == null)
            {
                Log.Warn("'" + def.NameFor(tier) + "' has no Piece - '" + def.Source +
                         "' is not the prefab this expected.");
                // Returns true, so the station still counts as built with only its container and
                // driver dressed.
                return true;
            }
            piece.m_name = def.DisplayFor(tier);
            piece.m_description = def.Blurb + "  " + StationTiers.Describe(tier);
            piece.m_enabled = true;
            piece.m_resources = CostOf(def, tier, find, out bool costsOk);
            return costsOk;
        }

        /// <summary>
        /// Ingredients scaled by tier, plus the tier's metal. An item that does not resolve is
        /// dropped rather than shipping as a blank cost. <paramref name="complete"/> is false when
        /// an ingredient or a mod-made metal is missing; a missing vanilla metal is dropped silently.
        /// </summary>
        static Piece.Requirement[] CostOf(AutoStationDef def, StationTier tier,
            Func<string, GameObject> find, out bool complete)
        {
            // Cost multiplier is one more than the tier's value: a tier valued 2 turns a listed
            // amount of 4 into 12 and the metal into 15.
            int multiplier = 1 + (int)tier;
            var list = new List<Piece.Requirement>();
            complete = true;

            // Prefabs made by PrefabForge are tried first, then the game lookup.
            Func<string, GameObject> all = n => PrefabForge.Find(n) ?? find(n);

            for (int i = 0; i < def.CostItems.Length; i++)
            {
                // An ingredient with no matching amount counts as 1 before scaling.
                int amt = (i < def.CostAmounts.Length ? def.CostAmounts[i] : 1) * multiplier;
                Piece.Requirement[] made = PrefabForge.Cost(all, def.CostItems[i], amt);
                // Only the first requirement Cost returns is used; an empty result marks the cost
                // incomplete.
                if (made.Length != 0) list.Add(made[0]); else complete = false;
            }

            string metal = MetalFor(tier);
            if (metal != null)
            {
                Piece.Requirement[] made = PrefabForge.Cost(all, metal, 5 * multiplier);
                // Only metals with the mod's nsg_ prefix make the cost incomplete; a missing
                // vanilla metal is simply left out.
                if (made.Length != 0) list.Add(made[0]);
                else if (metal.StartsWith("nsg_", StringComparison.Ordinal)) complete = false;
            }

            return list.ToArray();
        }

        static string MetalFor(StationTier tier)
        {
            switch (tier)
            {
                case StationTier.Stone:       return "Stone";
                case StationTier.Bronze:      return "Bronze";
                case StationTier.Iron:        return "Iron";
                case StationTier.NordicSteel: return SmokeHook.SteelName;
                // No metal for a tier outside these four.
                default:                      return null;
            }
        }

        static Container DressContainer(GameObject go, AutoStationDef def)
        {
            // Reuses a Container the cloned source already carries, otherwise adds one.
            Container c = go.GetComponent<Container>() ?? go.AddComponent<Container>();
            c.m_name = def.Display;
            c.m_width = def.Width;

            // An odd height leaves one row that is neither input nor output. Round up and say so.
            int h = def.Height;
            // A definition asking for 5 rows gets 6: three input rows and three output rows.
            if (h % 2 != 0)
            {
                Log.Warn("'" + def.Key + "' asked for " + h + " rows, which cannot be split " +
                         "evenly into input and output. Using " + (h + 1) + ".");
                h++;
            }
            c.m_height = h;
            return c;
        }

        static void DressDriver(GameObject go, AutoStationDef def, StationTier tier,
            Container container, Func<string, GameObject> find)
        {
            AutoStation driver = go.GetComponent<AutoStation>() ?? go.AddComponent<AutoStation>();
            driver.Tier = tier;
            driver.SecondsPerCycle = StationTiers.SecondsPerCycle(tier, def.SecondsPerCycle);
            // Half the rows are inputs, so a height of 6 gives 3 input rows.
            driver.InputRows = container == null ? 2 : container.m_height / 2;
            driver.SkillId = def.SkillId;

            // Cleared because a driver already on the clone may carry chains. Order is own, then
            // derived, then adopted; only adopted chains are checked for duplicates.
            driver.Chains.Clear();
            if (def.OwnChains != null)
                foreach (ConversionDef c in def.OwnChains) driver.Chains.Add(c);
            if (def.DerivedChains != null)
                foreach (ConversionDef c in def.DerivedChains()) driver.Chains.Add(c);

            if (!string.IsNullOrEmpty(def.Adopts)) Adopt(driver, def.Adopts, find);
        }

        /// <summary>
        /// ADOPTION. Reads the conversion lists the named station already carries - cooking,
        /// fermenting and smelting - and adds them on top of the driver's own chains. A station
        /// that is absent only gets a warning: its own chains stand in.
        /// </summary>
        static void Adopt(AutoStation driver, string stationName, Func<string, GameObject> find)
        {
            // The named station is looked up through the game lookup only, not PrefabForge.
            GameObject prefab = find(stationName);
            if (prefab == null)
            {
                Log.Warn("Cannot adopt from '" + stationName + "' - it is not in this install, so " +
                         "that station has only its own chains.");
                return;
            }

            // Counted before and after so AdoptedChains grows only by chains actually added.
            int before = driver.Chains.Count;

            // A prefab may carry any mix of the three components, and each one's conversions are
            // read.
            CookingStation cooking = prefab.GetComponent<CookingStation>();
            if (cooking != null && cooking.m_conversion != null)
                foreach (CookingStation.ItemConversion c in cooking.m_conversion)
                    Take(driver, c == null ? null : c.m_from, c == null ? null : c.m_to);

            Fermenter fermenter = prefab.GetComponent<Fermenter>();
            if (fermenter != null && fermenter.m_conversion != null)
                foreach (Fermenter.ItemConversion c in fermenter.m_conversion)
                    Take(driver, c == null ? null : c.m_from, c == null ? null : c.m_to);

            Smelter smelter = prefab.GetComponent<Smelter>();
            if (smelter != null && smelter.m_conversion != null)
                foreach (Smelter.ItemConversion c in smelter.m_conversion)
                    Take(driver, c == null ? null : c.m_from, c == null ? null : c.m_to);

            // A running total over every station and tier, so one definition adopting 3 chains in
            // four tiers adds 12.
            AdoptedChains += driver.Chains.Count - before;
        }

        /// <summary>Exact duplicates are skipped.</summary>
        static void Take(AutoStation driver, ItemDrop from, ItemDrop to)
        {
            // Null entries and conversions with a missing end are skipped.
            if (from == null || to == null) return;
            // Chains are identified by prefab object names.
            var chain = new ConversionDef { From = from.gameObject.name, To = to.gameObject.name,
                                            Note = "adopted" };
            // A duplicate is matched on From and To only, against every chain already present,
            // whatever its Note.
            foreach (ConversionDef have in driver.Chains)
                if (have.From == chain.From && have.To == chain.To) return;
            driver.Chains.Add(chain);
        }

        /// <summary>Used by tests to reset between builds.</summary>
        internal static void ResetForTests()
        {
            // Clears the bookkeeping only; prefabs already made are left alone.
            Built.Clear();
            Refused.Clear();
            AdoptedChains = 0;
        }
    }

    internal static class StationTiers
    {
        /// <summary>
        /// Output multiplier per tier, indexed by the tier's value.
        /// </summary>
        static readonly int[] Stacks = { 1, 2, 3, 5 };

        internal static int Count => Stacks.Length;

        internal static int OutputStack(StationTier tier)
        {
            int i = (int)tier;
            // An out-of-range tier falls back to the first entry: a value of 4 or -1 gives 1.
            return i < 0 || i >= Stacks.Length ? Stacks[0] : Stacks[i];
        }

        /// <summary>The top tier is the only one that spends less.</summary>
        internal static bool WaivesOneInput(StationTier tier)
        {
            // Only NordicSteel returns true.
            return tier == StationTier.NordicSteel;
        }

        internal static float SecondsPerCycle(StationTier tier, float baseSeconds)
        {
            // The base time is returned unchanged, so every tier runs at the definition's speed.
            return baseSeconds;
        }

        internal static string Describe(StationTier tier)
        {
            // A tier at index 3 named NordicSteel reads "NordicSteel - 5x output, ignores one
            // ingredient".
            return tier + " - " + OutputStack(tier) + "x output" +
                   (WaivesOneInput(tier) ? ", ignores one ingredient" : string.Empty);
        }

        internal static StationTier Parse(string name)
        {
            foreach (StationTier t in (StationTier[])Enum.GetValues(typeof(StationTier)))
                if (string.Equals(t.ToString(), name, StringComparison.OrdinalIgnoreCase))
                    return t;
            // A null or unknown name falls back to Stone.
            return StationTier.Stone;
        }
    }

    /// <summary>
    /// Recolours and rescales cloned prefabs. Tinting writes the materials' own colour properties.
    /// </summary>
    internal static class Tinting
    {
        /// <summary>
        /// The colour properties worth writing. A material that has none of these renders
        /// unchanged; the count that wrote nothing is reported rather than swallowed.
        /// </summary>
        static readonly string[] ColourProperties =
            { "_Color", "_MainColor", "_BaseColor", "_TintColor" };

        /// <summary>
        /// Returns the number of property writes, not materials: a material with both _Color and
        /// _BaseColor counts 2, and 0 means nothing changed colour.
        /// </summary>
        internal static int Apply(GameObject prefab, Color tint)
        {
            if (prefab == null) return 0;
            int wrote = 0;
            // Passing true includes renderers on inactive children.
            Renderer[] renderers = prefab.GetComponentsInChildren<Renderer>(true);
            if (renderers == null) return 0;
            foreach (Renderer r in renderers)
            {
                if (r == null) continue;
                Material[] shared = r.sharedMaterials;
                if (shared == null || shared.Length == 0) continue;

                // A null slot stays null so the material indices still line up with the mesh's
                // submeshes.
                Material[] own = new Material[shared.Length];
                for (int i = 0; i < shared.Length; i++)
                {
                    if (shared[i] == null) { own[i] = null; continue; }
                    // Copies the shared material so the colour change stays off the source.
                    Material m = new Material(shared[i]);
                    foreach (string p in ColourProperties)
                        if (m.HasProperty(p)) { m.SetColor(p, tint); wrote++; }
                    own[i] = m;
                }
                // Each renderer gets its own copies, so the source materials stay untouched.
                r.sharedMaterials = own;
            }
            return wrote;
        }

        /// <summary>
        /// Scales the prefab's transform. A non-positive or identity scale is ignored.
        /// </summary>
        internal static void Rescale(GameObject prefab, float scale)
        {
            // Zero, negative and values approximately 1 leave the transform as it is.
            if (prefab == null || scale <= 0f || Mathf.Approximately(scale, 1f)) return;
            // Multiplies the current scale, so two calls with 2 leave the prefab at four times its
            // size.
            prefab.transform.localScale = prefab.transform.localScale * scale;
        }

        /// <summary>
        /// One call for the callers that set both: warns when the tint wrote nothing.
        /// </summary>
        internal static void Dress(GameObject prefab, Color tint, float scale, string what)
        {
            if (prefab == null) return;
            // A prefab with no renderers also writes nothing and triggers the warning below.
            int wrote = Apply(prefab, tint);
            Rescale(prefab, scale);
            if (wrote == 0)
                Seldenor.Util.Log.Warn("Nothing on '" + what + "' took a colour - its shader has " +
                    "none of the properties we know about, so it will look like what it was cloned " +
                    "from.");
        }
    }
}
