/*
 * Acts as the registry and factory for every clone the mod makes. Make is the single entry point:
 * it returns an existing clone by name, refuses in safe mode, checks the name's stable hash
 * through Sealed, and only then clones through Nursery and records the result. MakeItem and
 * MakePiece wrap Make and also file the clone under Items or under its building tool. AddRecipe
 * and Cost support the recipes built from those clones. Other classes read the collections through
 * AllItems, PiecesFor, AllRecipes and Find, and ResetForTests empties them all.
 */
using System.Collections.Generic;
using Seldenor.Config;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Log = Seldenor.Util.Log;
using ModConfig = Seldenor.Config.ModConfig;
using System.Linq;
using Seldenor.Safety;
using System;

using UnityEngine.UI;

using Seldenor.Kitchen;
using UnityEngine;
namespace Seldenor.Content
{
    // Derives Seldenor's food and station prefabs from ALREADY-LOADED vanilla
    // ones, so their shaders, materials and in-bundle references all resolve.
    internal static class PrefabForge
    {
        internal const string Hammer = "Hammer";
        internal const string Cultivator = "Cultivator";

        /// <summary>
        /// Keyed by exact, case-sensitive prefab name, with one clone per name.
        /// </summary>
        private static readonly Dictionary<string, GameObject> Made = new Dictionary<string, GameObject>(StringComparer.Ordinal);

        private static readonly List<Recipe> Recipes = new List<Recipe>();
        private static readonly List<GameObject> Items = new List<GameObject>();
        /// <summary>
        /// Maps a tool name to the pieces built with it, with each piece listed once.
        /// </summary>
        private static readonly Dictionary<string, List<GameObject>> PiecesByTool =
            new Dictionary<string, List<GameObject>>(StringComparer.Ordinal);

        internal static IEnumerable<UnityEngine.GameObject> AllItems { get { return Items; } }
        internal static IEnumerable<string> PieceTools { get { return PiecesByTool.Keys; } }

        internal static IEnumerable<UnityEngine.GameObject> PiecesFor(string tool)
        {
            List<GameObject> list;
            // A null or unknown tool yields an empty array rather than null, so callers can always
            // enumerate the result.
            return tool != null && PiecesByTool.TryGetValue(tool, out list)
                ? list : new UnityEngine.GameObject[0];
        }

        internal static IEnumerable<Recipe> AllRecipes { get { return Recipes; } }
        internal static ICollection<string> Names { get { return Made.Keys; } }
        internal static int Count { get { return Made.Count; } }

        internal static UnityEngine.GameObject Find(string name)
        {
            GameObject made;
            return name != null && Made.TryGetValue(name, out made) ? made : null;
        }

        internal static bool Has(string name) { return name != null && Made.ContainsKey(name); }

        // The shared gate for every clone handed to a game that may be asked to
        // persist it (see SAFETY.md). A name Valheim deletes on sight is refused
        // outright - a hard stop. A sealed name must reproduce its sealed hash;
        // an unsealed NON-derived name is an authored prefab with no sealed id.
        private static bool Sealed(string name, bool derived)
        {
            // The hash is computed once and used for every check below: the poison list, the
            // sealed registry and the derived record.
            int hash = name.GetStableHashCode();
            if (PrefabRegistry.IsPoison(hash))
            {
                SafeMode.Trip("'" + name + "' hashes to " + hash + ", which Valheim deletes on sight " +
                              "- it must never reach a world");
                return false;
            }

            // An authored name can fail in two ways. If it is absent from PrefabRegistry.Sealed,
            // only an error is logged. If it is sealed with a different hash, safe mode trips.
            if (!derived)
            {
                int sealedHash;
                if (!PrefabRegistry.Sealed.TryGetValue(name, out sealedHash))
                {
                    Log.Error("Refusing to forge '" + name + "': it is not in PrefabRegistry. Authored " +
                              "prefab names must be sealed before they ship - see SAFETY.md.");
                    return false;
                }
                if (sealedHash != hash)
                {
                    SafeMode.Trip("'" + name + "' hashes to " + hash + " but " + sealedHash + " was sealed - " +
                                  "either the name moved or the offline hash function disagrees with the game's");
                    return false;
                }
                return true;
            }

            // Derived names cannot be sealed by hand - there may be hundreds - so
            // they are recorded on first hash and verified forever after.
            if (!DerivedSeal.Record(name, hash))
            {
                SafeMode.Trip("derived prefab '" + name + "' hashes differently than it did on a previous run, " +
                              "which should not be possible");
                return false;
            }
            return true;
        }

        // Every clone enters here. A name is forged once; in safe mode, or for a
        // name that fails the seal, nothing is forged and this returns null
        // rather than a half-built object.
        internal static UnityEngine.GameObject Make(UnityEngine.GameObject source, string name, bool derived)
        {
            if (string.IsNullOrEmpty(name) || source == null) return null;

            GameObject existing;
            // This check comes before the safe mode check, so a clone made before safe mode
            // tripped is still returned afterwards.
            if (Made.TryGetValue(name, out existing)) return existing;

            // Safe mode forges nothing new, and the refused forge is passed to SafeMode.Allow
            // along with its name.
            if (SafeMode.Active) { SafeMode.Allow("forge '" + name + "'"); return null; }

            if (!Sealed(name, derived)) return null;

            GameObject made = Nursery.Clone(source, name);
            if (made == null) return null;
            // Recorded only after a successful clone, so a name whose clone came back null is
            // tried again on the next call.
            Made[name] = made;
            return made;
        }

        // An eatable: gets its own ItemData.SharedData, so a donor's `m_shared`
        // is never mutated in place. Returns null exactly where `Make` does.
        internal static UnityEngine.GameObject MakeItem(UnityEngine.GameObject source, string name, bool derived)
        {
            GameObject made = Make(source, name, derived);
            if (made == null)
            {
                return null;
            }
            // Runs on every non-null result of Make, including a clone returned from an earlier
            // call.
            Nursery.GiveOwnSharedData(made);
            // Items holds each clone once, even when MakeItem is called again for the same name.
            if (!Items.Contains(made)) Items.Add(made);
            return made;
        }

        // A build piece, listed under the tool it is built with - `tool` is
        // "Hammer" (the plain one) by default.
        internal static UnityEngine.GameObject MakePiece(UnityEngine.GameObject source, string name, bool derived,
            string tool = Hammer)
        {
            GameObject made = Make(source, name, derived);
            if (made == null)
            {
                return null;
            }
            // A null or empty tool falls back to Hammer.
            if (string.IsNullOrEmpty(tool)) tool = Hammer;

            List<GameObject> list;
            if (!PiecesByTool.TryGetValue(tool, out list)) PiecesByTool[tool] = list = new List<GameObject>();
            if (!list.Contains(made)) list.Add(made);
            return made;
        }

        // Recipes are collected here, each at most once, and handed on through
        // AllRecipes.
        internal static void AddRecipe(Recipe recipe)
        {
            if (recipe == null)
            {
                return;
            }
            // The same Recipe passed again is ignored, so a repeat build pass cannot list it
            // twice.
            if (Recipes.Contains(recipe))
            {
                return;
            }
            Recipes.Add(recipe);
        }

        // Stations a recipe was made without because its pass could not see them (the main menu's
        // pass has no scene); each later pass sets those it finds.
        private static readonly Dictionary<Recipe, string> StationsWanted = new Dictionary<Recipe, string>();

        internal static void WantStation(Recipe recipe, string station)
        {
            StationsWanted[recipe] = station;
        }

        internal static void FindStations(Func<string, GameObject> find)
        {
            foreach (var wanted in StationsWanted)
            {
                GameObject go = wanted.Key.m_craftingStation == null ? find(wanted.Value) : null;
                CraftingStation station = go == null ? null : go.GetComponent<CraftingStation>();
                if (station != null) wanted.Key.m_craftingStation = station;
            }
        }

        // One recoverable requirement for `itemName`, or none (with a warning)
        // when `find` has no such item.
        internal static Piece.Requirement[] Cost(Func<string, UnityEngine.GameObject> find, string itemName, int amount)
        {
            // A null lookup function is treated like an unknown item.
            GameObject source = find == null ? null : find(itemName);
            ItemDrop drop = source == null ? null : source.GetComponent<ItemDrop>();
            if (drop == null)
            {
                Log.Warn("No item named '" + itemName + "' to charge for this.");
                return new Piece.Requirement[0];
            }

            // Success always returns exactly one element, so callers check Length and take [0].
            // m_recover lets the resource come back when a built piece is taken down.
            return new[]
            {
                new Piece.Requirement
                {
                    m_resItem = drop,
                    m_amount = amount,
                    m_recover = true,
                },
            };
        }
        /// <summary>
        /// Clears all four collections. Clearing Made in particular means Make will clone a name
        /// again.
        /// </summary>
        internal static void ResetForTests() { Made.Clear(); Items.Clear(); PiecesByTool.Clear(); Recipes.Clear(); }
    }
}
