// Stand-in for the game's Projectile: a shot fired by a character, carrying its hit to whatever it strikes.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public float m_gravity = 5f;
    public bool m_onlyStopOnTerrain;

    private Character m_owner;
    private Vector3 m_vel;
    private HitData m_hitData;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_hitData = hitData;
        if (m_hitData != null)
        {
            m_hitData.m_ranged = true;
        }
    }

    public Vector3 GetVelocity()
    {
        return m_vel;
    }

    // The shot lands on the target: its hit goes through Character.Damage; a non-piercing shot then stops.
    public void HitTarget(Character target)
    {
        if (m_hitData == null || target == null)
        {
            return;
        }
        HitData hit = m_hitData.Clone();
        hit.SetAttacker(m_owner);
        target.Damage(hit);
        if (!m_onlyStopOnTerrain)
        {
            m_hitData = null;
        }
    }
}
