/*
 * Lets held perk nodes put status effects on characters hit in melee. Rebuild indexes, by node id,
 * the affliction clauses declared in PerkDatabase, and FromHit has nothing to work with until it
 * has run. For each landed hit, FromHit walks that index and keeps the clauses whose node the
 * player holds and whose skill, player condition, hit gate and random chance all pass. Apply then
 * adds the effect to the target. A clause's effect name is resolved to a status effect hash on its
 * first apply, and the result is stored on the clause itself.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using UnityEngine;

namespace Seldenor.Effects
{
    /// <summary>
    /// Applies status effects to what a melee hit connects with, for every perk node that
    /// declares afflictions.
    /// </summary>
    internal static class Afflictions
    {
        /// <summary>
        /// node id -> what it does. Only nodes that declare afflictions are listed.
        /// </summary>
        private static readonly Dictionary<string, List<AfflictionSpec>> ByNode = new Dictionary<string, List<AfflictionSpec>>();

        /// <summary>
        /// Counts successful adds across all clauses since the class was loaded, and nothing here
        /// resets it.
        /// </summary>
        internal static int AppliedThisSession { get; private set; }
        internal static int ClauseCount { get; private set; }

        /// <summary>
        /// Counts clauses whose effect name failed to resolve; a clause only enters this count
        /// after a hit has tried it.
        /// </summary>
        internal static int UnresolvedCount()
        {
            int n = 0;
            foreach (var pair in ByNode)
            {
                foreach (AfflictionSpec spec in pair.Value) { if (spec.Unresolved) { n++; } }
            }
            return n;
        }

        internal static void Rebuild()
        {
            // Clearing first means a node whose afflictions were removed drops out, and
            // ClauseCount is recounted from zero for the same reason.
            ByNode.Clear();
            ClauseCount = 0;
            foreach (PerkTree tree in PerkDatabase.Trees.Values)
            {
                foreach (PerkNode node in tree.Nodes)
                {
                    if (node.Afflictions == null || node.Afflictions.Count == 0) { continue; }
                    // Stores the node's own list rather than a copy, so resolution written onto a
                    // spec is kept in the perk data as well.
                    ByNode[node.Id] = node.Afflictions;
                    ClauseCount += node.Afflictions.Count;
                }
            }
        }

        /// <summary>How many afflictions are on a node the current perk state holds.</summary>
        internal static int LiveCount
        {
            get
            {
                var state = PerkState.Current;
                if (state == null) { return 0; }
                int n = 0;
                foreach (var pair in ByNode)
                {
                    // Counts every clause on a held node, unresolved ones included, while a node
                    // at rank 0 contributes nothing.
                    if (state.GetRank(pair.Key) > 0) { n += pair.Value.Count; }
                }
                return n;
            }
        }

        /// <summary>Whether the node declares any afflictions.</summary>
        internal static bool Implements(string nodeId) => ByNode.ContainsKey(nodeId);

        /// <summary>
        /// Called once per hit that landed. Every affliction on a held node is checked against its
        /// skill, its condition, its hit gate and its chance at the held rank, and applied if all pass.
        /// </summary>
        internal static void FromHit(Character target, HitData hit, PerkState state)
        {
            if (ByNode.Count == 0 || target == null || hit == null || state == null) { return; }
            // No effects are put on a target that is already dead.
            if (target.IsDead()) { return; }

            foreach (var pair in ByNode)
            {
                int rank = state.GetRank(pair.Key);
                if (rank <= 0) { continue; }

                foreach (AfflictionSpec spec in pair.Value)
                {
                    if (spec.Unresolved) { continue; }
                    // A clause tied to a weapon skill ignores hits made with any other skill.
                    if (spec.Skill != Skills.SkillType.None && spec.Skill != hit.m_skill) { continue; }
                    // The player condition is evaluated for the local player, not for whoever made
                    // the hit.
                    if (spec.While != ConditionKind.Always
                        && !Conditions.Holds(spec.While, spec.WhileValue, spec.WhileText, Player.m_localPlayer))
                    {
                        continue;
                    }

                    // The clause's hit-condition fields are packed into a HitModifier so
                    // HitConditions.Factor can judge them, and a factor of zero or below blocks
                    // the apply.
                    var gate = new HitModifier { When = spec.When, ConditionValue = spec.ConditionValue, ConditionText = spec.ConditionText };
                    if (HitConditions.Factor(gate, target) <= 0f) { continue; }

                    float chance = spec.ChanceAt(rank);
                    if (chance <= 0f) { continue; }
                    // Example: with a chance of 25 the clause is skipped when the roll in [0, 100)
                    // is 25 or more, so about one hit in four applies it; a chance of 100 or more
                    // skips the roll entirely.
                    if (chance < 100f && Random.Range(0f, 100f) >= chance) { continue; }

                    Apply(target, spec);
                }
            }
        }

        private static void Apply(Character target, AfflictionSpec spec)
        {
            // A hash of zero means the name is not yet resolved, so the first apply resolves it,
            // and a failed resolve skips this hit.
            if (spec.ResolvedHash == 0 && !Resolve(spec)) { return; }

            SEMan sem = target.GetSEMan();
            if (sem == null) { return; }

            // ResetTime is passed to the game as the reset-time flag of the add.
            sem.AddStatusEffect(spec.ResolvedHash, spec.ResetTime, 0, 0f, 0);
            AppliedThisSession++;
        }

        /// <summary>
        /// Resolve a status effect by name. The exact name's stable hash is tried first; failing
        /// that, the name is matched as a fragment of the game's status effect names. A name that
        /// matches nothing is marked unresolved and logged once.
        /// </summary>
        private static bool Resolve(AfflictionSpec spec)
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null) { return false; }          // not loaded yet - try next time, do not give up

            // The exact match uses the game's stable hash of the name exactly as written.
            int exact = StringExtensionMethods.GetStableHashCode(spec.EffectName);
            if (db.GetStatusEffect(exact) != null)
            {
                spec.ResolvedHash = exact;
                return true;
            }

            // The fallback strips a leading '$' and every "se_", then lowercases, so "$se_poison"
            // becomes "poison"; fragments of two characters or fewer are not tried.
            string wanted = spec.EffectName.TrimStart('$').Replace("se_", "").ToLowerInvariant();
            if (db.m_StatusEffects != null && wanted.Length > 2)
            {
                foreach (StatusEffect candidate in db.m_StatusEffects)
                {
                    if (candidate == null || candidate.m_name == null) { continue; }
                    // The first effect in the game's list that contains the fragment wins, so a
                    // short fragment can land on an unexpected effect.
                    if (candidate.m_name.ToLowerInvariant().IndexOf(wanted, System.StringComparison.Ordinal) >= 0)
                    {
                        spec.ResolvedHash = candidate.NameHash();
                        Util.Log.Info($"Perk '{spec.NodeId}' asked for '{spec.EffectName}' and this game calls it '{candidate.m_name}'. Matched on name.");
                        return true;
                    }
                }
            }

            // Once a clause is marked, FromHit skips it for the session, so this warning appears
            // once per clause.
            spec.Unresolved = true;
            Util.Log.Warn($"Perk '{spec.NodeId}' wants a status effect matching '{spec.EffectName}', and nothing in this game's list is close. That part of the perk is off for the session. Run nsg.effects for the real names, then fix it in config/Seldenor/perks.json - no rebuild needed.");
            return false;
        }

        /// <summary>
        /// Returns the sorted names of every status effect in the game, and an empty list before
        /// the object database exists.
        /// </summary>
        internal static List<string> KnownNames()
        {
            var names = new List<string>();
            ObjectDB db = ObjectDB.instance;
            if (db?.m_StatusEffects == null) { return names; }
            foreach (StatusEffect se in db.m_StatusEffects)
            {
                if (se != null && !string.IsNullOrEmpty(se.m_name)) { names.Add(se.m_name); }
            }
            names.Sort();
            return names;
        }
    }

    /// <summary>
    /// One clause of an affliction.
    /// </summary>
    internal sealed class AfflictionSpec
    {
        internal string NodeId = string.Empty;

        internal string EffectName = string.Empty;
        /// <summary>
        /// Stays zero until Resolve finds a match.
        /// </summary>
        internal int ResolvedHash;
        /// <summary>
        /// Set only after a lookup found nothing, and never cleared here.
        /// </summary>
        internal bool Unresolved;

        /// <summary>
        /// The gates on the apply: the weapon skill (None applies to every hit), a hit condition
        /// and a player condition.
        /// </summary>
        internal Skills.SkillType Skill;
        internal HitConditionKind When;
        internal float ConditionValue;
        internal string ConditionText = string.Empty;
        internal ConditionKind While;
        internal float WhileValue;
        internal string WhileText = string.Empty;

        /// <summary>
        /// 0-100, one entry per rank. A rank past the end uses the last entry.
        /// </summary>
        internal float[] Chance = new float[0];

        /// <summary>
        /// Defaults to true and is passed unchanged to the game when the effect is added.
        /// </summary>
        internal bool ResetTime = true;

        /// <summary>
        /// Example: with Chance {10, 20, 30}, rank 1 gives 10, rank 3 gives 30 and rank 5 gives 30,
        /// while rank 0 or an empty table gives 0.
        /// </summary>
        internal float ChanceAt(int rank)
        {
            if (Chance.Length == 0 || rank <= 0) { return 0f; }
            return rank < Chance.Length ? Chance[rank - 1] : Chance[Chance.Length - 1];
        }
    }
}
