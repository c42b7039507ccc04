/*
 * Scales how fast the local player's gear wears out by perk percentages. For held items (weapons,
 * tools and torches), a prefix shrinks or grows the drain amount before the game applies it.
 * Armour is handled around DamageArmorDurability: a prefix records each equipped durability item's
 * value and the postfix gives back a share of the loss. Both paths read the same aggregates. Any
 * exception turns the whole class off through Disable, after which both patches let the game run
 * untouched.
 */
using System;
using HarmonyLib;
using Seldenor.Effects;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Combat
{
    /// <summary>
    /// The gear connection: what perks do to the wear on a piece of kit, held or worn.
    /// Every aggregate is 0 unless something grants it.
    /// </summary>
    internal static class Durability
    {
        /// <summary>
        /// Shared by both patches; once false, nothing here sets it back to true.
        /// </summary>
        internal static bool Available { get; private set; } = true;

        /// <summary>
        /// Failure disables one category and says which. It never reaches the player as an
        /// error: the node stops doing anything and the rest of the mod carries on.
        /// </summary>
        private static void Disable(string reason)
        {
            if (!Available) return;
            Available = false;
            Log.Warn("Durability perks turned themselves off: " + reason + ". Everything else keeps working; nsg.check reports this.");
        }

        /// <summary>The multiplier for weapon, tool and torch wear.</summary>
        private static float HeldMultiplier(ItemDrop.ItemData item)
        {
            // An item without shared data reads the aggregate for SkillType.None.
            var skill = item?.m_shared != null ? item.m_shared.m_skillType : Skills.SkillType.None;
            float pct = EffectAggregator.Pct(EffectKind.DurabilityLossPct, skill);
            if (item?.m_shared != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch)
                pct += EffectAggregator.Pct(EffectKind.TorchFuelPct);

            // A total of -150% gives -0.5, which is clamped to 0 and makes the prefix skip the
            // drain.
            float m = 1f + pct / 100f;
            return m < 0f ? 0f : m;
        }

        /// <summary>The multiplier for armour wear.</summary>
        private static float ArmourMultiplier()
        {
            // -25% gives 0.75; -100% or lower clamps to 0.
            float m = 1f + EffectAggregator.Pct(EffectKind.ArmourDurabilityLossPct) / 100f;
            return m < 0f ? 0f : m;
        }


        /// <remarks>
        /// Scales the amount handed to DrainEquipedItemDurability, rather than m_durability
        /// afterwards, so that a per-frame drain stays smooth. A multiplier of zero skips the
        /// drain entirely.
        /// </remarks>
        [HarmonyPatch(typeof(Humanoid), "DrainEquipedItemDurability")]
        internal static class HeldGear
        {
            [HarmonyPrefix]
            private static bool Prefix(Humanoid __instance, ItemDrop.ItemData __0, ref float __1)
            {
                // Returning true lets the game's drain run; only a false return skips it.
                if (!Available) return true;
                try
                {
                    // Every other humanoid keeps the game's wear.
                    if (__instance == null || __instance != Player.m_localPlayer) return true;
                    // The Long Haul (ax5) spares axes their chopping wear: the drain that follows a hit
                    // on a tree or log in the same frame. An axe striking a creature wears as usual.
                    if (Seldenor.Effects.Handlers.LongHaulHandler.SparesAxeDurability
                        && __0?.m_shared != null && __0.m_shared.m_skillType == Skills.SkillType.Axes
                        && HarvestDamage.TakeChop()) return false;

                    float m = HeldMultiplier(__0);
                    if (Mathf.Approximately(m, 1f)) return true;
                    // A multiplier of 0, which comes from a total of -100% or lower, skips the
                    // game's drain, so the item does not wear at all.
                    if (m <= 0f) return false;

                    // __1 is the drain amount, taken by position; a multiplier of 0.5 halves a
                    // drain of 2 to 1.
                    __1 *= m;
                    return true;
                }
                catch (Exception e)
                {
                    Disable("DrainEquipedItemDurability changed shape: " + e.Message);
                    return true;
                }
            }
        }

        /// <remarks>
        /// Records the durability of every equipped item that uses durability before the game
        /// drains it, and gives back a share of what was lost afterwards.
        /// </remarks>
        [HarmonyPatch(typeof(Player), "DamageArmorDurability")]
        internal static class Armour
        {
            /// <summary>
            /// Watched and Before are parallel lists: Before[i] is the durability Watched[i] had
            /// before the hit.
            /// </summary>
            private static readonly System.Collections.Generic.List<ItemDrop.ItemData> Watched
                = new System.Collections.Generic.List<ItemDrop.ItemData>();
            private static readonly System.Collections.Generic.List<float> Before
                = new System.Collections.Generic.List<float>();

            [HarmonyPrefix]
            private static void Prefix(Player __instance)
            {
                // Cleared first, so a postfix that follows an early return finds nothing from an
                // earlier hit.
                Watched.Clear();
                Before.Clear();

                if (!Available) return;
                try
                {
                    if (__instance == null || __instance != Player.m_localPlayer) return;
                    // At a multiplier of 1 nothing is recorded, so the postfix returns at once.
                    if (Mathf.Approximately(Durability.ArmourMultiplier(), 1f)) return;

                    var all = __instance.GetInventory()?.GetAllItems();
                    if (all == null) return;

                    foreach (var it in all)
                    {
                        // Every equipped item that uses durability is watched, so a held weapon in
                        // the list is treated like armour.
                        if (it == null || !it.m_equipped || it.m_shared == null || !it.m_shared.m_useDurability) continue;
                        Watched.Add(it);
                        Before.Add(it.m_durability);
                    }
                }
                catch (Exception e)
                {
                    Disable("reading armour durability threw: " + e.Message);
                }
            }

            [HarmonyPostfix]
            private static void Postfix()
            {
                if (Watched.Count == 0) return;
                try
                {
                    // keep is the share of the loss given back: a multiplier of 0.75 gives 0.25.
                    // At 1 or above, keep is 0 or less and nothing is restored.
                    float keep = 1f - Durability.ArmourMultiplier();
                    if (keep <= 0f) return;

                    for (int i = 0; i < Watched.Count && i < Before.Count; i++)
                    {
                        var it = Watched[i];
                        if (it == null) continue;

                        // Durability of 100 before and 90 after gives a loss of 10; with keep
                        // 0.25, durability becomes 92.5.
                        float lost = Before[i] - it.m_durability;
                        if (lost <= 0f) continue;

                        it.m_durability += lost * keep;
                        if (it.m_durability > Before[i]) it.m_durability = Before[i]; // never above what it had before the hit
                    }
                }
                catch (Exception e)
                {
                    Disable("restoring armour durability threw: " + e.Message);
                }
                finally
                {
                    // Cleared even after an exception, so the next hit starts with empty lists.
                    Watched.Clear();
                    Before.Clear();
                }
            }
        }
    }
}
