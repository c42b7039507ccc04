/*
 * Two Harmony patches let a typed emote name act as a command. The prefix on
 * Terminal.TryRunCommand catches a bare single word that EmoteLibrary knows, performs it for the
 * local player and skips the original method. The postfix on Chat.isAllowedCommand lets such names
 * through the chat box's command filter.
 */
using HarmonyLib;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Emotes
{
    // Typing an emote's name in the chat box.
    //
    // A bare one-word entry that names an emote is performed instead of
    // being run as a console command, so no command has to be registered
    // for each emote.
    internal static class EmoteChat
    {
        [HarmonyPatch(typeof(Terminal), "TryRunCommand")]
        internal static class TypedCommandPatch
        {
            [HarmonyPrefix]
            private static bool Prefix(string text)
            {
                if (string.IsNullOrEmpty(text)) { return true; }

                // Example: " / wave " trims to "wave"; anything that still holds a space goes to
                // the normal handler.
                var head = text.Trim().TrimStart('/').Trim();
                if (head.Length == 0) { return true; }

                // A real command takes an argument list. This is also what
                // keeps `kick <name>` and the like intact: only a bare
                // one-word entry can be an emote.
                if (head.IndexOf(' ') >= 0) { return true; }

                var emote = EmoteLibrary.Find(head);
                if (emote == null) { return true; }

                var player = Player.m_localPlayer;
                // With no local player, the text runs as a normal command.
                if (player == null) { return true; }

                if (!Emotes.Perform(player, emote))
                {
                    Log.Info($"'{head}' was refused right now - mid-swing, sitting or in the air.");
                }
                else
                {
                    Log.Debug($"'{head}' came in through the chat box.");
                }

                // Swallowed either way: letting it through would only print
                // "Unknown command".
                return false;
            }
        }

        // Lets the chat box accept a command whose name is a known emote.
        [HarmonyPatch(typeof(Chat), "isAllowedCommand")]
        internal static class AllowEmotesInChatPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Terminal.ConsoleCommand cmd, ref bool __result)
            {
                // Only turns a refusal into an acceptance; it never blocks a command the game
                // already allows.
                if (__result) { return; }
                if (cmd == null || string.IsNullOrEmpty(cmd.Command)) { return; }
                if (EmoteLibrary.Find(cmd.Command) == null) { return; }

                __result = true;
            }
        }
    }
}
