/*
 * Tests the inventory picker: what the player points at while the inventory screen is open, and
 * the L key that moves a pointed weapon into the off hand and back. Each test snapshots the
 * inventory before spawning anything. In finally it passes the snapshot to Restore, which removes
 * only the items added since. Items are found by their drop prefab name, and the console's
 * inventory command toggles the screen, which is why the tests track whether it is open.
 */
using System.Collections.Generic;
using System.Linq;
using Seldenor.Brawler;
using Seldenor.Combat;
using Xunit;

namespace Seldenor.Tests.Combat
{
    public class PickerTests
    {
        /// <summary>The first item of that prefab, the one the host's `point` and `equip` take.</summary>
        private static ItemDrop.ItemData First(string prefab)
        {
            // Items with no drop prefab are skipped by the null check, and the result is null when
            // nothing matches.
            return TheGame.Player.GetInventory().GetAllItems().Find(i => i.m_dropPrefab?.name == prefab);
        }

        /// <summary>Closes the inventory, empties the hands and takes out the items the test added.</summary>
        private static void Restore(List<ItemDrop.ItemData> before)
        {
            // The inventory command toggles the screen, so it is only sent while the screen is
            // showing.
            if (InventoryGui.IsVisible()) TheGame.Run("inventory");
            Fight.EmptyHands();
            // Removal works on a ToList copy of the difference, so the inventory is not changed
            // while it is being enumerated.
            foreach (var item in TheGame.Player.GetInventory().GetAllItems().Except(before).ToList())
                TheGame.Player.GetInventory().RemoveItem(item);
        }

        [Fact]
        public void LPutsThePointedKnifeInTheOffHandAndTakesItOutAgain()
        {
            var before = TheGame.Player.GetInventory().GetAllItems().ToList();
            try
            {
                TheGame.Run("nsg.clear dualwield");
                Fight.EmptyHands();
                TheGame.Run("spawn SwordBronze", "spawn KnifeCopper", "equip SwordBronze");
                var knife = First("KnifeCopper");
                // With the screen closed there is nothing pointed at, so L refuses before any perk
                // check.
                Assert.Contains("Point at something in your inventory first", TheGame.Run("press L")); // screen closed

                // Opening the screen and pointing is not enough without the Off Hand perk, and the
                // knife stays unequipped.
                Assert.Contains("A second weapon needs the Dual Wield perk 'Off Hand' first",
                    TheGame.Run("inventory", "point KnifeCopper", "press L"));
                Assert.False(knife.m_equipped);

                Fight.Take("dualwield", 10, "dw1");
                // Once dw1 is bought, the same press equips the knife, and Offhand.ItemOf reports
                // it as the off-hand item.
                Assert.Contains("[Center] KnifeCopper in hand", TheGame.Run("press L"));
                Assert.True(knife.m_equipped);
                Assert.Same(knife, Offhand.ItemOf(TheGame.Player));

                // A second press on the same knife takes it out of the off hand again.
                Assert.Contains("[Center] KnifeCopper off hand", TheGame.Run("wait 1", "press L"));
                Assert.False(knife.m_equipped);

                // The sword in the main hand stays there alone.
                Assert.Contains("[Center] That is already in your main hand", TheGame.Run("point SwordBronze", "press L"));
                // The private m_leftItem field is read through Harmony's Traverse to prove the off
                // hand stayed empty.
                Assert.Null(HarmonyLib.Traverse.Create(TheGame.Player).Field<ItemDrop.ItemData>("m_leftItem").Value);
                // The screen is still open, so this inventory command closes it and reopens
                // nothing, which drops the pointed item.
                Assert.Contains("Point at something in your inventory first", TheGame.Run("inventory", "press L"));
            }
            finally
            {
                Restore(before);
                TheGame.Run("nsg.clear dualwield");
            }
        }

        [Fact]
        public void PointedItemIsReadiedUnlessEquippedAndOnlyWhileTheInventoryIsOpen()
        {
            var before = TheGame.Player.GetInventory().GetAllItems().ToList();
            try
            {
                Fight.EmptyHands();
                TheGame.Run("spawn Stone", "spawn SwordBronze", "equip SwordBronze");
                var stone = First("Stone");
                var sword = First("SwordBronze");

                TheGame.Run("inventory", "point Stone");
                Assert.Same(stone, BrawlerHover.Item());
                // An unequipped item that is pointed at is both hovered and readied.
                Assert.Same(stone, BrawlerHand.Readied(TheGame.Player));

                TheGame.Run("point SwordBronze");
                Assert.Same(sword, BrawlerHover.Item());
                // An equipped item is still reported as hovered, but it is not readied.
                Assert.NotSame(sword, BrawlerHand.Readied(TheGame.Player)); // equipped: the cycled pick instead

                TheGame.Run("point Stone", "inventory");
                // Closing the screen clears the hover even though something was just pointed at.
                Assert.Null(BrawlerHover.Item());
            }
            finally
            {
                Restore(before);
            }
        }
    }
}
