/*
 * Creates the mod's single status effect and, through the game's modify hooks on StatusEffect,
 * scales or offsets the player's numbers by what EffectAggregator has collected from the allocated
 * perks. Each hook reads the aggregator at the moment the game calls it, so the effect keeps no
 * state of its own and any change in the aggregated effects shows on the next call. Percentage
 * kinds go through MulAtLeast with a lower bound of zero. Stamina costs pass the configured cost
 * floor as that bound instead. Flat kinds are added after any multiplier.
 */
using UnityEngine;
using Seldenor.Config;

namespace Seldenor.Effects
{
    /// <summary>
    /// The one status effect this mod owns. Its modify hooks, which the game
    /// calls while it computes the player's numbers, fold in the aggregated
    /// perk effects:
    ///
    ///   • every percentage is a multiplier folded into that number here,
    ///   • stamina costs are held above the configured cost floor,
    ///   • flat values are added on top.
    /// </summary>
    internal sealed class SE_Seldenor : StatusEffect
    {
        internal const string EffectName = "SE_Seldenor";

        internal static SE_Seldenor Create()
        {
            // A StatusEffect is a ScriptableObject, so it is made through CreateInstance rather
            // than with new.
            var effect = ScriptableObject.CreateInstance<SE_Seldenor>();

            effect.name = EffectName;
            // The dollar-prefixed token is the form the game's localisation resolves into the
            // shown name.
            effect.m_name = "$seldenor_perks";
            // A zero time to live gives the effect no countdown of its own.
            effect.m_ttl = 0f;

            return effect;
        }

        public override void ModifyHealthRegen(ref float regenMultiplier)
        {
            regenMultiplier *= EffectAggregator.MulAtLeast(EffectKind.HealthRegenPct, 0f);
        }

        public override void ModifyStaminaRegen(ref float staminaRegen)
        {
            staminaRegen *= EffectAggregator.MulAtLeast(EffectKind.StaminaRegenPct, 0f);
        }

        public override void ModifyEitrRegen(ref float eitrRegen)
        {
            eitrRegen *= EffectAggregator.MulAtLeast(EffectKind.EitrRegenPct, 0f);
        }

        public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            // The stamina cost hooks pass the configured cost floor as the lower bound instead of
            // zero, so perks cannot take a cost below it. Block, dodge, jump, swim, sneak and the
            // run drain below use the same pattern.
            staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaAttackPct, ModConfig.CostFloor.Value);
        }

        public override void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaBlockPct, ModConfig.CostFloor.Value);
        }

        public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaDodgePct, ModConfig.CostFloor.Value);
        }

        public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaJumpPct, ModConfig.CostFloor.Value);
        }

        public override void ModifySwimStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaSwimPct, ModConfig.CostFloor.Value);
        }

        public override void ModifySneakStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            staminaUse *= EffectAggregator.MulAtLeast(EffectKind.StaminaSneakPct, ModConfig.CostFloor.Value);
        }

        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
        {
            drain *= EffectAggregator.MulAtLeast(EffectKind.StaminaRunPct, ModConfig.CostFloor.Value);
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            speed *= EffectAggregator.MulAtLeast(EffectKind.SpeedPct, 0f);
        }

        public override void ModifyJump(Vector3 baseJump, ref Vector3 jump)
        {
            jump *= EffectAggregator.MulAtLeast(EffectKind.JumpPct, 0f);
        }

        public override void ModifyFallDamage(float baseDamage, ref float damage)
        {
            damage *= EffectAggregator.MulAtLeast(EffectKind.FallDamagePct, 0f);
        }

        public override void ModifyArmorMods(ref float armor)
        {
            armor *= EffectAggregator.MulAtLeast(EffectKind.ArmorPct, 0f);
            // The flat value is added after the percentage, so it is not itself scaled: with a
            // multiplier of 1.2, base armour 50 and a flat 5, the result is 65.
            armor += EffectAggregator.Pct(EffectKind.ArmorFlat);
        }

        public override void ModifyStagger(float baseValue, ref float use)
        {
            use *= EffectAggregator.MulAtLeast(EffectKind.StaggerPct, 0f);
        }

        public override void ModifyTimedBlockBonus(ref float timedBlockBonus)
        {
            // The timed block bonus takes the aggregated value as a straight offset rather than a
            // multiplier.
            timedBlockBonus += EffectAggregator.Pct(EffectKind.TimedBlockBonus);
        }

        public override void ModifyAdrenaline(float baseValue, ref float use)
        {
            use *= EffectAggregator.MulAtLeast(EffectKind.AdrenalinePct, 0f);
        }

        public override void ModifyMaxCarryWeight(float baseLimit, ref float limit)
        {
            // Carry weight only gets a flat addition here. This hook has no percentage kind.
            limit += EffectAggregator.Pct(EffectKind.CarryWeightFlat);
        }

        public override void ModifyNoise(float baseNoise, ref float noise)
        {
            noise *= EffectAggregator.MulAtLeast(EffectKind.NoisePct, 0f);
        }

        public override void ModifyStealth(float baseStealth, ref float stealth)
        {
            stealth *= EffectAggregator.MulAtLeast(EffectKind.StealthPct, 0f);
        }

        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            float damage = EffectAggregator.DamageMultiplier(skill);
            // An exact multiplier of 1 leaves the hit untouched and skips the call into Modify.
            if (damage == 1f) return;

            hitData.m_damage.Modify(damage);
        }

        public override void ModifySkillLevel(Skills.SkillType skill, ref float level)
        {
            // The bonus levels are added on top of the level the game computed for the skill.
            level += EffectAggregator.BonusLevels(skill);
        }

        public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
        {
            // The per-skill multiplier scales each skill gain the game is about to award.
            value *= EffectAggregator.XpMultiplier(skill);
        }

        /// <summary>
        /// The perk share of the status effect tooltip. The game draws name,
        /// icon and description itself.
        /// </summary>
        public override string GetTooltipString()
        {
            int effects = EffectAggregator.ActiveEffectCount;
            int waiting = EffectAggregator.ConditionalHeldBack;

            // With 3 active and 2 held back, the text reads "3 perk effect(s) active, 2 waiting on
            // conditions". With nothing held back, the second clause is left off.
            if (waiting <= 0)
            {
                return effects + " perk effect(s) active";
            }

            return effects + " perk effect(s) active, " + waiting + " waiting on conditions";
        }
    }
}
