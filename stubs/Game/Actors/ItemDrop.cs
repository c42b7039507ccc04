// Stand-in for the game's ItemDrop: an item lying in the world, and ItemData, the item itself with its shared data.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// An item lying in the world, holding ItemData, the item itself with its stack, quality,
/// durability and grid slot, whose armour, damage, block power and durability grow per quality
/// level from the SharedData that every copy of one kind shares.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    // Makes a world object holding a copy of the item.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        // This stub makes an empty object named after the prefab and adds only an ItemDrop, unlike
        // the game's DropItem, which instantiates the item's drop prefab.
        GameObject go = new GameObject(item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name);
        go.transform.position = position;
        go.transform.rotation = rotation;
        ItemDrop drop = go.AddComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        if (amount > 0)
        {
            drop.m_itemData.m_stack = amount;
        }
        drop.m_itemData.m_equipped = false;
        return drop;
    }

    public class ItemData
    {
        public enum ItemType
        {
            None,
            Material,
            Consumable,
            OneHandedWeapon,
            TwoHandedWeapon,
            TwoHandedWeaponLeft,
            Bow,
            Shield,
            Helmet,
            Chest,
            Legs,
            Shoulder,
            Hands,
            Utility,
            Trinket,
            Ammo,
            Torch,
            Tool,
            Trophy,
            Misc,
            Fish
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public string m_setName = "";
            public int m_setSize;
            public float m_weight = 1f;
            public bool m_useDurability;
            public bool m_destroyBroken = true;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_armor;
            public float m_armorPerLevel;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_blockPower;
            public float m_blockPowerPerLevel;
            public float m_deflectionForce;
            public float m_deflectionForcePerLevel;
            public float m_timedBlockBonus = 1.5f;
            public string m_ammoType = "";
            public int m_toolTier;
            public float m_movementModifier;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public PieceTable m_buildPieces;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public float m_durability = 100f;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        // A copy sharing the same SharedData, as every item of one kind does.
        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            HitData.DamageTypes damage = m_shared.m_damages;
            int extra = Mathf.Max(0, quality - 1);
            damage.m_blunt += m_shared.m_damagesPerLevel.m_blunt * extra;
            damage.m_slash += m_shared.m_damagesPerLevel.m_slash * extra;
            damage.m_pierce += m_shared.m_damagesPerLevel.m_pierce * extra;
            damage.m_chop += m_shared.m_damagesPerLevel.m_chop * extra;
            damage.m_pickaxe += m_shared.m_damagesPerLevel.m_pickaxe * extra;
            damage.m_fire += m_shared.m_damagesPerLevel.m_fire * extra;
            damage.m_frost += m_shared.m_damagesPerLevel.m_frost * extra;
            damage.m_lightning += m_shared.m_damagesPerLevel.m_lightning * extra;
            damage.m_poison += m_shared.m_damagesPerLevel.m_poison * extra;
            damage.m_spirit += m_shared.m_damagesPerLevel.m_spirit * extra;
            return damage;
        }

        public float GetArmor()
        {
            return m_shared.m_armor + m_shared.m_armorPerLevel * Mathf.Max(0, m_quality - 1);
        }

        public float GetBaseBlockPower(int quality)
        {
            return m_shared.m_blockPower + m_shared.m_blockPowerPerLevel * Mathf.Max(0, quality - 1);
        }

        // skillFactor is the blocking skill as 0..1; full skill adds half again.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBlockPower(int quality, float skillFactor)
        {
            return GetBaseBlockPower(quality) * (1f + skillFactor * 0.5f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetDeflectionForce(int quality)
        {
            return m_shared.m_deflectionForce + m_shared.m_deflectionForcePerLevel * Mathf.Max(0, quality - 1);
        }

        public float GetMaxDurability()
        {
            return m_shared.m_maxDurability + m_shared.m_durabilityPerLevel * Mathf.Max(0, m_quality - 1);
        }

        public float GetWeight(int stackOverride = -1)
        {
            return m_shared.m_weight * (stackOverride >= 0 ? stackOverride : m_stack);
        }

        // Weapons, tools, shields, torches and worn gear.
        public bool IsEquipable()
        {
            // Ammo counts as not equipable in this stub, unlike the game's ItemData, where ammo is
            // equipped.
            switch (m_shared.m_itemType)
            {
                case ItemType.None:
                case ItemType.Material:
                case ItemType.Consumable:
                case ItemType.Ammo:
                case ItemType.Trophy:
                case ItemType.Misc:
                case ItemType.Fish:
                    return false;
                default:
                    return true;
            }
        }

        public bool IsWeapon()
        {
            ItemType t = m_shared.m_itemType;
            return t == ItemType.OneHandedWeapon || t == ItemType.TwoHandedWeapon || t == ItemType.TwoHandedWeaponLeft
                || t == ItemType.Bow || t == ItemType.Torch || t == ItemType.Tool;
        }
    }
}
