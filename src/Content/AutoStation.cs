/*
 * Automates a station on a timer: every ten seconds of real time, the owning client compares game
 * time with the last cycle time stored on the networked object. It then runs up to MaxCatchUp
 * cycles, each turning inputs from the top grid rows into outputs in the rows below, unless safe
 * mode refuses. All lasting state lives on the ZDO (last cycle, owed skill, latched bonuses), so
 * it survives changes of owner. Remember latches the creator's bonuses before cycling, and Bank
 * pays or defers skill afterwards. Tier, SecondsPerCycle, InputRows, SkillId and Chains are
 * configuration set by whoever adds the component.
 */
using System;
using System.Collections.Generic;
using Seldenor.Config;
using Seldenor.Effects;
using Seldenor.Kitchen;
using Seldenor.Progression;
using Seldenor.Safety;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Content
{
    // What makes it a chute rather than a printer: it only ever acts on
    // what is already in its inputs. Empty row, nothing happens.
    //
    // Catch-up is capped rather than refunded: a player who was gone a week
    // should find a suggestion, not six thousand sticks.
    //
    // WHOSE SKILL MAKES THE THING
    //
    // Reading the local player alone would pay whoever happens to own the
    // object right now, so the owner's bonus is LATCHED at a moment the
    // creator is the local player, and skill earned while someone else runs
    // the station is kept owing until the creator runs it again.
    class AutoStation : MonoBehaviour
    {
        internal const string LastCycleKey = "nsg.station.cycled";
        internal const string OwedKey      = "nsg.station.owed";
        internal const string BonusKey     = "nsg.station.bonus";
        internal const string RecipesKey   = "nsg.station.recipes";

        /// <summary>
        /// For example, at 600 seconds per cycle, three hours away is 10800 seconds, which would be
        /// 18 cycles; this caps it to 12.
        /// </summary>
        internal const int MaxCatchUp = 12;
        const float PollSeconds = 10f;

        internal StationTier Tier;
        internal float SecondsPerCycle = 600f;
        internal int InputRows = 2;
        internal string SkillId;                 // who is paid for this being run
        /// <summary>
        /// Tried in list order every cycle, so earlier chains get the first claim on the per-cycle
        /// recipe allowance.
        /// </summary>
        internal readonly List<ConversionDef> Chains = new List<ConversionDef>();

        ZNetView _nview;
        Container _container;
        float _poll;

        // Session-only - a check for the validation round, not saved state.
        internal static int CyclesThisSession { get; private set; }
        internal static void ResetForTests() { CyclesThisSession = 0; }

        /// <summary>
        /// If either component is missing, Run returns at once forever.
        /// </summary>
        void Awake()
        {
            _nview = GetComponent<ZNetView>();
            _container = GetComponent<Container>();
        }

        void Update()
        {
            // Not every frame. Ten seconds of real time is plenty slow against
            // a clock that moves hundreds of them per cycle.
            _poll += Time.deltaTime;
            if (_poll < PollSeconds) return;
            _poll = 0f;
            try { Run(); }
            catch (Exception e) { Log.Error("Automation station failed: " + e); }
        }

        void Run()
        {
            if (_nview == null || _container == null) return;
            if (!_nview.IsValid() || !_nview.IsOwner()) return;
            var zdo = _nview.GetZDO();
            if (zdo == null) return;

            // Game time in ticks. A zero result means there is no network yet, and the poll is
            // skipped.
            long now = ZNet.instance == null ? 0L : ZNet.instance.GetTime().Ticks;
            if (now == 0L) return;

            long last = zdo.GetLong(LastCycleKey, 0L);
            // The first sighting only stamps the time, so no cycles are owed for any time before
            // it.
            if (last == 0L) { zdo.Set(LastCycleKey, now); return; }

            // For example, 1500 seconds at 600 per cycle gives 2 cycles. The leftover 300 seconds
            // is dropped, because LastCycleKey is reset to now afterwards, and the same happens to
            // time spent with empty inputs.
            double elapsed = new TimeSpan(now - last).TotalSeconds;
            if (elapsed < SecondsPerCycle) return;

            int wanted = (int)(elapsed / SecondsPerCycle);
            if (wanted > MaxCatchUp) wanted = MaxCatchUp;

            // Safe mode converts nothing, and the time is not stamped either.
            if (!SafeMode.Allow("run a station's conversions")) return;

            // Latched before cycling so that this batch already uses the current bonus.
            Remember(zdo);

            int done = 0;
            for (int i = 0; i < wanted; i++)
            {
                if (!Cycle(zdo)) break;           // nothing to work with - so nothing will change
                done++;
            }

            zdo.Set(LastCycleKey, now);
            if (done > 0)
            {
                CyclesThisSession += done;
                Bank(zdo, done);
            }
        }

        /// <summary>
        /// Each chain whose input is present adds output and consumes one input, up to `recipes`
        /// chains per cycle. For example, a latched flat value of 2 allows three chains. The cycle
        /// reports success only if at least one chain ran.
        /// </summary>
        bool Cycle(ZDO zdo)
        {
            var inv = _container.GetInventory();
            if (inv == null) return false;
            // Recipes are read off the zdo, where Remember latched them.
            // Missing value = no bonus.
            int recipes = 1 + (int)zdo.GetFloat(RecipesKey, 0f);
            // Guards against a negative stored value pushing the count below one.
            if (recipes < 1) recipes = 1;

            int ran = 0;
            foreach (var conv in Chains)
            {
                if (ran >= recipes) break;
                var input = FindInInputRows(inv, conv.From);
                if (input == null) continue;
                var prefab = ObjectDB.instance == null ? null : ObjectDB.instance.GetItemPrefab(conv.To);
                if (prefab == null) continue;

                int yield = OutputFor(zdo);
                // Output is added, in the output rows, before input is removed, so when the output
                // cannot be added the input is left untouched.
                if (!AddToOutputRows(inv, prefab, yield)) continue;
                inv.RemoveOneItem(input);
                ran++;
            }
            return ran > 0;
        }

        /// <summary>
        /// Puts the output below the input rows: in the first slot there that is free or holds a
        /// stack of it with room for the whole amount.
        /// </summary>
        bool AddToOutputRows(Inventory inv, GameObject prefab, int amount)
        {
            var made = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            made.m_dropPrefab = prefab;
            made.m_stack = amount;
            for (int y = InputRows; y < _container.m_height; y++)
                for (int x = 0; x < _container.m_width; x++)
                {
                    var there = inv.GetItemAt(x, y);
                    if (there == null || (there.m_shared.m_name == made.m_shared.m_name && there.m_stack + amount <= there.m_shared.m_maxStackSize))
                        return inv.AddItem(made, amount, x, y);
                }
            return false;
        }

        /// <summary>
        /// For example, with a base stack of 4 and a bonus of 30, (int)(4 × 1.3) = 5. A bonus of 10
        /// gives (int)4.4 = 4. The result is never below the base stack.
        /// </summary>
        int OutputFor(ZDO zdo)
        {
            int baseStack = StationTiers.OutputStack(Tier);
            float bonus = zdo.GetFloat(BonusKey, 0f);
            if (bonus <= 0f) return baseStack;
            int grown = (int)(baseStack * (1f + bonus / 100f));
            return grown > baseStack ? grown : baseStack;
        }

        // Latch the owner's effect at a moment WE own for certain: this code
        // is already gated on IsOwner, and the local player must also be the
        // creator of this object, not a bystander standing near it.

        static void Remember(ZDO zdo)
        {
            // Only the creator's client writes these values. Any other owner cycles with whatever
            // the creator last stored, or with no bonus if nothing was ever stored.
            var local = Player.m_localPlayer;
            if (local == null) return;
            long creator = zdo.GetLong(ZDOVars.s_creator, 0L);
            if (creator == 0L || local.GetPlayerID() != creator) return;
            // Both values are stored as floats, and Cycle truncates the recipe value to an int.
            zdo.Set(BonusKey, EffectAggregator.Pct(EffectKind.StationOutputPct));
            zdo.Set(RecipesKey, EffectAggregator.Pct(EffectKind.StationRecipesFlat));
        }

        // Input rows are the first rows of the grid; everything below them is
        // output.
        ItemDrop.ItemData FindInInputRows(Inventory inventory, string prefabName)
        {
            // Returns the first match in GetAllItems order, which need not be grid order.
            var all = inventory.GetAllItems();
            if (all == null) return null;
            for (int i = 0; i < all.Count; i++)
            {
                var item = all[i];
                if (item == null || item.m_shared == null) continue;
                if (!IsInputSlot(item.m_gridPos.y, InputRows)) continue;
                if (!NameMatches(item, prefabName)) continue;
                return item;
            }
            return null;
        }

        /// <summary>
        /// With inputRows 2, rows 0 and 1 are inputs and row 2 onward is output; negative rows
        /// never count.
        /// </summary>
        internal static bool IsInputSlot(int row, int inputRows)
        {
            return row >= 0 && row < inputRows;
        }

        static bool NameMatches(ItemDrop.ItemData item, string prefabName)
        {
            // With a drop prefab stamp, the prefab's object name must match exactly.
            if (item.m_dropPrefab != null) return item.m_dropPrefab.name == prefabName;
            // Harness/headless items can arrive without the dropprefab stamp;
            // fall back to the shared name so the chain still works.
            var prefab = ObjectDB.instance == null ? null : ObjectDB.instance.GetItemPrefab(prefabName);
            var drop = prefab == null ? null : prefab.GetComponent<ItemDrop>();
            return drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null
                   && item.m_shared != null && drop.m_itemData.m_shared.m_name == item.m_shared.m_name;
        }

        /// <summary>
        /// Owed grows by the cycles just done. The creator's client pays the whole backlog at once:
        /// for example, 5 cycles owed from other owners plus 3 now raises the skill by 8. If
        /// SkillId is empty, the backlog is cleared without paying anything.
        /// </summary>
        void Bank(ZDO zdo, int cycles)
        {
            float owed = zdo.GetFloat(OwedKey, 0f) + cycles;

            var local = Player.m_localPlayer;
            long creator = zdo.GetLong(ZDOVars.s_creator, 0L);
            bool theirs = local != null && creator != 0L && local.GetPlayerID() == creator;

            if (theirs)
            {
                if (!string.IsNullOrEmpty(SkillId))
                    local.RaiseSkill(CustomSkills.TypeOf(SkillId), owed);
                zdo.Set(OwedKey, 0f);
            }
            else
            {
                zdo.Set(OwedKey, owed);
            }
        }
    }
}
