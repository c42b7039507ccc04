// Stand-in for the game's inventory screen: InventoryGui (shown or hidden, crafting), InventoryGrid and InventoryElement (its slots).
using System.Runtime.CompilerServices;
using UnityEngine;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public Recipe m_craftRecipe;
    public InventoryGrid m_playerGrid;

    // Whether the screen is shown; nothing is drawn.
    private bool m_visible;

    private void Awake()
    {
        instance = this;
        m_playerGrid = gameObject.AddComponent<InventoryGrid>();
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    public void Show(Container container, int activeGroup = 1)
    {
        m_visible = true;
    }

    // The cursor is locked again once the screen closes, so it leaves the grid.
    public void Hide()
    {
        m_visible = false;
        m_playerGrid.m_pointedSlot = null;
    }

    // While shown, the player's grid is refreshed every frame.
    private void Update()
    {
        if (m_visible && Player.m_localPlayer != null)
        {
            m_playerGrid.UpdateInventory(Player.m_localPlayer.GetInventory(), Player.m_localPlayer, null);
        }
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

    // The slot under the pointer, or null when the pointer is off the grid.
    public Vector2i? m_pointedSlot;

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        GetHoveredElement();
    }

    // The element of the slot under the pointer.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private InventoryElement GetHoveredElement()
    {
        if (m_inventory == null || m_pointedSlot == null)
        {
            return null;
        }
        return new InventoryElement { Position = m_pointedSlot.Value };
    }
}

public class InventoryElement
{
    public Vector2i Position;
}
