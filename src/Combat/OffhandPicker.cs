/*
 * Lets the player put the hovered inventory item into the left hand, or take it out, with a
 * configurable key. Bind creates the key setting and must run before Tick can do anything. Tick
 * runs each frame, checks the key and input focus, and passes the hovered item to Toggle. Toggle
 * writes m_leftItem and the m_equipped flags through Traverse, with Allowed deciding what may go
 * in. Refresh then invokes SetupEquipment and clears the Equipment and Offhand caches, or rolls
 * the change back and disables the feature if that method is missing.
 */
using BepInEx.Configuration;
using HarmonyLib;
using Seldenor.Brawler;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Combat
{
    /// <summary>
    /// Putting an item in the left hand with a key.
    /// <para>
    /// With the inventory open, the item under the cursor goes into the left hand when the
    /// key is pressed, and a second press on the same item takes it off again. A shield or a
    /// torch always may, unless it is already in the main hand; a one-handed weapon needs the
    /// Dual Wield perk. Nothing happens while the console, a text input or the chat has the
    /// keyboard.
    /// </para></summary>
    internal static class OffhandPicker
    {
        /// <summary>
        /// Null until Bind runs; Tick returns early while it is.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> PickKey;

        internal static void Bind(ConfigFile config)
        {
            // Defaults to L with no modifiers.
            PickKey = config.Bind("Combat", "OffhandPickKey", new KeyboardShortcut(KeyCode.L),
                "With the inventory open, point at an item and press this to put it in your offhand. "
                + "Press again on the same item to take it off. A weapon there needs the Dual Wield perk; "
                + "a shield or torch does not.");
        }

        private static bool _unavailable;

        internal static bool Available => !_unavailable;

        /// <summary>Checked every frame for the local player.</summary>
        internal static void Tick(Player player)
        {
            if (_unavailable || PickKey == null || player == null) return;
            if (player != Player.m_localPlayer) return;
            // IsDown is true only on the frame the shortcut is pressed, so holding the key does
            // not toggle every frame.
            if (!PickKey.Value.IsDown()) return;
            if (Console.IsVisible() || TextInput.IsVisible()) return;
            if (Chat.instance != null && Chat.instance.HasFocus()) return;

            // The item under the cursor in the inventory, or null when there is none.
            var item = BrawlerHover.Item();
            if (item?.m_shared == null)
            {
                player.Message(MessageHud.MessageType.Center, "Point at something in your inventory first");
                return;
            }

            Toggle(player, item);
        }

        /// <summary>
        /// Takes the item out of the left hand if it is already there; otherwise puts it there
        /// if it is allowed, unequipping what was there before, and runs SetupEquipment again.
        /// </summary>
        private static void Toggle(Player player, ItemDrop.ItemData item)
        {
            var traverse = new Traverse(player);
            var left = traverse.Field("m_leftItem");
            if (!left.FieldExists()) { Disable("Humanoid.m_leftItem is not where it used to be"); return; }

            var current = left.GetValue<ItemDrop.ItemData>();
            // Compared by reference: pressing on the item already in the left hand takes it out,
            // whatever Allowed would say.
            if (ReferenceEquals(current, item))
            {
                left.SetValue(null);
                item.m_equipped = false;
                // putBack is null, so even if SetupEquipment is missing, the hand stays empty and
                // the item stays unequipped.
                Refresh(player, traverse, item, null);
                player.Message(MessageHud.MessageType.Center, item.m_shared.m_name + " off hand");
                return;
            }

            // A refused item leaves the hand as it was and shows the reason instead.
            if (!Allowed(player, item, out string why)) { player.Message(MessageHud.MessageType.Center, why); return; }
            var old = left.GetValue<ItemDrop.ItemData>();
            // The replaced item is unequipped first, so only the new item carries the flag;
            // Refresh puts the old one back if it fails.
            if (old != null) old.m_equipped = false;
            item.m_equipped = true;
            left.SetValue(item);
            if (!Refresh(player, traverse, item, old)) return;
            player.Message(MessageHud.MessageType.Center, item.m_shared.m_name + " in hand");
        }

        private static bool Allowed(Player player, ItemDrop.ItemData item, out string why)
        {
            why = string.Empty;
            // The item already in the main hand cannot be in both hands.
            if (ReferenceEquals(item, player.GetCurrentWeapon())) { why = "That is already in your main hand"; return false; }
            var type = item.m_shared.m_itemType;

            if (type == ItemDrop.ItemData.ItemType.Shield || type == ItemDrop.ItemData.ItemType.Torch)
                return true;

            if (type != ItemDrop.ItemData.ItemType.OneHandedWeapon)
            {
                why = "That does not go in an off hand";
                return false;
            }

            if (!ModConfig.DualWieldEnabled.Value) { why = "Dual wielding is switched off in the config"; return false; }
            if (PerkState.Current.GetRank("dw1") <= 0)
            {
                why = "A second weapon needs the Dual Wield perk 'Off Hand' first";
                return false;
            }
            // Refused while the player holds a two-handed item.
            if (Equipment.IsTwoHanded(player)) { why = "Both hands are already on that"; return false; }
            return true;
        }

        private static bool Refresh(Player player, Traverse traverse, ItemDrop.ItemData item, ItemDrop.ItemData putBack)
        {
            var setup = traverse.Method("SetupEquipment");
            if (!setup.MethodExists())
            {
                traverse.Field("m_leftItem").SetValue(putBack); // undo, so the failure leaves what it found
                // The item ends up unequipped unless it is the one being put back, and the
                // put-back item gets its flag again.
                item.m_equipped = putBack != null && ReferenceEquals(item, putBack);
                if (putBack != null) putBack.m_equipped = true;
                Disable("Humanoid.SetupEquipment is not where it used to be");
                return false;
            }

            // GetValue invokes the private method; its return value is ignored.
            setup.GetValue();
            Equipment.Invalidate();
            Offhand.Invalidate();
            return true;
        }

        private static void Disable(string reason)
        {
            // Permanent for the session; Tick checks this first.
            _unavailable = true;
            Log.Warn("Offhand picking turned itself off: " + reason
                + ". Everything else keeps working; nsg.check reports this.");
        }
    }
}
