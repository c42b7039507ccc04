using Seldenor.Data;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Core;

/// <summary>
/// Prestige: reset one tree and earn a permanent effective-level bonus.
/// </summary>
internal static class Prestige
{
    internal const float MaxLevel = 100f;

    internal static bool CanPrestige(PerkState state, PerkTree tree, out string reason)
    {
        reason = string.Empty;
        if (state is null || tree is null)
        {
            reason = "Unknown tree.";
            return false;
        }

        if (!Config.ModConfig.PrestigeEnabled.Value)
        {
            reason = "Prestige is disabled on this server.";
            return false;
        }

        if (tree.IsSector)
        {
            reason = "Sectors cannot be prestiged directly - they inherit it from their members.";
            return false;
        }

        if (tree.RidesAnotherSkill)
        {
            PerkTree host = PerkDatabase.Tree(tree.RidesKey);
            reason = $"{tree.Name} follows {host?.Name ?? tree.RidesKey}; prestige that instead.";
            return false;
        }

        int cap = Config.ModConfig.PrestigeCap.Value;
        if (state.GetPrestige(tree.Key) >= cap)
        {
            reason = $"{tree.Name} is at the prestige cap ({cap}).";
            return false;
        }

        float level = LiveLevel(tree);
        if (level < MaxLevel)
        {
            reason = $"{tree.Name} must be at level {MaxLevel:0} to prestige; it is at {level:0}.";
            return false;
        }

        return true;
    }

    /// <summary>The player's *live* level - prestige is a deliberate act, so it reads the truth, not a mark.</summary>
    private static float LiveLevel(PerkTree tree)
    {
        Player player = Player.m_localPlayer;
        if (player == null || tree.SkillType == Skills.SkillType.None) return 0f;

        return player.GetSkills().GetSkillLevel(tree.SkillType);
    }

    /// <summary>
    /// Resets the tree: refunds every point, increments the prestige count,
    /// resets the skill through the game, and grants the bonus points.
    /// </summary>
    internal static bool TryPrestige(PerkState state, PerkTree tree, out string message)
    {
        if (!CanPrestige(state, tree, out message)) return false;

        Player player = Player.m_localPlayer;
        if (player == null) { message = "No local player."; return false; }

        int refunded = Respec.ClearTree(state, tree);

        int count = state.GetPrestige(tree.Key) + 1;
        state.Prestige[tree.Key] = count;

        player.GetSkills().ResetSkill(tree.SkillType);

        int effective = Config.ModConfig.PrestigeEffectiveLevels.Value * count;
        message =
            $"{tree.Name} prestiged to {count}. " +
            $"{refunded} rank{(refunded == 1 ? "" : "s")} refunded, " +
            $"+{Config.ModConfig.PrestigePoints.Value} points to the pool, " +
            $"and {tree.Name} now counts as {effective} levels higher, permanently.";

        PerkEvents.RaiseAllocationChanged();
        Log.Info(message);
        return true;
    }

    /// <summary>
    /// The permanent level offset prestige contributes to a skill.
    ///
    /// `0` when disabled, so turning prestige off removes the bonus instead of
    /// leaving it applied.
    /// </summary>
    internal static float EffectiveLevelBonus(PerkState state, Skills.SkillType type)
    {
        if (state is null || !Config.ModConfig.PrestigeEnabled.Value) return 0f;

        int count = state.GetPrestige(SkillKeys.Key(type));
        return count <= 0 ? 0f : count * Config.ModConfig.PrestigeEffectiveLevels.Value;
    }
}
