// Stand-in for the game's Attack: one use of a weapon (a swing or a projectile), which costs stamina.
using System.Runtime.CompilerServices;

public class Attack
{
    public enum AttackType
    {
        Horizontal,
        Projectile
    }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public float m_attackStamina = 10f;

    private Character m_character;

    public Attack()
    {
    }

    public Attack(Character character)
    {
        m_character = character;
    }

    // The stamina cost, after the character's status effects.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackStamina()
    {
        float stamina = m_attackStamina;
        if (m_character != null && m_character.GetSEMan() != null)
        {
            m_character.GetSEMan().ModifyAttackStaminaUsage(m_attackStamina, ref stamina);
        }
        return stamina;
    }
}
