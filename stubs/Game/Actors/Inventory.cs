// Stand-in for the game's Inventory: a grid of item stacks, filled from item prefabs.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of item stacks placed on a width-by-height grid, where adding fills matching stacks
/// before free slots, and removing, counting and weighing walk the same list; no change is
/// signalled to listeners in this stub, unlike the game's Inventory, which notifies them after each
/// change.
/// </summary>
public class Inventory
{
    public string m_name;
    public int m_width;
    public int m_height;

    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>
    /// The background sprite is dropped in this stub, unlike the game's Inventory, which keeps it
    /// for the grid.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_gridPos.x == x && item.m_gridPos.y == y)
            {
                return item;
            }
        }
        return null;
    }

    // Builds items from the prefab's ItemDrop, topping up stacks of the same name first.
    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || amount <= 0)
        {
            return false;
        }
        while (amount > 0)
        {
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_equipped = false;
            int max = Mathf.Max(1, item.m_shared.m_maxStackSize);
            item.m_stack = Mathf.Min(amount, max);
            item.m_durability = item.GetMaxDurability();
            int before = item.m_stack;
            if (!AddItem(item))
            {
                return false;
            }
            amount -= before;
        }
        return true;
    }

    // Merges into stacks of the same name, the rest into a free slot; false when the grid is full.
    public bool AddItem(ItemDrop.ItemData item)
    {
        int max = Mathf.Max(1, item.m_shared.m_maxStackSize);
        foreach (ItemDrop.ItemData stack in m_inventory)
        {
            if (item.m_stack <= 0)
            {
                break;
            }
            if (stack.m_shared.m_name != item.m_shared.m_name || stack.m_quality != item.m_quality || stack.m_stack >= max)
            {
                continue;
            }
            int moved = Mathf.Min(max - stack.m_stack, item.m_stack);
            stack.m_stack += moved;
            item.m_stack -= moved;
        }
        if (item.m_stack <= 0)
        {
            return true;
        }
        if (!FindEmptySlot(out Vector2i slot))
        {
            return false;
        }
        item.m_gridPos = slot;
        m_inventory.Add(item);
        return true;
    }

    // Puts amount of the item into the slot: as a new stack when it is free, or onto the same item there when it has room for all of it.
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y)
    {
        amount = Mathf.Min(amount, item.m_stack);
        if (x < 0 || y < 0 || x >= m_width || y >= m_height)
        {
            return false;
        }
        ItemDrop.ItemData there = GetItemAt(x, y);
        if (there == null)
        {
            ItemDrop.ItemData placed = item.Clone();
            placed.m_stack = amount;
            placed.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(placed);
            item.m_stack -= amount;
            return true;
        }
        if (there.m_shared.m_name != item.m_shared.m_name || there.m_quality != item.m_quality
            || there.m_stack + amount > Mathf.Max(1, there.m_shared.m_maxStackSize))
        {
            return false;
        }
        there.m_stack += amount;
        item.m_stack -= amount;
        return true;
    }

    private bool FindEmptySlot(out Vector2i slot)
    {
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null)
                {
                    slot = new Vector2i(x, y);
                    return true;
                }
            }
        }
        slot = new Vector2i(-1, -1);
        return false;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        item.m_stack--;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        return m_inventory.Remove(item);
    }

    public int CountItems(string name)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name)
            {
                count += item.m_stack;
            }
        }
        return count;
    }

    // Takes up to amount of the named item; returns how many were taken.
    public int RemoveItem(string name, int amount)
    {
        int taken = 0;
        foreach (ItemDrop.ItemData item in m_inventory.ToArray())
        {
            if (taken >= amount || item.m_shared.m_name != name)
            {
                continue;
            }
            int n = Mathf.Min(item.m_stack, amount - taken);
            item.m_stack -= n;
            taken += n;
            if (item.m_stack <= 0)
            {
                m_inventory.Remove(item);
            }
        }
        return taken;
    }

    public float GetTotalWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            weight += item.GetWeight();
        }
        return weight;
    }
}
