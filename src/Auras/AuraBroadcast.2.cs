/*
 * Publishes the local player's active auras as a short string on the player's networked ZDO, and
 * reads that same field back from other players. Tick runs on a half-second timer. It builds the
 * payload from the current perk state using AuraSources magnitudes, and writes only when the
 * payload differs from the last one published. Parse turns a payload fetched with ReadFrom back
 * into magnitudes per kind. Reset clears the cached payload and the timer, so the next due tick
 * publishes any non-empty payload.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using HarmonyLib;
using Seldenor.Core;
using Seldenor.Util;

namespace Seldenor.Auras
{
    /// <summary>
    /// Carries aura presence between players in multiplayer.
    /// </summary>
    internal static class AuraBroadcast
    {
        internal const string ZdoKey = "nsg.aura";
        private const float Interval = 0.5f;

        /// <summary>
        /// Holds the last payload that was actually written. It advances only after Publish
        /// succeeds, so a failed write is tried again on the next interval.
        /// </summary>
        private static string _lastPublished = string.Empty;
        private static float _timer;

        internal static void Tick(Player player, float dt)
        {
            _timer += dt;
            if (_timer < Interval) return;
            // The timer goes back to zero instead of subtracting Interval, so leftover time is
            // dropped. It also resets before the local-player check, so calls for other players
            // still use up intervals.
            _timer = 0f;

            if (player == null || player != Player.m_localPlayer) return;

            string payload = Build(PerkState.Current);
            if (payload == _lastPublished) return;
            if (!Publish(player, payload)) return;

            _lastPublished = payload;
            Log.Debug($"Published auras: '{payload}'");
        }

        internal static void Reset()
        {
            _lastPublished = string.Empty;
            _timer = 0f;
        }

        /// <summary>
        /// Appends one code character and one magnitude for each aura with a positive magnitude, in
        /// Auras.All order. Magnitudes are formatted with at most one decimal in invariant culture.
        /// For example, Crafting 3 and Comfort 4.5 give "c3h4.5", and no auras give an empty
        /// string.
        /// </summary>
        internal static string Build(PerkState state)
        {
            if (state == null) return string.Empty;

            var sb = new StringBuilder(24);
            foreach (AuraKind kind in Auras.All)
            {
                float magnitude = AuraSources.MagnitudeOf(state, kind);
                if (magnitude <= 0f) continue;

                sb.Append(Auras.CodeFor(kind));
                sb.Append(magnitude.ToString("0.#", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        internal static Dictionary<AuraKind, float> Parse(string payload)
        {
            var result = new Dictionary<AuraKind, float>();
            if (string.IsNullOrEmpty(payload)) return result;

            // Scans left to right: a code character, then a run of digits and dots as its
            // magnitude. Unknown characters are skipped one at a time. A code with no digits after
            // it is dropped, a run such as "1.2.3" that fails to parse is dropped, and a later
            // repeat of a code overwrites the earlier value.
            int i = 0;
            while (i < payload.Length)
            {
                AuraKind kind = Auras.FromCode(payload[i]);
                i += 1;
                if (kind == AuraKind.None) continue;

                int start = i;
                while (i < payload.Length && (char.IsDigit(payload[i]) || payload[i] == '.'))
                    i += 1;

                if (i == start) continue;
                if (float.TryParse(payload.Substring(start, i - start),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out float magnitude))
                {
                    if (magnitude > 0f) result[kind] = magnitude;
                }
            }
            return result;
        }

        private static bool Publish(Player player, string payload)
        {
            // m_nview is read by reflection through Harmony's Traverse. The write requires that
            // this client owns the view.
            ZNetView nview = Traverse.Create(player).Field<ZNetView>("m_nview").Value;
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return false;

            ZDO zdo = nview.GetZDO();
            if (zdo == null) return false;

            zdo.Set(ZdoKey, payload);
            return true;
        }

        internal static string ReadFrom(Player other)
        {
            if (other == null) return string.Empty;

            ZNetView nview = Traverse.Create(other).Field<ZNetView>("m_nview").Value;
            if (nview == null || !nview.IsValid()) return string.Empty;

            ZDO zdo = nview.GetZDO();
            // A missing field reads as an empty string, which Parse turns into an empty
            // dictionary.
            return zdo == null ? string.Empty : zdo.GetString(ZdoKey, string.Empty);
        }
    }
}
