/*
 * Carries a custom emote's sound between clients through each player's network data object.
 * Publish, on the local player only, writes a counter and the emote name under one key. Tick,
 * given the folder of sound files, reads that key on every other player, remembers the last value
 * per player and calls Play when the value changes. Play looks up the emote, checks its range and
 * plays the clip at the emoting player. The counter and the Heard dictionary are the only state,
 * and Reset clears both.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Emotes
{
    /// <summary>
    /// Makes a bespoke emote audible to the players who can see it.
    ///
    /// The local player announces an emote on its own ZDO, which every client
    /// already receives, so no extra network plumbing is needed. Each client
    /// watches the players' announcements and plays the sound at the source
    /// whenever an announcement changes.
    /// </summary>
    internal static class EmoteBroadcast
    {
        /// <summary>Held on the player's own ZDO, readable by everyone who can see them.</summary>
        internal const string ZdoKey = "nsg.emote";

        /// <summary>
        /// One counter for the whole process, raised on each publish; it makes "3:rawr" and
        /// "4:rawr" differ even though the emote is the same.
        /// </summary>
        private static int _counter;

        /// <summary>Test seam.</summary>
        internal static void Reset()
        {
            _counter = 0;
            Heard.Clear();
        }

        /// <summary>
        /// Announces an emote as ours now. The payload carries a counter as well as
        /// the name, because announcing the SAME emote twice in a row has to read
        /// as two events, and the receiver tracks changes rather than values.
        /// </summary>
        internal static void Publish(Player player, string emoteName)
        {
            // Only the local player's own data is ever written here.
            if (player == null || player != Player.m_localPlayer)
                return;

            ZDO zdo = ZdoOf(player);
            if (zdo == null) return;

            _counter++;
            // For example, "5:rawr".
            zdo.Set(ZdoKey, _counter + ":" + emoteName);
        }

        /// <summary>
        /// Watches every other player's announcement and plays the clip where they are.
        /// Plays nothing while nothing new is announced.
        /// </summary>
        internal static void Tick(string soundDirectory)
        {
            Player local = Player.m_localPlayer;
            if (local == null) return;

            List<Player> all = Player.GetAllPlayers();
            if (all == null) return;

            foreach (Player remote in all)
            {
                if (remote == null || remote == local) continue;

                ZDO zdo = ZdoOf(remote);
                if (zdo == null) continue;

                string payload = zdo.GetString(ZdoKey, string.Empty);

                // Players are keyed by their ID as a string.
                string playerKey = remote.GetPlayerID().ToString();
                string seen;
                if (!Heard.TryGetValue(playerKey, out seen))
                {
                    // First reading of this player, empty or not: record it without playing, so
                    // only an announcement made before they were seen is passed over.
                    Heard[playerKey] = payload;
                }
                else if (seen != payload)
                {
                    Heard[playerKey] = payload;
                    // Sound plays only on a change; the same payload on later ticks plays nothing.
                    Play(local, remote, payload, soundDirectory);
                }
            }
        }

        private static void Play(Player local, Player source, string payload, string directory)
        {
            // Payload is "<counter>:<emote name>", and the name is all this needs.
            int split = payload.IndexOf(':');
            // Needs a colon with at least one character after it, so "7:" and "rawr" are ignored.
            if (split < 0 || split + 1 >= payload.Length) return;

            // Everything after the first colon is the name, which is matched without regard to
            // case.
            EmoteDef def = EmoteLibrary.Find(payload.Substring(split + 1));
            if (def == null || string.IsNullOrEmpty(def.Sound)) return;

            float distance = Vector3.Distance(local.transform.position, source.transform.position);
            // The distance between the two players' positions is compared against the emote's own
            // range.
            if (distance > def.Range) return;

            // The clip is fetched by directory and file name; a missing clip plays nothing.
            AudioClip clip = EmoteSounds.Get(directory, def.Sound);
            if (clip == null) return;

            // Placed at the source.
            AudioSource.PlayClipAtPoint(clip, source.transform.position, def.Volume);
            // Logs the emote's name and the distance in whole metres.
            Log.Debug("Heard '" + def.Name + "' from " + distance.ToString("0") + "m away.");
        }

        private static ZDO ZdoOf(Player player)
        {
            // Reads the player's private m_nview field through Harmony's Traverse.
            ZNetView view = Traverse.Create(player).Field<ZNetView>("m_nview").Value;
            // A missing or invalid view gives null, and every caller then skips that player.
            if (view == null || !view.IsValid()) return null;
            return view.GetZDO();
        }

        /// <summary>Last announcement heard, keyed by player, so a change reads as an event.</summary>
        private static readonly Dictionary<string, string> Heard = new Dictionary<string, string>();
    }
}
