/*
 * Keeps trigger-granted buffs as lists of expiry times, one list per grant key. Grant adds a stack
 * and evicts the oldest ones at the cap. Contribute feeds each live grant's summed value to the
 * aggregator's sink, while StacksOf, LiveBuffCount and Describe report on the grants. Every reader
 * first prunes expired times against Time.time. ClearNode and Clear withdraw grants outright.
 */
using System.Collections.Generic;
using Seldenor.Data;
using UnityEngine;

namespace Seldenor.Effects;

/// <summary>
/// Stacking timed buffs granted by triggers. Each grant adds one stack for its own duration.
/// Expired stacks are dropped as they are read, so nothing needs ticking.
/// </summary>
internal static class TimedBuffs
{
    private sealed class Stack
    {
        internal EffectKind Kind;
        internal Skills.SkillType Skill;
        internal bool AllSkills;
        internal float PerStack;
        internal int MaxStacks;
        internal float Duration;
        /// <summary>
        /// Set only when the grant is first created; later grants under the same key keep the
        /// original value.
        /// </summary>
        internal string NodeId;

        /// <summary>Expiry time of every live stack, in grant order.</summary>
        internal readonly List<float> Expiries = new List<float>();
    }

    /// <summary>
    /// Maps a grant key to its stack. The caller chooses the key.
    /// </summary>
    private static readonly Dictionary<string, Stack> Active = new Dictionary<string, Stack>();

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
        // An empty key, a zero value or a duration of zero or less grants nothing.
        if (string.IsNullOrEmpty(key) || perStack == 0f || duration <= 0f)
        {
            return;
        }

        if (!Active.TryGetValue(key, out Stack stack))
        {
            stack = new Stack { NodeId = nodeId };
            Active[key] = stack;
        }

        // Each grant overwrites these settings, so the newest per-stack value and cap apply to all
        // live stacks. Expiry times that are already set stay as they are.
        stack.Kind = kind;
        stack.Skill = skill;
        stack.AllSkills = allSkills;
        stack.PerStack = perStack;
        // A cap of zero or less is treated as one.
        stack.MaxStacks = Mathf.Max(1, maxStacks);
        stack.Duration = duration;

        float now = Time.time;
        // Expired stacks are pruned before the cap check so they do not count against it.
        Prune(stack, now);

        // At the cap the oldest stacks give way rather than the grant being refused.
        while (stack.Expiries.Count >= stack.MaxStacks)
        {
            // Example: with a cap of 3 and three live stacks, a fourth grant drops the
            // first-granted stack and leaves three; a cap lowered to 1 drops all three.
            stack.Expiries.RemoveAt(0);
        }

        stack.Expiries.Add(now + duration);
    }

    private static void Prune(Stack stack, float now)
    {
        // Walks backwards so that RemoveAt does not shift entries still to be checked.
        for (int i = stack.Expiries.Count - 1; i >= 0; i--)
        {
            if (stack.Expiries[i] <= now)
            {
                stack.Expiries.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Retires every buff granted by one node.
    /// </summary>
    /// <remarks>
    /// A respec must take back what its perks granted. Otherwise a respec keeps working until
    /// the stacks run out on their own, and the tooltip shows a grant the player no longer owns.
    /// </remarks>
    internal static void ClearNode(string nodeId)
    {
        if (string.IsNullOrEmpty(nodeId))
        {
            return;
        }

        // Keys are collected first because a dictionary cannot be changed while it is being
        // enumerated.
        var drop = new List<string>();
        foreach (KeyValuePair<string, Stack> entry in Active)
        {
            if (entry.Value.NodeId == nodeId)
            {
                drop.Add(entry.Key);
            }
        }

        foreach (string key in drop)
        {
            Active.Remove(key);
        }
    }

    internal static void Clear()
    {
        Active.Clear();
    }

    /// <summary>
    /// Contributes every live stack to the sink.
    /// </summary>
    internal static void Contribute(EffectAggregator.Sink sink)
    {
        if (Active.Count == 0)
        {
            return;
        }

        float now = Time.time;
        var empty = new List<string>();

        foreach (KeyValuePair<string, Stack> entry in Active)
        {
            Stack stack = entry.Value;
            Prune(stack, now);

            // A dried-up grant must leave no spent entry behind.
            if (stack.Expiries.Count == 0)
            {
                empty.Add(entry.Key);
                continue;
            }

            // The sink receives the total over all live stacks: 5 per stack with 3 stacks
            // contributes 15.
            sink(stack.Kind, stack.Skill, stack.AllSkills, stack.PerStack * stack.Expiries.Count);
        }

        // Removed after the loop, for the same reason as in ClearNode.
        foreach (string key in empty)
        {
            Active.Remove(key);
        }
    }

    /// <summary>Live stacks behind one grant, for the tooltip.</summary>
    internal static int StacksOf(string key)
    {
        if (!Active.TryGetValue(key, out Stack stack))
        {
            return 0;
        }

        Prune(stack, Time.time);
        return stack.Expiries.Count;
    }

    internal static int LiveBuffCount
    {
        get
        {
            float now = Time.time;
            int count = 0;
            foreach (KeyValuePair<string, Stack> entry in Active)
            {
                // Prunes expired times but, unlike Contribute, leaves empty grants in the
                // dictionary.
                Prune(entry.Value, now);
                if (entry.Value.Expiries.Count > 0)
                {
                    count++;
                }
            }

            return count;
        }
    }

    /// <summary>"key: stat +15 (3/3 stacks, 6.0s)" lines for the tooltip and debug view.</summary>
    internal static IEnumerable<string> Describe()
    {
        float now = Time.time;
        foreach (KeyValuePair<string, Stack> entry in Active)
        {
            Stack stack = entry.Value;
            Prune(stack, now);
            if (stack.Expiries.Count == 0)
            {
                continue;
            }

            // Seconds left on the most recently granted stack.
            float remaining = stack.Expiries[stack.Expiries.Count - 1] - now;
            // The +0.#;-0.# format shows a sign and at most one decimal, for example +15 or -2.5.
            yield return $"{entry.Key}: {stack.Kind} "
                + $"{stack.PerStack * stack.Expiries.Count:+0.#;-0.#} "
                + $"({stack.Expiries.Count}/{stack.MaxStacks} stacks, {remaining:0.0}s)";
        }
    }
}
