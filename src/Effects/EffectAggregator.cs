/*
 * Sums the continuous effects of every allocated perk rank, plus timed buffs and auras, into
 * static totals that gameplay code reads between rebuilds. Rebuild clears every total and walks
 * PerkState.Allocated. For each node from PerkDatabase it skips triggered, pending and currently
 * failing conditional effects, and routes the rest through Apply. TimedBuffs and
 * Auras.AuraReceiver then feed their own values through Contribute, passed in as a Sink. Damage,
 * skill level and experience each keep an all-skills float plus a per-skill map; every other kind
 * uses a general map plus a skill-scoped map. Pct, Mul, DamageMultiplier, BonusLevels and
 * XpMultiplier only read these maps, so they keep returning the last rebuild's sums until Rebuild
 * runs again.
 */
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;

namespace Seldenor.Effects
{
    using Skills = global::Skills.SkillType;

    /// <summary>
    /// Folds every active perk rank into running totals, once per rebuild.
    /// </summary>
    internal static class EffectAggregator
    {
        /// <summary>
        /// General total per effect kind, filled by AddTotal for effects that apply to all skills
        /// or name no skill; a kind with no entry reads as 0.
        /// </summary>
        private static readonly Dictionary<EffectKind, float> Totals = new Dictionary<EffectKind, float>();
        /// <summary>
        /// These three maps hold the skill-limited part of the damage, level and experience kinds.
        /// The all-skills part of each goes to the matching _all field below, and each query adds
        /// the two.
        /// </summary>
        private static readonly Dictionary<Skills, float> DamageBySkill = new Dictionary<Skills, float>();
        private static readonly Dictionary<Skills, float> LevelsBySkill = new Dictionary<Skills, float>();
        private static readonly Dictionary<Skills, float> XpBySkill = new Dictionary<Skills, float>();

        // Totals carrying a skill filter that is not "any" land here. They only
        // count when the caller asks about that skill - a hunting bonus must
        // not follow a fishing rod.
        private static readonly Dictionary<EffectKind, Dictionary<Skills, float>> ScopedTotals =
            new Dictionary<EffectKind, Dictionary<Skills, float>>();

        /// <summary>Receives one contribution: the value, already routed through
        /// the "all skills" / per-skill split.</summary>
        internal delegate void Sink(EffectKind kind, Skills skill,
            bool allSkills, float value);

        /// <summary>
        /// All-skills sums of the three special kinds, reset to 0 at the start of every Rebuild and
        /// added to the per-skill map entry on each query.
        /// </summary>
        private static float _allDamagePct;
        private static float _allLevels;
        private static float _allXpPct;

        /// <summary>
        /// Counts the perk effects summed by Rebuild, plus every nonzero value that arrives through
        /// Contribute from timed buffs and auras.
        /// </summary>
        internal static int ActiveEffectCount { get; private set; }

        /// <summary>Conditional effects whose condition did not hold when the
        /// totals last rebuilt - shown so a quiet bonus can be explained.</summary>
        internal static int ConditionalHeldBack { get; private set; }

        /// <summary>
        /// The flat percentage of an effect. Percentages from several perks sum.
        /// </summary>
        internal static float Pct(EffectKind kind)
        {
            float total;
            // A kind nobody contributed to reads as 0, so callers need no presence check.
            return Totals.TryGetValue(kind, out total) ? total : 0f;
        }

        /// <summary>
        /// The percentage for an effect performed with a specific skill: perks
        /// that name that skill add to the "any" total. An effect with no skill
        /// passes SkillType.None and gets only the general total.
        /// </summary>
        internal static float Pct(EffectKind kind, Skills skill)
        {
            // Starts from the general total, then adds the entry scoped to this exact skill. A
            // perk for any skill and one naming this skill therefore both count: 10 general plus 5
            // scoped gives 15.
            float total = Pct(kind);
            // AddTotal sends skill None to the general map, so ScopedTotals never has a None entry
            // to add.
            if (skill == Skills.None)
            {
                return total;
            }

            Dictionary<Skills, float> scoped;
            float extra;
            if (ScopedTotals.TryGetValue(kind, out scoped) && scoped.TryGetValue(skill, out extra))
            {
                total += extra;
            }

            return total;
        }

        /// <summary>The flat percentages as a multiplier: +15% is 1.15, and two
        /// such perks are 1.30. Use for bonuses and reductions.</summary>
        internal static float Mul(EffectKind kind)
        {
            // Negative percentages reduce: -25 gives 0.75, while -100 or lower gives 0 or a
            // negative factor, which MulAtLeast guards against.
            return 1f + (Pct(kind) / 100f);
        }

        /// <summary>
        /// The perk multiplier, but never below the given floor.
        /// </summary>
        internal static float MulAtLeast(EffectKind kind, float floor = 0f)
        {
            // Example: perks summing to -120 give Mul of -0.2; with a floor of 0.1 the result is
            // 0.1, and a Mul of 1.15 passes through unchanged.
            float value = Mul(kind);
            return value < floor ? floor : value;
        }

        /// <summary>Outgoing-damage multiplier for one skill.</summary>
        internal static float DamageMultiplier(Skills type)
        {
            // Example: 10 for all skills plus 15 for this skill gives 25, so the multiplier is
            // 1.25. A skill with no entry of its own gets only the all-skills 10, which is 1.10.
            float pct = _allDamagePct;
            float forSkill;
            if (DamageBySkill.TryGetValue(type, out forSkill))
            {
                pct += forSkill;
            }

            return 1f + (pct / 100f);
        }

        /// <summary>Bonus levels for one skill, prestige included.</summary>
        internal static float BonusLevels(Skills type)
        {
            // The prestige bonus applies to every skill, like the "all skills"
            // bonuses in _allLevels.
            float all = _allLevels
                + Prestige.EffectiveLevelBonus(PerkState.Current, type);
            // The prestige part is read on every call from PerkState.Current rather than summed by
            // Rebuild, so prestige changes show without a rebuild.
            float forSkill;
            if (LevelsBySkill.TryGetValue(type, out forSkill))
            {
                all += forSkill;
            }

            return all;
        }

        /// <summary>Experience multiplier for one skill.</summary>
        internal static float XpMultiplier(Skills type)
        {
            // Same sum as DamageMultiplier: the all-skills percentage plus this skill's own,
            // divided by 100 and added to 1.
            float pct = _allXpPct;
            float forSkill;
            if (XpBySkill.TryGetValue(type, out forSkill))
            {
                pct += forSkill;
            }

            return 1f + (pct / 100f);
        }

        /// <summary>
        /// Conditions are tested once here, against player, so a conditional bonus only switches on
        /// or off at the next rebuild.
        /// </summary>
        internal static void Rebuild(PerkState state, Player player)
        {
            // Everything is cleared first, so a perk taken away since the last rebuild leaves no
            // value behind.
            Totals.Clear();
            ScopedTotals.Clear();
            DamageBySkill.Clear();
            LevelsBySkill.Clear();
            XpBySkill.Clear();
            _allDamagePct = 0f;
            _allLevels = 0f;
            _allXpPct = 0f;
            ActiveEffectCount = 0;
            ConditionalHeldBack = 0;
            // Immunities are handler-free - they work the day they're authored
            // - so they belong to the aggregator, not the handler registry.
            Immunities.Rebuild(state);

            // Immunities are rebuilt before this check and so refresh even for a null state; every
            // other total stays at zero.
            if (state == null)
            {
                return;
            }

            foreach (KeyValuePair<string, int> entry in state.Allocated)
            {
                int rank = entry.Value;
                // Ranks of 0 or below contribute nothing and are skipped.
                if (rank <= 0)
                {
                    continue;
                }

                // Triggered effects are never summed here: only continuous
                // effects are.
                PerkNode node = PerkDatabase.Node(entry.Key);
                // A null node, or one whose effect list is null, is skipped rather than failing
                // the whole rebuild.
                if (node?.Effects == null)
                {
                    continue;
                }

                foreach (EffectSpec spec in node.Effects)
                {
                    // IsContinuous is false for pending effects too, so unimplemented kinds never
                    // reach Apply.
                    if (!spec.IsContinuous)
                    {
                        continue;
                    }

                    // A conditional effect applies only while its test holds
                    // right now.
                    if (!Conditions.Holds(spec, player))
                    {
                        // Held-back effects are counted but add nothing to any total until a
                        // rebuild where their condition holds.
                        ConditionalHeldBack++;
                        continue;
                    }
                    // A scaling condition multiplies the value by how deep the
                    // condition has been met: heavier → stronger.
                    Apply(spec, spec.ValueAt(rank) * Conditions.Multiplier(spec, player));
                    // Counted for every spec handed to Apply, whatever its value.
                    ActiveEffectCount++;
                }
            }

            // Buffs and auras are added after the perk loop, on top of the perk totals. Passing
            // Contribute as the Sink gives them the same all-skills and per-skill split that perks
            // get.
            TimedBuffs.Contribute(Contribute);
            Auras.AuraReceiver.Contribute(Contribute);
        }

        /// <summary>Routes one effect value into the right running total. Shared
        /// by perks and timed buffs so both respect skills and "all skills".</summary>
        private static void Contribute(EffectKind kind, Skills skill, bool allSkills, float value)
        {
            // A zero value is dropped before it can create a map entry or bump ActiveEffectCount.
            if (value == 0f)
            {
                return;
            }

            // The three kinds with their own all-skills fields are split here; every other kind
            // goes to AddTotal.
            switch (kind)
            {
                case EffectKind.DamagePct:
                    if (allSkills)
                    {
                        _allDamagePct += value;
                    }
                    else
                    {
                        Add(DamageBySkill, skill, value);
                    }
                    break;

                case EffectKind.SkillLevel:
                    if (allSkills)
                    {
                        _allLevels += value;
                    }
                    else
                    {
                        Add(LevelsBySkill, skill, value);
                    }
                    break;

                case EffectKind.XpRatePct:
                    if (allSkills)
                    {
                        _allXpPct += value;
                    }
                    else
                    {
                        Add(XpBySkill, skill, value);
                    }
                    break;

                default:
                    // Everything else sums into the general or per-skill total.
                    AddTotal(kind, skill, allSkills, value);
                    break;
            }

            ActiveEffectCount++;
        }

        /// <summary>Routes one perk effect's value into the right running
        /// total.</summary>
        private static void Apply(EffectSpec spec, float value)
        {
            // Mirrors Contribute, but reads the kind, skill and all-skills flag from the spec and
            // leaves the counting to Rebuild.
            if (value == 0f)
            {
                return;
            }

            switch (spec.Kind)
            {
                case EffectKind.DamagePct:
                    if (spec.AppliesToAllSkills)
                    {
                        _allDamagePct += value;
                    }
                    else
                    {
                        Add(DamageBySkill, spec.Skill, value);
                    }
                    break;

                case EffectKind.SkillLevel:
                    if (spec.AppliesToAllSkills)
                    {
                        _allLevels += value;
                    }
                    else
                    {
                        Add(LevelsBySkill, spec.Skill, value);
                    }
                    break;

                case EffectKind.XpRatePct:
                    if (spec.AppliesToAllSkills)
                    {
                        _allXpPct += value;
                    }
                    else
                    {
                        Add(XpBySkill, spec.Skill, value);
                    }
                    break;

                default:
                    AddTotal(spec.Kind, spec.Skill, spec.AppliesToAllSkills, value);
                    break;
            }
        }

        /// <summary>Sums one value into the general or per-skill total.</summary>
        private static void AddTotal(EffectKind kind, Skills skill,
            bool allSkills, float value)
        {
            // An effect that names no skill is treated as general even when it is not flagged for
            // all skills, which keeps None out of ScopedTotals.
            if (allSkills || skill == Skills.None)
            {
                float current;
                Totals.TryGetValue(kind, out current);
                Totals[kind] = current + value;
            }
            else
            {
                Dictionary<Skills, float> scoped;
                // The inner map for a kind is created on first use; ScopedTotals.Clear in Rebuild
                // drops them all at once.
                if (!ScopedTotals.TryGetValue(kind, out scoped))
                {
                    scoped = new Dictionary<Skills, float>();
                    ScopedTotals[kind] = scoped;
                }

                Add(scoped, skill, value);
            }
        }

        /// <summary>
        /// A missing key reads as 0 through TryGetValue's out default, so the first add just stores
        /// the value: adding 5 and then 10 for one skill leaves 15.
        /// </summary>
        private static void Add(Dictionary<Skills, float> map, Skills key, float value)
        {
            float current;
            map.TryGetValue(key, out current);
            map[key] = current + value;
        }

        /// <summary>
        /// Logs how many perk nodes are implemented and how many are still
        /// pending.
        /// </summary>
        internal static void ReportCoverage()
        {
            int total = 0;
            int implemented = 0;
            int pending = 0;
            int viaHandlers = 0;

            foreach (PerkTree tree in PerkDatabase.Trees.Values)
            {
                foreach (PerkNode node in tree.Nodes)
                {
                    total++;

                    // A node with a registered handler counts as implemented.
                    if (PerkHandlerRegistry.HasHandler(node.Id))
                    {
                        // A handler node is counted before its effects are looked at, so it counts
                        // as implemented even if every effect it lists is pending.
                        implemented++;
                        viaHandlers++;
                        continue;
                    }

                    // Without a handler, one non-pending effect is enough. A node with no effect
                    // list, or with only pending effects, counts as pending.
                    bool usable = false;
                    if (node.Effects != null)
                    {
                        foreach (EffectSpec spec in node.Effects)
                        {
                            if (!spec.IsPending) { usable = true; break; }
                        }
                    }

                    if (usable) { implemented++; }
                    else { pending++; }
                }
            }

            // The triggered-perk count is shown on its own; the loop above does not add it to
            // implemented or pending.
            int viaTriggers = TriggerRuntime.TriggeredPerkCount;
            Util.Log.Info(
                $"Perk effects: {implemented}/{total} implemented " +
                $"({viaHandlers} via handlers, {viaTriggers} via triggers), " +
                $"{pending} still pending. " +
                "Pending perks are marked in the UI - they never silently do nothing.");
        }
    }
}
