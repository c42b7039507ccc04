// Stand-in for the game's storage and processing stations: Container, CookingStation, Fermenter and Smelter.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 4;
    public int m_height = 4;

    private Inventory m_inventory;

    public Inventory GetInventory()
    {
        if (m_inventory == null)
        {
            m_inventory = new Inventory(m_name, null, m_width, m_height);
        }
        return m_inventory;
    }
}

/// <summary>
/// Like Smelter below, this class holds only a conversion table and converts nothing, unlike the
/// game's stations, which take items and process them over time.
/// </summary>
public class CookingStation : MonoBehaviour
{
    public List<CookingStation.ItemConversion> m_conversion = new List<CookingStation.ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime;
    }
}

public class Smelter : MonoBehaviour
{
    public List<Smelter.ItemConversion> m_conversion = new List<Smelter.ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }
}

public class Fermenter : MonoBehaviour
{
    public List<Fermenter.ItemConversion> m_conversion = new List<Fermenter.ItemConversion>();
    public float m_fermentationDuration = 2400f;

    // The prefab name of what is in the barrel; empty when it is empty.
    private string m_content = "";
    /// <summary>
    /// The barrel's content and start time stay in fields here, whereas the game keeps them in the
    /// object's ZDO, which is saved with the world and shared over the network.
    /// </summary>
    private float m_startTime;

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 1;
    }

    // Loads one item the barrel can convert, taken from the user's inventory.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (m_content != "" || item == null || item.m_dropPrefab == null)
        {
            return false;
        }
        ItemConversion conversion = GetConversion(item.m_dropPrefab.name);
        if (conversion == null)
        {
            return false;
        }
        if (user != null)
        {
            user.GetInventory().RemoveOneItem(item);
        }
        m_content = item.m_dropPrefab.name;
        m_startTime = Time.time;
        return true;
    }

    // An empty barrel takes a base from the user's inventory; a fermented one is tapped: the product goes to the user and the barrel empties.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (user == null)
        {
            return false;
        }
        if (m_content == "")
        {
            ItemDrop.ItemData item = user.GetInventory().GetAllItems().Find(i => i.m_dropPrefab != null && GetConversion(i.m_dropPrefab.name) != null);
            if (item == null)
            {
                user.Message(MessageHud.MessageType.Center, "Nothing to ferment");
                return false;
            }
            return AddItem(user, item);
        }
        float left = m_startTime + m_fermentationDuration - Time.time;
        if (left > 0f)
        {
            user.Message(MessageHud.MessageType.Center, "Fermenting " + m_content + ": " + Mathf.RoundToInt(left) + " s left");
            return false;
        }
        ItemConversion conversion = GetConversion(m_content);
        if (conversion != null && conversion.m_to != null)
        {
            // The product goes straight into the user's inventory, whereas the game's fermenter
            // drops it from its tap into the world.
            user.GetInventory().AddItem(conversion.m_to.gameObject, conversion.m_producedItems);
        }
        m_content = "";
        return true;
    }

    private string GetContentName()
    {
        return m_content;
    }

    private ItemConversion GetConversion(string prefabName)
    {
        foreach (ItemConversion conversion in m_conversion)
        {
            if (conversion != null && conversion.m_from != null && conversion.m_from.gameObject.name == prefabName)
            {
                return conversion;
            }
        }
        return null;
    }
}
