/*
 * Binds the three brawler shortcuts in the config file and polls them on each tick. Tick does
 * nothing until Bind has set SwingKey. Input is ignored while the perk panel, console, text input
 * or chat has focus. Cycling takes priority over attacks in the same frame, and a swing takes
 * priority over a throw.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace Seldenor.Brawler
{
    /// <summary>
    /// Keys for the brawler.
    /// </summary>
    internal static class BrawlerInput
    {
        internal static ConfigEntry<KeyboardShortcut> SwingKey;
        internal static ConfigEntry<KeyboardShortcut> ThrowKey;
        internal static ConfigEntry<KeyboardShortcut> CycleKey;

        internal static void Bind(ConfigFile config)
        {
            SwingKey = config.Bind("Tavern Brawler", "SwingKey",
                new KeyboardShortcut(KeyCode.G),
                "Swing the readied inventory item as an improvised weapon.");

            ThrowKey = config.Bind("Tavern Brawler", "ThrowKey",
                new KeyboardShortcut(KeyCode.H),
                "Throw the readied inventory item.");

            CycleKey = config.Bind("Tavern Brawler", "CycleKey",
                new KeyboardShortcut(KeyCode.J),
                "Ready the next inventory item for brawling.");
        }

        internal static void Tick(Player player)
        {
            if (SwingKey == null) return;
            if (UI.PerkPanel.IsOpen) return;
            if (Console.IsVisible() || TextInput.IsVisible()) return;
            if (Chat.instance != null && Chat.instance.HasFocus()) return;

            if (CycleKey.Value.IsDown())
            {
                BrawlerHand.Cycle(player);
                return;
            }

            bool swing = SwingKey.Value.IsDown();
            bool thrown = ThrowKey.Value.IsDown();
            if (!swing && !thrown) return;

            // The readied item is looked up only after an attack key press, so idle frames skip
            // the inventory scan.
            ItemDrop.ItemData item = BrawlerHand.Readied(player);
            if (item == null)
            {
                player.Message(MessageHud.MessageType.Center, "Nothing to hand");
                return;
            }

            if (swing) BrawlerAttack.Swing(player, item);
            else BrawlerAttack.Throw(player, item);
        }
    }
}
