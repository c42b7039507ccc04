// Stand-in for the game's harvestable world objects: Pickable, Plant, TreeBase, TreeLog, MineRock5 and IDestructible.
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

    public bool GetPicked()
    {
        return m_picked;
    }
}

public class Plant : MonoBehaviour
{
    public string m_name = "";
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_growTime;
    public float m_growTimeMax;
}

// What a swing can damage besides a character.
public interface IDestructible
{
    void Damage(HitData hit);
}

public class TreeBase : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    public DropTable m_dropWhenDestroyed = new DropTable();

    // Felled when its health runs out: its drops go to whoever felled it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        bool standing = m_health > 0f;
        m_health -= hit.m_damage.m_chop;
        if (standing && m_health <= 0f)
        {
            HarvestDrops.Give(name, m_dropWhenDestroyed.GetDropList(), hit.GetAttacker());
        }
    }
}

public class TreeLog : MonoBehaviour, IDestructible
{
    public float m_health = 60f;
    public DropTable m_dropWhenDestroyed = new DropTable();

    // Split up when its health runs out: its wood goes to whoever cut it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        bool whole = m_health > 0f;
        m_health -= hit.m_damage.m_chop;
        if (whole && m_health <= 0f)
        {
            HarvestDrops.Give(name, m_dropWhenDestroyed.GetDropList(), hit.GetAttacker());
        }
    }
}

public class MineRock5 : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    public DropTable m_dropItems = new DropTable();

    // Broken up when its health runs out: its ore goes to whoever mined it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        bool whole = m_health > 0f;
        m_health -= hit.m_damage.m_pickaxe;
        if (whole && m_health <= 0f)
        {
            HarvestDrops.Give(name, m_dropItems.GetDropList(), hit.GetAttacker());
        }
    }

    private bool AllDestroyed()
    {
        return m_health <= 0f;
    }
}

// The drops of a felled tree or a mined rock, straight into the harvester's pack.
internal static class HarvestDrops
{
    internal static void Give(string source, System.Collections.Generic.List<GameObject> drops, Character harvester)
    {
        var counts = new System.Collections.Generic.Dictionary<GameObject, int>();
        foreach (GameObject item in drops)
        {
            counts.TryGetValue(item, out int n);
            counts[item] = n + 1;
        }
        foreach (var drop in counts)
        {
            System.Console.WriteLine(source + " dropped " + drop.Value + " x " + drop.Key.name);
            if (harvester is Humanoid humanoid)
            {
                humanoid.GetInventory().AddItem(drop.Key, drop.Value);
            }
        }
    }
}
