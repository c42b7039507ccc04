// Stand-in for the game's ObjectDB: the item, recipe and status-effect database.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private Dictionary<string, GameObject> m_itemByName = new Dictionary<string, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    // Indexes m_items by prefab name, after any prefix has added to the list.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRegisters()
    {
        m_itemByName = new Dictionary<string, GameObject>();
        foreach (GameObject item in m_items)
        {
            if (item != null && !m_itemByName.ContainsKey(item.name))
            {
                m_itemByName[item.name] = item;
            }
        }
    }

    public GameObject GetItemPrefab(string name)
    {
        GameObject item;
        return name != null && m_itemByName.TryGetValue(name, out item) ? item : null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_StatusEffects)
        {
            if (se != null && se.NameHash() == nameHash)
            {
                return se;
            }
        }
        return null;
    }
}
