namespace Seldenor.Kitchen
{
    using Seldenor.Progression;

    using UnityEngine;

    /// <summary>
    /// What cooking teaches. Food and the named utensils train the game's own
    /// Cooking skill; anything else trains Brawler.
    /// </summary>
    internal static class CookingCombat
    {
        /// <summary>
        /// The skill a piece of food or one of its utensils teaches.
        /// </summary>
        internal static Skills.SkillType Governs(ItemDrop.ItemData item)
        {
            return IsKitchen(item) ? Skills.SkillType.Cooking : Progression.CustomSkills.Brawler;
        }

        /// <summary>
        /// Whether an item is kitchen work: it has a food value, or it is one
        /// of the named utensils.
        /// </summary>
        internal static bool IsKitchen(ItemDrop.ItemData item)
        {
            ItemDrop.ItemData.SharedData shared = item?.m_shared;
            if (shared == null)
            {
                return false;
            }

            if (shared.m_food > 0f)
            {
                return true;
            }

            return IsUtensil(shared.m_name);
        }

        /// <summary>
        /// Named fragments from the config, matched against the item name.
        /// </summary>
        internal static bool IsUtensil(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            return Seldenor.Config.ModConfig.MatchesFragment(
                name,
                Seldenor.Config.ModConfig.Utensils?.Value);
        }

        /// <summary>
        /// What the item is worth, read from its food value. Never below 1.
        /// </summary>
        internal static float QualityMultiplier(ItemDrop.ItemData item)
        {
            ItemDrop.ItemData.SharedData shared = item?.m_shared;
            if (shared == null || shared.m_food <= 0f)
            {
                return 1f;
            }

            return 1f + Mathf.Clamp(shared.m_food / 60f, 0f, 1.5f);
        }

        /// <summary>
        /// The governing skill also scales what is earned, up to +60% at 100.
        /// </summary>
        internal static float SkillMultiplier(Player player, ItemDrop.ItemData item)
        {
            if (player == null)
            {
                return 1f;
            }

            Skills skills = player.GetSkills();
            if (skills == null)
            {
                return 1f;
            }

            float level = skills.GetSkillLevel(Governs(item));
            return 1f + (Mathf.Clamp01(level / 100f) * 0.6f);
        }
    }
}
