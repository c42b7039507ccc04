// Stand-in for the game's Humanoid: a Character with an inventory, equipment in two hands, blocking and attacks.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : Character
{
    private static float m_perfectBlockInterval = 0.25f;

    public float m_blockStaminaDrain = 10f;

    protected Inventory m_inventory;
    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_leftItem;
    protected ItemDrop.ItemData m_unarmedWeapon;
    protected bool m_blocking;
    protected float m_blockTimer = -1f;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
        m_unarmedWeapon = new ItemDrop.ItemData();
        m_unarmedWeapon.m_shared.m_name = "Unarmed";
        m_unarmedWeapon.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        m_unarmedWeapon.m_shared.m_skillType = Skills.SkillType.Unarmed;
        m_unarmedWeapon.m_shared.m_damages.m_blunt = 5f;
        m_unarmedWeapon.m_shared.m_blockPower = 4f;
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    // The right-hand item, else a weapon in the left hand, else bare fists.
    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null)
        {
            return m_rightItem;
        }
        if (m_leftItem != null && m_leftItem.IsWeapon())
        {
            return m_leftItem;
        }
        return m_unarmedWeapon;
    }

    public override bool IsBlocking()
    {
        return m_blocking && !IsDead();
    }

    // Raises or lowers the guard; the block timer counts from the moment it goes up.
    public void SetBlocking(bool blocking)
    {
        if (blocking && !m_blocking)
        {
            m_blockTimer = 0f;
        }
        else if (!blocking)
        {
            m_blockTimer = -1f;
        }
        m_blocking = blocking;
    }

    private static bool IsHandType(ItemDrop.ItemData.ItemType type)
    {
        switch (type)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Tool:
                return true;
            default:
                return false;
        }
    }

    private static bool IsTwoHanded(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
        return type == ItemDrop.ItemData.ItemType.TwoHandedWeapon || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
            || type == ItemDrop.ItemData.ItemType.Bow;
    }

    // Shields go to the left hand, other hand items to the right; worn gear replaces gear of its type.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !item.IsEquipable() || !m_inventory.GetAllItems().Contains(item))
        {
            return false;
        }
        ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
        if (type == ItemDrop.ItemData.ItemType.Shield)
        {
            UnequipItem(m_leftItem, false);
            if (m_rightItem != null && IsTwoHanded(m_rightItem))
            {
                UnequipItem(m_rightItem, false);
            }
            m_leftItem = item;
        }
        else if (IsHandType(type))
        {
            UnequipItem(m_rightItem, false);
            if (IsTwoHanded(item))
            {
                UnequipItem(m_leftItem, false);
            }
            m_rightItem = item;
        }
        else
        {
            foreach (ItemDrop.ItemData other in m_inventory.GetAllItems())
            {
                if (other != item && other.m_equipped && other.m_shared.m_itemType == type)
                {
                    other.m_equipped = false;
                }
            }
        }
        item.m_equipped = true;
        SetupEquipment();
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null)
        {
            return;
        }
        item.m_equipped = false;
        if (m_rightItem == item)
        {
            m_rightItem = null;
        }
        if (m_leftItem == item)
        {
            m_leftItem = null;
        }
        SetupEquipment();
    }

    // Rebuilds the hands from m_rightItem and m_leftItem: those two are equipped, no other hand item is.
    private void SetupEquipment()
    {
        if (m_rightItem != null && !m_inventory.GetAllItems().Contains(m_rightItem))
        {
            m_rightItem = null;
        }
        if (m_leftItem != null && !m_inventory.GetAllItems().Contains(m_leftItem))
        {
            m_leftItem = null;
        }
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            if (IsHandType(item.m_shared.m_itemType))
            {
                item.m_equipped = item == m_rightItem || item == m_leftItem;
            }
        }
    }

    // Armour of the worn gear, through the status effects' armour hooks.
    public override float GetBodyArmor()
    {
        float armor = 0f;
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            if (item.m_equipped && !IsHandType(item.m_shared.m_itemType))
            {
                armor += item.GetArmor();
            }
        }
        m_seman.ModifyArmorMods(ref armor);
        return armor;
    }

    // Takes the blow on the shield (or weapon): block power, raised by a parry, comes off the damage, and the
    // guard's deflection force off the push.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool BlockAttack(HitData hit, Character attacker)
    {
        ItemDrop.ItemData blocker = m_leftItem != null && m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield
            ? m_leftItem
            : GetCurrentWeapon();
        if (blocker == null)
        {
            return false;
        }
        float stamina = m_blockStaminaDrain;
        m_seman.ModifyBlockStaminaUsage(m_blockStaminaDrain, ref stamina);
        if (!HaveStamina(stamina))
        {
            return false;
        }
        UseStamina(stamina);
        bool parry = m_blockTimer >= 0f && m_blockTimer <= m_perfectBlockInterval;
        float power = blocker.GetBlockPower(blocker.m_quality, GetSkillLevel(Skills.SkillType.Blocking) / 100f);
        if (parry)
        {
            float bonus = blocker.m_shared.m_timedBlockBonus;
            m_seman.ModifyTimedBlockBonus(ref bonus);
            power *= bonus;
        }
        float total = hit.GetTotalDamage();
        if (total > 0f)
        {
            hit.m_damage.Modify(Mathf.Max(0f, total - power) / total);
        }
        hit.m_pushForce = Mathf.Max(0f, hit.m_pushForce - blocker.GetDeflectionForce(blocker.m_quality));
        Message(MessageHud.MessageType.TopLeft, parry ? "Parry" : "Blocked");
        RaiseSkill(Skills.SkillType.Blocking, parry ? 2f : 1f);
        return true;
    }

    // Wears the item by amount; a broken item that is destroyed when broken leaves the inventory.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DrainEquipedItemDurability(ItemDrop.ItemData item, float amount)
    {
        if (item == null || !item.m_shared.m_useDurability)
        {
            return;
        }
        item.m_durability = Mathf.Max(0f, item.m_durability - amount);
        if (item.m_durability <= 0f && item.m_shared.m_destroyBroken)
        {
            Message(MessageHud.MessageType.Center, item.m_shared.m_name + " broke");
            UnequipItem(item, false);
            m_inventory.RemoveItem(item);
            SetupEquipment();
        }
    }

    // A swing of that attack: its stamina is spent and its animation plays; false, with the game's message, when
    // there is not stamina enough.
    private bool Swing(Attack pattern)
    {
        Attack attack = new Attack(this);
        attack.m_attackStamina = pattern.m_attackStamina;
        float stamina = attack.GetAttackStamina();
        if (!HaveStamina(stamina))
        {
            Message(MessageHud.MessageType.Center, "Not enough stamina");
            return false;
        }
        UseStamina(stamina);
        m_zanim.SetTrigger(pattern.m_attackAnimation);
        return true;
    }

    // One swing with the weapon in hand at the target (null: a miss). Bows, and projectile attacks such as a
    // thrown spear, loose a projectile; a weapon with an ammo type spends one of that ammo, which adds its damage.
    public bool StartAttack(Character target, bool secondaryAttack = false)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        Attack pattern = secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        ItemDrop.ItemData ammo = weapon.m_shared.m_ammoType.Length == 0 ? null
            : m_inventory.GetAllItems().Find(i => i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo && i.m_shared.m_ammoType == weapon.m_shared.m_ammoType);
        if (weapon.m_shared.m_ammoType.Length > 0 && ammo == null)
        {
            Message(MessageHud.MessageType.Center, "No ammo");
            return false;
        }
        if (!Swing(pattern))
        {
            return false;
        }
        if (target == null)
        {
            return true;
        }
        HitData hit = new HitData();
        hit.m_damage = weapon.GetDamage(weapon.m_quality, 1f);
        if (ammo != null)
        {
            HitData.DamageTypes extra = ammo.GetDamage(ammo.m_quality, 1f);
            hit.m_damage.m_pierce += extra.m_pierce;
            hit.m_damage.m_blunt += extra.m_blunt;
            hit.m_damage.m_slash += extra.m_slash;
            m_inventory.RemoveOneItem(ammo);
        }
        hit.m_damage.Modify(1f + GetSkillLevel(weapon.m_shared.m_skillType) / 100f);
        hit.m_skill = weapon.m_shared.m_skillType;
        hit.m_point = target.GetCenterPoint();
        hit.m_dir = (target.transform.position - transform.position).normalized;
        hit.m_pushForce = 20f;
        hit.SetAttacker(this);
        m_seman.ModifyAttack(hit.m_skill, ref hit);
        if (weapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow || pattern.m_attackType == Attack.AttackType.Projectile)
        {
            GameObject shot = new GameObject("projectile");
            shot.transform.position = GetEyePoint();
            Projectile projectile = shot.AddComponent<Projectile>();
            projectile.Setup(this, hit.m_dir * 40f, 10f, hit, weapon, ammo);
            projectile.HitTarget(target);
        }
        else
        {
            hit.m_ranged = false;
            target.Damage(hit);
        }
        RaiseSkill(hit.m_skill, 1f);
        DrainEquipedItemDurability(weapon, 1f);
        return true;
    }

    // One swing with the weapon in hand that lands on a tree, log or rock: chopping trains WoodCutting, mining Pickaxes.
    public bool Strike(IDestructible target)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (!Swing(weapon.m_shared.m_attack))
        {
            return false;
        }
        HitData hit = new HitData();
        hit.m_damage = weapon.GetDamage(weapon.m_quality, 1f);
        hit.m_damage.Modify(1f + GetSkillLevel(weapon.m_shared.m_skillType) / 100f);
        hit.m_skill = weapon.m_shared.m_skillType;
        hit.SetAttacker(this);
        m_seman.ModifyAttack(hit.m_skill, ref hit);
        target.Damage(hit);
        RaiseSkill(target is MineRock5 ? Skills.SkillType.Pickaxes : Skills.SkillType.WoodCutting, 1f);
        DrainEquipedItemDurability(weapon, 1f);
        return true;
    }
}
