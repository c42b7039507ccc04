using HarmonyLib;
using Seldenor.Core;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Emotes
{
    /// <summary>
    /// Emotes that are not in the game: an emote is an animation the body can
    /// already make, plus a sound of its own.
    ///
    ///  - the animation is always a vanilla one (roar, dance, sit...);
    ///  - the sound is played at the source, so it comes FROM the player;
    ///  - the announcement rides the player's ZDO, so other players hear it too.
    /// </summary>
    internal static class Emotes
    {
        private const float Interval = 0.25f;
        private static float _timer;

        internal static void Init(string configDirectory)
        {
            _directory = configDirectory;
            EmoteSounds.Unpack(configDirectory, EmoteLibrary.SoundFiles());
            EmoteBroadcast.Reset();

            Log.Info("Emotes ready: " + EmoteLibrary.All.Count
                     + " registered. Try 'nsg.emote rawr'.");
        }

        /// <summary>
        /// Play one now. The animation and the sound are both this one call's
        /// concern, so nothing else needs to know they are linked.
        /// </summary>
        internal static bool Perform(Player player, EmoteDef emote)
        {
            if (player == null || emote == null)
            {
                return false;
            }

            // false means the player is mid-action or cannot emote right now.
            // Do not sound the sound either: a voice with no body saying it is
            // the one mistake this feature must not make.
            if (!player.StartEmote(emote.RidesAnimation, true))
            {
                return false;
            }

            EmoteBroadcast.Publish(player, emote.Name);

            // Played at the player rather than attached: attaching would follow
            // them, and an emote that chases you wastes the idea entirely.
            AudioClip clip = EmoteSounds.Get(_directory, emote.Sound);
            if (clip != null)
            {
                AudioSource.PlayClipAtPoint(clip, player.transform.position, emote.Volume);
            }

            return true;
        }

        /// <summary>
        /// Polls the other players' announcements a few times a second. The
        /// sender hears their own sound from Perform.
        /// </summary>
        internal static void Tick(float dt)
        {
            _timer += dt;
            if (_timer < Interval)
            {
                return;
            }

            _timer = 0f;
            EmoteBroadcast.Tick(_directory);
        }

        private static string _directory = string.Empty;
    }
}
