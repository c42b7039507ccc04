using Seldenor.Config;
using Seldenor.Data;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Core;

/// <summary>
/// Refunding points, and respec-point grants.
///
/// "Destructive refund on dependent chains": removing the last rank of a node
/// cascades through the nodes that depended on it, so the tree can never be left
/// holding a perk whose requirements are no longer met.
/// </summary>
internal static class Respec
{
    /// <summary>Refund one rank of a node, cascading dependents if it reaches zero.</summary>
    internal static bool TryRefund(PerkState state, PerkNode node, out string message)
    {
        message = string.Empty;
        if (state is null || node is null)
        {
            message = "Unknown perk.";
            return false;
        }

        int rank = state.GetRank(node.Id);
        if (rank <= 0)
        {
            message = $"{node.Name} has no ranks to refund.";
            return false;
        }

        bool free = ModConfig.FreeRespec is not null && ModConfig.FreeRespec.Value;

        if (!free && state.RespecPoints <= 0)
        {
            message = "No respec points. Craft an Unwoven Thread.";
            return false;
        }

        if (!free) state.RespecPoints--;

        int refunded = 1;
        state.SetRank(node.Id, rank - 1);

        if (rank - 1 == 0)
        {
            refunded += CascadeFrom(state, node);
        }

        PerkEvents.RaiseAllocationChanged();

        message = refunded == 1
            ? $"Refunded one rank of {node.Name}."
            : $"Refunded one rank of {node.Name}, plus {refunded - 1} downstream " +
              $"rank{(refunded == 2 ? "" : "s")} that depended on it.";

        return true;
    }

    /// <summary>
    /// After a node is fully refunded, any node whose requirements are no longer
    /// met has *all* of its ranks refunded. Repeats until stable, because dependents
    /// can themselves have dependents.
    /// </summary>
    private static int CascadeFrom(PerkState state, PerkNode node)
    {
        PerkTree tree = PerkDatabase.Tree(node.TreeKey);
        if (tree is null) return 0;

        int refunded = 0;
        bool changed;
        do
        {
            changed = false;
            foreach (PerkNode candidate in tree.Nodes)
            {
                int rank = state.GetRank(candidate.Id);
                if (rank <= 0 || candidate.Requires.Count == 0) continue;

                bool met = false;
                foreach (string parent in candidate.Requires)
                {
                    if (state.GetRank(parent) > 0) { met = true; break; }
                }

                if (met) continue;

                refunded += rank;
                state.SetRank(candidate.Id, 0);
                changed = true;
            }
        } while (changed);

        return refunded;
    }

    /// <summary>Refunds every point in a tree at once. Used by prestige.</summary>
    internal static int ClearTree(PerkState state, PerkTree tree)
    {
        if (state is null || tree is null) return 0;

        int refunded = 0;
        foreach (PerkNode node in tree.Nodes)
        {
            refunded += state.GetRank(node.Id);
            state.SetRank(node.Id, 0);
        }

        PerkEvents.RaiseAllocationChanged();
        return refunded;
    }

    /// <summary>Grants respec points.</summary>
    internal static void GrantPoints(PerkState state, int amount)
    {
        if (state is null || amount <= 0) return;

        state.RespecPoints += amount;
        Log.Debug($"Granted {amount} respec points (now {state.RespecPoints}).");
    }
}
