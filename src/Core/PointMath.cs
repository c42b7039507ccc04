using System;
using System.Collections.Generic;
using Seldenor.Data;
using Seldenor.Util;

namespace Seldenor.Core;

/// <summary>
/// Perk point arithmetic and the buy rules. Pure logic, no game objects.
///
/// Earned and spent are computed on demand rather than stored, so the pool
/// cannot drift out of sync with the allocations.
/// </summary>
internal static class PointMath
{
    /// <summary>
    /// Points earned so far.
    ///
    /// Earn is **retroactive** by design: it comes from high-water marks, so a
    /// character is immediately granted a point for each interval boundary
    /// already crossed.
    /// </summary>
    internal static int Earned(PerkState state)
    {
        if (state is null) return 0;

        float combined = 0f;
        int prestiges = 0;

        foreach (PerkTree tree in PerkDatabase.Trees.Values)
        {
            // Sectors and ride trees are computed views - counting them would
            // double-count the real skills underneath.
            if (tree.IsSector || tree.RidesAnotherSkill) continue;

            combined += state.GetHighWater(tree.Key);
            prestiges += state.GetPrestige(tree.Key);
        }

        int interval = Math.Max(1, PerkDatabase.PointInterval);
        int fromLevels = (int)Math.Floor(combined / interval);

        return fromLevels + prestiges * Math.Max(0, Config.ModConfig.PrestigePoints.Value);
    }

    /// <summary>Points currently spent across every tree.</summary>
    internal static int Spent(PerkState state)
    {
        if (state is null) return 0;

        int spent = 0;
        foreach (KeyValuePair<string, int> pair in state.Allocated)
            spent += pair.Value;
        return spent;
    }

    internal static int Available(PerkState state) => Earned(state) - Spent(state);

    /// <summary>Ranks spent within a single tree.</summary>
    internal static int SpentIn(PerkState state, PerkTree tree)
    {
        if (state is null || tree is null) return 0;

        int spent = 0;
        foreach (PerkNode node in tree.Nodes) spent += state.GetRank(node.Id);
        return spent;
    }

    /// <summary>
    /// Combined high-water levels across every level tree, excluding sectors and
    /// ride trees.
    /// </summary>
    internal static float CombinedLevels(PerkState state)
    {
        if (state is null) return 0f;

        float combined = 0f;
        foreach (PerkTree tree in PerkDatabase.Trees.Values)
        {
            if (tree.IsSector || tree.RidesAnotherSkill) continue;
            combined += state.GetHighWater(tree.Key);
        }

        return combined;
    }

    /// <summary>Levels remaining until the next point.</summary>
    internal static float ToNextPoint(PerkState state)
    {
        int interval = Math.Max(1, PerkDatabase.PointInterval);
        float combined = CombinedLevels(state);
        return interval - (combined % interval);
    }

    /// <summary>
    /// Can this rank be bought right now, and if not, why? Returns the *first*
    /// failing reason.
    /// </summary>
    internal static Gate CanBuy(PerkState state, PerkNode node, out string reason)
    {
        reason = string.Empty;

        if (state is null || node is null)
        {
            reason = "Unknown perk.";
            return Gate.UnknownPerk;
        }

        PerkTree tree = PerkDatabase.Tree(node.TreeKey);
        if (tree is null)
        {
            reason = "Unknown tree.";
            return Gate.UnknownPerk;
        }

        if (state.GetRank(node.Id) >= node.MaxRank)
        {
            reason = $"{node.Name} is already at maximum rank.";
            return Gate.AlreadyMaxed;
        }

        float level = LevelFor(state, tree);
        if (level < node.RequiresLevel)
        {
            reason = $"{node.Name} needs {tree.Name} at {node.RequiresLevel}; you are at {(int)level}.";
            return Gate.LevelTooLow;
        }

        if (node.Requires.Count > 0)
        {
            // ANY of them is enough.
            bool met = false;
            foreach (string parent in node.Requires)
            {
                if (state.GetRank(parent) > 0) { met = true; break; }
            }

            if (!met)
            {
                List<string> names = new();
                foreach (string id in node.Requires)
                {
                    PerkNode parent = tree.Node(id);
                    names.Add(parent?.Name ?? id);
                }

                reason = $"{node.Name} needs at least one rank in {string.Join(" or ", names)}.";
                return Gate.MissingPrerequisite;
            }
        }

        // Checked *before* points so the message names the specific fork, which is
        // what tells the player how to recover (refund it) rather than just "no".
        PerkNode blocker = ExclusiveBlocker(state, tree, node);
        if (blocker is not null)
        {
            reason = $"{blocker.Name} is taken. That fork locks the others - " +
                     $"refund it to the root to choose differently.";
            return Gate.ExclusiveLocked;
        }

        if (Available(state) <= 0)
        {
            reason = $"No perk points. {ToNextPoint(state):0} more combined skill levels to the next.";
            return Gate.NoPointsAvailable;
        }

        return Gate.Ok;
    }

    /// <summary>
    /// The already-allocated node locking this one out, or null if none.
    ///
    /// Only when the candidate itself has no ranks - you never brick a rank you
    /// already own.
    /// </summary>
    internal static PerkNode ExclusiveBlocker(PerkState state, PerkTree tree, PerkNode node)
    {
        if (!node.IsExclusive) return null;
        if (state.GetRank(node.Id) > 0) return null;

        foreach (PerkNode other in tree.Nodes)
        {
            if (other == node) continue;
            if (!string.Equals(other.ExclusiveGroup, node.ExclusiveGroup, StringComparison.OrdinalIgnoreCase))
                continue;

            if (state.GetRank(other.Id) > 0) return other;
        }

        return null;
    }

    /// <summary>
    /// The level a tree's perks are judged against. A sector uses the *average*
    /// of its members' marks.
    /// </summary>
    internal static float LevelFor(PerkState state, PerkTree tree)
    {
        if (tree.RidesAnotherSkill) return state.GetHighWater(tree.RidesKey);
        if (!tree.IsSector) return state.GetHighWater(tree.Key);

        if (tree.Members.Count == 0) return 0f;

        float total = 0f;
        foreach (string key in tree.Members) total += state.GetHighWater(key);
        return total / tree.Members.Count;
    }

    /// <summary>Buys one rank if possible. Does not touch the save - the caller does.</summary>
    internal static bool TryBuy(PerkState state, PerkNode node, out string message)
    {
        message = string.Empty;

        Gate gate = CanBuy(state, node, out string reason);
        if (gate != Gate.Ok)
        {
            message = reason;
            return false;
        }

        int next = state.GetRank(node.Id) + 1;
        state.SetRank(node.Id, next);

        message = $"{node.Name} rank {next}: {node.RankText(next)}";
        if (!node.IsImplemented) message += $"   [not yet implemented: {node.PendingNote}]";

        PerkEvents.RaiseAllocationChanged();
        Log.Debug($"Bought {node.Id} -> rank {next}");
        return true;
    }

    internal enum Gate
    {
        Ok,
        AlreadyMaxed,
        LevelTooLow,
        MissingPrerequisite,
        NoPointsAvailable,
        ExclusiveLocked,
        UnknownPerk,
    }
}
