/*
 * Handles perk-driven area damage and per-hit stat riders. Rebuild indexes every catalog node that
 * has splash specs, and FromHit does nothing until that index is filled. For each indexed node the
 * attacker holds a rank in, FromHit checks the spec's skill filter, its hit condition against the
 * primary target and its every-Nth counter. Throw then deals a blunt-only share of the hit to
 * nearby enemies. StrikeRiders applies EffectAggregator percentages: stagger, knockback, backstab,
 * lifesteal and eitr on outgoing hits, and knockback on incoming ones.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Effects;
using UnityEngine;

namespace Seldenor.Combat
{
    /// <summary>
    /// AoE splashes. When a strike lands, each splash spec the attacker owns a rank
    /// in throws damage at everything else within its radius. Reads from the perk
    /// catalog directly.
    /// </summary>
    internal static class Splash
    {
        private const int MaxTargetsPerSplash = 12;

        private static readonly Dictionary<string, List<SplashSpec>> ByNode = new Dictionary<string, List<SplashSpec>>();
        /// <summary>
        /// Per-spec hit counters used by Every. They persist between hits and are cleared only by
        /// Rebuild.
        /// </summary>
        private static readonly Dictionary<SplashSpec, int> Counts = new Dictionary<SplashSpec, int>();

        internal static int HitsThisSession { get; private set; }
        internal static int ClauseCount { get; private set; }

        internal static void Rebuild()
        {
            ByNode.Clear();
            Counts.Clear();
            ClauseCount = 0;

            foreach (PerkTree tree in PerkDatabase.Trees.Values)
            {
                foreach (PerkNode node in tree.Nodes)
                {
                    if (node.Splashes == null || node.Splashes.Count == 0) continue;
                    // Stores the node's own list reference, keyed by node id.
                    ByNode[node.Id] = node.Splashes;
                    ClauseCount += node.Splashes.Count;
                }
            }
        }

        internal static bool Implements(string nodeId) => ByNode.ContainsKey(nodeId);

        /// <summary>
        /// Handles one landed strike.
        /// </summary>
        internal static void FromHit(Player attacker, Character primary, HitData hit, PerkState state)
        {
            if (ByNode.Count == 0) return;
            if (attacker == null || primary == null || hit == null || state == null) return;

            // The splash size is a percentage of the whole hit's total damage, read once before
            // any spec runs.
            float hitDamage = hit.GetTotalDamage();
            if (hitDamage <= 0f) return;

            foreach (KeyValuePair<string, List<SplashSpec>> kvp in ByNode)
            {
                int rank = state.GetRank(kvp.Key);
                if (rank <= 0) continue;

                foreach (SplashSpec spec in kvp.Value)
                {
                    // A spec whose skill is None applies to any weapon; any other spec needs the
                    // hit's skill to match.
                    if (spec.Skill != Skills.SkillType.None && spec.Skill != hit.m_skill) continue;
                    // The spec's condition is wrapped in a HitModifier so HitConditions can test
                    // it against the primary target. A factor of zero or less blocks the splash.
                    if (HitConditions.Factor(new HitModifier
                        {
                            When = spec.When,
                            ConditionValue = spec.ConditionValue,
                            ConditionText = spec.ConditionText
                        }, primary) <= 0f) continue;
                    // Due is checked after the other filters, so only qualifying hits advance the
                    // counter.
                    if (!Due(spec)) continue;

                    float radius = spec.RadiusAt(rank);
                    float amount = spec.ValueAt(rank);
                    if (radius <= 0f || amount <= 0f) continue;

                    // Example: a 50-damage hit with a spec worth 20 at this rank splashes 10 blunt
                    // on each enemy within the radius.
                    Throw(attacker, primary, hit, hitDamage * amount / 100f, radius, spec.StaggerPct);
                }
            }
        }

        private static bool Due(SplashSpec spec)
        {
            // An Every of 1 or less fires on each qualifying hit. With Every 3, the counter goes
            // 1, then 2, then fires on the third hit and resets to 0.
            if (spec.Every <= 1) return true;

            Counts.TryGetValue(spec, out int count);
            count += 1;

            if (count < spec.Every)
            {
                Counts[spec] = count;
                return false;
            }

            Counts[spec] = 0;
            return true;
        }

        private static void Throw(Player attacker, Character primary, HitData source,
            float amount, float radius, float staggerPct)
        {
            Vector3 center = primary.GetCenterPoint();
            List<Character> all = Character.GetAllCharacters();
            if (all == null) return;

            int thrown = 0;
            foreach (Character candidate in all)
            {
                // At most 12 extra targets are hit, taken in the order GetAllCharacters returns
                // them rather than by distance.
                if (thrown >= MaxTargetsPerSplash) break;
                if (candidate == null || candidate == primary || candidate == attacker) continue;
                // The primary target, the attacker and all players are never splashed, and
                // BaseAI.IsEnemy limits the splash to the attacker's foes.
                if (candidate.IsDead() || candidate.IsPlayer()) continue;
                if (!BaseAI.IsEnemy(attacker, candidate)) continue;
                if (Vector3.Distance(center, candidate.GetCenterPoint()) > radius) continue;

                // Each target gets a clone of the source hit. The listed damage types are zeroed,
                // blunt is set to the splash amount, and the skill is cleared to None.
                HitData copy = source.Clone();
                copy.m_damage.m_blunt = amount;
                copy.m_damage.m_slash = 0f;
                copy.m_damage.m_pierce = 0f;
                copy.m_damage.m_chop = 0f;
                copy.m_damage.m_pickaxe = 0f;
                copy.m_damage.m_fire = 0f;
                copy.m_damage.m_frost = 0f;
                copy.m_damage.m_lightning = 0f;
                copy.m_damage.m_poison = 0f;
                copy.m_damage.m_spirit = 0f;
                copy.m_skill = Skills.SkillType.None;
                copy.m_dir = (candidate.GetCenterPoint() - center).normalized;
                copy.m_point = candidate.GetCenterPoint();

                if (staggerPct != 0f)
                {
                    // Stagger scales by 1 + pct/100 and is floored at zero; -150% gives 0 instead
                    // of -0.5.
                    float scaled = copy.m_staggerMultiplier * (1f + staggerPct / 100f);
                    copy.m_staggerMultiplier = scaled < 0f ? 0f : scaled;
                }

                candidate.Damage(copy);
                thrown += 1;
                HitsThisSession += 1;
            }
        }
    }

    /// <summary>
    /// Strike-time effects. One routine for any weapon, since every effect lands
    /// on EffectKind rather than on a hardcoded node id.
    /// </summary>
    internal static class StrikeRiders
    {
        internal static void Outgoing(HitData hit, float extraUnblockableChance)
        {
            if (hit == null) return;
            Skills.SkillType weapon = hit.m_skill;

            // The weapon's aggregated unblockable percentage is added to the caller's extra chance
            // before Guard applies it.
            Guard.ApplyUnblockable(hit, EffectAggregator.Pct(EffectKind.UnblockableChancePct, weapon)
                                      + extraUnblockableChance);

            float stagger = EffectAggregator.Pct(EffectKind.StaggerPowerPct, weapon);
            if (stagger != 0f) hit.m_staggerMultiplier = Scale(hit.m_staggerMultiplier, stagger);

            float push = EffectAggregator.Pct(EffectKind.KnockbackPowerPct, weapon);
            if (push != 0f) hit.m_pushForce = Scale(hit.m_pushForce, push);

            float backstab = EffectAggregator.Pct(EffectKind.BackstabPct, weapon);
            if (backstab != 0f) hit.m_backstabBonus = Scale(hit.m_backstabBonus, backstab);

            // Only lifesteal and eitr depend on damage, so a zero-damage hit stops here after the
            // other riders.
            float damage = hit.GetTotalDamage();
            if (damage <= 0f) return;

            float lifesteal = EffectAggregator.Pct(EffectKind.LifestealPct, weapon);
            // Only positive percentages count. For example, 40 damage at 5% lifesteal adds 2 to
            // m_healthReturn.
            if (lifesteal > 0f) hit.m_healthReturn += damage * lifesteal / 100f;

            float eitr = EffectAggregator.Pct(EffectKind.EitrStealPct, weapon);
            if (eitr > 0f) hit.m_eitrAdd += damage * eitr / 100f;
        }

        internal static void Incoming(HitData hit)
        {
            if (hit == null) return;

            // Reads KnockbackTakenPct without a weapon argument.
            float push = EffectAggregator.Pct(EffectKind.KnockbackTakenPct);
            if (push != 0f) hit.m_pushForce = Scale(hit.m_pushForce, push);
        }

        /// <summary>
        /// Turns a percentage into a multiplier: 30 turns 10 into 13, and any percentage at or
        /// below -100 clamps the result to 0.
        /// </summary>
        private static float Scale(float value, float percent)
        {
            float scaled = value * (1f + percent / 100f);
            return scaled < 0f ? 0f : scaled;
        }
    }
}
