using System.Collections.Generic;
using Seldenor.Config;
using UnityEngine;

namespace Seldenor.Combat;

/// <summary>Which item in the offhand counts as what.</summary>
internal enum OffhandKind
{
    Empty,     // nothing carried in the second hand
    Weapon,    // a one-handed weapon - real dual wield
    Shield,    // contributes a reduced share of block power as extra damage
    Torch      // a torch
}

/// <summary>
/// Inspects the second-hand item and decides what kind it is and how much extra damage it
/// contributes to a strike. No Harmony patches live here.
/// </summary>
internal static class Offhand
{
    /// <summary>How long one read of the offhand is reused before the inventory is scanned again.</summary>
    private const float CacheSeconds = 0.2f;
    private static float _takenAt = -1f;
    private static ItemDrop.ItemData _item;
    private static OffhandKind _kind;

    internal static void Invalidate() => _takenAt = -1f;

    /// <summary>Which kind of item the other hand holds.</summary>
    internal static OffhandKind KindOf(Player player)
    {
        Refresh(player);
        return _kind;
    }

    /// <summary>The item in the second hand, or null.</summary>
    internal static ItemDrop.ItemData ItemOf(Player player)
    {
        Refresh(player);
        return _item;
    }

    /// <summary>True when the other hand holds a weapon.</summary>
    internal static bool IsDualWielding(Player player) => KindOf(player) == OffhandKind.Weapon;

    private static void Refresh(Player player)
    {
        float now = Time.time;
        if (_takenAt >= 0f && now - _takenAt < CacheSeconds) return;
        _takenAt = now;

        _item = null;
        _kind = OffhandKind.Empty;

        if (player == null) return;

        List<ItemDrop.ItemData> inventory = player.GetInventory()?.GetAllItems();
        if (inventory == null) return;

        // The first equipped shield, torch or one-handed weapon that is not the main-hand weapon.
        ItemDrop.ItemData mainHand = player.GetCurrentWeapon();

        foreach (ItemDrop.ItemData candidate in inventory)
        {
            if (candidate == null || !candidate.m_equipped || candidate.m_shared == null) continue;
            if (candidate == mainHand) continue;

            switch (candidate.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Shield:
                    _item = candidate; _kind = OffhandKind.Shield; return;
                case ItemDrop.ItemData.ItemType.Torch:
                    _item = candidate; _kind = OffhandKind.Torch; return;
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                    _item = candidate; _kind = OffhandKind.Weapon; return;
            }
        }
    }

    /// <remarks>
    /// The total damage a worn item contributes to a strike. Pulled out as a pure function so
    /// that it is testable without a player object.
    /// </remarks>
    internal static float ContributionFrom(ItemDrop.ItemData item, OffhandKind kind, int quality)
    {
        if (item?.m_shared == null) return 0f;

        switch (kind)
        {
            case OffhandKind.Weapon:
                return item.GetDamage(quality, 1f).GetTotalDamage();
            case OffhandKind.Shield:
                // A quarter of the shield's base block power at the given quality.
                return item.GetBaseBlockPower(quality) * 0.25f;
            case OffhandKind.Torch:
                return item.GetDamage(quality, 1f).GetTotalDamage();
            default:
                return 0f;
        }
    }
}
