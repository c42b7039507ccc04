/*
 * Settles what one improvised use does to the item. Items with durability always lose a fixed
 * share and never break. Items without durability roll against a chance from BaseBreakChance and
 * lose one unit of their stack when it breaks. Use returns which of the three outcomes happened.
 */
using UnityEngine;

namespace Seldenor.Brawler
{
    // Wear for improvised use. Items with durability lose some on each use;
    // items without it may break instead.
    internal static class ItemWear
    {
        // Share of the item's maximum durability lost per use.
        private const float WearPerUse = 0.04f;

        internal enum Outcome
        {
            Wore,
            Survived,
            Broke
        }

        internal static bool CanBreak(ItemDrop.ItemData item)
        {
            return item?.m_shared != null && !item.m_shared.m_useDurability;
        }

        internal static Outcome Use(Player player, ItemDrop.ItemData item, float breakChance)
        {
            if (player == null || item?.m_shared == null) { return Outcome.Survived; }

            if (item.m_shared.m_useDurability)
            {
                Wear(item);
                return Outcome.Wore;
            }

            // Random.value runs from 0 to 1, so the item breaks when the roll is at or below the
            // clamped chance.
            if (Random.value > Mathf.Clamp01(breakChance))
            {
                return Outcome.Survived;
            }

            Break(player, item);
            return Outcome.Broke;
        }

        private static void Wear(ItemDrop.ItemData item)
        {
            var max = item.GetMaxDurability();
            if (max <= 0f) { return; }

            // With m_destroyBroken set, wear stops at 1 instead of 0; at 4% per use, a full item
            // with a floor of 0 reaches zero after 25 uses.
            var floor = item.m_shared.m_destroyBroken ? 1f : 0f;
            item.m_durability = Mathf.Max(floor, item.m_durability - max * WearPerUse);
        }

        private static void Break(Player player, ItemDrop.ItemData item)
        {
            var inventory = player.GetInventory();
            if (inventory == null) { return; }

            // One unit off a stack, not the whole stack.
            inventory.RemoveOneItem(item);

            Util.Log.Debug($"Improvised break: one {item.m_shared.m_name} destroyed.");
        }

        // Weight-driven: light consumables go, heavy ones last.
        internal static float BaseBreakChance(ItemDrop.ItemData item, float skillLevel)
        {
            if (item?.m_shared == null) { return 0f; }

            var weight = Mathf.Max(0.1f, item.m_shared.m_weight);
            // Example: weight 1 gives 0.42 / √1.5 ≈ 0.34, which becomes ≈ 0.21 at skill 100 (×
            // 0.6); weight 30 gives about 0.076.
            var fromWeight = 0.42f / Mathf.Sqrt(weight + 0.5f);

            // Skill trims the roll. Capped well short of removing it.
            var fromSkill = 1f - (Mathf.Clamp01(skillLevel / 100f) * 0.4f);

            return Mathf.Clamp(fromWeight * fromSkill, 0.02f, 0.9f);
        }
    }
}
