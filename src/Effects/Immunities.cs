/*
 * Removes status effects that allocated perks make the player immune to. Rebuild uses the live
 * ranks to collect every immunity effect that names a status effect and is worth more than zero at
 * its rank. Tick then sweeps the player's status effects every half second and strips each listed
 * one whose conditions hold. The list is only refreshed by Rebuild, so a rank change takes effect
 * after the next Rebuild.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;

namespace Seldenor.Effects;

/// <summary>
/// Removes status effects the allocated perks grant immunity to, swept on a short interval.
/// </summary>
internal static class Immunities
{
    /// <summary>
    /// Filled by Rebuild and read by Tick. The same status name can appear twice when two perks
    /// grant it; the second removal then finds nothing, because Tick checks HaveStatusEffect first.
    /// </summary>
    private static readonly List<Entry> Active = new List<Entry>();

    private struct Entry
    {
        internal string Name;
        internal EffectSpec Spec;
    }

    internal static int Count => Active.Count;

    internal static IEnumerable<string> Names
    {
        get
        {
            foreach (Entry entry in Active)
            {
                yield return entry.Name;
            }
        }
    }

    internal static void Rebuild(PerkState state)
    {
        Active.Clear();
        if (state == null)
        {
            return;
        }

        foreach (PerkTree tree in PerkDatabase.Trees.Values)
        {
            foreach (PerkNode node in tree.Nodes)
            {
                if (node.Effects == null)
                {
                    continue;
                }

                int rank = state.GetRank(node.Id);
                if (rank <= 0)
                {
                    continue;
                }

                foreach (EffectSpec spec in node.Effects)
                {
                    // The condition text holds the status effect's name. Without it there is
                    // nothing to remove.
                    if (spec.Kind != EffectKind.Immunity || string.IsNullOrEmpty(spec.ConditionText))
                    {
                        continue;
                    }

                    if (spec.ValueAt(rank) <= 0f)
                    {
                        continue;
                    }

                    Active.Add(new Entry
                    {
                        Name = spec.ConditionText,
                        Spec = spec
                    });
                }
            }
        }

        if (Active.Count > 0)
        {
            Util.Log.Debug("Immune to " + Active.Count + " status effect(s).");
        }
    }

    /// <summary>
    /// Seconds between sweeps. Nothing is done while no immunity is active.
    /// </summary>
    private const float Interval = 0.5f;

    private static float _nextSweep;

    internal static void Tick(Player player)
    {
        if (player == null || Active.Count == 0)
        {
            return;
        }

        // _nextSweep is an absolute time, so the sweep runs at most once per Interval however
        // often Tick is called.
        if (UnityEngine.Time.time < _nextSweep)
        {
            return;
        }

        _nextSweep = UnityEngine.Time.time + Interval;

        var sem = player.GetSEMan();
        if (sem == null)
        {
            return;
        }

        foreach (Entry entry in Active)
        {
            // Conditions are checked at sweep time, so an immunity tied to a condition only
            // removes effects while that condition holds.
            if (!Conditions.Holds(entry.Spec, player))
            {
                continue;
            }

            // HaveStatusEffect and RemoveStatusEffect take the stable hash of the name, not the
            // name itself.
            int hash = entry.Name.GetStableHashCode();
            if (sem.HaveStatusEffect(hash))
            {
                sem.RemoveStatusEffect(hash, true);
            }
        }
    }

    internal static void Reset()
    {
        Active.Clear();
        // Zeroing the sweep time lets the first Tick after a reset sweep at once.
        _nextSweep = 0f;
    }
}
