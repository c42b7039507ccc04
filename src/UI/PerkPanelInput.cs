using BepInEx.Configuration;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.UI
{
    /// <summary>
    /// The one hotkey, and the per-frame input for the perk panel.
    /// </summary>
    internal static class PerkPanelInput
    {
        internal static ConfigEntry<KeyboardShortcut> Hotkey;

        internal static void Bind(ConfigFile config)
        {
            Hotkey = config.Bind("UI", "Hotkey", new KeyboardShortcut(KeyCode.P),
                "Opens the perk panel.");
        }

        /// <summary>
        /// Called every frame from <c>Player.Update</c>, because that is where Valheim itself polls hotkeys.
        ///
        /// Esc closes the panel instead of opening the pause menu, and the hotkey toggle is held off
        /// whenever the console, a text input or the chat has focus.
        /// </summary>
        internal static void Tick(Player player)
        {
            if (Hotkey == null) return;   // Bind has not run yet.

            if (PerkPanel.IsOpen && Input.GetKeyDown(KeyCode.Escape))
            {
                PerkPanel.Close();
                return;
            }

            PerkPanel.Tick();

            // Never steal the hotkey from something that is taking text.
            if (Console.IsVisible() || TextInput.IsVisible() || (Chat.instance?.HasFocus() ?? false)) return;

            if (Hotkey.Value.IsDown()) PerkPanel.Toggle();
        }
    }
}
