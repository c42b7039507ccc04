using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Util;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace Seldenor.Effects.Handlers
{
    /// <summary>
    /// Registers the combat handlers, plus the small per target hit counter
    /// and the shared combo counter they use.
    /// </summary>
    internal static class Handlers
    {
        internal static void RegisterAll()
        {
            DamageOverTime.Init();

            // AX-5 The Long Haul: axes are spared durability while chopping.
            PerkHandlerRegistry.Register(new LongHaulHandler());

            // AX-4 Lodged Deep: axe hits bleed the target.
            PerkHandlerRegistry.Register(new LodgedDeepHandler());

            // SW-2 Blood Groove: sword hits bleed, more at higher ranks.
            PerkHandlerRegistry.Register(new BloodGrooveHandler());

            // SW-4 Red Harvest: the sword strikes a bleeding target for more.
            PerkHandlerRegistry.Register(new RedHarvestHandler());

            // SW-11 Blood Debt: a share of the bleed damage returns as HP.
            PerkHandlerRegistry.Register(new BloodDebtHandler());

            // SW-12 Nine Cuts: every ninth sword hit drains the bleed.
            PerkHandlerRegistry.Register(new NineCutsHandler());

            // UW-2 Three Count: every third punch hits harder.
            PerkHandlerRegistry.Register(new ThreeCountHandler());

            // UW-5 Jaw Work: punches stagger more.
            PerkHandlerRegistry.Register(new JawWorkHandler());

            // UW-7 The Bone Setter: a share of the target's armour is added to the punch.
            PerkHandlerRegistry.Register(new BoneSetterHandler());

            // UW-10 Follow-Through: the fourth punch of a run hits harder.
            PerkHandlerRegistry.Register(new FollowThroughHandler());

            // AX-9 Executioner: axe hits on a staggering target deal more.
            PerkHandlerRegistry.Register(new ExecutionerHandler());

            // KN-5 Venom Work: every knife hit poisons the target.
            PerkHandlerRegistry.Register(new VenomWorkHandler());

            // CL-5 Shockwave: part of the blow lands on characters near the target.
            PerkHandlerRegistry.Register(new ShockwaveHandler());
        }
    }

    /// <summary>
    /// Small per target hit counter for the every N hits mechanics. Counts
    /// how many times a given character has been struck since the counter
    /// last passed its period (or was cleared), and reports when a hit
    /// completes a cycle.
    /// </summary>
    internal sealed class HitCounter
    {
        private readonly int _period;

        private readonly float _forgetAfter;

        private float _lastSweep;

        private readonly System.Collections.Generic.Dictionary<int, Entry> _counts
            = new System.Collections.Generic.Dictionary<int, Entry>();

        internal HitCounter(int period, float forgetAfter = 20f)
        {
            _period = Mathf.Max(1, period);
            _forgetAfter = forgetAfter;
        }

        /// <summary>
        /// Records a hit on the target. Returns true when this hit is the
        /// one the period falls on (and resets the cycle).
        /// </summary>
        internal bool Advance(Character target)
        {
            if (target == null) return false;

            Sweep();

            int id = target.GetInstanceID();
            float now = Time.time;

            if (!_counts.TryGetValue(id, out Entry entry))
            {
                entry = new Entry();
                _counts[id] = entry;
            }

            if (now - entry.LastHit > _forgetAfter)
            {
                entry.Count = 0;
            }

            entry.LastHit = now;
            entry.Count++;

            if (entry.Count < _period) return false;

            entry.Count = 0;
            return true;
        }

        internal void Clear() => _counts.Clear();

        private sealed class Entry
        {
            internal int Count;
            internal float LastHit;
        }

        private void Sweep()
        {
            float now = Time.time;
            if (now - _lastSweep < 30f) return;

            _lastSweep = now;

            System.Collections.Generic.List<int> drop = null;
            foreach (var pair in _counts)
            {
                if (now - pair.Value.LastHit > _forgetAfter)
                {
                    drop ??= new System.Collections.Generic.List<int>();
                    drop.Add(pair.Key);
                }
            }

            if (drop == null) return;

            foreach (int key in drop) _counts.Remove(key);
        }
    }

    /// <summary>
    /// Shared combo counter for the rhythm sequences. Advances on every
    /// swing of the same skill and resets after a gap long enough to mean
    /// the player has stepped back, or when the skill changes.
    /// </summary>
    internal static class ComboCounter
    {
        private const float BreakAfter = 1.6f;

        private static float _lastHit = -99f;

        private static Skills.SkillType _skill = Skills.SkillType.None;

        private static int _count;

        internal static int Advance(Skills.SkillType skill)
        {
            float now = Time.time;

            if (now - _lastHit > BreakAfter || skill != _skill)
            {
                _count = 0;
            }

            _skill = skill;
            _lastHit = now;
            _count++;
            return _count;
        }

        internal static int Current => Time.time - _lastHit > BreakAfter ? 0 : _count;

        internal static void Reset()
        {
            _count = 0;
            _lastHit = -99f;
            _skill = Skills.SkillType.None;
        }
    }
}
