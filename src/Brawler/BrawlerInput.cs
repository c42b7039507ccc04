/*
 * Binds three configurable keys for the brawler and, on each call to Tick, turns a key press into
 * an action on the readied item. Bind must run before Tick; until it has, Tick returns at once.
 * Cycle is checked first and ends the call, and when swing and throw go down on the same frame
 * only the swing happens.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace Seldenor.Brawler
{
    // The brawler's combat keys.
    internal static class BrawlerInput
    {
        internal static ConfigEntry<KeyboardShortcut> SwingKey;
        internal static ConfigEntry<KeyboardShortcut> ThrowKey;
        internal static ConfigEntry<KeyboardShortcut> CycleKey;

        internal static void Bind(ConfigFile config)
        {
            SwingKey = config.Bind("Tavern Brawler", "SwingKey",
                new KeyboardShortcut(KeyCode.H),
                "Swing the readied item as an improvised weapon. Was G, which Valheim uses for the radial menu.");
            ThrowKey = config.Bind("Tavern Brawler", "ThrowKey",
                new KeyboardShortcut(KeyCode.K),
                "Throw the readied item.");
            CycleKey = config.Bind("Tavern Brawler", "CycleKey",
                new KeyboardShortcut(KeyCode.J),
                "Ready the next item. Only needed with the inventory closed - with it open, whatever the mouse is over is the readied item.");
        }

        internal static void Tick(Player player)
        {
            if (SwingKey == null) { return; }
            // No key acts while the perk panel, console, a text prompt or chat has focus, so
            // typing a letter never swings or throws.
            if (Seldenor.UI.PerkPanel.IsOpen) { return; }
            if (Console.IsVisible() || TextInput.IsVisible()) { return; }

            var chat = Chat.instance;
            if (chat != null && chat.HasFocus()) { return; }

            if (CycleKey.Value.IsDown()) { BrawlerHand.Cycle(player); return; }

            var wantsSwing = SwingKey.Value.IsDown();
            var wantsThrow = ThrowKey.Value.IsDown();
            if (!wantsSwing && !wantsThrow) { return; }

            // Readied can be null when nothing is chosen; the player is then told how to pick an
            // item instead.
            var item = BrawlerHand.Readied(player);
            if (item == null)
            {
                player.Message(MessageHud.MessageType.Center,
                    $"Nothing to hand - point at something in your inventory, or press {CycleKey.Value.MainKey} to cycle");
                return;
            }

            if (wantsSwing) { BrawlerAttack.Swing(player, item); }
            else { BrawlerAttack.Throw(player, item); }
        }
    }
}
