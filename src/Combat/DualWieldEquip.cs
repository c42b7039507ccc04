/*
 * A postfix on Humanoid.EquipItem fills an empty left hand with a second one-handed weapon when
 * the local player equips one and holds the dw1 perk. It writes m_leftItem and the item's
 * m_equipped flag directly through Traverse. It then invokes SetupEquipment so the game rebuilds
 * the gear, and invalidates the Equipment and Offhand caches so later reads see the new left hand.
 * If either reflected member is missing, the change is undone and the feature turns itself off for
 * the session.
 */
using HarmonyLib;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Combat
{
    /// <summary>
    /// A second melee weapon in the left hand.
    /// <para>
    /// When the local player equips a one-handed weapon, has the Dual Wield perk and has
    /// nothing in the left hand, the heaviest other one-handed weapon in the inventory is put
    /// in the left hand and SetupEquipment runs again.
    /// </para></summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
    internal static class DualWieldEquip
    {
        /// <summary>
        /// Set only by Disable and never cleared.
        /// </summary>
        private static bool _unavailable;

        internal static bool Available => !_unavailable;

        [HarmonyPostfix]
        private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, bool __result)
        {
            // A false __result means the equip did not happen, so there is nothing to pair with.
            if (_unavailable || !__result || item?.m_shared == null) return;
            if (!ModConfig.DualWieldEnabled.Value) return;

            var player = __instance as Player;
            if (player == null || player != Player.m_localPlayer) return;

            // Only a melee weapon is moved. Anything else that ends up in the left hand is
            // left there.
            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon) return;
            if (PerkState.Current.GetRank("dw1") <= 0) return;

            var traverse = new Traverse(player);
            var left = traverse.Field("m_leftItem");
            if (!left.FieldExists()) { Disable("Humanoid.m_leftItem is not where it used to be"); return; }
            if (left.GetValue<ItemDrop.ItemData>() != null) return; // something is already in the left hand

            // A one-handed weapon that is not equipped yet.
            ItemDrop.ItemData displaced = FindDisplacedWeapon(player, item);
            if (displaced == null) return;

            // The flag and the field are written together; if SetupEquipment cannot be found, both
            // are reverted below so the item is not left marked equipped without a hand.
            displaced.m_equipped = true;
            left.SetValue(displaced);

            var setup = traverse.Method("SetupEquipment");
            if (!setup.MethodExists())
            {
                left.SetValue(null);
                displaced.m_equipped = false;
                Disable("Humanoid.SetupEquipment is not where it used to be");
                return;
            }

            // GetValue invokes the private method; its return value is ignored.
            setup.GetValue();
            Equipment.Invalidate();
            Offhand.Invalidate();

            Log.Debug("Dual wield: " + displaced.m_shared.m_name + " moved to the offhand.");
        }

        /// <summary>The heaviest melee weapon in the inventory other than the one just equipped.</summary>
        private static ItemDrop.ItemData FindDisplacedWeapon(Player player, ItemDrop.ItemData justEquipped)
        {
            var items = player.GetInventory()?.GetAllItems();
            if (items == null) return null;

            ItemDrop.ItemData best = null;
            // Starting at -1 lets a weapon with weight 0 still be chosen.
            float bestWeight = -1f;

            foreach (var it in items)
            {
                if (it == null || it.m_shared == null) continue;
                if (it == justEquipped || it.m_equipped) continue;
                if (it.m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon) continue;

                float w = it.GetWeight(it.m_stack); // the weight of the whole stack
                // Only a strictly heavier stack replaces the current best, so with weights 2, 3, 3
                // the first stack of weight 3 wins.
                if (w <= bestWeight) continue;

                bestWeight = w;
                best = it;
            }

            return best;
        }

        private static void Disable(string why)
        {
            _unavailable = true;
            Log.Warn("Dual wield turned itself off: " + why
                 + ". Everything else is unaffected; shields and torches in the offhand still work.");
        }
    }
}
