using System;
using System.Collections.Generic;
using UnityEngine;
using Seldenor.Util;

namespace Seldenor.Effects
{
    /// <summary>
    /// What happened and who had it done to them. Every field is optional
    /// and arrives with its default when not set.
    /// </summary>
    internal struct TriggerContext
    {
        /// <summary>The other character: who was hit, staggered or broken.</summary>
        internal Character Target;

        /// <summary>The blow itself, whenever there was one.</summary>
        internal HitData Hit;

        /// <summary>The skill in play for the trigger, when a perk cares which one.</summary>
        internal Skills.SkillType Skill;

        internal static readonly TriggerContext Empty = default(TriggerContext);
    }

    /// <summary>
    /// Broadcasts game events to listeners and remembers when each kind last
    /// fired and how often.
    /// </summary>
    internal static class TriggerBus
    {
        /// <summary>
        /// Seconds which mean "has never happened", large enough that no
        /// realistic timing test passes against it.
        /// </summary>
        internal const float Never = 86400f;

        /// <summary>
        /// Registers a listener for every fire; a listener is added only once.
        /// </summary>
        internal static void Subscribe(Action<TriggerKind, TriggerContext> listener)
        {
            if (listener != null && !Listeners.Contains(listener)) Listeners.Add(listener);
        }

        internal static void Unsubscribe(Action<TriggerKind, TriggerContext> listener)
        {
            Listeners.Remove(listener);
        }

        /// <summary>
        /// Fires <paramref name="kind"/>. Wrapped in a try per listener so a
        /// throw in one listener cannot stop the others, or the caller, from
        /// running.
        /// </summary>
        internal static void Fire(TriggerKind kind)
        {
            Fire(kind, TriggerContext.Empty);
        }

        internal static void Fire(TriggerKind kind, TriggerContext context)
        {
            if (kind == TriggerKind.None) return;

            LastFired[kind] = Time.time;
            Counts.TryGetValue(kind, out int seen);
            Counts[kind] = seen + 1;

            for (int i = Listeners.Count - 1; i >= 0; i--)
            {
                Action<TriggerKind, TriggerContext> listener = Listeners[i];
                if (listener == null) continue;

                try
                {
                    listener(kind, context);
                }
                catch (Exception error)
                {
                    Log.Warn("Trigger listener threw on " + kind + ": " + error.Message);
                }
            }
        }

        /// <summary>
        /// Seconds since <paramref name="kind"/> last fired, or
        /// <see cref="Never"/> if it never has this session.
        /// </summary>
        internal static float SecondsSince(TriggerKind kind)
        {
            if (!LastFired.TryGetValue(kind, out float at)) return Never;

            float elapsed = Time.time - at;
            return elapsed < 0f ? Never : elapsed;
        }

        internal static bool Within(TriggerKind kind, float seconds)
        {
            return SecondsSince(kind) <= UnityEngine.Mathf.Max(0f, seconds);
        }

        /// <summary>Times the kind has fired this session.</summary>
        internal static int CountOf(TriggerKind kind)
        {
            return Counts.TryGetValue(kind, out int n) ? n : 0;
        }

        /// <summary>
        /// Every kind that has fired this session, with a count.
        /// </summary>
        internal static IEnumerable<KeyValuePair<TriggerKind, int>> Observed => Counts;

        internal static void Reset()
        {
            LastFired.Clear();
            Counts.Clear();
        }

        private static readonly Dictionary<TriggerKind, float> LastFired = new Dictionary<TriggerKind, float>();

        private static readonly List<Action<TriggerKind, TriggerContext>> Listeners
            = new List<Action<TriggerKind, TriggerContext>>();

        private static readonly Dictionary<TriggerKind, int> Counts = new Dictionary<TriggerKind, int>();
    }
}
