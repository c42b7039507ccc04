using System;
using System.Collections.Generic;
using UnityEngine;

namespace Seldenor.Util
{
    /// <summary>
    /// What a player has equipped, read from the m_equipped items of its
    /// inventory. The read is kept for the rest of the frame per player;
    /// <see cref="Invalidate"/> drops it after an equip change within the frame.
    /// </summary>
    internal static class Equipment
    {
        private static Player _player;
        private static int _takenAt = -1;
        private static readonly List<ItemDrop.ItemData> Equipped = new List<ItemDrop.ItemData>();

        /// <summary>Forgets the cached read, so the next ask reads the inventory again.</summary>
        internal static void Invalidate()
        {
            _player = null;
            _takenAt = -1;
            Equipped.Clear();
        }

        /// <summary>Every armour slot (helmet, chest, legs, shoulders) is empty.</summary>
        internal static bool IsUnarmored(Player player)
        {
            foreach (ItemDrop.ItemData item in Read(player))
            {
                if (IsArmour(item.m_shared.m_itemType)) return false;
            }
            return true;
        }

        /// <summary>Nothing in either hand: no weapon, bow, tool, shield or torch.</summary>
        internal static bool IsEmptyHanded(Player player)
        {
            foreach (ItemDrop.ItemData item in Read(player))
            {
                if (IsHeld(item.m_shared.m_itemType)) return false;
            }
            return true;
        }

        /// <summary>
        /// An armour set is complete: the equipped pieces sharing one set name
        /// number at least that set's size.
        /// </summary>
        internal static bool IsFullMatchedSet(Player player)
        {
            List<ItemDrop.ItemData> items = Read(player);
            foreach (ItemDrop.ItemData item in items)
            {
                string set = item.m_shared.m_setName;
                int size = item.m_shared.m_setSize;
                if (string.IsNullOrEmpty(set) || size <= 0) continue;

                int count = 0;
                foreach (ItemDrop.ItemData other in items)
                {
                    if (string.Equals(other.m_shared.m_setName, set, StringComparison.Ordinal)) count++;
                }
                if (count >= size) return true;
            }
            return false;
        }

        internal static bool HasShield(Player player)
        {
            return Has(player, ItemDrop.ItemData.ItemType.Shield);
        }

        internal static bool HasTorch(Player player)
        {
            return Has(player, ItemDrop.ItemData.ItemType.Torch);
        }

        internal static bool HasTrinket(Player player)
        {
            return Has(player, ItemDrop.ItemData.ItemType.Trinket);
        }

        /// <summary>A two-handed weapon is held (either grip of it).</summary>
        internal static bool IsTwoHanded(Player player)
        {
            return Has(player, ItemDrop.ItemData.ItemType.TwoHandedWeapon)
                || Has(player, ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft);
        }

        /// <summary>A one-handed weapon is held and no two-handed one.</summary>
        internal static bool IsOneHanded(Player player)
        {
            return Has(player, ItemDrop.ItemData.ItemType.OneHandedWeapon) && !IsTwoHanded(player);
        }

        private static bool Has(Player player, ItemDrop.ItemData.ItemType type)
        {
            foreach (ItemDrop.ItemData item in Read(player))
            {
                if (item.m_shared.m_itemType == type) return true;
            }
            return false;
        }

        private static bool IsArmour(ItemDrop.ItemData.ItemType type)
        {
            return type == ItemDrop.ItemData.ItemType.Helmet
                || type == ItemDrop.ItemData.ItemType.Chest
                || type == ItemDrop.ItemData.ItemType.Legs
                || type == ItemDrop.ItemData.ItemType.Shoulder;
        }

        private static bool IsHeld(ItemDrop.ItemData.ItemType type)
        {
            return type == ItemDrop.ItemData.ItemType.OneHandedWeapon
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                || type == ItemDrop.ItemData.ItemType.Bow
                || type == ItemDrop.ItemData.ItemType.Tool
                || type == ItemDrop.ItemData.ItemType.Shield
                || type == ItemDrop.ItemData.ItemType.Torch;
        }

        /// <summary>The player's equipped items (with shared data), from the cache within the frame.</summary>
        private static List<ItemDrop.ItemData> Read(Player player)
        {
            int now = Time.frameCount;
            if (ReferenceEquals(player, _player) && _takenAt == now) return Equipped;

            Equipped.Clear();
            _player = player;
            _takenAt = now;

            List<ItemDrop.ItemData> items = player != null ? player.GetInventory()?.GetAllItems() : null;
            if (items == null) return Equipped;
            foreach (ItemDrop.ItemData item in items)
            {
                if (item != null && item.m_equipped && item.m_shared != null) Equipped.Add(item);
            }
            return Equipped;
        }
    }
}
