// Stand-in for the game's SEMan: the status effects a character carries, ticked by the host, and the sums of their hooks.
using System.Collections.Generic;
using UnityEngine;

public class SEMan
{
    public static readonly int s_statusEffectWet = "Wet".GetStableHashCode();
    public static readonly int s_statusEffectCold = "Cold".GetStableHashCode();
    public static readonly int s_statusEffectFreezing = "Freezing".GetStableHashCode();
    public static readonly int s_statusEffectRested = "Rested".GetStableHashCode();
    public static readonly int s_statusEffectBurning = "Burning".GetStableHashCode();
    public static readonly int s_statusEffectEncumbered = "Encumbered".GetStableHashCode();

    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    private Character m_character;

    public SEMan(Character character)
    {
        m_character = character;
    }

    public List<StatusEffect> GetStatusEffects()
    {
        return m_statusEffects;
    }

    // Clones the prototype onto this character; an effect already present has its time reset instead.
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0, int worldLevel = 0)
    {
        if (statusEffect == null)
        {
            return null;
        }
        StatusEffect existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
            }
            return existing;
        }
        // In this stub the clone only gets its owner field, and the level arguments go unused; the
        // game instead passes the character to the effect's Setup, which also shows its start
        // message and effects.
        StatusEffect clone = statusEffect.Clone();
        clone.m_character = m_character;
        clone.ResetTime();
        m_statusEffects.Add(clone);
        return clone;
    }

    // Looks the prototype up in ObjectDB by its name hash.
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0, int worldLevel = 0)
    {
        StatusEffect prototype = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return AddStatusEffect(prototype, resetTime, itemLevel, skillLevel, worldLevel);
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            if (se.NameHash() == nameHash)
            {
                return se;
            }
        }
        return null;
    }

    public bool HaveStatusEffect(int nameHash)
    {
        return GetStatusEffect(nameHash) != null;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect se = GetStatusEffect(nameHash);
        if (se == null)
        {
            return false;
        }
        m_statusEffects.Remove(se);
        return true;
    }

    // The host's tick: runs every effect and drops the finished ones.
    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray())
        {
            se.UpdateStatusEffect(dt);
        }
        m_statusEffects.RemoveAll(se => se.IsDone());
    }

    public void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifySkillLevel(skill, ref level);
        }
    }

    public void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyRaiseSkill(skill, ref value);
        }
    }

    public void ModifyHealthRegen(ref float regenMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyHealthRegen(ref regenMultiplier);
        }
    }

    public void ModifyStaminaRegen(ref float staminaRegen)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyStaminaRegen(ref staminaRegen);
        }
    }

    public void ModifyEitrRegen(ref float eitrRegen)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyEitrRegen(ref eitrRegen);
        }
    }

    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyAttackStaminaUsage(baseStaminaUse, ref staminaUse);
        }
    }

    public void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyBlockStaminaUsage(baseStaminaUse, ref staminaUse);
        }
    }

    public void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyDodgeStaminaUsage(baseStaminaUse, ref staminaUse);
        }
    }

    public void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyJumpStaminaUsage(baseStaminaUse, ref staminaUse);
        }
    }

    public void ModifyJump(Vector3 baseJump, ref Vector3 jump)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyJump(baseJump, ref jump);
        }
    }

    public void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifySpeed(baseSpeed, ref speed, character, dir);
        }
    }

    public void ModifyStealth(float baseStealth, ref float stealth)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyStealth(baseStealth, ref stealth);
        }
    }

    public void ModifyNoise(float baseNoise, ref float noise)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyNoise(baseNoise, ref noise);
        }
    }

    public void ModifyFallDamage(float baseDamage, ref float damage)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyFallDamage(baseDamage, ref damage);
        }
    }

    public void ModifyArmorMods(ref float armor)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyArmorMods(ref armor);
        }
    }

    public void ModifyTimedBlockBonus(ref float timedBlockBonus)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyTimedBlockBonus(ref timedBlockBonus);
        }
    }

    public void ModifyMaxCarryWeight(float baseLimit, ref float limit)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyMaxCarryWeight(baseLimit, ref limit);
        }
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ModifyAttack(skill, ref hitData);
        }
    }
}
