/*
 * Turns the player's ranks in the Tavern Brawler nodes into the numbers the improvised attack
 * uses: break chance, thrown damage and reach, crowd bonus, metal bonus and kill rewards. Every
 * value calls Rank, which reads PerkState.Current afresh, so nothing is cached between attacks. A
 * rank outside the listed cases falls to the default, which is the no-perk value.
 */
using HarmonyLib;
using Seldenor.Effects;
using UnityEngine;

namespace Seldenor.Brawler
{
    // The Tavern Brawler modifier tree. Each value reads the player's current
    // tree state per attack, so respeccing mid-combat takes effect at once.
    internal static class BrawlerModifiers
    {
        /// <summary>
        /// When DeclareImplemented runs, each id here is reported to PerkHandlerRegistry as handled
        /// by the brawler attack system.
        /// </summary>
        internal static readonly string[] ImplementedPerks =
        {
            "tb1",  // switches on the attack system
            "tb2",  // break chance scaling
            "tb3",  // damage and range for thrown weapons
            "tb5",  // per-enemy damage bonus
            "tb6",  // metal damage and stagger
            "tb11", // killing-blow stamina and item salvage
        };

        internal static void DeclareImplemented()
        {
            foreach (var perk in ImplementedPerks)
            {
                PerkHandlerRegistry.MarkImplemented(perk, "Tavern Brawler attack system");
            }
        }

        private static int Rank(string nodeId) => Core.PerkState.Current.GetRank(nodeId);

        /// <summary>
        /// Only tb1 gates the whole system; the other values do not check it themselves.
        /// </summary>
        internal static bool Unlocked => Rank("tb1") > 0;

        // Multiplier on the weight-driven break chance; each rank lowers it.
        internal static float BreakChanceMultiplier()
        {
            switch (Rank("tb2"))
            {
                // Example: at rank 2 a base chance of 0.3 becomes 0.3 × 0.65 = 0.195.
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

        // Throw reach in metres.
        internal static float ThrowRange()
        {
            var metres = 18f;
            // Any rank of tb3 gives the same 18 × 1.3 = 23.4 m; the rank only changes damage.
            if (Rank("tb3") > 0) { metres *= 1.3f; }   // +30% reach
            return metres;
        }

        // Per-enemy multiplier, from the enemies within six metres.
        // Capped at three enemies so a horde stays a problem rather than a
        // multiplication engine.
        internal static float CrowdMultiplier(Player player)
        {
            var rank = Rank("tb5");
            if (rank <= 0 || player == null) { return 1f; }

            // Ranks above 3 still give 0.15. Example: rank 2 with five enemies near counts only
            // three, so the result is 1 + 0.1 × 3 = 1.3.
            var perEnemy = rank >= 3 ? 0.15f : rank == 2 ? 0.1f : 0.05f;
            var nearby = Mathf.Min(3, CountEnemiesNear(player, 6f));
            return 1f + perEnemy * nearby;
        }

        // Damage multiplier for hits carrying metal.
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

        // Stamina restored on a killing improvised blow. Zero
        // until bought.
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

        /// <summary>
        /// Counts living characters that are not players within radius of the player. Distances are
        /// compared squared, so no square root is taken; with radius 6 the bound is 36.
        /// </summary>
        private static int CountEnemiesNear(Player player, float radius)
        {
            var count = 0;
            var all = Character.GetAllCharacters();
            if (all == null) { return 0; }

            var origin = player.transform.position;
            foreach (var character in all)
            {
                if (character == null || character == player) { continue; }
                // Tamed creatures are friends, not a crowd.
                if (character.IsPlayer() || character.IsTamed() || character.IsDead()) { continue; }
                if ((character.transform.position - origin).sqrMagnitude <= radius * radius)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
