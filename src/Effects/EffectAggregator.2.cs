/*
 * Keeps running bonus totals that other code reads through Pct, Mul, MulAtLeast, DamageMultiplier,
 * BonusLevels and XpMultiplier, and parses the perk effect entries those totals come from. Rebuild
 * clears every shared static total, walks the allocated ranks, and skips specs that are pending,
 * triggered or whose condition does not hold. It then adds each remaining spec's rank value,
 * scaled by its condition multiplier, and lets TimedBuffs and AuraReceiver push their own values
 * through the Contribute sink. Damage, skill level and XP rate are kept in separate all-skills and
 * per-skill stores; every other kind goes to Totals or ScopedTotals. EffectSpec.FromJson turns one
 * raw entry into a spec and downgrades it to Pending when its kind, values, skill or trigger
 * cannot be read.
 */
using System;
using System.Collections.Generic;
using Seldenor.Auras;
using Seldenor.Core;
using Seldenor.Data;
using UnityEngine;
using Seldenor.Util;

namespace Seldenor.Effects
{
    /// <summary>
    /// Folds every allocated perk rank into a set of bonus totals. Called
    /// from the local player's tick, so the totals are always current and
    /// damage/speed/HP formulas can simply read them without caring what is
    /// behind the number.
    ///
    /// Percentage kinds come as a single multiplier. A kind with no effects
    /// contributes nothing, which keeps pending perks inert.
    /// </summary>
    static class EffectAggregator
    {
        /// <summary>Called for every active effect during a rebuild.
        /// Parameters: kind, skill, all-skills flag, value.</summary>
        internal delegate void Sink(EffectKind kind, Skills.SkillType skill, bool allSkills, float value);
        /// <summary>
        /// Skill-less sums for every kind except damage, skill level and XP rate. An absent key
        /// reads as 0 in Pct.
        /// </summary>
        private static readonly Dictionary<EffectKind, float> Totals = new Dictionary<EffectKind, float>();
        /// <summary>
        /// Per-skill sums for the three kinds that have their own readers. Their all-skills parts
        /// live in the _all fields below and are added in at read time.
        /// </summary>
        private static readonly Dictionary<Skills.SkillType, float> DamageBySkill = new Dictionary<Skills.SkillType, float>();
        private static readonly Dictionary<Skills.SkillType, float> LevelsBySkill = new Dictionary<Skills.SkillType, float>();
        private static readonly Dictionary<Skills.SkillType, float> XpBySkill = new Dictionary<Skills.SkillType, float>();
        /// <summary>
        /// Per-skill sums for the remaining kinds, keyed first by kind. AddTotal creates each inner
        /// dictionary on first use, and Rebuild drops them all when it clears the outer one.
        /// </summary>
        private static readonly Dictionary<EffectKind, Dictionary<Skills.SkillType, float>> ScopedTotals = new Dictionary<EffectKind, Dictionary<Skills.SkillType, float>>();
        /// <summary>
        /// Counts perk specs that Rebuild applied plus non-zero contributions from buffs and auras.
        /// A perk spec whose value is zero is still counted, while a zero contribution is not.
        /// </summary>
        internal static int ActiveEffectCount { get; private set; }
        /// <summary>
        /// Continuous perk specs skipped during the last Rebuild because Conditions.Holds returned
        /// false.
        /// </summary>
        internal static int ConditionalHeldBack { get; private set; }

        /// <summary>
        /// All-skills sums for damage, levels and XP. Each reader adds its per-skill entry on top
        /// of the matching field.
        /// </summary>
        private static float _allDamagePct;
        private static float _allLevels;
        private static float _allXpPct;

        /// <summary>Total percentage for a kind, summed across everything swapped in.</summary>
        internal static float Pct(EffectKind kind)
        {
            // Reads only Totals. Damage, skill level and XP rate are always routed to their own
            // stores, so this returns 0 for those three kinds.
            float value;
            return Totals.TryGetValue(kind, out value) ? value : 0f;
        }

        /// <summary>
        /// Percentage for a kind as it applies to one skill: the kind's
        /// skill-less total (applies everywhere) plus what was applied
        /// specifically to that skill.
        /// </summary>
        internal static float Pct(EffectKind kind, Skills.SkillType skill)
        {
            // Example: Totals holds 10 for a kind and ScopedTotals holds 5 for that kind and skill
            // A. Pct(kind, A) returns 15, and Pct(kind, B) returns 10.
            float value = Pct(kind);
            // AddTotal never files anything under None, so there is nothing scoped to add.
            if (skill == Skills.SkillType.None)
            {
                return value;
            }
            Dictionary<Skills.SkillType, float> scoped;
            float extra;
            if (ScopedTotals.TryGetValue(kind, out scoped) && scoped.TryGetValue(skill, out extra))
            {
                value += extra;
            }
            return value;
        }

        /// <summary>Multiplier for a percentage effect: 0% -> 1.0, 20% -> 1.2.</summary>
        internal static float Mul(EffectKind kind)
        {
            // There is no lower bound here. A total of -50 gives 0.5, and -150 gives -0.5;
            // MulAtLeast is the clamped form.
            return 1f + Pct(kind) / 100f;
        }

        /// <summary>
        /// Multiplier for a beneficial percentage effect that is clamped
        /// at a floor: never below <paramref name="floor"/>, whatever the
        /// active effects sum to. Used for dampers like encumbrance.
        /// </summary>
        internal static float MulAtLeast(EffectKind kind, float floor)
        {
            float mul = Mul(kind);
            // Example: with a floor of 0.25 and a total of -90, Mul gives 0.1, so 0.25 is
            // returned.
            return mul < floor ? floor : mul;
        }

        /// <summary>Damage multiplier for attacks made with a skill.</summary>
        internal static float DamageMultiplier(Skills.SkillType type)
        {
            // Example: 10 for all skills plus 15 for this skill gives 25%, so the result is 1.25.
            // The multiplier is not clamped and can reach zero or below.
            float pct = _allDamagePct;
            float specific;
            if (DamageBySkill.TryGetValue(type, out specific))
            {
                pct += specific;
            }
            return 1f + pct / 100f;
        }

        /// <summary>Levels added to the real level of a skill as it is displayed and scaled.</summary>
        internal static float BonusLevels(Skills.SkillType type)
        {
            // Returns added levels, not a multiplier. The prestige part reads PerkState.Current
            // rather than the state last passed to Rebuild.
            float points = _allLevels + Prestige.EffectiveLevelBonus(PerkState.Current, type);
            float specific;
            if (LevelsBySkill.TryGetValue(type, out specific))
            {
                points += specific;
            }
            return points;
        }

        /// <summary>XP multiplier for a skill.</summary>
        internal static float XpMultiplier(Skills.SkillType type)
        {
            // Built the same way as DamageMultiplier: for example, 20 for all skills and -5 for
            // this skill gives 1.15.
            float pct = _allXpPct;
            float specific;
            if (XpBySkill.TryGetValue(type, out specific))
            {
                pct += specific;
            }
            return 1f + pct / 100f;
        }

        /// <summary>Recomputes every total from the current state, the player's
        /// gear, and every active buff or aura - one place they all meet.</summary>
        internal static void Rebuild(PerkState state, Player player)
        {
            // Every total is a running sum, so skipping this clear would add each tick's values
            // onto the last tick's.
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

            // A null state leaves every total at zero, and every multiplier at 1. It also returns
            // before buffs and auras contribute.
            if (state == null)
            {
                return;
            }

            foreach (KeyValuePair<string, int> entry in state.Allocated)
            {
                int rank = entry.Value;
                // Zero or negative ranks contribute nothing, so entries left with a rank of 0 stay
                // inert.
                if (rank <= 0) { continue; }
                PerkNode node = PerkDatabase.Node(entry.Key);
                // An unknown node id, or a node with no effect list, is skipped without a warning.
                if (node == null || node.Effects == null) { continue; }
                foreach (EffectSpec spec in node.Effects)
                {
                    // Pending effects and trigger-granted buffs are not
                    // continuous: triggered ones contribute through
                    // TimedBuffs instead.
                    if (!spec.IsContinuous)
                    {
                        continue;
                    }
                    // Conditional effects only count while their condition
                    // holds.
                    if (!Conditions.Holds(spec, player))
                    {
                        ConditionalHeldBack++;
                        continue;
                    }
                    // Example: a spec whose ValueAt(2) is 10, with a condition multiplier of 0.5,
                    // adds 5. The counter below rises even when Apply ignores a zero value.
                    Apply(spec, spec.ValueAt(rank) * Conditions.Multiplier(spec, player));
                    ActiveEffectCount++;
                }
            }
            // Both sources get Contribute as the sink and add into the same totals after the
            // perks. Their values therefore stack with perk values rather than replace them.
            TimedBuffs.Contribute(Contribute);
            AuraReceiver.Contribute(Contribute);
        }

        /// <summary>Adds one contribution to the running totals.</summary>
        private static void Contribute(EffectKind kind, Skills.SkillType skill, bool allSkills, float value)
        {
            // Zero contributions are dropped before routing and are not counted.
            if (value == 0f) { return; }
            // Routes the same way as Apply, but from loose parameters, since buffs and auras
            // supply no EffectSpec.
            switch (kind)
            {
                case EffectKind.DamagePct:
                    if (allSkills) { _allDamagePct += value; } else { Add(DamageBySkill, skill, value); }
                    break;
                case EffectKind.SkillLevel:
                    if (allSkills) { _allLevels += value; } else { Add(LevelsBySkill, skill, value); }
                    break;
                case EffectKind.XpRatePct:
                    if (allSkills) { _allXpPct += value; } else { Add(XpBySkill, skill, value); }
                    break;
                default:
                    AddTotal(kind, skill, allSkills, value);
                    break;
            }
            ActiveEffectCount++;
        }

        /// <summary>
        /// Routes one perk spec's already-scaled value. Counting is left to Rebuild, unlike
        /// Contribute.
        /// </summary>
        private static void Apply(EffectSpec spec, float value)
        {
            if (value == 0f) { return; }
            switch (spec.Kind)
            {
                case EffectKind.DamagePct:
                    if (spec.AppliesToAllSkills) { _allDamagePct += value; } else { Add(DamageBySkill, spec.Skill, value); }
                    break;
                case EffectKind.SkillLevel:
                    if (spec.AppliesToAllSkills) { _allLevels += value; } else { Add(LevelsBySkill, spec.Skill, value); }
                    break;
                case EffectKind.XpRatePct:
                    if (spec.AppliesToAllSkills) { _allXpPct += value; } else { Add(XpBySkill, spec.Skill, value); }
                    break;
                default:
                    AddTotal(spec.Kind, spec.Skill, spec.AppliesToAllSkills, value);
                    break;
            }
        }

        private static void AddTotal(EffectKind kind, Skills.SkillType skill, bool allSkills, float value)
        {
            // A spec flagged for all skills, or naming no skill, lands in the skill-less total
            // that every Pct call sees.
            if (allSkills || skill == Skills.SkillType.None)
            {
                float existing;
                // When the key is absent, TryGetValue leaves existing at 0, so the first addition
                // simply stores the value.
                Totals.TryGetValue(kind, out existing);
                Totals[kind] = existing + value;
                return;
            }
            Dictionary<Skills.SkillType, float> scoped;
            if (!ScopedTotals.TryGetValue(kind, out scoped))
            {
                scoped = new Dictionary<Skills.SkillType, float>();
                ScopedTotals[kind] = scoped;
            }
            Add(scoped, skill, value);
        }

        private static void Add(Dictionary<Skills.SkillType, float> map, Skills.SkillType key, float value)
        {
            float existing;
            // Same add-or-insert pattern: the first value for a key is stored as is, and later
            // ones are summed onto it.
            map.TryGetValue(key, out existing);
            map[key] = existing + value;
        }

        /// <summary>Logs how many perks are modelled versus pending.</summary>
        internal static void ReportCoverage()
        {
            // Each node counts once, as either implemented or pending; viaHandler is a subset of
            // implemented.
            int total = 0;
            int implemented = 0;
            int pending = 0;
            int viaHandler = 0;
            foreach (PerkTree tree in PerkDatabase.Trees.Values)
            {
                foreach (PerkNode node in tree.Nodes)
                {
                    total++;
                    // A registered handler makes a node count as implemented whatever its effect
                    // list holds.
                    if (PerkHandlerRegistry.HasHandler(node.Id))
                    {
                        viaHandler++;
                        implemented++;
                        continue;
                    }
                    // One non-pending spec is enough, including a triggered one that Rebuild
                    // skips. A null or all-pending effect list counts as pending.
                    bool any = false;
                    if (node.Effects != null)
                    {
                        foreach (EffectSpec spec in node.Effects)
                        {
                            if (!spec.IsPending)
                            {
                                any = true;
                                break;
                            }
                        }
                    }
                    if (any) { implemented++; } else { pending++; }
                }
            }
            // The trigger count is read from TriggerRuntime and is not part of the sums computed
            // above.
            Log.Info("Perk effects: " + implemented + "/" + total + " implemented " +
                "(" + viaHandler + " via handlers, " + TriggerRuntime.TriggeredPerkCount + " via triggers), " +
                pending + " still pending. " +
                "Pending perks are marked in the UI - they never silently do nothing.");
        }
    }

    /// <summary>
    /// One effect entry, parsed from the perk database. A wrong or unknown
    /// kind degrades the perk to pending rather than failing the build.
    /// </summary>
    sealed class EffectSpec
    {
        internal EffectKind Kind;
        /// <summary>
        /// True by default, so an entry without a usable skill applies everywhere. FromJson clears
        /// it only when a named skill resolves.
        /// </summary>
        internal bool AppliesToAllSkills = true;
        internal Skills.SkillType Skill;
        /// <summary>
        /// Empty by default, so ValueAt returns 0 for specs that were downgraded before values were
        /// read.
        /// </summary>
        internal float[] Values = new float[0];
        /// <summary>
        /// For downgraded specs, holds the reason, such as an unknown kind or a missing value list.
        /// </summary>
        internal string Note = string.Empty;
        internal ConditionKind Condition;
        /// <summary>
        /// Filled from whichever of percent, seconds or count is present.
        /// </summary>
        internal float ConditionValue;
        internal float ConditionRadius;
        internal bool ConditionScales;
        internal float ConditionMax;
        internal string ConditionText = string.Empty;

        /// <summary>A second condition that must also hold - "armored and a
        /// shield equipped", rather than a separate effect per case.</summary>
        internal ConditionKind Condition2;
        /// <summary>
        /// Filled from andPercent, or else andSeconds, only when a second condition is named.
        /// </summary>
        internal float Condition2Value;

        internal TriggerKind Trigger;
        internal TriggerPayload Payload;
        internal float TriggerChance;
        /// <summary>
        /// Five seconds unless the entry gives "seconds". It is set to zero for payloads other than
        /// buffs.
        /// </summary>
        internal float TriggerDuration = 5f;
        /// <summary>
        /// Both this and TriggerEvery are raised to at least 1 by ReadTrigger.
        /// </summary>
        internal int TriggerMaxStacks = 1;
        internal int TriggerEvery = 1;
        internal Skills.SkillType TriggerSkill;

        internal bool HasTrigger { get { return Trigger != TriggerKind.None; } }

        internal bool IsPending { get { return Kind == EffectKind.Pending; } }
        /// <summary>Continuous effects contribute whenever their condition
        /// holds; the others fire a buff or proc on their own.</summary>
        internal bool IsContinuous { get { return !IsPending && !HasTrigger; } }

        /// <summary>Value of this effect at a given rank (1-based).</summary>
        internal float ValueAt(int rank)
        {
            // Example with values [5, 10, 15]: rank 1 gives 5, rank 3 gives 15, rank 7 gives 15
            // because it is clamped to the last entry, and rank 0 gives 0.
            if (Values.Length == 0) { return 0f; }
            if (rank <= 0) { return 0f; }
            if (rank >= Values.Length) { return Values[Values.Length - 1]; }
            return Values[rank - 1];
        }

        /// <summary>True when the effect applies to the given skill.</summary>
        internal bool Matches(Skills.SkillType type)
        {
            // An all-skills spec matches every skill, including None.
            return AppliesToAllSkills || Skill == type;
        }

        /// <summary>
        /// Matching ignores case, so "Damage_Pct" and "damage_pct" give the same kind.
        /// </summary>
        private static readonly Dictionary<string, EffectKind> KindNames =
            new Dictionary<string, EffectKind>(StringComparer.OrdinalIgnoreCase)
        {
            { "pending", EffectKind.Pending },
            { "damage_pct", EffectKind.DamagePct },
            { "skill_level", EffectKind.SkillLevel },
            { "xp_rate_pct", EffectKind.XpRatePct },
            { "armor_flat", EffectKind.ArmorFlat },
            { "armor_pct", EffectKind.ArmorPct },
            { "max_health_pct", EffectKind.MaxHealthPct },
            { "health_regen_pct", EffectKind.HealthRegenPct },
            { "stamina_regen_pct", EffectKind.StaminaRegenPct },
            { "eitr_regen_pct", EffectKind.EitrRegenPct },
            { "stamina_attack_pct", EffectKind.StaminaAttackPct },
            { "stamina_block_pct", EffectKind.StaminaBlockPct },
            { "stamina_dodge_pct", EffectKind.StaminaDodgePct },
            { "stamina_jump_pct", EffectKind.StaminaJumpPct },
            { "stamina_run_pct", EffectKind.StaminaRunPct },
            { "stamina_swim_pct", EffectKind.StaminaSwimPct },
            { "stamina_sneak_pct", EffectKind.StaminaSneakPct },
            { "speed_pct", EffectKind.SpeedPct },
            { "swim_speed_pct", EffectKind.SwimSpeedPct },
            { "jump_pct", EffectKind.JumpPct },
            { "carry_weight_flat", EffectKind.CarryWeightFlat },
            { "noise_pct", EffectKind.NoisePct },
            { "stealth_pct", EffectKind.StealthPct },
            { "fall_damage_pct", EffectKind.FallDamagePct },
            { "stagger_pct", EffectKind.StaggerPct },
            { "timed_block_bonus", EffectKind.TimedBlockBonus },
            { "adrenaline_pct", EffectKind.AdrenalinePct },
            { "damage_taken_pct", EffectKind.DamageTakenPct },
            { "stagger_power_pct", EffectKind.StaggerPowerPct },
            { "knockback_power_pct", EffectKind.KnockbackPowerPct },
            { "knockback_taken_pct", EffectKind.KnockbackTakenPct },
            { "lifesteal_pct", EffectKind.LifestealPct },
            { "eitr_steal_pct", EffectKind.EitrStealPct },
            { "backstab_pct", EffectKind.BackstabPct },
            { "yield_tree_pct", EffectKind.YieldTreePct },
            { "yield_ore_pct", EffectKind.YieldOrePct },
            { "yield_forage_pct", EffectKind.YieldForagePct },
            { "yield_kill_pct", EffectKind.YieldKillPct },
            { "block_power_pct", EffectKind.BlockPowerPct },
            { "deflection_pct", EffectKind.DeflectionPct },
            { "parry_window_pct", EffectKind.ParryWindowPct },
            { "unblockable_pct", EffectKind.UnblockableChancePct },
            { "projectile_damage_pct", EffectKind.ProjectileDamagePct },
            { "projectile_speed_pct", EffectKind.ProjectileSpeedPct },
            { "projectile_drop_pct", EffectKind.ProjectileDropPct },
            { "projectile_pierce_pct", EffectKind.ProjectilePiercePct }
        };

        private static readonly Dictionary<string, ConditionKind> ConditionNames =
            new Dictionary<string, ConditionKind>(StringComparer.OrdinalIgnoreCase)
        {
            { "always", ConditionKind.Always },
            { "unarmored", ConditionKind.Unarmored },
            { "armored", ConditionKind.Armored },
            { "empty_handed", ConditionKind.EmptyHanded },
            { "full_armor_set", ConditionKind.FullArmorSet },
            { "shield_equipped", ConditionKind.ShieldEquipped },
            { "no_shield", ConditionKind.NoShield },
            { "torch_equipped", ConditionKind.TorchEquipped },
            { "two_handed", ConditionKind.TwoHanded },
            { "one_handed", ConditionKind.OneHanded },
            { "dual_wielding", ConditionKind.DualWielding },
            { "offhand_full", ConditionKind.OffhandFull },
            { "trinket_equipped", ConditionKind.TrinketEquipped },
            { "health_below", ConditionKind.HealthBelow },
            { "health_above", ConditionKind.HealthAbove },
            { "full_health", ConditionKind.FullHealth },
            { "stamina_below", ConditionKind.StaminaBelow },
            { "stamina_above", ConditionKind.StaminaAbove },
            { "eitr_below", ConditionKind.EitrBelow },
            { "eitr_above", ConditionKind.EitrAbove },
            { "standing_still", ConditionKind.StandingStill },
            { "running", ConditionKind.Running },
            { "crouching", ConditionKind.Crouching },
            { "swimming", ConditionKind.Swimming },
            { "airborne", ConditionKind.Airborne },
            { "blocking", ConditionKind.Blocking },
            { "sheltered", ConditionKind.Sheltered },
            { "wet", ConditionKind.Wet },
            { "cold", ConditionKind.Cold },
            { "rested", ConditionKind.Rested },
            { "burning", ConditionKind.Burning },
            { "encumbered", ConditionKind.Encumbered },
            { "night", ConditionKind.Night },
            { "day", ConditionKind.Day },
            { "has_status", ConditionKind.HasStatusEffect },
            { "intoxicated", ConditionKind.Intoxicated },
            { "enemies_nearby", ConditionKind.EnemiesNearby },
            { "allies_nearby", ConditionKind.AlliesNearby },
            { "alone", ConditionKind.Alone },
            { "recently_killed", ConditionKind.RecentlyKilled },
            { "recently_damaged", ConditionKind.RecentlyDamaged },
            { "recently_parried", ConditionKind.RecentlyParried },
            { "recently_blocked", ConditionKind.RecentlyBlocked },
            { "recently_dodged", ConditionKind.RecentlyDodged },
            { "recently_built", ConditionKind.RecentlyBuilt },
            { "recently_crafted", ConditionKind.RecentlyCrafted },
            { "recently_brewed", ConditionKind.RecentlyBrewed },
            { "power_active", ConditionKind.PowerActive },
            { "power_ready", ConditionKind.PowerReady }
        };

        /// <summary>
        /// Checks run in a fixed order, and each failure returns a Pending spec at once, leaving
        /// later fields at their defaults. maxRank is only used for a warning, and nodeId only in
        /// messages.
        /// </summary>
        internal static EffectSpec FromJson(object raw, int maxRank, string nodeId)
        {
            EffectSpec spec = new EffectSpec();
            // A missing kind defaults to "pending", which is recognised and returns early below.
            string kind = Json.Str(raw, "kind", "pending");
            // On a failed lookup, TryGetValue writes the enum default into Kind, so Pending is set
            // explicitly afterwards.
            if (!KindNames.TryGetValue(kind, out spec.Kind))
            {
                Log.Warn("Perk '" + nodeId + "' declares unknown effect kind '" + kind + "'. Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = "unknown kind '" + kind + "'";
                return spec;
            }

            // The note is kept even for pending specs, so it can still be shown.
            spec.Note = Json.Str(raw, "note", "");
            if (spec.IsPending)
            {
                return spec;
            }

            List<object> values = Json.Arr(Json.Get(raw, "values"));
            if (values == null || values.Count == 0)
            {
                Log.Warn("Perk '" + nodeId + "' effect '" + kind + "' has no values. Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = "no values";
                return spec;
            }
            spec.Values = new float[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                // Any entry that is not a double, such as a string or null, becomes 0 instead of
                // failing the spec.
                spec.Values[i] = values[i] is double ? (float)(double)values[i] : 0f;
            }
            // A length mismatch only warns. ValueAt repeats the last value for higher ranks and
            // ignores extra values.
            if (spec.Values.Length != maxRank)
            {
                Log.Warn("Perk '" + nodeId + "' effect '" + kind + "' has " + spec.Values.Length +
                    " values but " + maxRank + " ranks.");
            }

            // "any", in any case, or an absent key keeps the spec for all skills. A named skill
            // that does not resolve makes the whole spec pending.
            string skillName = Json.Str(raw, "skill", "any");
            Skills.SkillType skill;
            if (!string.Equals(skillName, "any", StringComparison.OrdinalIgnoreCase) &&
                SkillKeys.TryResolve(skillName, out skill))
            {
                spec.Skill = skill;
                spec.AppliesToAllSkills = false;
            }
            else if (!string.Equals(skillName, "any", StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn("Perk '" + nodeId + "' effect '" + kind + "' names unknown skill '" + skillName + "'. Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = "unknown skill";
                return spec;
            }

            // The condition block is optional. An unknown "when" name only warns and leaves
            // Condition at its default, while the strength fields are still read.
            object condition = Json.Get(raw, "condition");
            if (condition != null)
            {
                string when = Json.Str(condition, "when", "always");
                ConditionKind found;
                if (ConditionNames.TryGetValue(when, out found))
                {
                    spec.Condition = found;
                }
                else
                {
                    Log.Warn("Perk '" + nodeId + "' declares unknown condition '" + when + "'. Ignored.");
                }
                // A condition's strength has a different name depending on
                // what it measures, so whichever is present is taken.
                spec.ConditionValue = Json.Num(condition, "percent",
                    Json.Num(condition, "seconds", Json.Num(condition, "count", 0f)));
                // Above, percent wins over seconds and seconds over count, because each is only
                // the fallback default of the one before. Radius, name, scale and max are read
                // independently.
                spec.ConditionRadius = Json.Num(condition, "radius", 0f);
                spec.ConditionText = Json.Str(condition, "name", "");
                spec.ConditionScales = Json.Bool(condition, "scale", false);
                spec.ConditionMax = Json.Num(condition, "max", 0f);

                // Without an "and" name, Condition2 and Condition2Value stay at their defaults.
                string joined = Json.Str(condition, "and", "");
                if (!string.IsNullOrEmpty(joined))
                {
                    ConditionKind found2;
                    if (ConditionNames.TryGetValue(joined, out found2))
                    {
                        spec.Condition2 = found2;
                    }
                    else
                    {
                        Log.Warn("Perk '" + nodeId + "' declares unknown second condition '" + joined + "'. Ignored.");
                    }
                    spec.Condition2Value = Json.Num(condition, "andPercent",
                        Json.Num(condition, "andSeconds", 0f));
                }
            }

            // The trigger is read last and can still turn a fully read spec pending.
            ReadTrigger(spec, Json.Get(raw, "trigger"), nodeId);
            return spec;
        }

        private static void ReadTrigger(EffectSpec spec, object raw, string nodeId)
        {
            // An entry without a trigger block leaves the trigger fields untouched.
            if (raw == null) { return; }
            string on = Json.Str(raw, "on", "");
            TriggerKind kind;
            // A name that maps to None is rejected like an unknown one, so a spec that declares a
            // trigger always ends up with a real trigger or pending.
            if (!TriggerNames.TryKind(on, out kind) || kind == TriggerKind.None)
            {
                Log.Warn("Perk '" + nodeId + "' declares unknown trigger '" + on + "'. Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = "unknown trigger '" + on + "'";
                return;
            }
            spec.Trigger = kind;

            // An absent "grants" means a buff.
            string grants = Json.Str(raw, "grants", "buff");
            if (!TriggerNames.TryPayload(grants, out spec.Payload))
            {
                Log.Warn("Perk '" + nodeId + "' declares unknown trigger payload '" + grants + "'. Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = "unknown trigger payload '" + grants + "'";
                return;
            }

            spec.TriggerChance = Json.Num(raw, "chance", 0f);
            spec.TriggerDuration = Json.Num(raw, "seconds", 5f);
            // The cast truncates, so 2.7 becomes 2. Values below 1, including 0 and negatives, are
            // raised to 1 just below.
            spec.TriggerMaxStacks = (int)Json.Num(raw, "stacks", 1f);
            spec.TriggerEvery = (int)Json.Num(raw, "every", 1f);
            if (spec.TriggerEvery < 1) { spec.TriggerEvery = 1; }
            if (spec.TriggerMaxStacks < 1) { spec.TriggerMaxStacks = 1; }

            // Unlike the effect's own skill, an unknown "with" name is ignored without a warning
            // and leaves TriggerSkill unset.
            string skillName = Json.Str(raw, "with", "any");
            Skills.SkillType trigSkill;
            if (!string.Equals(skillName, "any", StringComparison.OrdinalIgnoreCase) &&
                SkillKeys.TryResolve(skillName, out trigSkill))
            {
                spec.TriggerSkill = trigSkill;
            }

            // Example: a buff with "seconds": 0 becomes pending, while a proc with the same entry
            // keeps its trigger and simply gets a zero duration.
            if (spec.Payload != TriggerPayload.Buff)
            {
                // Procs have no duration of their own.
                spec.TriggerDuration = 0f;
            }
            else if (spec.TriggerDuration <= 0f)
            {
                Log.Warn("Perk '" + nodeId + "' has a buff trigger with no duration. Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = "buff trigger with no duration";
            }
        }
    }
}
