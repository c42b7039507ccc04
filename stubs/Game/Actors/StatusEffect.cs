// Stand-in for the game's StatusEffect: a timed effect on a character whose Modify* hooks adjust its stats.
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public float m_ttl;
    public Character m_character;

    protected float m_time;

    public int NameHash()
    {
        return name.GetStableHashCode();
    }

    internal StatusEffect Clone()
    {
        return (StatusEffect)MemberwiseClone();
    }

    // Seconds since the effect started.
    public float GetDuration()
    {
        return m_time;
    }

    internal void ResetTime()
    {
        m_time = 0f;
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public virtual bool IsDone()
    {
        return m_ttl > 0f && m_time >= m_ttl;
    }

    public virtual string GetTooltipString()
    {
        // Always empty in this stub, whereas the game's base method returns the effect's tooltip
        // text.
        return "";
    }

    public virtual void ModifyHealthRegen(ref float regenMultiplier)
    {
    }

    public virtual void ModifyStaminaRegen(ref float staminaRegen)
    {
    }

    public virtual void ModifyEitrRegen(ref float eitrRegen)
    {
    }

    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifySwimStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifySneakStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
    }

    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
    }

    public virtual void ModifyJump(Vector3 baseJump, ref Vector3 jump)
    {
    }

    public virtual void ModifyFallDamage(float baseDamage, ref float damage)
    {
    }

    public virtual void ModifyArmorMods(ref float armor)
    {
    }

    public virtual void ModifyStagger(float baseValue, ref float use)
    {
    }

    public virtual void ModifyTimedBlockBonus(ref float timedBlockBonus)
    {
    }

    public virtual void ModifyAdrenaline(float baseValue, ref float use)
    {
    }

    public virtual void ModifyMaxCarryWeight(float baseLimit, ref float limit)
    {
    }

    public virtual void ModifyNoise(float baseNoise, ref float noise)
    {
    }

    public virtual void ModifyStealth(float baseStealth, ref float stealth)
    {
    }

    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
    }

    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
    }

    public virtual void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
    }
}
