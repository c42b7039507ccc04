/*
 * Works out which item the local player holds in the left hand by scanning the equipped inventory
 * items. The result is cached briefly so repeated asks do not rescan. KindOf, ItemOf and
 * IsDualWielding all go through Refresh, and code that changes the left hand calls Invalidate so
 * the next read is fresh. ContributionFrom turns an offhand item into a single number that depends
 * on its kind.
 */
using HarmonyLib;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Combat
{
    /// <summary>
    /// What is in the left hand right now.
    /// <para>
    /// Read off the equipped items in the inventory: the first equipped shield, torch or
    /// one-handed weapon that is not the current weapon. The read is kept for 0.2 seconds.
    /// </para></summary>
    internal static class Offhand
    {
        private const float CacheSeconds = 0.2f;

        private static ItemDrop.ItemData _item;
        private static OffhandKind _kind;
        /// <summary>
        /// -1 marks the cache as empty; Time.time is never negative, so any real read time is 0 or
        /// more.
        /// </summary>
        private static float _takenAt = -1f;

        /// <summary>
        /// Drops the cached read, so the next ask reads the left hand again.
        /// </summary>
        internal static void Invalidate() => _takenAt = -1f;

        internal static OffhandKind KindOf(Player player)
        {
            // The cache holds a single read whichever player is passed, so asking for a different
            // player within the interval returns the earlier read.
            Refresh(player);
            return _kind;
        }

        internal static ItemDrop.ItemData ItemOf(Player player)
        {
            Refresh(player);
            return _item;
        }

        internal static bool IsDualWielding(Player player) => KindOf(player) == OffhandKind.Weapon;

        private static void Refresh(Player player)
        {
            float now = Time.time;
            // A read taken at 10.0 is reused for an ask at 10.15, and the ask at 10.2 reads again.
            if (_takenAt >= 0f && now - _takenAt < CacheSeconds) return;
            _takenAt = now;

            // Cleared before the null checks, so a missing player or inventory caches Empty for
            // the full interval.
            _item = null;
            _kind = OffhandKind.Empty;

            if (player == null) return;
            var items = player.GetInventory()?.GetAllItems();
            if (items == null) return;

            var right = player.GetCurrentWeapon();
            foreach (var it in items)
            {
                if (it == null || !it.m_equipped || it.m_shared == null) continue;
                // The right-hand weapon is skipped by reference, and the first eligible item in
                // inventory order wins.
                if (ReferenceEquals(it, right)) continue;

                switch (it.m_shared.m_itemType)
                {
                    case ItemDrop.ItemData.ItemType.Shield:
                        _item = it; _kind = OffhandKind.Shield; return;
                    case ItemDrop.ItemData.ItemType.Torch:
                        _item = it; _kind = OffhandKind.Torch; return;
                    case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                        _item = it; _kind = OffhandKind.Weapon; return;
                }
            }
        }

        internal static float ContributionFrom(ItemDrop.ItemData item, OffhandKind kind, int quality)
        {
            // A null item or one without shared data contributes nothing, whatever the kind.
            if (item?.m_shared == null) return 0f;

            switch (kind)
            {
                case OffhandKind.Weapon:
                    // Total rather than blunt, because blunt is not all a blade is worth.
                    return item.GetDamage(quality, 1f).GetTotalDamage();

                case OffhandKind.Shield:
                    // A quarter of the shield's base block power.
                    return item.GetBaseBlockPower(quality) * 0.25f;

                case OffhandKind.Torch:
                    // The torch's total damage.
                    return item.GetDamage(quality, 1f).GetTotalDamage();

                default:
                    return 0f;
            }
        }
    }
}
