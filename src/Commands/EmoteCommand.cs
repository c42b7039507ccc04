/*
 * Two ways to perform an emote on the local player. Each EmoteDef gets its own short command, and
 * nsg.emote either lists every emote or performs one by name, optionally with a substitute
 * animation. Both call Emotes.Perform and treat a false return as the game refusing the action.
 */
using Jotunn.Entities;
using Seldenor.Emotes;

namespace Seldenor.Commands
{
    /// <summary>One console command per emote, registered at load.</summary>
    internal sealed class EmoteShortCommand : ConsoleCommand
    {
        private readonly EmoteDef _emote;
        /// <summary>
        /// Each instance is bound to one emote for its lifetime, and that emote's name and blurb
        /// become the command's name and help text.
        /// </summary>
        internal EmoteShortCommand(EmoteDef emote) => _emote = emote;

        public override string Name => _emote.Name;
        public override string Help => _emote.Blurb;

        public override void Run(string[] args)
        {
            var p = Player.m_localPlayer;
            // With no local player, as at the main menu, the command does nothing and prints
            // nothing.
            if (p == null) return;
            if (!Emotes.Emotes.Perform(p, _emote))
                Console.instance?.Print("Not right now - mid-swing, sitting, or in the air.");
        }
    }

    /// <summary>
    /// <c>nsg.emote [name] [animation-override]</c> - performs an emote directly.
    /// This is for finding out whether an animation name works on this build:
    /// a wrong name shows immediately.
    /// </summary>
    internal sealed class EmoteCommand : ConsoleCommand
    {
        public override string Name => "nsg.emote";
        public override string Help => "nsg.emote <name> [animation] - perform an emote. No name lists them.";

        public override void Run(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                Print("--- emotes ---");
                foreach (var e in EmoteLibrary.All)
                    Print($"  {e.Name,-10} {e.Blurb}  " +
                          $"(rides '{e.RidesAnimation}', heard {e.Range:0}m away)");
                Print("Sound files live beside perks.json. Replace one to change the noise; they are never overwritten.");
                return;
            }

            var def = EmoteLibrary.Find(args[0]);
            if (def == null) { Print($"No emote called '{args[0]}'. Run nsg.emote with no name for the list."); return; }

            var p = Player.m_localPlayer;
            if (p == null) { Print("No character loaded."); return; }

            // The override is written onto the shared EmoteDef because Perform reads the animation
            // from it. The saved value is put back after the attempt, whether or not it succeeded,
            // so the override lasts for this one call only.
            var original = def.RidesAnimation;
            if (args.Length > 1) def.RidesAnimation = args[1];

            if (!Emotes.Emotes.Perform(p, def))
            {
                // At this point def.RidesAnimation still holds the override, so the message names
                // the animation that was actually tried.
                Print($"The game refused '{def.RidesAnimation}'. Either you are mid-swing, " +
                      "sitting or in the air - or that is not an emote this build has.");
                Print("Names known to be real: " + string.Join(", ", EmoteLibrary.KnownVanilla));
                Print($"Try: nsg.emote {def.Name} cheer");
            }

            def.RidesAnimation = original;
        }

        private static void Print(string s) => Console.instance?.Print(s);
    }
}
