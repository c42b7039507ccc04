// Stand-in for the game's Player: the humanoid the user plays, with skills, a save record, regeneration and messages.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// The local humanoid, kept in a static list with the first one made becoming the local player,
/// that regenerates stamina, health and eitr each frame through the status effects' hooks, spends
/// resources on crafting and building, and saves a reduced record.
/// </summary>
public class Player : Humanoid
{
    public static Player m_localPlayer;

    private static readonly List<Player> s_players = new List<Player>();

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public string m_playerName = "Player";
    public long m_playerID;
    public float m_maxCarryWeight = 300f;
    public float m_staminaRegen = 6f;
    public float m_staminaRegenDelay = 1f;
    public float m_healthRegen = 0.5f;
    public float m_eitrRegen = 1f;
    public float m_dodgeStaminaUsage = 10f;
    public float m_guardianPowerCooldown;
    public float m_guardianPowerCooldownTime = 300f;
    public StatusEffect m_guardianPower;

    private StatusEffect m_guardianSE;

    // Gives the player its Skills (added when the object has none) and makes the first player the local one.
    protected override void Awake()
    {
        base.Awake();
        if (m_playerID == 0)
        {
            m_playerID = System.DateTime.UtcNow.Ticks;
        }
        m_skills = GetComponent<Skills>();
        if (m_skills == null)
        {
            m_skills = gameObject.AddComponent<Skills>();
        }
        if (!s_players.Contains(this))
        {
            s_players.Add(this);
        }
        if (m_localPlayer == null)
        {
            m_localPlayer = this;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    public static List<Player> GetAllPlayers()
    {
        return s_players;
    }

    public static Player GetClosestPlayer(Vector3 point, float maxRange)
    {
        Player closest = null;
        float best = maxRange;
        foreach (Player player in s_players)
        {
            float d = Vector3.Distance(player.transform.position, point);
            if (d <= best)
            {
                best = d;
                closest = player;
            }
        }
        return closest;
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public string GetPlayerName()
    {
        return m_playerName;
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        // The text only goes to standard output in this stub, unlike the game's Player, which
        // shows the local player's messages through MessageHud.
        System.Console.WriteLine("[" + type + "] " + msg + (amount > 0 ? " x" + amount : ""));
    }

    public float GetStaminaPercentage()
    {
        return m_maxStamina > 0f ? m_stamina / m_maxStamina : 0f;
    }

    public float GetEitrPercentage()
    {
        return m_maxEitr > 0f ? m_eitr / m_maxEitr : 0f;
    }

    public float GetMaxCarryWeight()
    {
        float limit = m_maxCarryWeight;
        m_seman.ModifyMaxCarryWeight(m_maxCarryWeight, ref limit);
        return limit;
    }

    // How hidden the player is: crouched, more with the Sneak skill; through the status effects' stealth hook.
    public float GetStealthFactor()
    {
        float baseStealth = m_crouching ? 0.5f * (1f + GetSkillLevel(Skills.SkillType.Sneak) / 100f) : 0.2f;
        float stealth = baseStealth;
        m_seman.ModifyStealth(baseStealth, ref stealth);
        return stealth;
    }

    // How far the player's steps are heard, in metres (less crouched); through the status effects' noise hook.
    public float GetNoiseRange()
    {
        float baseNoise = m_crouching ? 5f : 15f;
        float noise = baseNoise;
        m_seman.ModifyNoise(baseNoise, ref noise);
        return noise;
    }

    public bool InShelter()
    {
        // Shelter is always false in this stub, unlike the game's Player, which works it out from
        // the cover around the player.
        return false;
    }

    public bool StartEmote(string emote, bool oneshot = true)
    {
        System.Console.WriteLine(m_playerName + " emotes: " + emote);
        return true;
    }

    // The per-frame update: guard timer, power cooldown and key, regeneration and torch wear.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        float dt = Time.deltaTime;
        if (IsDead())
        {
            return;
        }
        if (m_blocking)
        {
            m_blockTimer += dt;
        }
        if (m_guardianPowerCooldown > 0f)
        {
            m_guardianPowerCooldown = Mathf.Max(0f, m_guardianPowerCooldown - dt);
        }
        // The power key.
        if (Input.GetKeyDown(KeyCode.F))
        {
            ActivateGuardianPower();
        }
        if (m_guardianSE != null && !m_seman.GetStatusEffects().Contains(m_guardianSE))
        {
            m_guardianSE = null;
        }
        if (Time.time - m_lastStaminaUseTime >= m_staminaRegenDelay)
        {
            float staminaRegen = 1f;
            m_seman.ModifyStaminaRegen(ref staminaRegen);
            AddStamina(m_staminaRegen * staminaRegen * dt);
        }
        float healthRegen = 1f;
        m_seman.ModifyHealthRegen(ref healthRegen);
        Heal(m_healthRegen * healthRegen * dt, false);
        float eitrRegen = 1f;
        m_seman.ModifyEitrRegen(ref eitrRegen);
        AddEitr(m_eitrRegen * eitrRegen * dt);
        if (m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch)
        {
            DrainEquipedItemDurability(m_rightItem, dt);
        }
        if (m_leftItem != null && m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch)
        {
            DrainEquipedItemDurability(m_leftItem, dt);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDamaged(HitData hit)
    {
        DamageArmorDurability(hit);
    }

    // Every worn piece that uses durability loses one point.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DamageArmorDurability(HitData hit)
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            if (item.m_equipped && item.m_shared.m_useDurability && item != m_rightItem && item != m_leftItem)
            {
                item.m_durability = Mathf.Max(0f, item.m_durability - 1f);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dodge(Vector3 dodgeDir)
    {
        float stamina = m_dodgeStaminaUsage;
        m_seman.ModifyDodgeStaminaUsage(m_dodgeStaminaUsage, ref stamina);
        if (!HaveStamina(stamina))
        {
            return;
        }
        UseStamina(stamina);
        // The player is moved 3 metres at once in this stub, unlike the game's Player, which
        // queues the dodge and moves through its animation.
        transform.position = transform.position + dodgeDir.normalized * 3f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSkillLevelup(Skills.SkillType skill, float level)
    {
        Message(MessageHud.MessageType.TopLeft, "Skill improved " + skill + " (" + level.ToString("0") + ")");
    }

    // Puts a copy of the piece into the world and takes its resources from the inventory.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack)
    {
        if (piece == null)
        {
            return false;
        }
        GameObject placed = Object.Instantiate(piece.gameObject, pos, rot);
        // The builder is remembered on the piece, as the game's placement does.
        placed.GetComponent<ZNetView>()?.GetZDO().Set("creator", GetPlayerID());
        ConsumeResources(piece.m_resources, 0);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel)
    {
        foreach (Piece.Requirement req in requirements)
        {
            if (req.m_resItem != null)
            {
                m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(qualityLevel));
            }
        }
    }

    // Eats or drinks one: food restores health, stamina and eitr.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (inventory == null || item == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
        {
            return false;
        }
        if (!inventory.RemoveOneItem(item))
        {
            return false;
        }
        Heal(item.m_shared.m_food, false);
        AddStamina(item.m_shared.m_foodStamina);
        AddEitr(item.m_shared.m_foodEitr);
        Message(MessageHud.MessageType.TopLeft, "Consumed " + item.m_shared.m_name);
        return true;
    }

    // Starts the power set in m_guardianPower, unless it is cooling down.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ActivateGuardianPower()
    {
        if (m_guardianPower == null || m_guardianPowerCooldown > 0f)
        {
            return false;
        }
        m_guardianSE = m_seman.AddStatusEffect(m_guardianPower, true);
        m_guardianPowerCooldown = m_guardianPowerCooldownTime;
        return m_guardianSE != null;
    }

    // The save record: id, name, skill levels and the custom data.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        // This record holds far fewer fields than the game's Player save, which also writes the
        // inventory among other state.
        pkg.Write(1);
        pkg.Write(m_playerID);
        pkg.Write(m_playerName);
        m_skills.Save(pkg);
        pkg.Write(m_customData.Count);
        foreach (KeyValuePair<string, string> pair in m_customData)
        {
            pkg.Write(pair.Key);
            pkg.Write(pair.Value);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg)
    {
        pkg.ReadInt();
        m_playerID = pkg.ReadLong();
        m_playerName = pkg.ReadString();
        m_skills.Load(pkg);
        m_customData.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            string key = pkg.ReadString();
            m_customData[key] = pkg.ReadString();
        }
    }
}
