using System.Collections.Generic;
using HarmonyLib;
using Seldenor.Config;
using Seldenor.Util;

namespace Seldenor.Combat;

/// <summary>
/// Lets a second one-handed weapon occupy the game's offhand slot. After the local player
/// equips a one-handed weapon with an empty left hand, the heaviest unequipped one-handed
/// weapon carried goes into the left hand and SetupEquipment is run once.
/// </summary>
[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
internal static class DualWieldEquip
{
    /// <summary>Set once a field or method this relies on turns out to be missing.</summary>
    private static bool _unavailable;

    internal static bool Available => !_unavailable;

    [HarmonyPostfix]
    private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, bool __result)
    {
        if (_unavailable || !__result || item?.m_shared == null) return;
        if (!ModConfig.DualWieldEnabled.Value) return;

        Player player = __instance as Player;
        if (player == null || player != Player.m_localPlayer) return;

        if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon) return;
        if (Core.PerkState.Current.GetRank("dw1") <= 0) return;

        var traverse = Traverse.Create(player);
        Traverse left = traverse.Field("m_leftItem");
        if (!left.FieldExists()) { Disable("Humanoid.m_leftItem is not where it used to be"); return; }
        if (left.GetValue<ItemDrop.ItemData>() != null) return;

        // The heaviest one-handed weapon carried that is not the one just equipped goes into the left hand.
        ItemDrop.ItemData second = FindDisplacedWeapon(player, item);
        if (second == null) return;

        second.m_equipped = true;
        left.SetValue(second);

        Traverse setup = traverse.Method("SetupEquipment");
        if (!setup.MethodExists()) { left.SetValue(null); second.m_equipped = false; Disable("Humanoid.SetupEquipment is not where it used to be"); return; }

        setup.GetValue();
        Equipment.Invalidate();
        Offhand.Invalidate();
        Log.Debug($"Dual wield: {second.m_shared.m_name} moved to the offhand.");
    }

    private static ItemDrop.ItemData FindDisplacedWeapon(Player player, ItemDrop.ItemData justEquipped)
    {
        List<ItemDrop.ItemData> all = player.GetInventory()?.GetAllItems();
        if (all == null) return null;

        ItemDrop.ItemData best = null;
        float weight = -1f;

        foreach (ItemDrop.ItemData candidate in all)
        {
            if (candidate?.m_shared == null || candidate == justEquipped || candidate.m_equipped) continue;
            if (candidate.m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon) continue;

            float w = candidate.GetWeight(candidate.m_stack);
            if (w <= weight) continue;
            weight = w;
            best = candidate;
        }

        return best;
    }

    private static void Disable(string why)
    {
        _unavailable = true;
        Log.Warn($"Dual wield turned itself off: {why}. Everything else is unaffected; shields and torches in the offhand still work.");
    }
}

/// <summary>
/// Block power, deflection and the parry window, each widened by the matching perk effect
/// for the local player's items.
/// </summary>
internal static class Guard
{
    /// <summary>
    /// Makes one hit unblockable with the given chance in percent. A chance of 100 or more
    /// needs no roll.
    /// </summary>
    internal static void ApplyUnblockable(HitData hit, float chance)
    {
        if (hit == null || chance <= 0f) return;
        if (chance < 100f && UnityEngine.Random.Range(0f, 100f) >= chance) return;
        hit.m_blockable = false;
    }

    /// <summary>Set once the parry window cannot be read or widened.</summary>
    private static bool _windowUnavailable;

    internal static bool ParryWindowAvailable => !_windowUnavailable;

    /// <summary>The local player's offhand item or current weapon.</summary>
    private static bool IsOurs(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        Player player = Player.m_localPlayer;
        if (player == null) return false;
        return item == Offhand.ItemOf(player) || item == player.GetCurrentWeapon();
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBlockPower),
        new[] { typeof(int), typeof(float) })]
    internal static class BlockPowerPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            if (__result <= 0f) return;

            float pct = Effects.EffectAggregator.Pct(Effects.EffectKind.BlockPowerPct);
            if (pct == 0f || !IsOurs(__instance)) return;

            float v = __result * (1f + pct / 100f);
            __result = v < 0f ? 0f : v;
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDeflectionForce),
        new[] { typeof(int) })]
    internal static class DeflectionPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            if (__result <= 0f) return;

            float pct = Effects.EffectAggregator.Pct(Effects.EffectKind.DeflectionPct);
            if (pct == 0f || !IsOurs(__instance)) return;

            float v = __result * (1f + pct / 100f);
            __result = v < 0f ? 0f : v;
        }
    }

    [HarmonyPatch(typeof(Humanoid), "BlockAttack",
        new[] { typeof(HitData), typeof(Character) })]
    internal static class ParryWindowPatch
    {
        [HarmonyPrefix, HarmonyPriority(Priority.First)]
        private static void Prefix(Humanoid __instance)
        {
            if (_windowUnavailable) return;

            Player player = __instance as Player;
            if (player == null || player != Player.m_localPlayer) return;

            float pct = Effects.EffectAggregator.Pct(Effects.EffectKind.ParryWindowPct);
            if (pct <= 0f) return;

            if (_interval < 0f && !ReadInterval()) return;

            var timer = Traverse.Create(player).Field<float>("m_blockTimer");
            float held = timer.Value;
            if (held < 0f || held <= _interval) return;     // no hit yet, or already inside the window

            // Inside the widened window: reset the timer so the block counts as a parry.
            if (held <= _interval * (1f + pct / 100f))
                timer.Value = 0f;
        }

        /// <summary>
        /// The window's length, read from Humanoid.m_perfectBlockInterval through Traverse.
        /// A missing or non-positive value turns the widening off and says so.
        /// </summary>
        private static bool ReadInterval()
        {
            Traverse field = Traverse.Create(typeof(Humanoid)).Field("m_perfectBlockInterval");
            if (!field.FieldExists()) { Disable("Humanoid.m_perfectBlockInterval is not where it used to be"); return false; }

            _interval = field.GetValue<float>();
            if (_interval > 0f) return true;

            _windowUnavailable = true;
            Log.Warn($"Parry window widening turned itself off: the game reports a parry window of {_interval}, which cannot be widened.");
            return false;
        }

        private static void Disable(string why)
        {
            _windowUnavailable = true;
            Log.Warn($"Parry window widening turned itself off: {why}. Every other block perk is unaffected.");
        }

        private static float _interval = -1f;
    }
}
