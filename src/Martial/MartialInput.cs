/*
 * The martial arts switch and the art key. Enabled turns both the art key and the ability keys of
 * AbilityInput on or off. Each press of the art key runs the next beat of the art for the player's
 * grip through KataRunner.Advance and MartialStrike.Resolve. Tick does nothing until Bind has run.
 */
using BepInEx.Configuration;
using Seldenor.Core;
using Seldenor.UI;
using UnityEngine;

namespace Seldenor.Martial
{
    internal static class MartialInput
    {
        internal static ConfigEntry<bool> Enabled;

        internal static ConfigEntry<KeyboardShortcut> ArtKey;

        internal static void Bind(ConfigFile config)
        {
            Enabled = config.Bind("Martial Arts", "Enabled", true,
                "Turns the martial arts on: the art key and the active ability keys.");
            ArtKey = config.Bind("Martial Arts", "ArtKey",
                new KeyboardShortcut(KeyCode.G),
                "Runs the next beat of the art for your grip. Press again within a beat's window to " +
                "chain the next one.");
        }

        internal static void Tick(Player player)
        {
            if (Enabled == null || ArtKey == null || !Enabled.Value) return;
            if (player == null || player != Player.m_localPlayer) return;

            // No key acts while the perk panel, console, text input or chat has focus.
            if (PerkPanel.IsOpen) return;
            if (Console.IsVisible() || TextInput.IsVisible()) return;
            if (Chat.instance != null && Chat.instance.HasFocus()) return;

            if (!ArtKey.Value.IsDown()) return;

            Grip grip = Grips.Of(player);
            Kata art = ArtFor(grip);
            if (art == null)
            {
                player.Message(MessageHud.MessageType.Center, "No art for " + Grips.Describe(grip) + " yet");
                return;
            }

            KataStep step = KataRunner.Advance(player, art);
            if (step == null) return;
            MartialStrike.Resolve(player, art, step);
        }

        /// <summary>
        /// The running art when it matches the grip, so a chain is carried on; otherwise the first
        /// owned art for the grip.
        /// </summary>
        private static Kata ArtFor(Grip grip)
        {
            Kata running = KataRunner.Active;
            Kata first = null;
            foreach (Kata kata in KataLibrary.All)
            {
                if (kata.Grip != grip || !Owned(kata)) continue;
                if (ReferenceEquals(kata, running)) return kata;
                if (first == null) first = kata;
            }
            return first;
        }

        private static bool Owned(Kata kata)
        {
            return string.IsNullOrEmpty(kata.RequiresPerk) || PerkState.Current.GetRank(kata.RequiresPerk) > 0;
        }
    }
}
