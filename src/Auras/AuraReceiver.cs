/*
 * Every half second, rebuilds the set of auras affecting this player by summing the parsed
 * broadcasts of all living players within Auras.Radius, this player included. The totals are held
 * until the next rebuild. Contribute feeds them to the aggregator, and Of, Describe and
 * ContributorCount read the same snapshot.
 */
using System.Collections.Generic;
using Seldenor.Effects;
using UnityEngine;

namespace Seldenor.Auras
{
    // Reads living players' broadcast auras within radius, then contributes
    // the summed bonus into the effect aggregator's pass so the ordinary
    // manifestors apply it.
    internal static class AuraReceiver
    {
        // How many players contributed to the last received set.
        internal static int ContributorCount => Contributors.Count;

        // A short per-kind breakdown, only for the auras actually present in
        // the last received set.
        internal static IEnumerable<string> Describe()
        {
            foreach (var entry in Received)
            {
                // Shows the unsigned total, so a Guard total of 17 reads "Shield Wall: 17%".
                yield return $"{Auras.NameOf(entry.Key)}: {entry.Value:0.#}%";
            }
        }

        private static readonly Dictionary<AuraKind, float> Received = new Dictionary<AuraKind, float>();

        // Who contributed the last received set.
        private static readonly List<string> Contributors = new List<string>();

        private static float _timer;
        private const float Interval = 0.5f;

        internal static void Reset()
        {
            Received.Clear();
            Contributors.Clear();
            _timer = 0f;
        }

        internal static void Tick(Player player, float dt)
        {
            _timer += dt;
            if (_timer < Interval) { return; }
            _timer = 0f;

            // The set is cleared before any check, so a null player or player list leaves nothing
            // received until a later tick succeeds.
            Received.Clear();
            Contributors.Clear();
            if (player == null) { return; }

            var players = Player.GetAllPlayers();
            if (players == null) { return; }

            // Distance is measured from this player; the player's own auras
            // are built locally, everyone else's are read off their ZDO.
            var origin = player.transform.position;
            var radiusSqr = Auras.Radius * Auras.Radius;

            foreach (var other in players)
            {
                if (other == null || other.IsDead()) { continue; }

                if (other != player)
                {
                    if ((other.transform.position - origin).sqrMagnitude > radiusSqr) { continue; }
                }

                // This player's own auras are built from local perk state without the wearer, so
                // they skip the distance test and any equipment addition.
                var payload = other == player
                    ? AuraBroadcast.Build(Core.PerkState.Current)
                    : AuraBroadcast.ReadFrom(other);
                if (string.IsNullOrEmpty(payload)) { continue; }

                var auras = AuraBroadcast.Parse(payload);
                if (auras.Count == 0) { continue; }

                foreach (var aura in auras)
                {
                    Received.TryGetValue(aura.Key, out var current);
                    // Auras of the same kind from several players add: two Guard 17 sources give
                    // 34.
                    Received[aura.Key] = current + aura.Value;
                }
                // A player counts as a contributor only if their payload parsed to at least one
                // aura.
                Contributors.Add(other == player ? "you" : other.GetPlayerName());
            }
        }

        internal static void Contribute(EffectAggregator.Sink sink)
        {
            foreach (var entry in Received)
            {
                var kind = Auras.EffectFor(entry.Key);
                if (kind == EffectKind.Pending) { continue; }

                // Values are always sent for all skills under SkillType.None, with the kind's sign
                // applied.
                sink(kind, Skills.SkillType.None, allSkills: true, entry.Value * Auras.SignFor(entry.Key));
            }
        }

        // The received magnitude of a single aura, zero when absent.
        internal static float Of(AuraKind kind)
        {
            // TryGetValue leaves value at zero when the kind is missing.
            Received.TryGetValue(kind, out var value);
            return value;
        }
    }
}
