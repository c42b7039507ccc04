/*
 * Listens on TriggerBus and, for each fired kind, walks the local player's allocated perks for
 * effect rows bound to that kind. A row's payload fires once its skill filter, its every-N count,
 * its conditions and its chance all pass. A payload either grants a stack in TimedBuffs or
 * restores health, stamina or eitr directly. Init must run before any trigger is handled, and
 * Reset starts counters, buff stacks and bus history again.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Util;

namespace Seldenor.Effects
{
    /// <summary>
    /// Consumes the <see cref="EffectSpec"/>s the trigger sheets added, firing
    /// their payloads when the <see cref="TriggerBus"/> says the moment came and
    /// the other conditions still hold.
    /// </summary>
    internal static class TriggerRuntime
    {
        /// <summary>Trigger counts kept per effect row, keyed by node id and row index. Cleared on a new character, see Reset.</summary>
        private static readonly Dictionary<string, int> Counters = new Dictionary<string, int>();

        /// <summary>
        /// Guards Init and Shutdown so the listener is added or removed only once.
        /// </summary>
        private static bool _subscribed;

        internal static void Init()
        {
            if (_subscribed) return;

            TriggerBus.Subscribe(OnTrigger);
            _subscribed = true;
        }

        internal static void Shutdown()
        {
            if (!_subscribed) return;

            TriggerBus.Unsubscribe(OnTrigger);
            _subscribed = false;
            // Shutdown clears the counters but leaves TimedBuffs and the bus history as they are.
            Counters.Clear();
        }

        /// <summary>A new character: every counter and stack starts again.</summary>
        internal static void Reset()
        {
            Counters.Clear();
            TimedBuffs.Clear();
            TriggerBus.Reset();
        }

        private static void OnTrigger(TriggerKind kind, TriggerContext context)
        {
            PerkState state = PerkState.Current;
            // Nothing fires until PerkState reports ready and a local player exists.
            if (state == null || !state.Ready) return;

            Player player = Player.m_localPlayer;
            if (player == null) return;

            foreach (KeyValuePair<string, int> pair in state.Allocated)
            {
                int rank = pair.Value;
                if (rank <= 0) continue;

                PerkNode node = PerkDatabase.Node(pair.Key);
                if (node?.Effects == null) continue;

                for (int index = 0; index < node.Effects.Count; index++)
                {
                    EffectSpec spec = node.Effects[index];
                    if (spec.IsPending || spec.Trigger != kind) continue;

                    // A row bound to a skill fires only when the trigger context names that skill.
                    // A row set to None accepts any skill.
                    if (spec.TriggerSkill != Skills.SkillType.None && spec.TriggerSkill != context.Skill) continue;

                    // The key pairs the node id with the row index, so "sw2#1" is the second row
                    // of node sw2. It names both the row's counter and its TimedBuffs entry.
                    string key = node.Id + "#" + index;

                    if (spec.TriggerEvery > 1)
                    {
                        // The counter advances before conditions and chance are checked. With an
                        // every of 3, the row tries on the 3rd, 6th and 9th fire, whether or not
                        // the earlier tries passed.
                        Counters.TryGetValue(key, out int seen);
                        seen++;
                        Counters[key] = seen;
                        if (seen % spec.TriggerEvery != 0) continue;
                    }

                    if (!Conditions.Holds(spec, player)) continue;
                    // Random.value lies between 0 and 1. With a chance of 25, the row passes when
                    // the roll times 100 is at most 25. A chance of zero or less skips the roll
                    // altogether.
                    if (spec.TriggerChance > 0f && UnityEngine.Random.value * 100f > spec.TriggerChance) continue;

                    Apply(spec, key, node.Id, spec.ValueAt(rank), player);
                }
            }
        }

        private static void Apply(EffectSpec spec, string key, string nodeId, float value, Player player)
        {
            // A row whose tier value is zero at this rank does nothing.
            if (value == 0f) return;

            switch (spec.Payload)
            {
                case TriggerPayload.Buff:
                    // The rank's tier value becomes the per-stack amount of the buff.
                    TimedBuffs.Grant(key, nodeId, spec.Kind, spec.Skill, spec.AppliesToAllSkills,
                        value, spec.TriggerMaxStacks, spec.TriggerDuration);
                    break;
                case TriggerPayload.Health:       player.Heal(value, showText: true); break;
                case TriggerPayload.Stamina:      player.AddStamina(value); break;
                case TriggerPayload.Eitr:         player.AddEitr(value); break;
                // Percent payloads scale the player's maximum: a value of 10 with 200 maximum
                // health heals 20.
                case TriggerPayload.HealthPct:    player.Heal(player.GetMaxHealth() * value / 100f, showText: true); break;
                case TriggerPayload.StaminaPct:   player.AddStamina(player.GetMaxStamina() * value / 100f); break;
                case TriggerPayload.EitrPct:      player.AddEitr(player.GetMaxEitr() * value / 100f); break;
            }
        }

        /// <summary>Number of perks holding at least one trigger row.</summary>
        internal static int TriggeredPerkCount
        {
            get
            {
                int count = 0;
                foreach (PerkTree tree in PerkDatabase.Trees.Values)
                {
                    foreach (PerkNode node in tree.Nodes)
                    {
                        if (node.Effects == null) continue;

                        foreach (EffectSpec spec in node.Effects)
                        {
                            if (!spec.IsPending && spec.HasTrigger)
                            {
                                count++;
                                // The loop breaks after the first trigger row, so each node is
                                // counted once.
                                break;
                            }
                        }
                    }
                }

                return count;
            }
        }
    }
}
