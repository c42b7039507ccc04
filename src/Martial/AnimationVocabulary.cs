/*
 * The animation names a beat may ask for. Harvest reads the attack animation of every weapon in
 * the object database, under the item's prefab name and, for the secondary attack, the prefab name
 * with "_secondary" appended. The literal triggers are animator triggers that need no item. The
 * attack fields are read through Traverse, so an item database without them harvests nothing and
 * every beat falls back to its literal trigger.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Martial
{
    internal static class AnimationVocabulary
    {
        /// <summary>Triggers the player's animator has whatever items are loaded.</summary>
        internal static readonly string[] KnownTriggers =
        {
            "swing", "jump", "dodge", "stagger", "interact", "gpower", "shake"
        };

        /// <summary>Prefab name (or name + "_secondary") to the attack animation it plays.</summary>
        private static readonly Dictionary<string, string> ByItem
            = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The distinct animation names found on items.</summary>
        private static readonly HashSet<string> Harvested
            = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        internal static int HarvestedCount { get { return Harvested.Count; } }

        internal static void Harvest(ObjectDB db)
        {
            if (db == null || db.m_items == null) return;
            ByItem.Clear();
            Harvested.Clear();

            foreach (GameObject prefab in db.m_items)
            {
                if (prefab == null) continue;
                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                if (drop?.m_itemData?.m_shared == null) continue;

                Traverse shared = Traverse.Create(drop.m_itemData.m_shared);
                Take(prefab.name, shared.Field("m_attack").Field("m_attackAnimation").GetValue<string>());
                Take(prefab.name + "_secondary",
                    shared.Field("m_secondaryAttack").Field("m_attackAnimation").GetValue<string>());
            }

            Log.Debug($"Animation vocabulary: {Harvested.Count} animation(s) from {ByItem.Count} attack(s).");
        }

        private static void Take(string key, string animation)
        {
            if (string.IsNullOrEmpty(animation)) return;
            ByItem[key] = animation;
            Harvested.Add(animation);
        }

        /// <summary>
        /// The first of <paramref name="names"/> this install can play: an item's attack
        /// animation, a harvested animation named directly, or a literal trigger. Null when none.
        /// </summary>
        internal static string Resolve(string[] names)
        {
            if (names == null) return null;
            foreach (string name in names)
            {
                if (string.IsNullOrEmpty(name)) continue;
                if (ByItem.TryGetValue(name, out string animation)) return animation;
                if (Harvested.Contains(name)) return name;
                if (Array.IndexOf(KnownTriggers, name) >= 0) return name;
            }
            return null;
        }
    }
}
