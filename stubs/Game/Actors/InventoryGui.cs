// Stand-in for the game's inventory screen: InventoryGui (crafting), InventoryGrid and InventoryElement (its slots).
using System.Runtime.CompilerServices;
using UnityEngine;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public Recipe m_craftRecipe;

    private void Awake()
    {
        instance = this;
    }

    // No screen is drawn.
    public static bool IsVisible()
    {
        return false;
    }

    // Crafts the selected recipe: its resources go, its item comes.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        if (player == null || m_craftRecipe == null || m_craftRecipe.m_item == null)
        {
            return;
        }
        player.ConsumeResources(m_craftRecipe.m_resources, 1);
        player.GetInventory().AddItem(m_craftRecipe.m_item.gameObject, m_craftRecipe.m_amount);
        player.Message(MessageHud.MessageType.TopLeft, "Crafted " + m_craftRecipe.m_item.m_itemData.m_shared.m_name, m_craftRecipe.m_amount);
    }
}

public class InventoryGrid : MonoBehaviour
{
    private Inventory m_inventory;

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    // Nothing is hovered without a screen.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private InventoryElement GetHoveredElement()
    {
        return null;
    }
}

public class InventoryElement
{
    public Vector2i Position;
}
