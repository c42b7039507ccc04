/*
 * Broadcasts gameplay triggers and remembers when they happened. Fire records the time and running
 * count for a kind, then calls every subscribed listener with a context. SecondsSince, Within and
 * CountOf let other code read that history, and Reset wipes it. TriggerNames maps the keywords
 * used in perk data onto the trigger and payload enums.
 */
using System;
using System.Collections.Generic;
using Seldenor.Data;
using UnityEngine;

namespace Seldenor.Effects;

/// <summary>
/// What accompanied a trigger firing: the target, the hit and the skill involved.
/// </summary>
internal struct TriggerContext
{
    internal Character Target;
    internal HitData Hit;
    internal Skills.SkillType Skill;

    /// <summary>
    /// Never assigned, so every field holds its default value: no target, no hit and the default
    /// skill.
    /// </summary>
    internal static readonly TriggerContext Empty;
}

/// <summary>
/// Observable happenings: last fire time, fire count and listeners per trigger kind.
/// </summary>
internal static class TriggerBus
{
    /// <summary>What "never" looks like through SecondsSince, so conditions stay simple.</summary>
    internal const float Never = 86400f;

    /// <summary>
    /// Time.time of each kind's most recent firing.
    /// </summary>
    private static readonly Dictionary<TriggerKind, float> LastFired = new Dictionary<TriggerKind, float>();

    /// <summary>Fire count per kind, for the debug view and for cadence maths on rare events.</summary>
    private static readonly Dictionary<TriggerKind, int> Counts = new Dictionary<TriggerKind, int>();

    /// <summary>Listeners, in subscription order.</summary>
    private static readonly List<Action<TriggerKind, TriggerContext>> Listeners =
        new List<Action<TriggerKind, TriggerContext>>();

    internal static void Subscribe(Action<TriggerKind, TriggerContext> listener)
    {
        // The Contains check keeps a listener from being added, and so called, twice.
        if (listener != null && !Listeners.Contains(listener))
        {
            Listeners.Add(listener);
        }
    }

    internal static void Unsubscribe(Action<TriggerKind, TriggerContext> listener)
    {
        // Removes the first matching entry. An unknown listener is ignored.
        Listeners.Remove(listener);
    }

    internal static void Fire(TriggerKind kind)
    {
        Fire(kind, TriggerContext.Empty);
    }

    internal static void Fire(TriggerKind kind, TriggerContext context)
    {
        // The None kind is never recorded or delivered.
        if (kind == TriggerKind.None)
        {
            return;
        }

        // Time and count are recorded before any listener runs, so a listener reading SecondsSince
        // for its own kind sees zero.
        LastFired[kind] = Time.time;

        if (Counts.TryGetValue(kind, out int count))
        {
            Counts[kind] = count + 1;
        }
        else
        {
            Counts[kind] = 1;
        }

        // Indexed backwards: a listener may unsubscribe itself while firing, and that must
        // neither skip a neighbour nor throw.
        for (int i = Listeners.Count - 1; i >= 0; i--)
        {
            // Listeners run last-subscribed first. A listener added during firing is not called
            // until the next Fire, because the loop started below its index.
            Action<TriggerKind, TriggerContext> listener = Listeners[i];
            if (listener == null)
            {
                continue;
            }

            try
            {
                listener(kind, context);
            }
            catch (Exception e)
            {
                // One perk's handler must never be able to break another's.
                Util.Log.Warn($"Trigger listener threw on {kind}: {e.Message}");
            }
        }
    }

    /// <summary>
    /// Seconds since the kind last fired, or <see cref="Never"/> if it never has.
    /// Negative elapsed time also counts as never.
    /// </summary>
    internal static float SecondsSince(TriggerKind kind)
    {
        if (!LastFired.TryGetValue(kind, out float at))
        {
            return Never;
        }

        float elapsed = Time.time - at;
        return elapsed < 0f ? Never : elapsed;
    }

    internal static bool Within(TriggerKind kind, float seconds)
    {
        // A negative window is treated as zero. Example: a kind fired 2 seconds ago is within 3
        // but not within 1. A kind that has never fired only passes a window of at least Never.
        return SecondsSince(kind) <= Mathf.Max(0f, seconds);
    }

    /// <summary>How many times the kind has fired this run.</summary>
    internal static int CountOf(TriggerKind kind)
    {
        // Zero for a kind that has not fired since the last Reset.
        return Counts.TryGetValue(kind, out int n) ? n : 0;
    }

    /// <summary>Forgets history.</summary>
    internal static void Reset()
    {
        LastFired.Clear();
        Counts.Clear();
    }

    /// <summary>Kinds that have fired at least once, for debugging.</summary>
    internal static IEnumerable<KeyValuePair<TriggerKind, int>> Observed => Counts;
}

/// <summary>
/// Trigger and payload keywords as spelled in perk data, matched case-insensitively.
/// </summary>
internal static class TriggerNames
{
    internal static bool TryKind(string name, out TriggerKind kind)
    {
        // A null name becomes an empty string, since a dictionary lookup with a null key throws.
        return Kinds.TryGetValue(name ?? string.Empty, out kind);
    }

    internal static bool TryPayload(string name, out TriggerPayload payload)
    {
        return Payloads.TryGetValue(name ?? string.Empty, out payload);
    }

    /// <summary>
    /// Matching ignores case, so "Kill" and "KILL" both give TriggerKind.Kill. "none" parses to
    /// None, which Fire ignores.
    /// </summary>
    private static readonly Dictionary<string, TriggerKind> Kinds =
        new Dictionary<string, TriggerKind>(StringComparer.OrdinalIgnoreCase)
    {
        { "none", TriggerKind.None },
        { "hit", TriggerKind.Hit },
        { "kill", TriggerKind.Kill },
        { "backstab", TriggerKind.Backstab },
        { "stagger", TriggerKind.Stagger },
        { "took_damage", TriggerKind.TookDamage },
        { "blocked", TriggerKind.Blocked },
        { "parried", TriggerKind.Parried },
        { "dodged", TriggerKind.Dodged },
        { "jumped", TriggerKind.Jumped },
        { "tree_felled", TriggerKind.TreeFelled },
        { "vein_mined", TriggerKind.VeinMined },
        { "harvested", TriggerKind.Harvested },
        { "crafted", TriggerKind.Crafted },
        { "built", TriggerKind.Built },
        { "power_used", TriggerKind.PowerUsed },
        { "brewed", TriggerKind.Brewed },
        { "drank", TriggerKind.Drank },
        { "tamed", TriggerKind.Tamed },
        { "bred", TriggerKind.Bred }
    };

    private static readonly Dictionary<string, TriggerPayload> Payloads =
        new Dictionary<string, TriggerPayload>(StringComparer.OrdinalIgnoreCase)
    {
        { "buff", TriggerPayload.Buff },
        { "health", TriggerPayload.Health },
        { "stamina", TriggerPayload.Stamina },
        { "eitr", TriggerPayload.Eitr },
        { "health_pct", TriggerPayload.HealthPct },
        { "stamina_pct", TriggerPayload.StaminaPct },
        { "eitr_pct", TriggerPayload.EitrPct }
    };
}
