using Seldenor.Core;
using UnityEngine;

namespace Seldenor.Brawler
{
    /// <summary>
    /// The brawler's own modifiers. These deliberately do NOT read from EffectKind:
    /// the brawling changes do not apply to ordinary combat, so they must live on the
    /// improvised path rather than leaking into real weapon effects.
    /// </summary>
    internal static class BrawlerModifiers
    {
        internal static readonly string[] ImplementedPerks =
        {
            "tb1", "tb2", "tb3", "tb5", "tb6", "tb11"
        };

        internal static void DeclareImplemented()
        {
            foreach (string id in ImplementedPerks)
                Seldenor.Effects.PerkHandlerRegistry.MarkImplemented(id, "Tavern Brawler attack system");
        }

        private static int Rank(string nodeId) => PerkState.Current.GetRank(nodeId);

        internal static bool Unlocked => Rank("tb1") > 0;

        internal static float BreakChanceMultiplier()
        {
            switch (Rank("tb2"))
            {
                case 1: return 0.8f;
                case 2: return 0.65f;
                case 3: return 0.5f;
                default: return 1f;
            }
        }

        internal static float ThrownDamageMultiplier()
        {
            switch (Rank("tb3"))
            {
                case 1: return 1.25f;
                case 2: return 1.5f;
                default: return 1f;
            }
        }

        /// <summary>
        /// Flat distance, lengthened once the throwing perk is taken.
        /// </summary>
        internal static float ThrowRange()
        {
            float range = 18f;
            if (Rank("tb3") > 0) range *= 1.3f;
            return range;
        }

        /// <summary>
        /// Violence against violence. Counts nearby hostiles and rewards the brawler
        /// for staying in the heat. Capped so it cannot snowball unboundedly.
        /// </summary>
        internal static float CrowdMultiplier(Player player)
        {
            int rank = Rank("tb5");
            if (rank <= 0 || player == null) return 1f;

            float per = rank >= 3 ? 0.15f : (rank == 2 ? 0.1f : 0.05f);
            int nearby = Mathf.Min(3, CountEnemiesNear(player, 6f));
            return 1f + per * nearby;
        }

        internal static float MetalMultiplier()
        {
            switch (Rank("tb6"))
            {
                case 1: return 1.5f;
                case 2: return 2f;
                default: return 1f;
            }
        }

        internal static bool MetalStaggers => Rank("tb6") > 0;

        internal static float KillStaminaReward()
        {
            switch (Rank("tb11"))
            {
                case 1: return 15f;
                case 2: return 30f;
                default: return 0f;
            }
        }

        internal static bool KillSparesItem => Rank("tb11") > 0;

        private static int CountEnemiesNear(Player player, float radius)
        {
            int count = 0;
            System.Collections.Generic.List<Character> all = Character.GetAllCharacters();
            if (all == null) return 0;

            Vector3 pos = player.transform.position;
            foreach (Character c in all)
            {
                if (c == null || c == player || c.IsPlayer() || c.IsTamed() || c.IsDead()) continue;
                if ((c.transform.position - pos).sqrMagnitude <= radius * radius)
                    count += 1;
            }
            return count;
        }
    }
}
