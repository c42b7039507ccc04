using System.Collections.Generic;
using Seldenor.Auras;
using Seldenor.Combat;
using Seldenor.Core;
using Seldenor.Emotes;
using Seldenor.Progression;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Effects
{
    /// <summary>
    /// Updates allocated perk ranks every tick and keeps the aggregated bonus
    /// totals current. The perk status effect is attached to the player so
    /// the game knows it is there; the bonuses themselves come from the
    /// aggregated totals and the registered handlers.
    /// </summary>
    static class PerkEffectDriver
    {
        private const float TickInterval = 0.25f;

        private static float _timer;
        private static SE_Seldenor _prototype;
        private static int _nameHash;

        /// <summary>Creates the perk status effect prototype and subscribes
        /// to allocation changes.</summary>
        internal static void Init()
        {
            _prototype = SE_Seldenor.Create();
            _nameHash = "SE_Seldenor".GetStableHashCode();
            // Any allocation change refreshes the aggregate at once rather
            // than waiting for the next quarter-second tick.
            PerkEvents.AllocationChanged += OnAllocationChanged;
            TriggerRuntime.Init();
            Log.Debug("Perk status effect prototype created.");
        }

        /// <summary>Drops every registration made in an earlier load, so a
        /// reload in the same process does not leave each event firing
        /// twice.</summary>
        internal static void Forget()
        {
            PerkEvents.AllocationChanged -= OnAllocationChanged;
            PerkHandlerRegistry.Clear();
            TriggerRuntime.Shutdown();
            _timer = 0f;
        }

        internal static void Tick(Player player)
        {
            if (_prototype == null)
            {
                return;
            }
            _timer += Time.deltaTime;
            if (_timer < TickInterval)
            {
                return;
            }
            float elapsed = _timer;
            _timer = 0f;

            PerkState state = PerkState.Current;
            if (!state.Ready)
            {
                return;
            }

            SEMan man = player.GetSEMan();
            if (man == null) { return; }
            StatusEffect existing = man.GetStatusEffect(_nameHash);
            if (existing == null)
            {
                man.AddStatusEffect(_prototype);
                Log.Debug("Perk status effect attached.");
            }

            Conditions.Tick(player, elapsed);
            AuraBroadcast.Tick(player, elapsed);
            AuraReceiver.Tick(player, elapsed);
            GuardianPowers.Tick(player, elapsed);
            EffectAggregator.Rebuild(state, player);
            DatabaseGuard.Check();
            Emotes.Emotes.Tick(TickInterval);
            PerkHandlerRegistry.Tick(player, state, elapsed);
        }

        /// <summary>Called when the player changes (load, respawn).</summary>
        internal static void OnCharacterChanged()
        {
            TriggerRuntime.Reset();
            Conditions.Reset();
            AuraBroadcast.Reset();
            AuraReceiver.Reset();
            OffhandStrike.Reset();
            AttackStringDriver.Reset();
            Equipment.Invalidate();
            Offhand.Invalidate();
            GuardianPowers.Reset();
        }

        /// <summary>
        /// When a rank is spent or refunded, refreshes the aggregates before
        /// anything else reads them, so damage, speed and armour numbers are
        /// consistent within the same frame instead of up to a quarter of a
        /// second late.
        /// </summary>
        private static void OnAllocationChanged()
        {
            PerkState state = PerkState.Current;
            // Handlers are brought in line with the new ranks first.
            PerkHandlerRegistry.Sync(state);
            // A refunded node's timed effects are dropped here rather than
            // left running until they end.
            foreach (KeyValuePair<string, int> entry in state.Allocated)
            {
                if (entry.Value <= 0) { TimedBuffs.ClearNode(entry.Key); }
            }
            EffectAggregator.Rebuild(state, Player.m_localPlayer);
        }
    }
}
