// Stand-in for the game's BaseAI and MonsterAI: a creature's alertness, target and who counts as an enemy.
using UnityEngine;

public class BaseAI : MonoBehaviour
{
    protected bool m_alerted;

    // Players and untamed creatures are enemies of each other; nobody else is.
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b)
        {
            return false;
        }
        if (a.IsPlayer() == b.IsPlayer())
        {
            return false;
        }
        Character creature = a.IsPlayer() ? b : a;
        return !creature.IsTamed();
    }

    public bool IsAlerted()
    {
        return m_alerted;
    }

    public void SetAlerted(bool alert)
    {
        m_alerted = alert;
    }
}

public class MonsterAI : BaseAI
{
    private Character m_targetCreature;

    public Character GetTargetCreature()
    {
        return m_targetCreature;
    }

    public void SetTarget(Character attacker)
    {
        m_targetCreature = attacker;
    }
}
