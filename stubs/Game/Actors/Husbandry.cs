// Stand-in for the game's Tameable and Procreation: taming a fed creature and the breeding of tamed ones.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Tameable : MonoBehaviour
{
    public float m_tamingTime = 300f;
    public float m_fedDuration = 600f;

    private float m_lastFed = float.MinValue;
    private float m_tamedFor;

    // The creature ate what it was given: it stays fed for a while.
    public void OnConsumedItem(ItemDrop item)
    {
        m_lastFed = Time.time;
    }

    public bool IsHungry()
    {
        return Time.time - m_lastFed > m_fedDuration;
    }

    // While fed, the taming time runs down; at its end the creature is tame.
    private void Update()
    {
        Character character = GetComponent<Character>();
        if (character == null || character.IsTamed() || IsHungry())
        {
            return;
        }
        m_tamedFor += Time.deltaTime;
        if (m_tamedFor >= m_tamingTime)
        {
            Tame();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Tame()
    {
        Character character = GetComponent<Character>();
        if (character == null || character.IsTamed())
        {
            return;
        }
        character.SetTamed(true);
        System.Console.WriteLine(character.m_name + " is tamed");
    }
}

public class Procreation : MonoBehaviour
{
    public float m_updateInterval = 10f;
    public float m_partnerCheckRange = 10f;
    public int m_maxCreatures = 4;
    public float m_pregnancyDuration = 60f;

    private float m_sinceCheck;
    private float m_pregnantAt = -1f;

    // Every interval a tamed creature with a tamed partner of its kind near (and room for more) becomes pregnant;
    // once the pregnancy has run, the offspring (a tamed one of its kind) is born.
    private void Update()
    {
        Character character = GetComponent<Character>();
        m_sinceCheck += Time.deltaTime;
        if (character == null || !character.IsTamed() || character.IsDead() || m_sinceCheck < m_updateInterval)
        {
            return;
        }
        m_sinceCheck = 0f;
        if (m_pregnantAt >= 0f)
        {
            if (Time.time - m_pregnantAt >= m_pregnancyDuration)
            {
                ResetPregnancy();
                GameObject young = Instantiate(gameObject, transform.position - transform.forward, transform.rotation);
                System.Console.WriteLine(character.m_name + " gave birth: " + young.name);
            }
            return;
        }
        int kin = 0;
        bool partner = false;
        foreach (Character other in Character.GetAllCharacters())
        {
            if (other.m_name == character.m_name && Vector3.Distance(other.transform.position, transform.position) <= m_partnerCheckRange)
            {
                kin++;
                partner |= other != character && other.IsTamed() && !other.IsDead();
            }
        }
        if (partner && kin < m_maxCreatures)
        {
            m_pregnantAt = Time.time;
        }
    }

    // Called when offspring is born.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetPregnancy()
    {
        m_pregnantAt = -1f;
    }
}
