/*
 * Turns one effect object from a perk's JSON into an EffectSpec that EffectAggregator sums and
 * trigger code reads. FromJson resolves the kind through a case-insensitive table. It then reads
 * the note, per-rank values, skill filter, display name and an optional condition with an optional
 * second one, and hands the trigger sub-object to ReadTrigger. An unknown kind, a missing value
 * list, an unknown trigger or payload, or a buff trigger without a duration demotes the spec to
 * Pending, with a warning and a Note saying why. Unknown conditions and scopes are only warned
 * about. IsContinuous keeps pending and triggered specs out of the continuous totals, and ValueAt
 * maps an allocated rank to its value.
 */
using System;
using System.Collections.Generic;
using Seldenor.Util;

namespace Seldenor.Effects
{
    using Skills = global::Skills.SkillType;

    /// <summary>
    /// One effect a perk grants, read from the perk JSON.
    /// </summary>
    internal sealed class EffectSpec
    {
        /// <summary>
        /// Lookup ignores case, so "Damage_Pct" resolves too. The armor and armour spellings of the
        /// penetration and durability-loss names map to the same kind. Two keys differing only in
        /// case would make this initializer throw the first time the class is used.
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
                { "deflect_chance_pct", EffectKind.DeflectChancePct },
                { "thorns_pct", EffectKind.ThornsPct },
                { "damage_cap_pct", EffectKind.DamageCapPct },
                { "fall_grace_metres", EffectKind.FallGraceMetres },
                { "immunity", EffectKind.Immunity },
                { "stamina_delay_flat", EffectKind.StaminaDelayFlat },
                { "jump_forward_pct", EffectKind.JumpForwardPct },
                { "aggro_shed_metres", EffectKind.AggroShedMetres },
                { "armour_pen_pct", EffectKind.ArmourPenPct },
                { "station_reach_metres", EffectKind.StationReachMetres },
                { "station_output_pct", EffectKind.StationOutputPct },
                { "station_recipes_flat", EffectKind.StationRecipesFlat },
                { "material_refund_pct", EffectKind.MaterialRefundPct },
                { "chop_damage_pct", EffectKind.ChopDamagePct },
                { "mine_damage_pct", EffectKind.MineDamagePct },
                { "armor_pen_pct", EffectKind.ArmourPenPct },
                { "torch_fuel_pct", EffectKind.TorchFuelPct },
                { "fear_radius_metres", EffectKind.FearRadiusMetres },
                { "durability_loss_pct", EffectKind.DurabilityLossPct },
                { "armour_durability_loss_pct", EffectKind.ArmourDurabilityLossPct },
                { "armor_durability_loss_pct", EffectKind.ArmourDurabilityLossPct },
                { "jump_weight_relief_pct", EffectKind.JumpWeightReliefPct },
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

        // Trigger scope names; "combo" and "victim" are aliases.
        private static readonly Dictionary<string, TriggerScope> TriggerScopeNames =
            new Dictionary<string, TriggerScope>(StringComparer.OrdinalIgnoreCase)
            {
                { "running", TriggerScope.Running },
                { "string", TriggerScope.String },
                { "combo", TriggerScope.String },
                { "target", TriggerScope.Target },
                { "victim", TriggerScope.Target }
            };

        /// <summary>`when` names in the JSON. One table, so the
        /// kind↔name mapping cannot drift.</summary>
        private static readonly Dictionary<string, ConditionKind> ConditionNames =
            new Dictionary<string, ConditionKind>(StringComparer.OrdinalIgnoreCase)
            {
                { "always", ConditionKind.Always },
                { "carry_over", ConditionKind.CarryOver },
                { "carry_under", ConditionKind.CarryUnder },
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
        /// Pending when the JSON has no kind, an unknown kind, no values or a bad trigger; only
        /// non-pending kinds can reach the aggregator.
        /// </summary>
        internal EffectKind Kind;

        /// <summary>The moment that rolls for this effect. A perk may carry
        /// several effects, each with its own trigger and chance.</summary>
        internal TriggerKind Trigger;
        /// <summary>
        /// What the trigger grants, from "grants" (default "buff"). Only a Buff keeps a nonzero
        /// TriggerDuration.
        /// </summary>
        internal TriggerPayload Payload;

        /// <summary>Percent; 0-100.</summary>
        internal float TriggerChance;
        /// <summary>
        /// Seconds a buff lasts, from "seconds" (default 5). It is forced to 0 for payloads other
        /// than Buff.
        /// </summary>
        internal float TriggerDuration = 5f;
        /// <summary>
        /// From "stacks", cut to an int and raised to at least 1.
        /// </summary>
        internal int TriggerMaxStacks = 1;
        /// <summary>
        /// From "every", cut to an int; 0 or a negative number becomes 1.
        /// </summary>
        internal int TriggerEvery = 1;
        /// <summary>
        /// From "scope"; an unknown name keeps the enum's default value.
        /// </summary>
        internal TriggerScope TriggerScope;
        /// <summary>
        /// From the trigger's "with"; it stays at the enum default when the name is "any" or cannot
        /// be resolved.
        /// </summary>
        internal Skills TriggerSkill;

        /// <summary>
        /// From the condition's "when"; it stays at the enum default when the effect has no
        /// condition object or the name is unknown.
        /// </summary>
        internal ConditionKind Condition;
        /// <summary>
        /// Threshold taken from "percent", else "seconds", else "count", else 0. If both percent
        /// and seconds are given, percent wins.
        /// </summary>
        internal float ConditionValue;
        /// <summary>
        /// From the condition's "radius", 0 when absent.
        /// </summary>
        internal float ConditionRadius;
        /// <summary>
        /// ConditionScales and ConditionMax come from "scale" and "max". EffectAggregator
        /// multiplies the rank value by Conditions.Multiplier, which reads them.
        /// </summary>
        internal bool ConditionScales;
        internal float ConditionMax;

        /// <summary>Second condition, same rules as the first: both must hold
        /// for the effect to apply.</summary>
        internal ConditionKind Condition2;
        /// <summary>
        /// From "andPercent", else "andSeconds", else 0; read only when the condition has an "and"
        /// name.
        /// </summary>
        internal float Condition2Value;
        /// <summary>
        /// Display text: the effect's "name", replaced by the condition's own "name" when that is
        /// given too.
        /// </summary>
        internal string ConditionText = string.Empty;

        /// <summary>
        /// Trigger stays None unless ReadTrigger resolves an "on" name, so an effect without a
        /// trigger object is never triggered.
        /// </summary>
        internal bool HasTrigger { get { return Trigger != TriggerKind.None; } }
        internal bool IsPending { get { return Kind == EffectKind.Pending; } }

        /// <summary>
        /// A continuous bonus, contributed by <see cref="EffectAggregator"/>'s
        /// rebuild. Triggered effects are NOT continuous - they happen once
        /// per proc - and reaching this true for one would sum a chance
        /// roll into every player stat recalculation.
        /// </summary>
        internal bool IsContinuous { get { return !IsPending && !HasTrigger; } }

        /// <summary>Value for a rank. Ranks past the array repeat the last entry.</summary>
        internal float ValueAt(int rank)
        {
            // An empty array, the state before FromJson fills it and for every pending spec,
            // always yields 0.
            if (Values.Length == 0)
            {
                return 0f;
            }

            // Rank 0 or below yields 0 even when values exist.
            if (rank <= 0)
            {
                return 0f;
            }

            // Ranks start at 1: with values [5, 10, 15], rank 1 gives 5, rank 3 gives 15, and rank
            // 5 repeats 15.
            return rank < Values.Length ? Values[rank - 1] : Values[Values.Length - 1];
        }

        /// <summary>
        /// Stays true unless FromJson resolves a skill name other than "any"; a name that cannot be
        /// resolved leaves the effect on all skills.
        /// </summary>
        internal bool AppliesToAllSkills = true;

        /// <summary>
        /// The skill the effect is limited to; set only when the perk names one.
        /// </summary>
        internal Skills Skill;

        /// <summary>
        /// One entry per rank, with index 0 holding rank 1.
        /// </summary>
        internal float[] Values = new float[0];
        /// <summary>
        /// From the JSON "note", or the reason FromJson or ReadTrigger wrote when it demoted the
        /// spec to Pending.
        /// </summary>
        internal string Note = string.Empty;

        /// <summary>
        /// An all-skills effect matches every skill type; otherwise only its own skill matches.
        /// </summary>
        internal bool Matches(Skills type)
        {
            return AppliesToAllSkills || Skill == type;
        }

        internal static bool TryParseCondition(string name, out ConditionKind kind)
        {
            // Null becomes an empty string because Dictionary lookups throw on a null key.
            return ConditionNames.TryGetValue(name ?? string.Empty, out kind);
        }

        internal static EffectSpec FromJson(object raw, int maxRank, string nodeId)
        {
            EffectSpec spec = new EffectSpec();
            // A missing "kind" reads as "pending", so an effect with no kind loads as
            // unimplemented rather than failing.
            string kindName = Json.Str(raw, "kind", "pending");

            // An unknown kind returns at once, so its note, values, skill, condition and trigger
            // are never read.
            if (!KindNames.TryGetValue(kindName, out spec.Kind))
            {
                Log.Warn($"Perk '{nodeId}' declares unknown effect kind '{kindName}'. "
                    + "Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = $"unknown kind '{kindName}'";
                return spec;
            }

            spec.Note = Json.Str(raw, "note", "");

            // A pending effect needs no values, so parsing stops here with Values still empty.
            if (spec.IsPending)
            {
                return spec;
            }

            List<object> values = Json.Arr(Json.Get(raw, "values"));
            // A missing or empty values list demotes the spec; any condition or trigger it
            // declares is not read.
            if (values == null || values.Count == 0)
            {
                Log.Warn($"Perk '{nodeId}' effect '{kindName}' has no values. "
                    + "Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = "no values";
                return spec;
            }

            spec.Values = new float[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                // An entry that is not a double becomes 0 rather than failing the whole perk.
                spec.Values[i] = values[i] is double ? (float)(double)values[i] : 0f;
            }

            // A length mismatch only warns. ValueAt repeats the last value for higher ranks, and
            // surplus values are read only if a rank that high is allocated.
            if (spec.Values.Length != maxRank)
            {
                Log.Warn($"Perk '{nodeId}' effect '{kindName}' has {spec.Values.Length} " +
                         $"values but {maxRank} ranks.");
            }

            string skillName = Json.Str(raw, "skill", "any");
            Skills resolved;
            // Only a name other than "any" that SkillKeys resolves narrows the effect to one
            // skill; a name it cannot resolve leaves the effect pending rather than on every skill.
            if (!string.Equals(skillName, "any", StringComparison.OrdinalIgnoreCase)
                && SkillKeys.TryResolve(skillName, out resolved))
            {
                spec.Skill = resolved;
                spec.AppliesToAllSkills = false;
            }
            else if (!string.Equals(skillName, "any", StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn($"Perk '{nodeId}' effect '{kindName}' names unknown skill '{skillName}'. Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = $"unknown skill '{skillName}'";
                return spec;
            }

            // An optional display name for this effect (e.g. "Torchbearer").
            string effectName = Json.Str(raw, "name", "");
            if (!string.IsNullOrEmpty(effectName))
            {
                spec.ConditionText = effectName;
            }

            // Optional gate: applies only while the condition holds - e.g.
            // "carry_under" to make a carry-weight penalty evaporate when the
            // player falls below the encumbrance threshold.
            object cond = Json.Get(raw, "condition");
            // Without a condition object, Condition and Condition2 keep their enum defaults and
            // every threshold stays 0.
            if (cond != null)
            {
                string when = Json.Str(cond, "when", "always");
                ConditionKind parsedWhen;
                // An unknown "when" is logged and leaves Condition at its default, so the effect
                // still loads.
                if (ConditionNames.TryGetValue(when, out parsedWhen))
                {
                    spec.Condition = parsedWhen;
                }
                else
                {
                    Log.Warn($"Perk '{nodeId}' declares unknown condition '{when}'. Ignored.");
                }

                // The threshold: a percent, a number of seconds or a count,
                // whichever is given.
                spec.ConditionValue = Json.Num(cond, "percent",
                    Json.Num(cond, "seconds", Json.Num(cond, "count", 0f)));
                // Radius for conditions that look at nearby characters; 0 when not given.
                spec.ConditionRadius = Json.Num(cond, "radius", 0f);

                // The condition's own name, when given, replaces the effect's.
                string conditionName = Json.Str(cond, "name", "");
                if (!string.IsNullOrEmpty(conditionName))
                {
                    spec.ConditionText = conditionName;
                }

                // A scaling condition multiplies the value: the further the
                // condition is met, the stronger the effect.
                spec.ConditionScales = Json.Bool(cond, "scale", false);
                // Both are stored as read; EffectAggregator applies the scaling through
                // Conditions.Multiplier.
                spec.ConditionMax = Json.Num(cond, "max", 0f);

                // A second condition, under "and", that must hold too.
                string secondName = Json.Str(cond, "and", "");
                // The second condition and its threshold are read only when "and" names one.
                if (!string.IsNullOrEmpty(secondName))
                {
                    ConditionKind second;
                    if (ConditionNames.TryGetValue(secondName, out second))
                    {
                        spec.Condition2 = second;
                    }
                    else
                    {
                        Log.Warn(
                            $"Perk '{nodeId}' declares unknown second condition '{secondName}'. Ignored.");
                    }

                    // The second threshold accepts only "andPercent" or "andSeconds", in that
                    // order.
                    spec.Condition2Value = Json.Num(cond, "andPercent",
                        Json.Num(cond, "andSeconds", 0f));
                }
            }

            // Triggered perks: instead of a constant, the effect rolls a chance
            // on a moment (taking a hit, blocking...). Triggers do NOT apply
            // continuously - they happen once per roll.
            ReadTrigger(spec, Json.Get(raw, "trigger"), nodeId);

            // The trigger is read last, so it can still demote an otherwise complete spec to
            // Pending.
            return spec;
        }

        /// <summary>Reads one effect's optional trigger sub-object.</summary>
        private static void ReadTrigger(EffectSpec spec, object raw, string nodeId)
        {
            // No trigger object leaves Trigger at None, so the spec stays continuous unless it is
            // already pending.
            if (raw == null)
            {
                return;
            }

            string onName = Json.Str(raw, "on", "");
            TriggerKind kind;
            // A name that cannot be resolved and one that resolves to None both demote the spec,
            // and Trigger stays None.
            if (!TriggerNames.TryKind(onName, out kind) || kind == TriggerKind.None)
            {
                Log.Warn($"Perk '{nodeId}' declares unknown trigger '{onName}'. Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = $"unknown trigger '{onName}'";
                return;
            }

            spec.Trigger = kind;
            string grants = Json.Str(raw, "grants", "buff");
            // The payload is read after Trigger is set, so a bad payload leaves Trigger set but
            // the spec pending. Either way IsContinuous is false.
            if (!TriggerNames.TryPayload(grants, out spec.Payload))
            {
                Log.Warn($"Perk '{nodeId}' declares unknown trigger payload '{grants}'. Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = $"unknown trigger payload '{grants}'";
                return;
            }

            // Chance defaults to 0 when "chance" is absent.
            spec.TriggerChance = Json.Num(raw, "chance", 0f);
            spec.TriggerDuration = Json.Num(raw, "seconds", 5f);
            // The cast cuts toward zero: 2.9 stacks becomes 2, and anything under 1 is raised to 1
            // below.
            spec.TriggerMaxStacks = (int)Json.Num(raw, "stacks", 1f);
            spec.TriggerEvery = (int)Json.Num(raw, "every", 1f);
            if (spec.TriggerEvery < 1) { spec.TriggerEvery = 1; }

            // Scope defaults to "running"; "combo" and "victim" resolve like "string" and
            // "target".
            string scope = Json.Str(raw, "scope", "running");
            TriggerScope resolvedScope;
            if (TriggerScopeNames.TryGetValue(scope, out resolvedScope))
            {
                spec.TriggerScope = resolvedScope;
            }
            else
            {
                Log.Warn($"Perk '{nodeId}' declares unknown trigger scope '{scope}'. Counting every occurrence instead.");
            }

            if (spec.TriggerMaxStacks < 1) { spec.TriggerMaxStacks = 1; }

            // The trigger's skill filter uses the key "with", not "skill", which belongs to the
            // effect itself.
            string skillName = Json.Str(raw, "with", "any");
            Skills skill;
            if (!string.Equals(skillName, "any", StringComparison.OrdinalIgnoreCase)
                && SkillKeys.TryResolve(skillName, out skill))
            {
                spec.TriggerSkill = skill;
            }

            // A trigger must DO something: an effect-payload needs no duration,
            // a buff does.
            if (spec.Payload != TriggerPayload.Buff)
            {
                spec.TriggerDuration = 0f;
            }
            else if (spec.TriggerDuration <= 0f)
            {
                Log.Warn($"Perk '{nodeId}' has a buff trigger with no duration. Treated as pending.");
                spec.Kind = EffectKind.Pending;
                spec.Note = "buff trigger with no duration";
            }
        }
    }
}
