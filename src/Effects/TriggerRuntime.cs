/*
 * Listens on the trigger bus and pays out triggered perk effects to the local player. For each
 * firing, OnTrigger walks every allocated node's effects and keeps those whose trigger and skill
 * match and whose cadence, conditions and chance all pass. It then hands the rank's value to
 * Apply, which either grants a timed buff or restores health, stamina or eitr. Init and Shutdown
 * manage the single subscription, and Reset clears the per-character state held by cadence, buffs
 * and the bus.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using UnityEngine;

namespace Seldenor.Effects;

/// <summary>
/// Turns bus firings into payload on the local player. Every allocated rank's triggered
/// effects are walked per firing, ranks scale the payload, and the node is re-read live so a
/// respec ends it at once.
/// </summary>
internal static class TriggerRuntime
{
    /// <summary>
    /// Guards against subscribing twice if Init runs again.
    /// </summary>
    private static bool _subscribed;

    internal static void Init()
    {
        if (_subscribed)
        {
            return;
        }

        TriggerBus.Subscribe(OnTrigger);
        _subscribed = true;
    }

    internal static void Shutdown()
    {
        if (!_subscribed)
        {
            return;
        }

        TriggerBus.Unsubscribe(OnTrigger);
        _subscribed = false;
        // Buff stacks and bus history are left alone here; only Reset clears them.
        Cadence.Reset();
    }

    /// <summary>
    /// Drops state that must not leak between characters: cadence counters, live buff stacks
    /// and trigger history.
    /// </summary>
    /// <remarks>
    /// Called from <see cref="PerkEffectDriver.OnCharacterChanged"/>.
    /// </remarks>
    internal static void Reset()
    {
        Cadence.Reset();
        TimedBuffs.Clear();
        TriggerBus.Reset();
    }

    private static void OnTrigger(TriggerKind kind, TriggerContext context)
    {
        PerkState state = PerkState.Current;
        if (state == null || !state.Ready)
        {
            return;
        }

        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }

        // Allocations are re-read on every firing, so a node that is respecced away stops paying
        // out immediately.
        foreach (KeyValuePair<string, int> allocation in state.Allocated)
        {
            int rank = allocation.Value;
            if (rank <= 0)
            {
                continue;
            }

            PerkNode node = PerkDatabase.Node(allocation.Key);
            if (node?.Effects == null)
            {
                continue;
            }

            for (int i = 0; i < node.Effects.Count; i++)
            {
                EffectSpec spec = node.Effects[i];
                // Pending effects never fire.
                if (spec.IsPending || spec.Trigger != kind)
                {
                    continue;
                }

                // A trigger skill of None matches any context skill.
                if (spec.TriggerSkill != Skills.SkillType.None && spec.TriggerSkill != context.Skill)
                {
                    continue;
                }

                // The key joins node id and effect index, for example "nodeId#2". This gives each
                // effect its own cadence counter and its own buff stack in TimedBuffs.
                string cadenceKey = node.Id + "#" + i;
                // Cadence is only consulted when TriggerEvery is above 1.
                if (spec.TriggerEvery > 1 && !Cadence.Due(spec, cadenceKey, context))
                {
                    continue;
                }

                // Conditions are re-checked at fire time.
                if (!Conditions.Holds(spec, player))
                {
                    continue;
                }

                // A chance of zero or less always passes. At 25, the effect fires when
                // Random.value times 100 is at most 25, about one firing in four.
                if (spec.TriggerChance > 0f && Random.value * 100f > spec.TriggerChance)
                {
                    continue;
                }

                // The rank selects the value, so a higher rank scales the payload.
                Apply(spec, cadenceKey, node.Id, spec.ValueAt(rank), player);
            }
        }
    }

    private static void Apply(EffectSpec spec, string key, string nodeId, float value, Player player)
    {
        // A zero value does nothing, just as TimedBuffs.Grant refuses a zero value.
        if (value == 0f)
        {
            return;
        }

        switch (spec.Payload)
        {
            case TriggerPayload.Buff:
                TimedBuffs.Grant(key, nodeId, spec.Kind, spec.Skill, spec.AppliesToAllSkills,
                    value, spec.TriggerMaxStacks, spec.TriggerDuration);
                return;

            case TriggerPayload.Health:
                player.Heal(value, true);
                return;

            case TriggerPayload.Stamina:
                player.AddStamina(value);
                return;

            case TriggerPayload.Eitr:
                player.AddEitr(value);
                return;

            case TriggerPayload.HealthPct:
                // Percentage payloads scale the player's maximum: a value of 10 with 200 maximum
                // health heals 20.
                player.Heal(player.GetMaxHealth() * value / 100f, true);
                return;

            case TriggerPayload.StaminaPct:
                player.AddStamina(player.GetMaxStamina() * value / 100f);
                return;

            case TriggerPayload.EitrPct:
                player.AddEitr(player.GetMaxEitr() * value / 100f);
                return;
        }
    }

    /// <summary>
    /// Perks in the database carrying at least one triggered effect.
    /// </summary>
    internal static int TriggeredPerkCount
    {
        get
        {
            int count = 0;
            foreach (PerkTree tree in PerkDatabase.Trees.Values)
            {
                foreach (PerkNode node in tree.Nodes)
                {
                    if (node.Effects == null)
                    {
                        continue;
                    }

                    foreach (EffectSpec spec in node.Effects)
                    {
                        if (!spec.IsPending && spec.HasTrigger)
                        {
                            count++;
                            // The break counts each node once, however many triggered effects it
                            // carries.
                            break;
                        }
                    }
                }
            }

            return count;
        }
    }
}
