/*
 * One status effect that applies the aggregated perk numbers to the player. Each override reads a
 * value from EffectAggregator when the game asks for it and folds it into the value passed by
 * reference. Nothing is cached here, so a rebuilt aggregate applies on the next call. Percentage
 * kinds are applied as multipliers through MulAtLeast and flat kinds are added through Pct.
 */
using UnityEngine;

namespace Seldenor.Effects;

/// <summary>
/// Single status effect carrying every allocated perk's numbers.
/// </summary>
internal sealed class SE_Seldenor : StatusEffect
{
    /// <summary>
    /// PerkEffectDriver hashes this same string to find the attached effect, so the name set in
    /// Create must stay equal to it.
    /// </summary>
    internal const string EffectName = "SE_Seldenor";

    internal static SE_Seldenor Create()
    {
        // Created as a ScriptableObject instance through Unity rather than with new.
        var effect = ScriptableObject.CreateInstance<SE_Seldenor>();
        effect.name = EffectName;
        effect.m_name = "$seldenor_perks";
        effect.m_ttl = 0f;
        return effect;
    }

    public override void ModifyHealthRegen(ref float regenMultiplier)
    {
        regenMultiplier *= EffectAggregator.MulAtLeast(EffectKind.HealthRegenPct);
    }

    public override void ModifyStaminaRegen(ref float staminaRegen)
    {
        staminaRegen *= EffectAggregator.MulAtLeast(EffectKind.StaminaRegenPct);
    }

    public override void ModifyEitrRegen(ref float eitrRegen)
    {
        eitrRegen *= EffectAggregator.MulAtLeast(EffectKind.EitrRegenPct);
    }

    public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        // Every stamina cost and drain passes the configured CostFloor to MulAtLeast, while
        // regeneration, speed and the other multipliers use its default.
        staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaAttackPct, Config.ModConfig.CostFloor.Value);
    }

    public override void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaBlockPct, Config.ModConfig.CostFloor.Value);
    }

    public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaDodgePct, Config.ModConfig.CostFloor.Value);
    }

    public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaJumpPct, Config.ModConfig.CostFloor.Value);
    }

    public override void ModifySwimStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaSwimPct, Config.ModConfig.CostFloor.Value);
    }

    public override void ModifySneakStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaSneakPct, Config.ModConfig.CostFloor.Value);
    }

    public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
        drain *= EffectAggregator.MulAtLeast(EffectKind.StaminaRunPct, Config.ModConfig.CostFloor.Value);
    }

    public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
        speed *= EffectAggregator.MulAtLeast(EffectKind.SpeedPct);
    }

    public override void ModifyJump(Vector3 baseJump, ref Vector3 jump)
    {
        jump *= EffectAggregator.MulAtLeast(EffectKind.JumpPct);
    }

    public override void ModifyFallDamage(float baseDamage, ref float damage)
    {
        damage *= EffectAggregator.MulAtLeast(EffectKind.FallDamagePct);
    }

    public override void ModifyArmorMods(ref float armor)
    {
        // The multiplier is applied first and the flat part added after. Armor 100 with a 1.1
        // multiplier and 5 flat gives 115, where the other order would give 115.5.
        armor *= EffectAggregator.MulAtLeast(EffectKind.ArmorPct);
        armor += EffectAggregator.Pct(EffectKind.ArmorFlat);
    }

    public override void ModifyStagger(float baseValue, ref float use)
    {
        use *= EffectAggregator.MulAtLeast(EffectKind.StaggerPct);
    }

    public override void ModifyTimedBlockBonus(ref float timedBlockBonus)
    {
        // Added rather than multiplied, like the carry weight below.
        timedBlockBonus += EffectAggregator.Pct(EffectKind.TimedBlockBonus);
    }

    public override void ModifyAdrenaline(float baseValue, ref float use)
    {
        use *= EffectAggregator.MulAtLeast(EffectKind.AdrenalinePct);
    }

    public override void ModifyMaxCarryWeight(float baseLimit, ref float limit)
    {
        limit += EffectAggregator.Pct(EffectKind.CarryWeightFlat);
    }

    public override void ModifyNoise(float baseNoise, ref float noise)
    {
        noise *= EffectAggregator.MulAtLeast(EffectKind.NoisePct);
    }

    public override void ModifyStealth(float baseStealth, ref float stealth)
    {
        stealth *= EffectAggregator.MulAtLeast(EffectKind.StealthPct);
    }

    public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        // The multiplier depends on the attacking skill.
        float multiplier = EffectAggregator.DamageMultiplier(skill);
        // A multiplier of exactly 1 leaves the damage untouched instead of calling Modify.
        if (multiplier == 1f)
        {
            return;
        }

        hitData.m_damage.Modify(multiplier);
    }

    public override void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        // Adds bonus levels to the skill level, while ModifyRaiseSkill below scales the experience
        // gained.
        level += EffectAggregator.BonusLevels(skill);
    }

    public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
        value *= EffectAggregator.XpMultiplier(skill);
    }

    public override string GetTooltipString()
    {
        int active = EffectAggregator.ActiveEffectCount;
        int held = EffectAggregator.ConditionalHeldBack;
        // Example: 4 active and 2 held back reads "4 perk effect(s) active, 2 waiting on
        // conditions". With none held back, the second clause is dropped.
        return held > 0
            ? $"{active} perk effect(s) active, {held} waiting on conditions"
            : $"{active} perk effect(s) active";
    }
}
