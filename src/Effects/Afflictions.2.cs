using System;
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Effects
{
    /// <summary>
    /// Perk effects that are not numbers on a stat.
    ///
    /// A perk node can apply the game's own status effects to what the player
    /// hits, on a chance that grows with its rank. An effect whose name does
    /// not resolve is logged and skipped for the session.
    /// </summary>
    internal static class Afflictions
    {
        internal static int AppliedThisSession { get; private set; }
        internal static int ClauseCount { get; private set; }

        /// <summary>How many clauses could not be resolved.</summary>
        internal static int UnresolvedCount()
        {
            int count = 0;
            foreach (KeyValuePair<string, List<AfflictionSpec>> pair in ByNode)
            {
                foreach (AfflictionSpec spec in pair.Value)
                {
                    if (spec.Unresolved)
                    {
                        count += 1;
                    }
                }
            }

            return count;
        }

        internal static void Rebuild()
        {
            ByNode.Clear();
            ClauseCount = 0;
            foreach (PerkTree tree in PerkDatabase.Trees.Values)
            {
                foreach (PerkNode node in tree.Nodes)
                {
                    if (node.Afflictions == null || node.Afflictions.Count == 0)
                    {
                        continue;
                    }

                    ByNode[node.Id] = node.Afflictions;
                    ClauseCount += node.Afflictions.Count;
                }
            }
        }

        internal static bool Implements(string nodeId)
        {
            return ByNode.ContainsKey(nodeId);
        }

        /// <summary>
        /// Roll every perk effect in this hit.
        /// </summary>
        internal static void FromHit(Character target, HitData hit, PerkState state)
        {
            if (ByNode.Count == 0 || target == null || hit == null || state == null)
            {
                return;
            }

            if (target.IsDead())
            {
                return;
            }

            foreach (KeyValuePair<string, List<AfflictionSpec>> pair in ByNode)
            {
                int rank = state.GetRank(pair.Key);
                if (rank <= 0)
                {
                    continue;
                }

                foreach (AfflictionSpec spec in pair.Value)
                {
                    if (spec.Unresolved)
                    {
                        continue;
                    }

                    if (spec.Skill != Skills.SkillType.None && spec.Skill != hit.m_skill)
                    {
                        continue;
                    }

                    if (HitConditions.Factor(new HitModifier
                        {
                            When = spec.When,
                            ConditionValue = spec.ConditionValue,
                            ConditionText = spec.ConditionText,
                        }, target) <= 0f)
                    {
                        continue;
                    }

                    float chance = spec.ChanceAt(rank);
                    if (chance <= 0f)
                    {
                        continue;
                    }

                    if (chance < 100f && UnityEngine.Random.Range(0f, 100f) >= chance)
                    {
                        continue;
                    }

                    Apply(target, spec);
                }
            }
        }

        // nodeId -> every affliction that node carries
        private static readonly Dictionary<string, List<AfflictionSpec>> ByNode
            = new Dictionary<string, List<AfflictionSpec>>();

        private static void Apply(Character target, AfflictionSpec spec)
        {
            if (spec.ResolvedHash == 0 && !Resolve(spec))
            {
                return;
            }

            SEMan se = target.GetSEMan();
            if (se == null)
            {
                return;
            }

            // resetTime refreshes the duration rather than stacking: landing the
            // same slow on every swing keeps one victim slowed, it does not walk
            // them to a standstill.
            se.AddStatusEffect(spec.ResolvedHash, spec.ResetTime, 0, 0f, 0);
            AppliedThisSession += 1;
        }

        /// <summary>
        /// Find the status effect by the stable hash of its name, falling back
        /// to a match on the name's tail.
        /// </summary>
        private static bool Resolve(AfflictionSpec spec)
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null)
            {
                return false;
            }

            int hash = spec.EffectName.GetStableHashCode();
            if (db.GetStatusEffect(hash) != null)
            {
                spec.ResolvedHash = hash;
                return true;
            }

            // A name the game spells differently. Match the tail, which is what
            // is stable.
            string wanted = spec.EffectName.TrimStart('$').Replace("se_", "").ToLowerInvariant();
            if (db.m_StatusEffects != null && wanted.Length > 2)
            {
                foreach (StatusEffect candidate in db.m_StatusEffects)
                {
                    if (candidate == null || candidate.m_name == null)
                    {
                        continue;
                    }

                    if (candidate.m_name.ToLowerInvariant().IndexOf(wanted, StringComparison.Ordinal) < 0)
                    {
                        continue;
                    }

                    spec.ResolvedHash = candidate.NameHash();
                    Log.Info("Perk '" + spec.NodeId + "' asked for '" + spec.EffectName
                             + "' and this game calls it '" + candidate.m_name + "'. Matched on name.");
                    return true;
                }
            }

            spec.Unresolved = true;
            Log.Warn("Perk '" + spec.NodeId + "' wants a status effect matching '" + spec.EffectName
                     + "', and nothing in this game's list is close. That part of the perk is off "
                     + "for the session. Run nsg.effects for the real names, then fix it in "
                     + "config/Seldenor/perks.json - no rebuild needed.");
            return false;
        }

        /// <summary>Every status effect the game actually has, for nsg.effects.</summary>
        internal static List<string> KnownNames()
        {
            List<string> names = new List<string>();
            ObjectDB db = ObjectDB.instance;
            if (db?.m_StatusEffects != null)
            {
                foreach (StatusEffect effect in db.m_StatusEffects)
                {
                    if (effect != null && !string.IsNullOrEmpty(effect.m_name))
                    {
                        names.Add(effect.m_name);
                    }
                }
            }

            names.Sort();
            return names;
        }
    }

    /// <summary>
    /// One status effect one node applies. Held parsed rather than as raw
    /// strings because the hit path runs often.
    /// </summary>
    internal sealed class AfflictionSpec
    {
        internal string NodeId = string.Empty;
        internal string EffectName = string.Empty;
        internal Skills.SkillType Skill;
        internal HitConditionKind When;
        internal string ConditionText = string.Empty;
        internal float ConditionValue;
        internal float[] Chance = new float[0];

        /// <summary>True refreshes the duration of an effect that is already running.</summary>
        internal bool ResetTime = true;

        internal bool Unresolved;
        internal int ResolvedHash;

        internal float ChanceAt(int rank)
        {
            if (Chance.Length == 0 || rank <= 0)
            {
                return 0f;
            }

            return rank < Chance.Length ? Chance[rank - 1] : Chance[Chance.Length - 1];
        }
    }
}
