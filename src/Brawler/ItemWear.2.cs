using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Brawler
{
    /// <summary>
    /// The cost of improvisation. Items with durability lose some on every use;
    /// items without it can shatter outright.
    /// </summary>
    internal static class ItemWear
    {
        /// <summary>
        /// Fraction of max durability lost per use.
        /// </summary>
        private const float WearPerUse = 0.04f;

        internal static bool CanBreak(ItemDrop.ItemData item) =>
            item?.m_shared != null && !item.m_shared.m_useDurability;

        /// <summary>
        /// Returns what became of the item.
        /// </summary>
        internal static Outcome Use(Player player, ItemDrop.ItemData item, float breakChance)
        {
            if (player == null || item?.m_shared == null)
                return Outcome.Survived;

            // Items with durability never shatter outright; they grind.
            if (item.m_shared.m_useDurability)
            {
                Wear(item);
                return Outcome.Wore;
            }

            if (Random.value > Mathf.Clamp01(breakChance))
                return Outcome.Survived;

            Break(player, item);
            return Outcome.Broke;
        }

        private static void Wear(ItemDrop.ItemData item)
        {
            float max = item.GetMaxDurability();
            if (max <= 0f) return;

            float floor = item.m_shared.m_destroyBroken ? 1f : 0f;
            item.m_durability = Mathf.Max(floor, item.m_durability - max * WearPerUse);
        }

        private static void Break(Player player, ItemDrop.ItemData item)
        {
            Inventory inventory = player.GetInventory();
            if (inventory == null) return;

            inventory.RemoveOneItem(item);
            Log.Debug($"Improvised break: one {item.m_shared.m_name} destroyed.");
        }

        /// <summary>
        /// The base chance before skill: a flimsy item breaks readily, a stout one
        /// rarely, and skill pulls it down.
        /// </summary>
        internal static float BaseBreakChance(ItemDrop.ItemData item, float skillLevel)
        {
            if (item?.m_shared == null) return 0f;

            float mass = Mathf.Max(0.1f, item.m_shared.m_weight);
            float skillRelief = Mathf.Clamp01(skillLevel / 100f) * 0.4f;

            return Mathf.Clamp(0.42f / Mathf.Sqrt(mass + 0.5f) * (1f - skillRelief), 0.02f, 0.9f);
        }

        internal enum Outcome { Wore, Survived, Broke }
    }
}
