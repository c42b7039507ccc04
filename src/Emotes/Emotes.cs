/*
 * Performs player emotes by starting a game animation, announcing it through EmoteBroadcast and
 * playing the emote's WAV sound at the player's position. Init must run first: it records the
 * config directory that every later sound lookup and broadcast tick reads, and it unpacks the
 * bundled sounds into that directory.
 */
using UnityEngine;

namespace Seldenor.Emotes
{
    /// <summary>
    /// The player emotes. An emote is a body animation, started through the game's own emote
    /// call, and a sound the mod keeps as a loose WAV file in its config directory.
    /// </summary>
    internal static class Emotes
    {
        /// <summary>
        /// Empty until Init runs, so a sound lookup made before then searches for the bare file
        /// name.
        /// </summary>
        private static string _directory = string.Empty;

        internal static void Init(string configDirectory)
        {
            _directory = configDirectory;
            EmoteSounds.Unpack(configDirectory, EmoteLibrary.SoundFiles());
            EmoteBroadcast.Reset();
            Util.Log.Info($"Emotes ready: {EmoteLibrary.All.Count} registered. Try 'nsg.emote rawr'.");
        }

        internal static int PerformedThisSession { get; private set; }

        /// <summary>
        /// Perform one. The animation is started by name through StartEmote; if the game refuses
        /// it, nothing is published and no sound plays.
        /// </summary>
        internal static bool Perform(Player player, EmoteDef emote)
        {
            if (player == null || emote == null) { return false; }
            if (!player.StartEmote(emote.RidesAnimation, true)) { return false; }

            // Counted and published only after the game accepted the animation, so a refused emote
            // leaves no trace.
            PerformedThisSession++;
            EmoteBroadcast.Publish(player, emote.Name);

            AudioClip clip = EmoteSounds.Get(_directory, emote.Sound);
            // A null clip means the sound is missing or unreadable, and the emote still counts as
            // performed.
            if (clip != null)
            {
                AudioSource.PlayClipAtPoint(clip, player.transform.position, emote.Volume);
            }
            return true;
        }

        // ------------------------------------------------------------------ tick

        private const float Interval = 0.25f;
        private static float _timer;

        internal static void Tick(float dt)
        {
            _timer += dt;
            // Example: with dt of 0.1 the broadcast tick runs on every third call, and the reset
            // to zero drops the 0.05 overshoot.
            if (_timer < Interval) { return; }

            _timer = 0f;
            EmoteBroadcast.Tick(_directory);
        }
    }
}
