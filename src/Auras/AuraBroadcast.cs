/*
 * Encodes the local player's aura magnitudes into a short string, stores it on their network
 * object under ZdoKey, and reads and decodes the same string for other players. Tick builds the
 * string every half second and writes it only when it differs from the last successful write;
 * Reset clears that memory. The format is a one-letter code from Auras.CodeFor followed by the
 * magnitude, repeated in Auras.All order, so Build and Parse must stay in step.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using HarmonyLib;
using Seldenor.Effects;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Auras
{
    // Publishes the local player's auras as a ZDO string through the
    // player's existing ZNetView. Any client that also has this plugin
    // loaded reads it like any other plain string on the player; a client
    // without it simply publishes nothing and is read as aura-free.
    internal static class AuraBroadcast
    {
        internal const string ZdoKey = "nsg.aura";

        // Only writes the value when it has changed since the last write,
        // and throttles how often it even looks.
        private static string _lastPublished = string.Empty;
        private static float _timer;
        private const float Interval = 0.5f;

        internal static void Tick(Player player, float dt)
        {
            _timer += dt;
            // The timer restarts at zero rather than carrying the overshoot, so checks are at
            // least Interval apart.
            if (_timer < Interval) { return; }
            _timer = 0f;

            if (player == null || player != Player.m_localPlayer) { return; }

            var payload = Build(Core.PerkState.Current, player);
            if (payload == _lastPublished) { return; }
            // A failed write leaves _lastPublished unchanged, so the same payload is tried again
            // at the next check.
            if (!Publish(player, payload)) { return; }

            _lastPublished = payload;
            Log.Debug($"Published auras: '{payload}'");
        }

        // Forget what was last written, so a respec or a fresh save is
        // published on the very next tick rather than considered
        // unchanged against a stale cache.
        internal static void Reset()
        {
            _lastPublished = string.Empty;
            _timer = 0f;
        }

        /// <summary>
        /// Without a wearer, equipment additions such as the Clown Boots' Comfort are left out.
        /// </summary>
        internal static string Build(Core.PerkState state)
        {
            return Build(state, null);
        }

        internal static string Build(Core.PerkState state, Player wearer)
        {
            if (state == null) { return string.Empty; }

            var builder = new StringBuilder(24);
            foreach (var kind in Auras.All)
            {
                var magnitude = AuraSources.MagnitudeOf(state, kind);

                // The wearer's Clown Boots add to the Comfort aura.
                if (kind == AuraKind.Comfort && wearer != null)
                {
                    magnitude += Content.ClownBoots.ComfortFrom(wearer);
                }

                if (magnitude <= 0f) { continue; }

                builder.Append(Auras.CodeFor(kind));
                // Invariant culture keeps the decimal point a dot, which is all Parse accepts;
                // Comfort 7.5 and Guard 17 become "h7.5d17".
                builder.Append(magnitude.ToString("0.#", CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }

        internal static Dictionary<AuraKind, float> Parse(string payload)
        {
            var result = new Dictionary<AuraKind, float>();
            if (string.IsNullOrEmpty(payload)) { return result; }

            var i = 0;
            while (i < payload.Length)
            {
                // An unknown code is skipped one character at a time, and its digits then also map
                // to None and are skipped.
                var kind = Auras.FromCode(payload[i]);
                i++;
                if (kind == AuraKind.None) { continue; }

                var start = i;
                while (i < payload.Length && (char.IsDigit(payload[i]) || payload[i] == '.')) { i++; }
                if (i == start) { continue; }

                if (float.TryParse(payload.Substring(start, i - start),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out var magnitude) && magnitude > 0f)
                {
                    // A repeated code keeps its last value, and zero or unparsable numbers such as
                    // a lone dot are dropped.
                    result[kind] = magnitude;
                }
            }

            return result;
        }

        private static bool Publish(Player player, string payload)
        {
            // Traverse reads the player's m_nview field by name. The write needs a valid view that
            // this client owns; otherwise false is returned.
            var nview = Traverse.Create(player).Field<ZNetView>("m_nview").Value;
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) { return false; }

            var zdo = nview.GetZDO();
            if (zdo == null) { return false; }

            zdo.Set(ZdoKey, payload);
            return true;
        }

        // Reads another player's broadcast off their ZDO. Empty when the
        // ZDO is unavailable or that peer never published.
        internal static string ReadFrom(Player other)
        {
            if (other == null) { return string.Empty; }

            var nview = Traverse.Create(other).Field<ZNetView>("m_nview").Value;
            if (nview == null || !nview.IsValid()) { return string.Empty; }

            var zdo = nview.GetZDO();
            return zdo != null ? zdo.GetString(ZdoKey, string.Empty) : string.Empty;
        }
    }
}
