// Stand-in for the game's HitData: one blow, its damage by type, its source and how it lands.
using System.Runtime.CompilerServices;
using UnityEngine;

public class HitData
{
    public enum HitType
    {
        Undefined,
        EnemyHit,
        PlayerHit,
        Fall,
        Burning,
        Freezing,
        Poisoned
    }

    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Ignore,
        VeryResistant,
        VeryWeak
    }

    public struct DamageTypes
    {
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        // What a character takes: every type but chop and pickaxe, which only trees and rock feel.
        public float GetTotalDamage()
        {
            return m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        }

        public void Modify(float multiplier)
        {
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
        }
    }

    public DamageTypes m_damage;
    public HitType m_hitType;
    public Skills.SkillType m_skill;
    public Vector3 m_point;
    public Vector3 m_dir;
    public bool m_blockable = true;
    public bool m_dodgeable = true;
    public bool m_ranged;
    public float m_backstabBonus = 1f;
    public float m_pushForce;
    public float m_staggerMultiplier = 1f;
    public float m_healthReturn;
    public float m_eitrAdd;

    /// <summary>
    /// This holds the Character itself; the game keeps the attacker's network id and looks it up.
    /// </summary>
    private Character m_attacker;

    public Character GetAttacker()
    {
        return m_attacker;
    }

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker;
    }

    public HitData Clone()
    {
        return (HitData)MemberwiseClone();
    }

    public float GetTotalDamage()
    {
        return m_damage.GetTotalDamage();
    }

    public void ApplyModifier(float multiplier)
    {
        m_damage.Modify(multiplier);
    }

    // Armour takes a share of every type: ac 100 halves the blow.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyArmor(float ac)
    {
        if (ac <= 0f)
        {
            return;
        }
        // Every type keeps the same share, so ac 50 keeps two thirds; the game subtracts armour
        // per type instead, with a steeper cut once armour passes half the damage.
        m_damage.Modify(100f / (100f + ac));
    }
}
