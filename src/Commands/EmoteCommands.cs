/*
 * Turns emotes into console commands. One short command exists per emote, named after it, and it
 * simply performs that emote. nsg.emote lists all emotes, or performs one by name and optionally
 * swaps in a different animation for a single attempt. Both commands go through Emotes.Perform,
 * which returns false when the game will not play it.
 */
using Jotunn.Entities;
using UnityEngine;
using Seldenor.Emotes;
namespace Seldenor.Commands
{
    /// <summary>One ConsoleCommand per emote, named after it.</summary>
    internal sealed class EmoteShortCommand : ConsoleCommand
    {
        private readonly EmoteDef _emote;
        /// <summary>
        /// The definition is held for the life of the command, so Name and Help reflect whatever it
        /// carries when the console asks.
        /// </summary>
        internal EmoteShortCommand(EmoteDef emote) { _emote = emote; }

        public override string Name => _emote.Name;
        public override string Help => _emote.Blurb;

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            // Without a loaded character this fails silently, unlike nsg.emote.
            if (player == null) return;
            if (!Emotes.Emotes.Perform(player, _emote))
                Output.Print("Not right now - mid-swing, sitting, or in the air.");
        }
    }

    /// <summary>
    /// nsg.emote &lt;name&gt; &lt;animation&gt; tests one by hand.
    /// </summary>
    internal sealed class EmoteCommand : ConsoleCommand
    {
        public override string Name => "nsg.emote";
        public override string Help => "nsg.emote <name> [animation] - perform an emote. No name lists them.";

        public override void Run(string[] args)
        {
            // No arguments prints the list and performs nothing.
            if (args == null || args.Length == 0)
            {
                Output.Print("--- emotes ---");
                foreach (EmoteDef entry in EmoteLibrary.All)
                    Output.Print($"  {entry.Name,-10} {entry.Blurb}  "
                        + $"(rides '{entry.RidesAnimation}', heard {entry.Range:0}m away)");
                Output.Print("Sound files live beside perks.json. Replace one to change the noise; they are never overwritten.");
                return;
            }

            EmoteDef def = EmoteLibrary.Find(args[0]);
            if (def == null) { Output.Print($"No emote called '{args[0]}'. Run nsg.emote with no name for the list."); return; }

            Player player = Player.m_localPlayer;
            if (player == null) { Output.Print("No character loaded."); return; }

            // The override is written onto the definition that Find returned. The old value is
            // kept here and put back at the end, so later performances use the original animation
            // whether or not this one was accepted.
            string saved = def.RidesAnimation;
            if (args.Length > 1) def.RidesAnimation = args[1];

            if (!Emotes.Emotes.Perform(player, def))
            {
                Output.Print($"The game refused '{def.RidesAnimation}'. Either you are mid-swing, sitting or in the air - or that is not an emote this build has.");
                Output.Print("Names known to be real: " + string.Join(", ", EmoteLibrary.KnownVanilla));
                Output.Print($"Try: nsg.emote {def.Name} cheer");
            }

            def.RidesAnimation = saved;
        }
    }
}
