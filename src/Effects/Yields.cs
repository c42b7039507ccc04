/*
 * Grants extra drops from tree, ore, forage and kill sources, using percent chances read from
 * EffectAggregator. TriggerSources opens a source around a vanilla hit or interact call, and the
 * DropTable postfix reads that source and appends copies of rolled entries. Kill drops are boosted
 * by raising stack counts, but only when a Kill fired within the last second. Foraged items skip
 * drop lists and go straight into the inventory through OnPicked. Every item granted is added to
 * GrantedThisSession.
 */
using System.Collections.Generic;
using Seldenor.Config;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Effects
{
    /// <summary>
    /// EffectKind.YieldTreePct, YieldOrePct, YieldForagePct and
    /// YieldKillPct: a percent chance of extra drops from each source.
    ///
    /// <para>A source is opened around the game's own hit or interact call
    /// and read when the drop list is generated in the same frame.</para>
    ///
    /// <para>Extra drops are copies of entries already in the list, never
    /// new entries.</para>
    /// </summary>
    internal static class Yields
    {
        internal enum Source { None, Tree, Ore, Forage, Kill }

        private static Source _open = Source.None;

        /// <summary>
        /// Frame stamp of the last Open; Close sets it back to -1, which makes Active read as None.
        /// </summary>
        private static int _openedOnFrame = -1;

        /// <summary>
        /// A source opened on an earlier frame counts as closed, so drops generated on a later
        /// frame are never credited to it.
        /// </summary>
        internal static Source Active => _openedOnFrame == Time.frameCount ? _open : Source.None;

        internal static int GrantedThisSession { get; private set; }

        internal static void Open(Source source)
        {
            _open = source;
            _openedOnFrame = Time.frameCount;
        }

        internal static void Close()
        {
            _open = Source.None;
            _openedOnFrame = -1;
        }

        private static float ChanceFor(Source source)
        {
            switch (source)
            {
                case Source.Tree:   return EffectAggregator.Pct(EffectKind.YieldTreePct);
                case Source.Ore:    return EffectAggregator.Pct(EffectKind.YieldOrePct);
                case Source.Forage: return EffectAggregator.Pct(EffectKind.YieldForagePct);
                case Source.Kill:   return EffectAggregator.Pct(EffectKind.YieldKillPct);
                default:            return 0f;
            }
        }

        /// <summary>
        /// The chance is a percent and may be over 100: each full 100 is a sure extra and the rest
        /// is one random roll. A chance of 250 gives 2, plus a third half the time; 30 gives one
        /// extra 30% of the time; 0 or less gives none.
        /// </summary>
        internal static int ExtraFor(float chance)
        {
            if (chance <= 0f) return 0;
            int whole = (int)(chance / 100f);
            float rest = chance - whole * 100f;
            if (rest > 0f && Random.Range(0f, 100f) < rest) whole++;
            return whole;
        }

        /// <summary>
        /// Extra foraged items go straight into the inventory: the quantity
        /// is a count and the item is fixed.
        /// </summary>
        internal static void OnPicked(Player player, Pickable pickable)
        {
            if (player == null || pickable == null || pickable.m_itemPrefab == null) return;
            float chance = EffectAggregator.Pct(EffectKind.YieldForagePct);
            if (chance <= 0f) return;

            // Rolls once per unit picked, and an amount of zero or less still counts as one pick;
            // an amount of 3 at 50% gives 0 to 3 extras.
            int picks = pickable.m_amount > 0 ? pickable.m_amount : 1;
            int extra = 0;
            for (int i = 0; i < picks; i++) extra += ExtraFor(chance);
            if (extra == 0) return;

            Inventory inventory = player.GetInventory();
            if (inventory == null) return;
            if (!inventory.AddItem(pickable.m_itemPrefab, extra)) return;   // no room is not an error

            // Counted only after the inventory has accepted the items.
            GrantedThisSession += extra;
            Log.Debug($"Forage yield: {extra} extra from {pickable.m_itemPrefab.name}.");
        }

        [HarmonyLib.HarmonyPatch(typeof(DropTable), nameof(DropTable.GetDropList), new System.Type[] { })]
        internal static class DropListPatch
        {
            [HarmonyLib.HarmonyPostfix]
            private static void Postfix(List<GameObject> __result)
            {
                if (__result == null || __result.Count == 0) return;
                if (Active == Source.None) return;

                float chance = ChanceFor(Active);
                if (chance <= 0f) return;

                // An entry already present IS the outcome, so copying one is
                // right by construction. Only the original entries are rolled.
                int count = __result.Count;
                // The loop stops at the original count, so appended copies are never rolled
                // themselves: 2 entries at 150% add 1 or 2 copies each, 4 at most.
                for (int i = 0; i < count; i++)
                {
                    int extra = ExtraFor(chance);
                    for (int k = 0; k < extra; k++)
                    {
                        __result.Add(__result[i]);
                        GrantedThisSession++;
                    }
                }
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(CharacterDrop),
            nameof(CharacterDrop.GenerateDropList))]
        internal static class KillDropPatch
        {
            [HarmonyLib.HarmonyPostfix]
            private static void Postfix(List<KeyValuePair<GameObject, int>> __result)
            {
                if (__result == null || __result.Count == 0) return;

                // Only drops that follow a kill by the local player within
                // the last second.
                if (!Seldenor.Effects.TriggerBus.Within(
                        Seldenor.Effects.TriggerKind.Kill,
                        1f))
                    return;

                float chance = EffectAggregator.Pct(EffectKind.YieldKillPct);
                if (chance <= 0f) return;

                // Never add a new entry, only raise the count of one that is
                // already there.
                for (int i = 0; i < __result.Count; i++)
                {
                    KeyValuePair<GameObject, int> entry = __result[i];
                    // Null prefabs and empty stacks are left as they are and are not rolled.
                    if (entry.Key == null || entry.Value <= 0) continue;

                    int extra = 0;
                    // One roll per item already dropped.
                    for (int k = 0; k < entry.Value; k++) extra += ExtraFor(chance);
                    if (extra == 0) continue;

                    // KeyValuePair is immutable, so the entry is replaced in place with the raised
                    // count; a stack of 3 at 50% ends with 3 to 6 items.
                    __result[i] = new KeyValuePair<GameObject, int>(entry.Key, entry.Value + extra);
                    GrantedThisSession += extra;
                }
            }
        }
    }
}
