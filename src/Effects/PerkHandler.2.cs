using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Util;

namespace Seldenor.Effects
{
    /// <summary>
    /// Logic for the perks whose behaviour the sheet file cannot express,
    /// keyed by node id. Most nodes are plain stat changes and plain effects
    /// and never get a handler.
    /// </summary>
    internal abstract class PerkHandler
    {
        internal abstract string NodeId { get; }

        /// <summary>
        /// Called when the node's rank rises from zero or changes to another
        /// non-zero rank, with the new rank.
        /// </summary>
        internal virtual void OnActivate(int rank) { }

        /// <summary>Called once when the node falls back to rank zero.</summary>
        internal virtual void OnDeactivate() { }

        /// <summary>
        /// Called each tick for a live handler, with the frame time.
        /// </summary>
        internal virtual void OnTick(Player player, int rank, float dt) { }

        /// <summary>
        /// Called when the player lands a hit with <see cref="HitSkill"/>
        /// (or with any skill when that is None), with the
        /// <see cref="HitData"/> and the node's current rank.
        /// </summary>
        internal virtual void OnHit(Character target, HitData hit, int rank) { }

        /// <summary>
        /// The one skill whose hits this handler cares about, None to be
        /// called for every hit.
        /// </summary>
        internal virtual Skills.SkillType HitSkill => Skills.SkillType.None;
    }

    /// <summary>
    /// Holds every registered handler and drives them on rank changes, hits
    /// and ticks.
    /// </summary>
    internal static class PerkHandlerRegistry
    {
        private static readonly Dictionary<string, PerkHandler> Handlers = new Dictionary<string, PerkHandler>();

        private static readonly Dictionary<string, int> ActiveRanks = new Dictionary<string, int>();

        /// <summary>
        /// Nodes whose real body lives in subsystem code, with what implements
        /// them. Counted by <see cref="HasHandler"/>.
        /// </summary>
        private static readonly Dictionary<string, string> Subsystem = new Dictionary<string, string>();

        /// <summary>Records a perk as implemented elsewhere.</summary>
        internal static void MarkImplemented(string nodeId, string by)
        {
            if (string.IsNullOrEmpty(nodeId)) return;

            Subsystem[nodeId] = by;
        }

        internal static int Count => Handlers.Count;

        internal static void Register(PerkHandler handler)
        {
            if (handler == null) return;

            if (PerkDatabase.Node(handler.NodeId) == null)
            {
                Log.Warn("Handler registered for unknown perk '" + handler.NodeId + "'. Ignored.");
                return;
            }

            Handlers[handler.NodeId] = handler;
            Log.Debug("Registered handler for " + handler.NodeId + ".");
        }

        /// <summary>
        /// Whether a handler exists for the node, counting the nodes whose
        /// behaviour lives in subsystem code as well.
        /// </summary>
        internal static bool HasHandler(string nodeId)
        {
            return nodeId != null && (Handlers.ContainsKey(nodeId) || Subsystem.ContainsKey(nodeId));
        }

        internal static void Sync(PerkState state)
        {
            foreach (var entry in Handlers)
            {
                int desired = state.GetRank(entry.Key);
                int current = ActiveRanks.TryGetValue(entry.Key, out int value) ? value : 0;
                if (desired == current) continue;

                if (desired > 0) entry.Value.OnActivate(desired);
                else entry.Value.OnDeactivate();

                ActiveRanks[entry.Key] = desired;
            }
        }

        internal static void Hit(Character target, HitData hit, PerkState state)
        {
            foreach (var entry in Handlers)
            {
                int rank = state.GetRank(entry.Key);
                if (rank <= 0) continue;

                Skills.SkillType skill = entry.Value.HitSkill;
                if (skill != Skills.SkillType.None && skill != hit.m_skill) continue;

                entry.Value.OnHit(target, hit, rank);
            }
        }

        internal static void Tick(Player player, PerkState state, float dt)
        {
            foreach (var entry in Handlers)
            {
                int rank = state.GetRank(entry.Key);
                if (rank <= 0) continue;

                entry.Value.OnTick(player, rank, dt);
            }
        }

        internal static void Clear()
        {
            foreach (var entry in Handlers)
            {
                if (ActiveRanks.TryGetValue(entry.Key, out int rank) && rank > 0)
                {
                    entry.Value.OnDeactivate();
                }
            }

            ActiveRanks.Clear();
        }
    }
}
