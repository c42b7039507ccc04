/*
 * Keeps stacking, self-expiring buffs under a key chosen by the caller and feeds their summed
 * values into the aggregator through Contribute. Grant opens or refreshes an entry and pushes one
 * expiry time per stack. Prune runs in every reader and drops stacks whose time has passed. All
 * stacks of an entry share its latest kind, skill and per-stack amount, so an entry contributes
 * PerStack times its live stack count. Only Contribute removes entries that expiry has emptied;
 * ClearNode and Clear remove entries outright.
 */
using System.Collections.Generic;
using UnityEngine;
using Seldenor.Util;

namespace Seldenor.Effects
{
    /// <summary>
    /// Stacking timed buffs awarded by perk triggers. Each award adds a stack
    /// that expires on its own; once the cap is reached the oldest stack is
    /// dropped for the new one.
    /// </summary>
    internal static class TimedBuffs
    {
        /// <summary>
        /// Counts entries that still hold at least one live stack, pruning as it goes. An entry
        /// whose stacks have all lapsed is not counted, even though Contribute has not yet removed
        /// it.
        /// </summary>
        internal static int LiveBuffCount
        {
            get
            {
                float now = Time.time;
                int live = 0;
                foreach (var stack in Active.Values)
                {
                    Prune(stack, now);
                    if (stack.Expiries.Count > 0) live++;
                }

                return live;
            }
        }

        /// <summary>
        /// The effect lines of every buff which still has a stack alive, for
        /// the registry dump. Name, kind, total contributed and how long the
        /// newest stack has left.
        /// </summary>
        internal static IEnumerable<string> Describe()
        {
            float now = Time.time;

            foreach (var kvp in Active)
            {
                var stack = kvp.Value;
                Prune(stack, now);
                if (stack.Expiries.Count == 0) continue;

                // The last expiry belongs to the newest stack added, so this is the time left on
                // the most recent grant.
                float remaining = stack.Expiries[stack.Expiries.Count - 1] - now;
                // The format always shows a sign and at most one decimal: 15 prints as +15 and
                // -2.5 as -2.5.
                yield return kvp.Key + ": " + stack.Kind + " "
                    + (stack.PerStack * stack.Expiries.Count).ToString("+0.#;-0.#") + " "
                    + "(" + stack.Expiries.Count + "/" + stack.MaxStacks
                    + " stacks, " + remaining.ToString("0.0") + "s)";
            }
        }

        internal static void Grant(
            string key,
            string nodeId,
            EffectKind kind,
            Skills.SkillType skill,
            bool allSkills,
            float perStack,
            int maxStacks,
            float duration)
        {
            // An empty key, a zero amount or a duration of zero or less grants nothing.
            if (string.IsNullOrEmpty(key) || perStack == 0f || duration <= 0f) return;

            if (!Active.TryGetValue(key, out Stack stack))
            {
                // NodeId is set only when the entry is first made. ClearNode matches on it.
                stack = new Stack { NodeId = nodeId };
                Active[key] = stack;
            }

            // Each grant overwrites the entry's settings, so every live stack counts at the newest
            // per-stack amount.
            stack.Kind = kind;
            stack.Skill = skill;
            stack.AllSkills = allSkills;
            stack.PerStack = perStack;
            // A cap below one still allows one stack.
            stack.MaxStacks = Mathf.Max(1, maxStacks);
            stack.Duration = duration;

            float now = Time.time;
            Prune(stack, now);

            // At the cap, the first expiry in the list, from the oldest grant, is dropped. With a
            // cap of 3 and three live stacks of 5, a fourth grant still leaves three stacks worth
            // 15, and the last one is fresh.
            if (stack.Expiries.Count >= stack.MaxStacks)
            {
                stack.Expiries.RemoveAt(0);
            }

            stack.Expiries.Add(now + duration);
        }

        private static void Prune(Stack stack, float now)
        {
            // The loop walks backwards so that RemoveAt does not shift entries it has not checked
            // yet.
            for (int i = stack.Expiries.Count - 1; i >= 0; i--)
            {
                if (stack.Expiries[i] <= now) stack.Expiries.RemoveAt(i);
            }
        }

        internal static void ClearNode(string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId)) return;

            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            var removed = new List<string>();
            foreach (var kvp in Active)
            {
                if (kvp.Value.NodeId == nodeId) removed.Add(kvp.Key);
            }

            foreach (string key in removed) Active.Remove(key);
        }

        internal static void Clear()
        {
            Active.Clear();
        }

        internal static void Contribute(EffectAggregator.Sink sink)
        {
            if (Active.Count == 0) return;

            float now = Time.time;
            var expired = new List<string>();

            foreach (var kvp in Active)
            {
                Stack stack = kvp.Value;
                Prune(stack, now);

                if (stack.Expiries.Count == 0)
                {
                    expired.Add(kvp.Key);
                    continue;
                }

                // The sink gets the summed value: 4 per stack with 2 live stacks contributes 8.
                sink(stack.Kind, stack.Skill, stack.AllSkills, stack.PerStack * stack.Expiries.Count);
            }

            // Expired keys are removed after the loop, for the same enumeration reason as in
            // ClearNode.
            foreach (string key in expired) Active.Remove(key);
        }

        internal static int StacksOf(string key)
        {
            if (!Active.TryGetValue(key, out Stack stack)) return 0;

            Prune(stack, Time.time);
            return stack.Expiries.Count;
        }

        private static readonly Dictionary<string, Stack> Active = new Dictionary<string, Stack>();

        private sealed class Stack
        {
            internal EffectKind Kind;
            internal Skills.SkillType Skill;
            internal bool AllSkills;
            internal float PerStack;
            internal int MaxStacks;
            internal float Duration;
            internal string NodeId;
            internal readonly List<float> Expiries = new List<float>();
        }
    }
}
