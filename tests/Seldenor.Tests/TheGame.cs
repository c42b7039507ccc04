using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seldenor.Tests
{
    /// <summary>
    /// The game as the host starts it, once per test run: the plug-in's Awake, the scene, the object
    /// database and the local player. Run types lines as a user would and returns what they printed
    /// (console and log alike).
    /// </summary>
    internal static class TheGame
    {
        private static bool _started;

        internal static string DataDir { get; private set; }
        internal static string StartOutput { get; private set; }

        /// <summary>The fingerprint a start's log line gives ("185n/39t/hash"), in the words the commands print it.</summary>
        internal static string Fingerprint(string startOutput)
        {
            var m = System.Text.RegularExpressions.Regex.Match(startOutput, @"Perk database fingerprint (\d+)n/(\d+)t/(\w+)\.");
            return $"{m.Groups[1]} nodes across {m.Groups[2]} trees ({m.Groups[3]})";
        }

        internal static void Start()
        {
            if (_started) return;
            _started = true;
            DataDir = Path.Combine(Path.GetTempPath(), "seldenor-tests-" + Guid.NewGuid().ToString("N"));
            StartOutput = Capture(() => Host.Game.Start(DataDir));
            Capture(() => Host.Game.Run("wait 0.3"));
            s_start = new Snapshot();
        }

        private static Snapshot s_start;

        /// <summary>
        /// Puts the shared game back as it was just after the start, so no test finds what another left:
        /// the panel shut, no creature, other player or placed piece in the world (hit and casts take the nearest one),
        /// bare hands and an empty inventory, the perk record (ranks, marks, prestige, styles, respec points),
        /// skill levels and the plug-in's settings as they were, no server joined, the player home, whole, unblocking, standing,
        /// without status effects, power or ability cooldowns, and any attack string or kata lapsed.
        /// </summary>
        internal static void Clean()
        {
            Start();
            Capture(() =>
            {
                if (Seldenor.UI.PerkPanel.IsOpen) Host.Game.Run("press Escape");
                s_start.Restore();
                Host.Game.Run("wait 2"); // strings, katas and timed buffs lapse; the perk effects rebuild
                s_start.RestoreBody();
            });
        }

        /// <summary>What the tests may change, as the start left it.</summary>
        private sealed class Snapshot
        {
            private readonly Vector3 _position;
            private readonly Quaternion _rotation;
            private readonly StatusEffect _power;
            private readonly Dictionary<Skills.SkillType, (float level, float accumulator)> _skills;
            private readonly Dictionary<string, float> _highWater;
            private readonly Dictionary<string, int> _allocated;
            private readonly Dictionary<string, int> _prestige;
            private readonly Dictionary<string, Seldenor.Styles.AttackStyle> _styles;
            private readonly int _respec;
            private readonly HashSet<GameObject> _world;
            private readonly List<(BepInEx.Configuration.ConfigEntryBase entry, PropertyInfo value, object was)> _config;

            internal Snapshot()
            {
                Player p = Player;
                _position = p.transform.position;
                _rotation = p.transform.rotation;
                _power = p.m_guardianPower;
                _skills = p.GetSkills().GetSkillList().ToDictionary(s => s.m_info.m_skill, s => (s.m_level, s.m_accumulator));
                var state = Seldenor.Core.PerkState.Current;
                _highWater = new Dictionary<string, float>(state.HighWater, StringComparer.OrdinalIgnoreCase);
                _allocated = new Dictionary<string, int>(state.Allocated, StringComparer.OrdinalIgnoreCase);
                _prestige = new Dictionary<string, int>(state.Prestige, StringComparer.OrdinalIgnoreCase);
                _styles = new Dictionary<string, Seldenor.Styles.AttackStyle>(state.Styles, StringComparer.OrdinalIgnoreCase);
                _respec = state.RespecPoints;
                _world = new HashSet<GameObject>(UnityEngine.Object.FindObjectsOfType<ZNetView>().Select(v => v.gameObject));
                _config = ConfigEntries().Distinct().Select(e =>
                {
                    PropertyInfo value = e.GetType().GetProperty("Value");
                    return (e, value, value.GetValue(e));
                }).ToList();
            }

            /// <summary>Every setting the plug-in binds: the static entries of its classes.</summary>
            private static IEnumerable<BepInEx.Configuration.ConfigEntryBase> ConfigEntries()
            {
                foreach (Type type in typeof(Seldenor.Plugin).Assembly.GetTypes())
                {
                    if (type.IsGenericTypeDefinition) continue;
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        if (typeof(BepInEx.Configuration.ConfigEntryBase).IsAssignableFrom(field.FieldType)
                            && field.GetValue(null) is BepInEx.Configuration.ConfigEntryBase entry)
                            yield return entry;
                }
            }

            internal void Restore()
            {
                Player p = Player;
                // Creatures, other players and placed pieces (stations, barrels, ...) the tests added.
                foreach (Character c in Character.GetAllCharacters().ToArray())
                    if (c != p) UnityEngine.Object.Destroy(c.gameObject);
                foreach (ZNetView view in UnityEngine.Object.FindObjectsOfType<ZNetView>())
                    if (view && view.transform.parent == null && view.gameObject != p.gameObject && !_world.Contains(view.gameObject))
                        UnityEngine.Object.Destroy(view.gameObject);

                Inventory inventory = p.GetInventory();
                foreach (var item in inventory.GetAllItems().ToList())
                    if (item.m_equipped) p.UnequipItem(item, false);
                foreach (var item in inventory.GetAllItems().ToList())
                    inventory.RemoveItem(item);

                foreach (var (entry, value, was) in _config)
                    if (!Equals(value.GetValue(entry), was)) value.SetValue(entry, was);

                var state = Seldenor.Core.PerkState.Current;
                Refill(state.HighWater, _highWater);
                Refill(state.Allocated, _allocated);
                Refill(state.Prestige, _prestige);
                Refill(state.Styles, _styles);
                state.RespecPoints = _respec;

                foreach (Skills.Skill skill in p.GetSkills().GetSkillList())
                {
                    _skills.TryGetValue(skill.m_info.m_skill, out var was);
                    skill.m_level = was.level;
                    skill.m_accumulator = was.accumulator;
                }
                Seldenor.Effects.EffectAggregator.Rebuild(state, p);

                foreach (StatusEffect se in p.GetSEMan().GetStatusEffects().ToList())
                    if (se.name != Seldenor.Effects.SE_Seldenor.EffectName) p.GetSEMan().RemoveStatusEffect(se.NameHash(), true);
                ZNet.instance.m_isServer = true;
                p.m_guardianPower = _power;
                p.m_guardianPowerCooldown = 0f;
                Seldenor.Martial.AbilityInput.Reset();
                RestoreBody();
            }

            internal void RestoreBody()
            {
                Player p = Player;
                p.transform.position = _position;
                p.transform.rotation = _rotation;
                p.SetBlocking(false);
                p.SetCrouch(false);
                p.SetHealth(p.GetMaxHealth());
                p.AddStamina(p.GetMaxStamina());
                p.AddEitr(p.GetMaxEitr());
            }

            private static void Refill<T>(Dictionary<string, T> into, Dictionary<string, T> from)
            {
                into.Clear();
                foreach (var pair in from) into[pair.Key] = pair.Value;
            }
        }

        internal static string Run(params string[] lines)
        {
            Start();
            return Capture(() =>
            {
                foreach (string line in lines) Host.Game.Run(line);
            });
        }

        internal static Player Player
        {
            get { Start(); return Player.m_localPlayer; }
        }

        internal static string Capture(Action action)
        {
            var writer = new StringWriter();
            TextWriter oldOut = System.Console.Out, oldErr = System.Console.Error;
            System.Console.SetOut(writer);
            System.Console.SetError(writer);
            try { action(); }
            finally
            {
                System.Console.SetOut(oldOut);
                System.Console.SetError(oldErr);
            }
            return writer.ToString();
        }
    }
}

namespace Seldenor.Tests
{
    /// <summary>Runs <see cref="TheGame.Clean"/> before and after each test of the class (or method) it marks.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    internal sealed class CleanGameAttribute : BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest) => TheGame.Clean();

        public override void After(MethodInfo methodUnderTest) => TheGame.Clean();
    }
}
