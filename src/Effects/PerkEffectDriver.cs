/*
 * Drives perk effects for the local player. Init builds the status effect prototype once and hooks
 * allocation changes. Tick, called with the player, batches frame time into quarter-second steps.
 * Each step re-attaches the status effect if it is missing, advances conditions, auras and
 * guardian powers, rebuilds the aggregated numbers and ticks per-perk handlers.
 * OnAllocationChanged re-syncs handlers and buffs at once rather than waiting for the next step,
 * and OnCharacterChanged clears per-character state.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Effects;

/// <summary>
/// Keeps the Seldenor status effect attached to the local player and rebuilds it when perks
/// change.
/// </summary>
internal static class PerkEffectDriver
{
    private const float TickInterval = 0.25f;

    /// <summary>
    /// Frame time accumulated since the last step.
    /// </summary>
    private static float _timer;
    private static SE_Seldenor _prototype;
    private static int _nameHash;

    /// <summary>
    /// Creates the status effect prototype and subscribes to allocation changes.
    /// </summary>
    internal static void Init()
    {
        _prototype = SE_Seldenor.Create();
        _nameHash = SE_Seldenor.EffectName.GetStableHashCode();

        PerkEvents.AllocationChanged += OnAllocationChanged;

        TriggerRuntime.Init();

        Util.Log.Debug("Perk status effect prototype created.");
    }

    /// <summary>
    /// Unsubscribes and releases handler and trigger state.
    /// </summary>
    internal static void Forget()
    {
        PerkEvents.AllocationChanged -= OnAllocationChanged;
        PerkHandlerRegistry.Clear();
        TriggerRuntime.Shutdown();

        _timer = 0f;
    }

    internal static void Tick(Player player)
    {
        // Nothing runs until Init has created the prototype.
        if (_prototype == null)
        {
            return;
        }

        _timer += Time.deltaTime;
        if (_timer < TickInterval)
        {
            return;
        }

        // Elapsed is the real accumulated time, for example 0.27 seconds after a slow frame, not
        // the nominal 0.25.
        float elapsed = _timer;
        // The timer is reset before the readiness check, so a step skipped while perk state is not
        // ready is not retried on the next frame.
        _timer = 0f;

        PerkState state = PerkState.Current;
        if (!state.Ready)
        {
            return;
        }

        SEMan sem = player.GetSEMan();
        if (sem == null)
        {
            return;
        }

        // The effect is looked up by its name hash and re-added whenever it is missing, so it
        // returns within one step if it was removed.
        if (sem.GetStatusEffect(_nameHash) == null)
        {
            sem.AddStatusEffect(_prototype, false, 0, 0f, -1);
            Log.Debug("Perk status effect attached.");
        }

        // Condition, aura and guardian power state is advanced before EffectAggregator.Rebuild
        // runs in the same step.
        Conditions.Tick(player, elapsed);
        Auras.AuraBroadcast.Tick(player, elapsed);
        Auras.AuraReceiver.Tick(player, elapsed);
        Progression.GuardianPowers.Tick(player, elapsed);

        EffectAggregator.Rebuild(state, player);

        DatabaseGuard.Check();

        // Emotes receives the fixed interval rather than the measured elapsed time.
        Emotes.Emotes.Tick(TickInterval);

        PerkHandlerRegistry.Tick(player, state, elapsed);
    }

    internal static void OnCharacterChanged()
    {
        TriggerRuntime.Reset();
        Conditions.Reset();
        Auras.AuraBroadcast.Reset();
        Auras.AuraReceiver.Reset();
        Combat.OffhandStrike.Reset();
        Combat.AttackStringDriver.Reset();
        Util.Equipment.Invalidate();
        Combat.Offhand.Invalidate();
        Progression.GuardianPowers.Reset();
        Martial.AbilityInput.Reset();
    }

    private static void OnAllocationChanged()
    {
        PerkState state = PerkState.Current;

        // Handlers are synced first, so their activation and deactivation follow the new ranks
        // before buffs are cleared and the numbers rebuilt.
        PerkHandlerRegistry.Sync(state);

        // A respec must not leave an old perk's buffs running: SetRank drops rank-0 entries, so
        // every node now at rank 0 is cleared.
        foreach (PerkTree tree in PerkDatabase.Trees.Values)
        {
            foreach (PerkNode node in tree.Nodes)
            {
                if (state.GetRank(node.Id) <= 0)
                {
                    TimedBuffs.ClearNode(node.Id);
                }
            }
        }

        EffectAggregator.Rebuild(state, Player.m_localPlayer);
    }
}
