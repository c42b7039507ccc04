/*
 * Chooses the item the improvised-weapon code uses. An inventory item under the cursor, unless
 * equipped, wins; otherwise Readied returns the candidate at a remembered index. Candidates are
 * the unprotected items in inventory order and are rebuilt on every call. Cycle advances the index
 * with wraparound and reports the new pick or why there is none.
 */
using System.Collections.Generic;

namespace Seldenor.Brawler
{
    // Which item the brawler has readied. Whatever the cursor is over in the
    // inventory wins; otherwise it is the pick cycled to among the items that
    // are free to hand.
    internal static class BrawlerHand
    {
        // Our own pick among the candidates.
        private static int _slot;

        internal static ItemDrop.ItemData Readied(Player player)
        {
            // Hover is ground truth: whatever the cursor is on IS the readied
            // thing.
            ItemDrop.ItemData hovered = BrawlerHover.Item();
            // A hovered item is returned even if it is on the hotbar or favourited; only equipped
            // items are refused here.
            if (hovered?.m_shared != null && !hovered.m_equipped)
                return hovered;

            var candidates = Candidates(player);
            if (candidates.Count == 0) return null;
            // A list that has shrunk below the index sends it back to the first candidate.
            if (_slot >= candidates.Count) _slot = 0;
            return candidates[_slot];
        }

        // Step onward and say what is now in hand and what using it costs.
        // When nothing is free, say why.
        internal static void Cycle(Player player)
        {
            var candidates = Candidates(player);
            if (candidates.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center,
                    AnythingAtAll(player)
                        ? "Nothing free to hand - everything is equipped, on the hotbar or favourited"
                        : "Nothing to hand");
                return;
            }

            // Advances before reading, so the first Cycle from index 0 picks the second candidate.
            // Example: with 3 candidates, index 2 wraps to 0.
            _slot = (_slot + 1) % candidates.Count;
            ItemDrop.ItemData item = candidates[_slot];
            string cost = ItemWear.CanBreak(item) ? "breakable" : "wears, never breaks";
            player.Message(MessageHud.MessageType.Center, $"To hand: {item.m_shared.m_name} ({cost})");
        }

        /// <summary>
        /// Tells an empty bag apart from one where every item is protected, so Cycle can say which
        /// it is.
        /// </summary>
        private static bool AnythingAtAll(Player player)
        {
            var all = player?.GetInventory()?.GetAllItems();
            return all != null && all.Count > 0;
        }

        private static List<ItemDrop.ItemData> Candidates(Player player)
        {
            var list = new List<ItemDrop.ItemData>();
            Inventory inventory = player?.GetInventory();
            if (inventory == null) return list;
            var items = inventory.GetAllItems();
            if (items == null) return list;

            foreach (ItemDrop.ItemData item in items)
            {
                if (item?.m_shared == null) continue;
                if (BrawlerFavourites.IsProtected(item)) continue;
                list.Add(item);
            }

            return list;
        }

    }
}
