namespace Seldenor.Progression
{
    using System.Collections.Generic;

    using HarmonyLib;

    using Seldenor.Effects;
    using Seldenor.Util;

    using UnityEngine;

    /*
        Extra drops, as one family.

        Every source uses the same each-time model, granting whole items
        only. A chance over 100 always grants an extra - the integer part -
        and the remainder rolls, so "200%" means two extra items every time,
        and "50%" means an extra half the time.

        - TREES and ORE: while a damage call from the local player is open,
          each entry of DropTable.GetDropList rolls for extras.
        - FORAGE: extras are added to the player's inventory after a
          successful pick, one roll per portion.
        - KILLS: each stack in CharacterDrop.GenerateDropList rolls once per
          item, shortly after the local player's kill.
    */
    internal static class Yields
    {
        internal enum Source
        {
            None,
            /// <summary>A tree giving up logs and resin.</summary>
            Tree,
            /// <summary>Ore giving up its items.</summary>
            Ore,
            /// <summary>A harvestable item picked by the player.</summary>
            Forage,
            /// <summary>An enemy's kill drops.</summary>
            Kill,
        }

        private static Source _open;
        private static int _openedOnFrame = -1;

        internal static int GrantedThisSession { get; private set; }

        /// <summary>
        /// The yield source currently being harvested. Only valid on the
        /// frame that opened it, so a source left open earlier cannot grant
        /// another source's yield later.
        /// </summary>
        internal static Source Active => _openedOnFrame == Time.frameCount ? _open : Source.None;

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
                case Source.Tree:
                    return EffectAggregator.Pct(EffectKind.YieldTreePct);
                case Source.Ore:
                    return EffectAggregator.Pct(EffectKind.YieldOrePct);
                case Source.Forage:
                    return EffectAggregator.Pct(EffectKind.YieldForagePct);
                case Source.Kill:
                    return EffectAggregator.Pct(EffectKind.YieldKillPct);
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// The whole-item form of a chance: the integer part always, the
        /// remainder rolled.
        /// </summary>
        internal static int ExtraFor(float chance)
        {
            if (chance <= 0f)
            {
                return 0;
            }

            int whole = (int)(chance / 100f);
            float fraction = chance - (whole * 100f);

            if (fraction > 0f && Random.Range(0f, 100f) < fraction)
            {
                whole++;
            }

            return whole;
        }

        [HarmonyPatch(typeof(DropTable), nameof(DropTable.GetDropList), new System.Type[] { })]
        internal static class DropListPatch
        {
            [HarmonyPostfix]
            private static void Postfix(List<GameObject> __result)
            {
                if (__result == null || __result.Count == 0)
                {
                    return;
                }

                if (Active == Source.None)
                {
                    return;
                }

                float chance = ChanceFor(Active);
                if (chance <= 0f)
                {
                    return;
                }

                // Snapshot the count: appending inside the loop would keep
                // multiplying whatever the last roll granted.
                int original = __result.Count;

                for (int i = 0; i < original; i++)
                {
                    int extra = ExtraFor(chance);
                    for (int e = 0; e < extra; e++)
                    {
                        __result.Add(__result[i]);
                        GrantedThisSession++;
                    }
                }
            }
        }

        /// <summary>
        /// Kills. Each dropped stack rolls once per item, and the extras are
        /// added to that stack's count.
        /// </summary>
        [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
        internal static class KillDropPatch
        {
            [HarmonyPostfix]
            private static void Postfix(List<KeyValuePair<GameObject, int>> __result)
            {
                if (__result == null || __result.Count == 0)
                {
                    return;
                }

                if (!TriggerBus.Within(TriggerKind.Kill, 1f))
                {
                    return;
                }

                float chance = EffectAggregator.Pct(EffectKind.YieldKillPct);
                if (chance <= 0f)
                {
                    return;
                }

                for (int i = 0; i < __result.Count; i++)
                {
                    KeyValuePair<GameObject, int> drop = __result[i];

                    if (drop.Key == null || drop.Value <= 0)
                    {
                        continue;
                    }

                    // One roll per whole item dropped, the same each-time model
                    // as the other sources.
                    int granted = 0;

                    for (int r = 0; r < drop.Value; r++)
                    {
                        granted += ExtraFor(chance);
                    }

                    if (granted == 0)
                    {
                        continue;
                    }

                    __result[i] = new KeyValuePair<GameObject, int>(drop.Key, drop.Value + granted);
                    GrantedThisSession += granted;
                }
            }
        }

        /// <summary>
        /// Extra forage after a successful pick, added straight to the
        /// player's inventory.
        /// </summary>
        internal static void OnPicked(Player player, Pickable pickable)
        {
            if (player == null || pickable == null || pickable.m_itemPrefab == null)
            {
                return;
            }

            float chance = EffectAggregator.Pct(EffectKind.YieldForagePct);
            if (chance <= 0f)
            {
                return;
            }

            int extra = 0;

            // m_amount is portions, so each portion rolls.
            int portions = pickable.m_amount > 0 ? pickable.m_amount : 1;

            for (int portion = 0; portion < portions; portion++)
            {
                extra += ExtraFor(chance);
            }

            if (extra == 0)
            {
                return;
            }

            Inventory inventory = player.GetInventory();
            if (inventory == null)
            {
                return;
            }

            // Not granted when the inventory cannot take it.
            if (!inventory.AddItem(pickable.m_itemPrefab, extra))
            {
                return;
            }

            GrantedThisSession += extra;
            Log.Debug($"Forage yield: {extra} extra from {pickable.m_itemPrefab.name}.");
        }
    }
}
