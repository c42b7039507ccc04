using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Seldenor.Emotes
{
    /// <summary>
    /// Carries an emote to the other players.
    ///
    /// The announcement is written to the performing player's own ZDO, and
    /// every machine polls the players' ZDOs and plays the sound when the
    /// value changes.
    ///
    /// The payload carries a counter, not just the name: saying the same emote
    /// twice is otherwise the same string twice, and the receivers would hear
    /// it once.
    /// </summary>
    internal static class EmoteBroadcast
    {
        internal const string ZdoKey = "nsg.emote";

        private static int _counter;

        /// <summary>Clears the counter and everything heard so far.</summary>
        internal static void Reset()
        {
            _counter = 0;
            Heard.Clear();
        }

        /// <summary>Called on the machine of whoever just performed the emote.</summary>
        internal static void Publish(Player player, string emoteName)
        {
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            ZDO zdo = ZdoOf(player);
            if (zdo == null)
            {
                return;
            }

            _counter += 1;
            zdo.Set(ZdoKey, _counter + ":" + emoteName);
        }

        /// <summary>Called a few times a second, on every machine.</summary>
        internal static void Tick(string soundDirectory)
        {
            Player local = Player.m_localPlayer;
            if (local == null)
            {
                return;
            }

            List<Player> everyone = Player.GetAllPlayers();
            if (everyone == null)
            {
                return;
            }

            foreach (Player other in everyone)
            {
                if (other == null || other == local)
                {
                    continue;
                }

                ZDO zdo = ZdoOf(other);
                if (zdo == null)
                {
                    continue;
                }

                string payload = zdo.GetString(ZdoKey, string.Empty);
                if (string.IsNullOrEmpty(payload))
                {
                    continue;
                }

                string key = other.GetPlayerID().ToString();
                string heard;
                if (!Heard.TryGetValue(key, out heard))
                {
                    // The first value we see may be in the past by seconds. Do not
                    // greet someone's history when they load in - only play what
                    // actually changes from here on.
                    Heard[key] = payload;
                    continue;
                }

                if (heard == payload)
                {
                    continue;
                }

                Heard[key] = payload;
                Play(local, other, payload, soundDirectory);
            }
        }

        private static void Play(Player local, Player source, string payload, string directory)
        {
            int colon = payload.IndexOf(':');
            if (colon < 0 || colon + 1 >= payload.Length)
            {
                return;
            }

            // Prefer the library's own definition: the receiver's sound and range
            // are what matter, not whatever the sender happened to write beside
            // the counter.
            EmoteDef def = EmoteLibrary.Find(payload.Substring(colon + 1));
            if (def == null || string.IsNullOrEmpty(def.Sound))
            {
                return;
            }

            float distance = Vector3.Distance(local.transform.position, source.transform.position);
            if (distance > def.Range)
            {
                // Out of range this time. Deliberately not retried next tick:
                // replaying a shout late would be worse than none.
                return;
            }

            AudioClip clip = EmoteSounds.Get(directory, def.Sound);
            if (clip == null)
            {
                return;
            }

            // At the source, so it comes from where the shouting is.
            AudioSource.PlayClipAtPoint(clip, source.transform.position, def.Volume);
            Util.Log.Debug("Heard '" + def.Name + "' from " + distance.ToString("0") + "m away.");
        }

        private static ZDO ZdoOf(Player player)
        {
            ZNetView view = Traverse.Create(player).Field<ZNetView>("m_nview").Value;
            return view == null || !view.IsValid() ? null : view.GetZDO();
        }

        // Keyed by player id.
        private static readonly Dictionary<string, string> Heard = new Dictionary<string, string>();
    }
}
