/*
 * Reads two hotkeys each frame to select and fire active abilities. On each use the ability list
 * is rebuilt from AbilityLibrary, keeping only abilities whose perk has a rank above zero.
 * _selected indexes into that list. Firing goes through KataRunner.Advance and
 * MartialStrike.Resolve. A per-ability ready time in ReadyAt enforces cooldowns, and Reset clears
 * both the selection and the cooldowns. Tick does nothing until Bind has run.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Seldenor.UI;
using UnityEngine;

namespace Seldenor.Martial
{
    /// <summary>
    /// Use the selected ACTIVE ABILITY, and cycle which one you have
    /// selected.
    ///
    /// <para>Which abilities there are depends on <b>what you have
    /// bought</b>: the cycle only walks the ones whose perk you have
    /// unlocked, and until you have bought one there is nothing to use.</para>
    /// </summary>
    internal static class AbilityInput
    {
        internal static ConfigEntry<KeyboardShortcut> UseKey;

        internal static ConfigEntry<KeyboardShortcut> CycleKey;

        /// <summary>
        /// An index into the owned list as rebuilt on each read, not an ability id, so after perks
        /// change it can point at a different ability.
        /// </summary>
        private static int _selected;

        /// <summary>
        /// Maps ability Id to the Time.time at which the ability may be used again; a missing entry
        /// means it is ready.
        /// </summary>
        private static readonly Dictionary<string, float> ReadyAt
            = new Dictionary<string, float>(StringComparer.Ordinal);

        internal static void Bind(ConfigFile config)
        {
            UseKey = config.Bind("Martial Arts", "AbilityKey",
                new KeyboardShortcut(KeyCode.V),
                "Uses your selected active ability. Which abilities you have depends on which perks " +
                "you bought.");
            CycleKey = config.Bind("Martial Arts", "AbilityCycleKey",
                new KeyboardShortcut(KeyCode.B),
                "Selects the next active ability you own.");
        }

        /// <summary>
        /// Clears every cooldown and the selection, so nothing carries over
        /// from one character to the next.
        /// </summary>
        internal static void Reset()
        {
            ReadyAt.Clear();
            _selected = 0;
        }

        /// <summary>Seconds until <paramref name="ability"/> is ready; 0 when
        /// it is. Never negative.</summary>
        internal static float Remaining(Kata ability)
        {
            if (ability == null) return 0f;
            if (!ReadyAt.TryGetValue(ability.Id, out float ready)) return 0f;
            // A cooldown of 18 set at time 100 gives a ready time of 118; at time 110 this returns
            // 8, and at 120 it returns 0.
            float left = ready - Time.time;
            return left > 0f ? left : 0f;
        }

        /// <summary>
        /// The ability the use-key acts on, or null when you own none.
        ///
        /// <para>Clamped on read because the list of owned abilities can
        /// change under a selection that is now out of range.</para>
        /// </summary>
        internal static Kata Selected(Player player)
        {
            List<Kata> owned = AbilityLibrary.Available(v => Unlocked(v));
            if (owned.Count == 0) return null;
            // An out-of-range index goes back to the first owned ability, not the last: with 2
            // owned and _selected at 3, the first is chosen.
            if (_selected >= owned.Count) _selected = 0;
            return owned[_selected];
        }

        internal static void Tick(Player player)
        {
            // The keys are null until Bind has run.
            if (UseKey == null || CycleKey == null) return;

            if (player == null || player != Player.m_localPlayer) return;
            if (MartialInput.Enabled == null || !MartialInput.Enabled.Value) return;

            // No hotkey acts while the perk panel, console, text input or chat has focus.
            if (PerkPanel.IsOpen) return;
            if (Console.IsVisible() || TextInput.IsVisible()) return;
            if (Chat.instance != null && Chat.instance.HasFocus()) return;

            // A cycle press uses up the frame, so a use press in the same frame is ignored.
            if (CycleKey.Value.IsDown())
            {
                Cycle(player);
                return;
            }

            if (!UseKey.Value.IsDown()) return;

            Kata ability = Selected(player);
            if (ability == null)
            {
                player.Message(MessageHud.MessageType.Center, "No active abilities yet - they come from perks");
                return;
            }

            float wait = Remaining(ability);
            if (wait > 0f)
            {
                player.Message(MessageHud.MessageType.Center,
                    ability.Name + " in " + wait.ToString("0.0") + "s");
                return;
            }

            KataStep step = KataRunner.Advance(player, ability);
            // A null step resolves nothing and stores no cooldown.
            if (step == null) return;

            // The cooldown is stored only when KataRunner reports no active kata after the strike,
            // and it is counted from that moment.
            MartialStrike.Resolve(player, ability, step);

            // The cooldown starts when the ABILITY ends, not when the key is
            // pressed.
            if (KataRunner.Active == null)
                ReadyAt[ability.Id] = Time.time + ability.Cooldown;
        }

        private static void Cycle(Player player)
        {
            List<Kata> owned = AbilityLibrary.Available(v => Unlocked(v));
            if (owned.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, "No active abilities yet");
                return;
            }

            // Wraps around: with 3 owned and _selected at 2, the next press selects index 0.
            _selected = (_selected + 1) % owned.Count;
            player.Message(MessageHud.MessageType.Center, "Ready: " + owned[_selected].Name);
        }

        private static bool Unlocked(string perkId)
        {
            if (string.IsNullOrEmpty(perkId)) return false;
            // An ability is owned when its perk has any rank above zero in the current perk state;
            // a null or empty perk id never counts.
            return Core.PerkState.Current.GetRank(perkId) > 0;
        }
    }
}
