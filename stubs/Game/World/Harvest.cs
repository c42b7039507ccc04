// Stand-in for the game's harvestable world objects: Pickable, Plant, TreeBase, TreeLog and MineRock5.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public string m_overrideName = "";
    public float m_respawnTimeMinutes;

    private bool m_picked;

    // Puts the yield into the picker's inventory once.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (m_picked || m_itemPrefab == null || character == null)
        {
            return false;
        }
        character.GetInventory().AddItem(m_itemPrefab, m_amount);
        m_picked = true;
        return true;
    }
}

public class Plant : MonoBehaviour
{
    public string m_name = "";
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_growTime;
    public float m_growTimeMax;
}

public class TreeBase : MonoBehaviour
{
    public float m_health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        m_health -= hit.m_damage.m_chop;
    }
}

public class TreeLog : MonoBehaviour
{
    public float m_health = 60f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        m_health -= hit.m_damage.m_chop;
    }
}

public class MineRock5 : MonoBehaviour
{
    public float m_health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        m_health -= hit.m_damage.m_pickaxe;
    }

    private bool AllDestroyed()
    {
        return m_health <= 0f;
    }
}
