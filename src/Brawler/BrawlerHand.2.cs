/*
 * Tracks which unequipped inventory item is readied for brawling, as a single index into a
 * candidate list. Readied and Cycle both rebuild that list from the inventory on each call, so the
 * index points at whatever now sits in that position. The index lives in a static field: it is
 * shared by all callers and is not saved.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Seldenor.Brawler
{
    /// <summary>
    /// Whatever the player has readied for brawling. One slot, held in memory only.
    /// </summary>
    internal static class BrawlerHand
    {
        private static int _slot;

        internal static ItemDrop.ItemData Readied(Player player)
        {
            List<ItemDrop.ItemData> candidates = Candidates(player);
            if (candidates.Count == 0) return null;

            // If the inventory has shrunk below the stored index, the selection falls back to the
            // first candidate.
            if (_slot >= candidates.Count) _slot = 0;
            return candidates[_slot];
        }

        internal static void Cycle(Player player)
        {
            List<ItemDrop.ItemData> candidates = Candidates(player);
            if (candidates.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, "Nothing to hand");
                return;
            }

            // Advances and wraps around; with 3 candidates, index 2 goes back to 0.
            _slot = (_slot + 1) % candidates.Count;
            ItemDrop.ItemData ready = candidates[_slot];

            string condition = ItemWear.CanBreak(ready) ? "breakable" : "wears, never breaks";
            player.Message(MessageHud.MessageType.Center, $"To hand: {ready.m_shared.m_name} ({condition})");
        }

        private static List<ItemDrop.ItemData> Candidates(Player player)
        {
            var result = new List<ItemDrop.ItemData>();

            Inventory inventory = player?.GetInventory();
            if (inventory == null) return result;

            List<ItemDrop.ItemData> all = inventory.GetAllItems();
            if (all == null) return result;

            foreach (ItemDrop.ItemData item in all)
            {
                if (item?.m_shared == null) continue;
                // Equipped items are left out, so worn gear and held weapons can't be readied.
                if (item.m_equipped) continue;
                result.Add(item);
            }
            return result;
        }
    }
}
