using System.Collections.Generic;
using UnityEngine;

namespace Seldenor.Emotes
{
    /// <summary>
    /// A custom emote: the body action of an existing vanilla emote, and a
    /// sound of its own that nearby players hear too - see EmoteBroadcast.
    /// </summary>
    internal sealed class EmoteDef
    {
        /// <summary>The slash command that fires it, lower case, no spaces.</summary>
        internal string Name = string.Empty;

        /// <summary>
        /// The vanilla emote whose body action this uses. Must be one of
        /// roar, dance, sit, kneel, cheer, bow, cry, blowkiss, flex, laugh, shrug.
        /// </summary>
        internal string RidesAnimation = "roar";

        /// <summary>Wav file in the sounds folder. Empty adds no sound.</summary>
        internal string Sound = string.Empty;

        /// <summary>How far the sound carries to other players, in metres.</summary>
        internal float Range = 24f;
        internal float Volume = 1f;

        /// <summary>Shown in help. Not gameplay.</summary>
        internal string Blurb = string.Empty;
    }

    internal static class EmoteLibrary
    {
        internal static readonly List<EmoteDef> All = new List<EmoteDef>
        {
            new EmoteDef
            {
                Name = "rawr",
                RidesAnimation = "roar",
                Sound = "rawr.wav",
                Range = 28f,
                Blurb = "RAWR.",
            },
        };

        /// <summary>The 11 vanilla emotes, for help and validation.</summary>
        internal static readonly string[] KnownVanilla =
        {
            "blowkiss", "bow", "cheer", "cry", "dance", "flex",
            "kneel", "laugh", "roar", "shrug", "sit",
        };

        internal static EmoteDef Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (EmoteDef def in All)
            {
                if (string.Equals(def.Name, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    return def;
                }
            }

            return null;
        }

        /// <summary>Distinct sound files needed, for unpacking.</summary>
        internal static string[] SoundFiles()
        {
            List<string> names = new List<string>();
            foreach (EmoteDef def in All)
            {
                if (!string.IsNullOrEmpty(def.Sound) && !names.Contains(def.Sound))
                {
                    names.Add(def.Sound);
                }
            }

            return names.ToArray();
        }
    }
}
