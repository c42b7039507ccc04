/*
 * Derives a damage profile for any inventory item from its weight and authored damage, to be
 * scaled by perk multipliers and then added onto a HitData. Blunt comes from weight, so every item
 * hits. Authored damage adds at half, and the metal and food flags are set from the item's type,
 * weight and food value.
 */
using UnityEngine;

namespace Seldenor.Brawler
{
    // What an item is worth as a weapon, built from its own stats rather than
    // a hand-authored table - a heavy axe hits like an axe because it is one,
    // and anything added later is covered for free.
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
            var result = new ImprovisedWeapon();

            // A null item or null shared data gives all zeros, including Weight, which is only
            // floored for real items.
            var shared = item?.m_shared;
            if (shared == null) { return result; }

            result.Weight = Mathf.Max(0.1f, shared.m_weight);

            // Every item has a floor - clubbing with something heavy works
            // on anything.
            result.Blunt = 4f + result.Weight * 3f;

            // Whatever damage the item is authored with counts on top, at a
            // discount: an ore's mine damage would otherwise make it a better
            // spear than a spear.
            var damages = shared.m_damages;
            // Example: weight 2 with 20 authored slash gives Blunt 4 + 6 = 10 and Slash 10.
            result.Slash += damages.m_slash * 0.5f;
            result.Pierce += damages.m_pierce * 0.5f;
            result.Blunt += damages.m_blunt * 0.5f;

            // Tools without pierce damage get a pierce bonus from their tier.
            if (shared.m_toolTier > 0 && result.Pierce <= 0f)
            {
                result.Pierce += shared.m_toolTier * 2f;
            }

            result.IsFood = shared.m_food > 0f;
            result.IsMetal = IsMetallic(shared);

            return result;
        }

        // Valheim does not tag material directly, so materials that weigh
        // like metal are treated as metal.
        private static bool IsMetallic(ItemDrop.ItemData.SharedData shared)
        {
            if (shared.m_itemType != ItemDrop.ItemData.ItemType.Material) { return false; }
            return shared.m_weight >= 8f;
        }

        internal void Scale(float multiplier)
        {
            // Only the damage parts scale; Weight and the flags stay as read.
            Blunt *= multiplier;
            Pierce *= multiplier;
            Slash *= multiplier;
        }

        internal void WriteInto(HitData hit)
        {
            // Adds to whatever the hit already holds, so calling it twice on one hit doubles the
            // improvised part.
            hit.m_damage.m_blunt += Blunt;
            hit.m_damage.m_pierce += Pierce;
            hit.m_damage.m_slash += Slash;
        }
    }
}
