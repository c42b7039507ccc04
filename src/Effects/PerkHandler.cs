/*
 * Lets individual perks run their own code. Each PerkHandler subclass names one node id and
 * overrides whichever hooks it needs. PerkHandlerRegistry holds one handler per node and passes
 * allocation changes, hits and ticks to those whose node is allocated, reading ranks from the
 * PerkState it is given. A separate table records nodes implemented by other subsystems, so
 * HasHandler can report those too.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Util;

namespace Seldenor.Effects;

/// <summary>
/// Per-node behaviour too irregular to express as one flat modifier. One instance exists per
/// node that needs one, and every function below is keyed by node id.
/// </summary>
internal abstract class PerkHandler
{
    internal abstract string NodeId { get; }

    /// <param name="rank">Current rank, always at least 1 (Sync does not call here at rank 0).</param>
    internal virtual void OnActivate(int rank)
    {
    }

    /// <summary>
    /// Called by Sync when the node's rank drops to zero or below, and by Clear for every handler
    /// last synced above zero.
    /// </summary>
    internal virtual void OnDeactivate()
    {
    }

    /// <param name="dt">Elapsed seconds since the previous tick.</param>
    internal virtual void OnTick(Player player, int rank, float dt)
    {
    }

    /// <summary>
    /// Called only when the node is allocated and HitSkill matches the skill of the hit.
    /// </summary>
    internal virtual void OnHit(Character target, HitData hit, int rank)
    {
    }

    /// <summary>Skill the handler reads off hits, or SkillType.None for every hit.</summary>
    internal virtual Skills.SkillType HitSkill => Skills.SkillType.None;
}

/// <summary>
/// Routes hit and tick dispatch so handlers do not each need their own Harmony patch.
/// </summary>
internal static class PerkHandlerRegistry
{
    private static readonly Dictionary<string, PerkHandler> Handlers = new Dictionary<string, PerkHandler>();
    /// <summary>
    /// Holds the last rank passed to each handler through Sync, used to detect changes. A node
    /// missing from this table counts as rank 0.
    /// </summary>
    private static readonly Dictionary<string, int> ActiveRanks = new Dictionary<string, int>();

    /// <summary>Nodes implemented elsewhere, keyed by node id, for the coverage audit.</summary>
    private static readonly Dictionary<string, string> Subsystem = new Dictionary<string, string>();

    /// <summary>Declares a node implemented outside the handler registry.</summary>
    internal static void MarkImplemented(string nodeId, string by)
    {
        if (string.IsNullOrEmpty(nodeId))
        {
            return;
        }

        // A repeated mark replaces the earlier subsystem name.
        Subsystem[nodeId] = by;
    }

    internal static int Count => Handlers.Count;

    internal static void Register(PerkHandler handler)
    {
        if (handler == null)
        {
            return;
        }

        // Handlers for nodes the database does not know are refused, so every key in Handlers is a
        // known node id.
        if (PerkDatabase.Node(handler.NodeId) == null)
        {
            Log.Warn("Handler registered for unknown perk '" + handler.NodeId + "'. Ignored.");
            return;
        }

        // A second handler for the same node replaces the first.
        Handlers[handler.NodeId] = handler;
        Log.Debug("Registered handler for " + handler.NodeId + ".");
    }

    internal static bool HasHandler(string nodeId)
    {
        // The null check is needed because ContainsKey throws on a null key.
        return nodeId != null && (Handlers.ContainsKey(nodeId) || Subsystem.ContainsKey(nodeId));
    }

    internal static void Sync(PerkState state)
    {
        foreach (KeyValuePair<string, PerkHandler> entry in Handlers)
        {
            int next = state.GetRank(entry.Key);
            int previous = ActiveRanks.TryGetValue(entry.Key, out int stored) ? stored : 0;

            if (next == previous)
            {
                continue;
            }

            // Any rank change calls OnActivate with the new rank, even a rise between two nonzero
            // ranks. Going from 0 to 2 calls OnActivate(2), from 2 to 3 calls OnActivate(3), and
            // from 3 to 0 calls OnDeactivate.
            if (next > 0)
            {
                entry.Value.OnActivate(next);
            }
            else
            {
                entry.Value.OnDeactivate();
            }

            ActiveRanks[entry.Key] = next;
        }
    }

    internal static void Hit(Character target, HitData hit, PerkState state)
    {
        foreach (KeyValuePair<string, PerkHandler> entry in Handlers)
        {
            int rank = state.GetRank(entry.Key);
            if (rank <= 0)
            {
                continue;
            }

            Skills.SkillType skill = entry.Value.HitSkill;
            if (skill != Skills.SkillType.None && skill != hit.m_skill)
            {
                continue;
            }

            entry.Value.OnHit(target, hit, rank);
        }
    }

    internal static void Tick(Player player, PerkState state, float dt)
    {
        foreach (KeyValuePair<string, PerkHandler> entry in Handlers)
        {
            int rank = state.GetRank(entry.Key);
            if (rank > 0)
            {
                // Ticks read the live rank from state, not the last synced one.
                entry.Value.OnTick(player, rank, dt);
            }
        }
    }

    internal static void Clear()
    {
        foreach (KeyValuePair<string, PerkHandler> entry in Handlers)
        {
            if (ActiveRanks.TryGetValue(entry.Key, out int rank) && rank > 0)
            {
                entry.Value.OnDeactivate();
            }
        }

        // Handlers stay registered. With the stored ranks gone, the next Sync treats every
        // allocated node as newly activated.
        ActiveRanks.Clear();
    }
}
