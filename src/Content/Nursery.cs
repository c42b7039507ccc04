/*
 * Keeps forged clones under one lazily created root that is inactive and marked DontDestroyOnLoad,
 * so clones stay inactive and outlive scene loads. Clone instantiates a source under that root and
 * renames it. GiveOwnSharedData then swaps a clone's item shared data for a field-by-field copy.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Content
{
    /// <summary>
    /// Where forged prefabs live, long enough to be cloned from.
    ///
    /// A hidden, inactive, never-destroyed root holds every clone, so the
    /// clones persist across scene loads and do not run as live objects.
    /// </summary>
    internal static class Nursery
    {
        private static GameObject _root;

        internal static Transform Root()
        {
            // Unity's overloaded null check treats a destroyed root as null too, in which case a
            // fresh root is made.
            if (_root != null)
            {
                return _root.transform;
            }

            _root = new GameObject("nsg_prefabs");
            // Deactivated before any clone is parented, so clones instantiated under it are never
            // active in the hierarchy.
            _root.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(_root);
            return _root.transform;
        }

        internal static GameObject Clone(GameObject source, string name)
        {
            if (source == null)
            {
                return null;
            }

            // Parented at instantiation. The clone keeps the source's own active flag but stays
            // inactive because its root is.
            var clone = UnityEngine.Object.Instantiate(source, Root());
            clone.name = name;
            return clone;
        }

        /// <summary>
        /// A clone's ItemDrop shares its donor's ItemData.SharedData instance,
        /// so editing the clone would mutate the vanilla prefab's own data
        /// through it. This gives the clone its own copy, field by field.
        /// </summary>
        internal static void GiveOwnSharedData(GameObject clone)
        {
            var drop = clone == null ? null : clone.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
            {
                return;
            }

            drop.m_itemData.m_shared = CopyShared(drop.m_itemData.m_shared);
        }

        private static ItemDrop.ItemData.SharedData CopyShared(ItemDrop.ItemData.SharedData src)
        {
            var dst = new ItemDrop.ItemData.SharedData();
            foreach (var field in typeof(ItemDrop.ItemData.SharedData).GetFields(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Constants and readonly fields are skipped and keep the values the new SharedData
                // got at construction. Every other field is assigned unchanged, so a field holding
                // an object, such as a list, refers to the same object in both source and copy.
                if (field.IsLiteral || field.IsInitOnly)
                {
                    continue;
                }

                field.SetValue(dst, field.GetValue(src));
            }

            return dst;
        }
    }
}
