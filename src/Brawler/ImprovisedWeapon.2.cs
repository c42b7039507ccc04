using UnityEngine;

namespace Seldenor.Brawler
{
    /// <summary>
    /// Any inventory item can be thrown into the fray. Rather than a fixed table of
    /// "bad" improvised weapons, the item's own stats are the weapon: what makes a
    /// 25dmg greatsword IS its 25dmg, where any blanket penalty would strand a
    /// legendary blade and promote junk.
    /// </summary>
    internal struct ImprovisedWeapon
    {
        internal float Blunt;
        internal float Pierce;
        internal float Slash;

        internal bool IsMetal;
        internal bool IsFood;
        internal float Weight;

        internal float Total => Blunt + Pierce + Slash;

        internal static ImprovisedWeapon From(ItemDrop.ItemData item)
        {
            var profile = new ImprovisedWeapon();
            if (item?.m_shared == null) return profile;

            ItemDrop.ItemData.SharedData shared = item.m_shared;

            // Everything is at least a blunt instrument.
            profile.Weight = Mathf.Max(0.1f, shared.m_weight);
            profile.Blunt = 4f + profile.Weight * 3f;

            HitData.DamageTypes damages = shared.m_damages;
            profile.Slash += damages.m_slash * 0.5f;
            profile.Pierce += damages.m_pierce * 0.5f;
            profile.Blunt += damages.m_blunt * 0.5f;

            // Tools with a tier get a point when they have none of their own.
            if (shared.m_toolTier > 0 && profile.Pierce <= 0f)
                profile.Pierce += shared.m_toolTier * 2f;

            profile.IsFood = shared.m_food > 0f;
            profile.IsMetal = IsMetallic(shared);

            return profile;
        }

        private static bool IsMetallic(ItemDrop.ItemData.SharedData shared)
        {
            if (shared.m_itemType != ItemDrop.ItemData.ItemType.Material) return false;
            // Only heavy materials count.
            return shared.m_weight >= 8f;
        }

        internal void Scale(float multiplier)
        {
            Blunt *= multiplier;
            Pierce *= multiplier;
            Slash *= multiplier;
        }

        /// <summary>
        /// Adds the profile's damage to the hit.
        /// </summary>
        internal void WriteInto(HitData hit)
        {
            hit.m_damage.m_blunt += Blunt;
            hit.m_damage.m_pierce += Pierce;
            hit.m_damage.m_slash += Slash;
        }
    }
}
