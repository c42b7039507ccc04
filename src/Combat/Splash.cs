/*
 * Keeps, per perk node, the splash clauses read from the perk database by Rebuild, which has to
 * run after that database is loaded. For each clause on a node the player has ranks in, FromHit
 * filters by skill and hit condition, then applies the every-N-hits gate, which has its own
 * counter per clause. A clause that passes sends a fraction of the hit's total damage to enemies
 * around the target through Throw. Rebuild also resets those counters.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Effects;
using UnityEngine;

namespace Seldenor.Combat
{
    // A cleave: every hit a perk with a splash clause lands passes some of
    // its damage onto the enemies standing near its target, scaled with what
    // the hit did.
    //
    // The victim takes its ordinary path - Character.Damage - so armour,
    // resistances, staggering and every other listener all see it as the hit
    // it is. The clone is plain blunt damage with no skill, so nothing that
    // reads the hit's skill widens it again.
    internal static class Splash
    {
        /// <summary>
        /// Caps how many characters a single clause can strike, so a dense crowd cannot multiply
        /// one hit without limit.
        /// </summary>
        private const int MaxTargetsPerSplash = 12;

        // Built from the perk database: the splash clauses each node declares,
        // by node id.
        private static readonly Dictionary<string, List<SplashSpec>> ByNode =
            new Dictionary<string, List<SplashSpec>>();

        // Per-clause hit counters for the every-N-hits gate. Runtime only.
        private static readonly Dictionary<SplashSpec, int> Counts =
            new Dictionary<SplashSpec, int>();

        internal static int HitsThisSession { get; private set; }
        internal static int ClauseCount { get; private set; }

        /// <summary>
        /// Clears and refills everything. Nodes with no clauses are left out, so ByNode.Count of 0
        /// lets FromHit return at once.
        /// </summary>
        internal static void Rebuild()
        {
            ByNode.Clear();
            Counts.Clear();
            ClauseCount = 0;
            foreach (PerkTree tree in PerkDatabase.Trees.Values)
                foreach (PerkNode node in tree.Nodes)
                {
                    if (node.Splashes == null || node.Splashes.Count == 0) continue;
                    // Holds the node's own list, not a copy.
                    ByNode[node.Id] = node.Splashes;
                    ClauseCount += node.Splashes.Count;
                }
        }

        /// <summary>
        /// Clauses on nodes the current state has at least one rank in; 0 when there is no state.
        /// </summary>
        internal static int LiveCount
        {
            get
            {
                PerkState state = PerkState.Current;
                if (state == null) return 0;
                int n = 0;
                foreach (KeyValuePair<string, List<SplashSpec>> kv in ByNode)
                    if (state.GetRank(kv.Key) > 0) n += kv.Value.Count;
                return n;
            }
        }

        internal static bool Implements(string nodeId) => ByNode.ContainsKey(nodeId);

        internal static void FromHit(Player attacker, Character primary, HitData hit, PerkState state)
        {
            if (ByNode.Count == 0) return;
            if (attacker == null || primary == null || hit == null || state == null) return;

            // The splash is a fraction of the whole hit, so a hit with no total damage sends
            // nothing.
            float total = hit.GetTotalDamage();
            if (total <= 0f) return;

            foreach (KeyValuePair<string, List<SplashSpec>> kv in ByNode)
            {
                int rank = state.GetRank(kv.Key);
                if (rank <= 0) continue;
                foreach (SplashSpec spec in kv.Value)
                {
                    // 0 (none) matches every hit.
                    if (spec.Skill != Skills.SkillType.None && spec.Skill != hit.m_skill) continue;
                    if (HitConditions.Factor(new HitModifier { When = spec.When,
                                                               ConditionValue = spec.ConditionValue,
                                                               ConditionText = spec.ConditionText },
                                             primary) <= 0f) continue;
                    // The counter advances only for hits that passed the skill and condition
                    // checks above.
                    if (!Due(spec)) continue;
                    float radius = spec.RadiusAt(rank);
                    float value = spec.ValueAt(rank);
                    if (radius <= 0f || value <= 0f) continue;
                    // Example: an 80-damage hit with a value of 25 at this rank sends 20 to each
                    // foe in range.
                    Throw(attacker, primary, hit, total * value / 100f, radius, spec.StaggerPct);
                }
            }
        }

        // Lets every Nth hit through for a clause; every-1 or less always
        // throws.
        private static bool Due(SplashSpec spec)
        {
            // Example: Every 3 refuses the first and second qualifying hits, then lets the third
            // through and resets to 0.
            if (spec.Every <= 1) return true;
            Counts.TryGetValue(spec, out int count);
            count++;
            if (count < spec.Every) { Counts[spec] = count; return false; }
            Counts[spec] = 0;
            return true;
        }

        private static void Throw(Player attacker, Character primary, HitData source,
            float amount, float radius, float staggerPct)
        {
            // Distance is measured from the primary target's centre, not from the attacker.
            Vector3 centre = primary.GetCenterPoint();
            List<Character> all = Character.GetAllCharacters();
            if (all == null) return;

            int thrown = 0;
            foreach (Character c in all)
            {
                // Stops the whole throw once the cap is reached, so later characters in the list
                // are not checked.
                if (thrown >= MaxTargetsPerSplash) return;
                // The primary, the attacker, dead characters, players and anything the AI does not
                // count as an enemy of the attacker are all skipped.
                if (c == null || c == primary || c == attacker) continue;
                if (c.IsDead() || c.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(attacker, c)) continue;
                if (Vector3.Distance(centre, c.GetCenterPoint()) > radius) continue;

                // Cloning keeps the attacker and the other settings of the source hit; every
                // damage type is then reset so only the blunt amount remains.
                HitData hd = source.Clone();
                hd.m_damage.m_blunt = amount;
                hd.m_damage.m_slash = 0f;
                hd.m_damage.m_pierce = 0f;
                hd.m_damage.m_chop = 0f;
                hd.m_damage.m_pickaxe = 0f;
                hd.m_damage.m_fire = 0f;
                hd.m_damage.m_frost = 0f;
                hd.m_damage.m_lightning = 0f;
                hd.m_damage.m_poison = 0f;
                hd.m_damage.m_spirit = 0f;
                hd.m_skill = Skills.SkillType.None;
                // Each splash is pushed outward from the primary's centre and lands at the
                // victim's centre.
                hd.m_dir = (c.GetCenterPoint() - centre).normalized;
                hd.m_point = c.GetCenterPoint();
                if (staggerPct != 0f)
                {
                    // Example: a stagger multiplier of 1 with +50% gives 1.5; -100% or lower gives
                    // 0.
                    float s = hd.m_staggerMultiplier * (1f + staggerPct / 100f);
                    hd.m_staggerMultiplier = s < 0f ? 0f : s;
                }
                c.Damage(hd);
                thrown++;
                HitsThisSession++;
            }
        }
    }
}
