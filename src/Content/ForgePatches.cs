/*
 * Hooks three Valheim methods with Harmony to put forged content into the game. Before
 * ZNetScene.Awake, registered builders run against a name index of the scene's prefabs, and every
 * forged prefab is appended. Before ObjectDB.UpdateRegisters, the builders run again against the
 * item database, and forged items and recipes are appended. After each Player.Awake, forged pieces
 * are added to their tools' build menus. Builders therefore run more than once and must tolerate
 * repeat calls. Exceptions in the two registration prefixes trip SafeMode and are logged, and the
 * original methods still run.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Seldenor.Safety;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Content
{
    /// <summary>
    /// Where forged content meets Valheim.
    ///
    /// The patches are exception-guarded: a failure trips safe mode and is
    /// logged rather than breaking the game.
    /// </summary>
    internal static class ForgePatches
    {
        /// <summary>
        /// Content builders, run when the game's prefab and item tables are
        /// populated, each given a lookup for donor prefabs by name.
        /// </summary>
        private static readonly List<Action<Func<string, GameObject>>> Builders =
            new List<Action<Func<string, GameObject>>>();

        /// <summary>
        /// Ignores null and any builder already registered, so registering the same method twice
        /// does not make it run twice per pass.
        /// </summary>
        internal static void Register(Action<Func<string, GameObject>> builder)
        {
            if (builder != null && !Builders.Contains(builder))
            {
                Builders.Add(builder);
            }
        }

        /// <summary>
        /// Builders run in registration order, each isolated: one that throws trips SafeMode, and
        /// the next still runs.
        /// </summary>
        private static void RunBuilders(Func<string, GameObject> find)
        {
            foreach (var builder in Builders)
            {
                try
                {
                    builder(find);
                }
                catch (Exception ex)
                {
                    SafeMode.Trip("a content builder threw: " + ex.Message);
                    Log.Error("Content builder failed: " + ex);
                }
            }
            PrefabForge.FindStations(find);
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        internal static class RegisterWithZNetScene
        {
            /// <summary>
            /// Runs before Valheim scans its prefabs, so forged prefabs are
            /// known to the scene from the start.
            /// </summary>
            [HarmonyPrefix]
            private static void Prefix(ZNetScene __instance)
            {
                // Without a scene or its prefab list there is nothing to index or append to, so
                // builders do not run on this pass.
                if (__instance == null || __instance.m_prefabs == null)
                {
                    return;
                }

                try
                {
                    // Index of the scene's prefabs by name, for donor lookups.
                    var byName = new Dictionary<string, GameObject>(StringComparer.Ordinal);
                    // The first prefab with a given name wins, and later duplicates and null
                    // entries are skipped, so lookups are deterministic.
                    foreach (var go in __instance.m_prefabs)
                    {
                        if (go != null && !byName.ContainsKey(go.name))
                        {
                            byName[go.name] = go;
                        }
                    }

                    // Unknown names return null rather than throwing, which lets each builder
                    // refuse one piece of content and carry on.
                    RunBuilders(n => byName.TryGetValue(n, out var hit) ? hit : null);

                    var added = 0;
                    // A forged prefab already in the list is skipped, so repeated Awakes append
                    // each prefab at most once, and added counts only new ones.
                    foreach (var name in PrefabForge.Names)
                    {
                        var prefab = PrefabForge.Find(name);
                        if (prefab == null || __instance.m_prefabs.Contains(prefab))
                        {
                            continue;
                        }

                        __instance.m_prefabs.Add(prefab);
                        added++;
                    }

                    if (added > 0)
                    {
                        Log.Info("Registered " + added + " prefab(s) with ZNetScene.");
                    }

                    // Runs after the scene list holds its forged prefabs. It sits inside the try,
                    // so a throw here also trips SafeMode.
                    DerivedSeal.Settle(PrefabForge.Names);
                }
                catch (Exception ex)
                {
                    SafeMode.Trip("prefab registration threw: " + ex.Message);
                    Log.Error("ZNetScene registration failed: " + ex);
                }
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "UpdateRegisters")]
        internal static class RegisterWithObjectDB
        {
            /// <summary>
            /// Runs before the item and recipe registers are rebuilt, so
            /// forged items and recipes are part of them.
            /// </summary>
            [HarmonyPrefix]
            private static void Prefix(ObjectDB __instance)
            {
                // Returns early when the item list is absent. The recipe list is checked
                // separately below, so items are still added when there are no recipes.
                if (__instance == null || __instance.m_items == null)
                {
                    return;
                }

                try
                {
                    // Donors resolve through the database's own item index
                    // first, then through the scene when there is one.
                    RunBuilders(n =>
                    {
                        // The database index is tried first and the live scene second; with no
                        // scene instance yet, only the index can resolve donors.
                        var fromIndex = __instance.GetItemPrefab(n);
                        if (fromIndex != null)
                        {
                            return fromIndex;
                        }

                        var scene = ZNetScene.instance;
                        return scene == null ? null : scene.GetPrefab(n);
                    });

                    // The Contains checks keep the item and recipe lists free of repeats across
                    // the many UpdateRegisters calls.
                    foreach (var item in PrefabForge.AllItems)
                    {
                        if (item != null && !__instance.m_items.Contains(item))
                        {
                            __instance.m_items.Add(item);
                        }
                    }

                    if (__instance.m_recipes != null)
                    {
                        foreach (var recipe in PrefabForge.AllRecipes)
                        {
                            if (recipe != null && !__instance.m_recipes.Contains(recipe))
                            {
                                __instance.m_recipes.Add(recipe);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    SafeMode.Trip("item registration threw: " + ex.Message);
                    Log.Error("ObjectDB registration failed: " + ex);
                }
            }
        }

        [HarmonyPatch(typeof(Player), "Awake")]
        internal static class RegisterPieces
        {
            /// <summary>
            /// Adds forged pieces to each tool's build menu.
            ///
            /// Idempotent: pieces already in a menu are not added again, so
            /// repeated Awakes are harmless.
            /// </summary>
            [HarmonyPostfix]
            private static void Postfix()
            {
                // Without an ObjectDB instance, this Awake adds no pieces.
                var db = ObjectDB.instance;
                if (db == null)
                {
                    return;
                }

                foreach (var tool in PrefabForge.PieceTools)
                {
                    // Each tool is isolated: a failure is logged for that tool only and, unlike
                    // the other patches, does not trip SafeMode.
                    try
                    {
                        var table = TableOf(db, tool);
                        if (table == null || table.m_pieces == null)
                        {
                            Log.Warn("No build menu on '" + tool + "' - its pieces cannot be placed this session.");
                            continue;
                        }

                        foreach (var piece in PrefabForge.PiecesFor(tool))
                        {
                            // Membership is checked by object reference, so a piece is added to
                            // each table once, however many players wake.
                            if (piece != null && !table.m_pieces.Contains(piece))
                            {
                                table.m_pieces.Add(piece);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Could not add pieces to '" + tool + "': " + ex);
                    }
                }
            }

            /// <summary>
            /// Follows the tool name to its item prefab, ItemDrop, shared data and build piece
            /// table. Any missing link yields null, which the caller reports as no build menu.
            /// </summary>
            private static PieceTable TableOf(ObjectDB db, string tool)
            {
                var prefab = db.GetItemPrefab(tool);
                var drop = prefab == null ? null : prefab.GetComponent<ItemDrop>();
                var shared = drop == null || drop.m_itemData == null ? null : drop.m_itemData.m_shared;
                return shared == null ? null : shared.m_buildPieces;
            }
        }
    }
}
