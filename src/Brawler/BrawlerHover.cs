/*
 * Records the inventory and grid position the inventory grid last reported as hovered, through a
 * postfix on its GetHoveredElement. Item looks up whatever is at that position now. It returns
 * null when nothing was recorded, the inventory window is hidden, or the last report is more than
 * 30 frames old. Forget clears the record.
 */
using HarmonyLib;
using UnityEngine;

namespace Seldenor.Brawler
{
    // Where the cursor last was over an inventory grid.
    //
    // The element is not cached: the grid recycles its elements, so a cached
    // one can become the wrong item the moment the bag is rebuilt. The
    // container and the slot are remembered instead, and the inventory is
    // asked what is there now. The answer only holds while the inventory
    // window is open and for a few frames after the grid last reported it.
    internal static class BrawlerHover
    {
        /// <summary>
        /// The inventory, not the grid element, is held; the slot is read from it on demand.
        /// </summary>
        private static Inventory _inventory;
        private static int _x;
        private static int _y;

        // The frame the grid last reported a hover, and how many frames that
        // report stays good for.
        private static int _frame = -1;
        /// <summary>
        /// Example: a report on frame 100 is honoured through frame 130.
        /// </summary>
        private const int Grace = 30;

        internal static ItemDrop.ItemData Item()
        {
            if (_inventory == null) return null;
            if (!InventoryGui.IsVisible()) return null;
            if (Time.frameCount - _frame > Grace) return null;
            return _inventory.GetItemAt(_x, _y);
        }

        internal static void Remember(Inventory inventory, int x, int y)
        {
            _inventory = inventory;
            _x = x;
            _y = y;
            _frame = Time.frameCount;
        }

        internal static void Forget()
        {
            _inventory = null;
            // Setting the frame back to -1 also fails the grace check.
            _frame = -1;
        }

        // The grid's own answer, seen the moment it is given rather than
        // asked for later.
        [HarmonyPatch(typeof(InventoryGrid), "GetHoveredElement")]
        internal static class Watch
        {
            [HarmonyPostfix]
            private static void Postfix(InventoryGrid __instance, InventoryElement __result)
            {
                // A null result records nothing, so the last hover stays valid until its grace
                // runs out.
                if (__result == null) return;
                Inventory inventory = __instance == null ? null : __instance.GetInventory();
                if (inventory == null) return;
                // Only the grid position is kept from the element.
                Vector2i pos = __result.Position;
                Remember(inventory, pos.x, pos.y);
            }
        }
    }
}
