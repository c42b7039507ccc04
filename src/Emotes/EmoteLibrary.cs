/*
 * Describes the mod's emotes as data and looks them up. Each EmoteDef names an emote, the built-in
 * animation it rides, its sound file, its hearing range and its volume. EmoteLibrary holds the
 * list, finds an entry by name for the broadcaster, and lists each needed sound file once.
 */
using System;
using System.Collections.Generic;

namespace Seldenor.Emotes
{
    /// <summary>
    /// One emote this content adds, as data.
    /// </summary>
    internal sealed class EmoteDef
    {
        internal string Name = string.Empty;

        /// <summary>
        /// The vanilla emote whose animation this one rides.
        /// </summary>
        internal string RidesAnimation = "roar";

        /// <summary>The sound file in the plugin folder.</summary>
        internal string Sound = string.Empty;

        /// <summary>Metres. Vanilla emotes carry no range - this is ours.</summary>
        internal float Range = 24f;

        /// <summary>
        /// Passed as the volume when the clip plays at the emoting player.
        /// </summary>
        internal float Volume = 1f;

        internal string Blurb = string.Empty;
    }

    internal static class EmoteLibrary
    {
        internal static readonly List<EmoteDef> All = new List<EmoteDef>
        {
            new EmoteDef
            {
                // A Range of 28 here replaces the default of 24.
                Name = "rawr",
                RidesAnimation = "roar",
                Sound = "rawr.wav",
                Range = 28f,
                Blurb = "RAWR.",
            },
        };

        /// <summary>The vanilla emote names, for test tooling: the guard against an emote CLAIMING a vanilla name.</summary>
        internal static readonly string[] KnownVanilla =
        {
            "blowkiss", "bow", "cheer", "cry", "dance", "flex",
            "kneel", "laugh", "roar", "shrug", "sit",
        };

        internal static EmoteDef Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (EmoteDef def in All)
            {
                // Ignores case, and the first matching entry wins.
                if (string.Equals(def.Name, name, StringComparison.OrdinalIgnoreCase)) return def;
            }
            return null;
        }

        /// <summary>Every sound file the library needs, each once.</summary>
        internal static string[] SoundFiles()
        {
            List<string> files = new List<string>();
            foreach (EmoteDef def in All)
            {
                // The duplicate check is exact and case-sensitive, so "A.wav" and "a.wav" would
                // both be listed.
                if (!string.IsNullOrEmpty(def.Sound) && !files.Contains(def.Sound))
                    files.Add(def.Sound);
            }
            return files.ToArray();
        }
    }
}
