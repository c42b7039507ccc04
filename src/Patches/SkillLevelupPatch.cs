/*
 * Turns a local skill level-up into perk points. It raises that skill's stored high-water level,
 * compares the points earned before and after, and shows the player the difference.
 */
using HarmonyLib;
using Seldenor.Core;
using Seldenor.Util;

namespace Seldenor.Patches
{
    /// <summary>
    /// Fires on every skill level-up. Updates the best-ever level and - if
    /// that earned new perk points - tells the player.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.OnSkillLevelup))]
    internal static class SkillLevelupPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance, Skills.SkillType skill, float level)
        {
            if (__instance == null || __instance != Player.m_localPlayer) return;

            if (!SkillKeys.IsRealSkill(skill)) return;

            PerkState state = PerkState.Current;
            string key = SkillKeys.Key(skill);

            // Points earned BEFORE raising the high-water mark, to compare against.
            int before = PointMath.Earned(state);
            bool advanced = state.RaiseHighWater(key, level);

            // Nothing else happens unless RaiseHighWater reports that the stored level moved.
            if (!advanced) return;

            int after = PointMath.Earned(state);
            if (after <= before) return;

            // Going from 10 points earned to 12 shows "2 perk points"; a gain of exactly one drops
            // the s.
            int gained = after - before;
            __instance.Message(MessageHud.MessageType.Center,
                $"{gained} perk point{(gained == 1 ? "" : "s")} - spend anywhere",
                0, null);

            Log.Debug($"{key} reached {level:0}; pool now {after}.");
        }
    }
}
