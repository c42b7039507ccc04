// Stand-in for the game's Character: a living creature or player with health, stamina, eitr, status effects and a live registry.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public bool m_boss;
    public float m_health = 100f;
    public float m_maxStamina = 100f;
    public float m_maxEitr = 50f;
    public float m_jumpForce = 10f;
    public float m_jumpForceForward = 2f;
    public float m_jumpForceTiredFactor = 0.7f;
    public float m_jumpStaminaUsage = 10f;
    public float m_walkSpeed = 5f;
    public float m_crouchSpeed = 2f;

    protected ZNetView m_nview;
    protected ZSyncAnimation m_zanim;
    protected SEMan m_seman;
    protected Skills m_skills;
    protected HitData m_lastHit;
    protected float m_currentHealth;
    protected float m_stamina;
    protected float m_eitr;
    protected float m_lastStaminaUseTime;
    protected bool m_tamed;
    protected bool m_crouching;
    private float m_staggerDamage;
    private float m_staggerUntil = -1f;

    protected virtual void Awake()
    {
        m_seman = new SEMan(this);
        m_nview = GetComponent<ZNetView>();
        m_zanim = new ZSyncAnimation(this);
        m_currentHealth = m_health;
        m_stamina = m_maxStamina;
        m_eitr = m_maxEitr;
        if (!s_characters.Contains(this))
        {
            s_characters.Add(this);
        }
    }

    protected virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public static List<Character> GetAllCharacters()
    {
        return s_characters;
    }

    public static void GetCharactersInRange(Vector3 point, float radius, List<Character> characters)
    {
        foreach (Character c in s_characters)
        {
            if (Vector3.Distance(c.transform.position, point) <= radius)
            {
                characters.Add(c);
            }
        }
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    public Skills GetSkills()
    {
        return m_skills;
    }

    public BaseAI GetBaseAI()
    {
        return GetComponent<BaseAI>();
    }

    public bool IsPlayer()
    {
        return this is Player;
    }

    public bool IsBoss()
    {
        return m_boss;
    }

    public bool IsTamed()
    {
        return m_tamed;
    }

    public void SetTamed(bool tamed)
    {
        m_tamed = tamed;
    }

    public Vector3 GetCenterPoint()
    {
        return transform.position + Vector3.up * 1f;
    }

    public Vector3 GetEyePoint()
    {
        return transform.position + Vector3.up * 1.6f;
    }

    public Vector3 GetLookDir()
    {
        return transform.forward;
    }

    public bool IsCrouching()
    {
        return m_crouching;
    }

    public void SetCrouch(bool crouch)
    {
        m_crouching = crouch;
    }

    // The speed of a step, walking or crouched, through the status effects' speed hook.
    public float GetMoveSpeed()
    {
        float baseSpeed = m_crouching ? m_crouchSpeed : m_walkSpeed;
        float speed = baseSpeed;
        m_seman.ModifySpeed(baseSpeed, ref speed, this, transform.forward);
        return speed;
    }

    // Movement states the stand-in does not model.
    public bool IsRunning()
    {
        return false;
    }

    public bool IsSwimming()
    {
        return false;
    }

    /// <summary>
    /// This always answers true, so Jump is never refused for being in the air; the game checks
    /// real ground contact.
    /// </summary>
    public bool IsOnGround()
    {
        return true;
    }

    public bool InAttack()
    {
        return false;
    }

    public virtual bool IsBlocking()
    {
        return false;
    }

    public bool IsStaggering()
    {
        return Time.time < m_staggerUntil;
    }

    public bool IsDead()
    {
        return m_currentHealth <= 0f;
    }

    public float GetHealth()
    {
        return m_currentHealth;
    }

    public float GetMaxHealth()
    {
        return m_health;
    }

    public float GetHealthPercentage()
    {
        return m_health > 0f ? m_currentHealth / m_health : 0f;
    }

    public void SetHealth(float health)
    {
        m_currentHealth = Mathf.Clamp(health, 0f, m_health);
    }

    public void Heal(float hp, bool showText = true)
    {
        // showText is ignored here; the game shows the healed amount as floating text when it is
        // true.
        if (hp <= 0f || IsDead())
        {
            return;
        }
        m_currentHealth = Mathf.Min(m_health, m_currentHealth + hp);
    }

    public float GetStamina()
    {
        return m_stamina;
    }

    public float GetMaxStamina()
    {
        return m_maxStamina;
    }

    public bool HaveStamina(float amount = 0f)
    {
        return m_stamina >= amount;
    }

    public void UseStamina(float stamina)
    {
        if (stamina <= 0f)
        {
            return;
        }
        m_stamina = Mathf.Max(0f, m_stamina - stamina);
        m_lastStaminaUseTime = Time.time;
    }

    public void AddStamina(float v)
    {
        m_stamina = Mathf.Clamp(m_stamina + v, 0f, m_maxStamina);
    }

    public float GetEitr()
    {
        return m_eitr;
    }

    public float GetMaxEitr()
    {
        return m_maxEitr;
    }

    public void AddEitr(float v)
    {
        m_eitr = Mathf.Clamp(m_eitr + v, 0f, m_maxEitr);
    }

    public virtual float GetBodyArmor()
    {
        return 0f;
    }

    public float GetSkillLevel(Skills.SkillType skill)
    {
        return m_skills != null ? m_skills.GetSkillLevel(skill) : 0f;
    }

    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        if (m_skills != null)
        {
            m_skills.RaiseSkill(skill, value);
        }
    }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
    }

    // Spends stamina (less what the status effects take off) and reports the jump's push.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Jump(bool force = false)
    {
        if (!IsOnGround() || IsDead())
        {
            return;
        }
        float stamina = m_jumpStaminaUsage;
        m_seman.ModifyJumpStaminaUsage(m_jumpStaminaUsage, ref stamina);
        bool tired = !HaveStamina(stamina);
        if (tired && !force)
        {
            return;
        }
        UseStamina(stamina);
        GetJumpVelocity(tired);
    }

    // The push of a jump (a tired one held back by the tired factor), through the status effects' jump hook.
    public Vector3 GetJumpVelocity(bool tired = false)
    {
        Vector3 baseJump = Vector3.up * (m_jumpForce * (tired ? m_jumpForceTiredFactor : 1f)) + transform.forward * m_jumpForceForward;
        Vector3 jump = baseJump;
        m_seman.ModifyJump(baseJump, ref jump);
        return jump;
    }

    // Lands from a fall: past 4 m each metre costs 8 health (100 at most), through the status effects' fall hook.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Land(float height)
    {
        float damage = Mathf.Clamp((height - 4f) * 8f, 0f, 100f);
        m_seman.ModifyFallDamage(damage, ref damage);
        if (damage <= 0f)
        {
            return;
        }
        HitData hit = new HitData { m_hitType = HitData.HitType.Fall, m_blockable = false, m_dodgeable = false, m_dir = -Vector3.up };
        hit.m_damage.m_blunt = damage;
        hit.m_point = transform.position;
        Damage(hit);
    }

    // A blow from outside: block, armour, then the damage itself.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        // The blow is applied at once; the game's Character.Damage instead sends the hit as a
        // network call to the object's owner, which resolves it there.
        if (hit == null || IsDead())
        {
            return;
        }
        Character attacker = hit.GetAttacker();
        Humanoid humanoid = this as Humanoid;
        if (hit.m_blockable && humanoid != null && humanoid.IsBlocking())
        {
            humanoid.BlockAttack(hit, attacker);
        }
        hit.ApplyArmor(GetBodyArmor());
        float before = m_currentHealth;
        ApplyDamage(hit, true, true, HitData.DamageModifier.Normal);
        if (attacker != null && before > m_currentHealth)
        {
            // A struck monster turns on whoever struck it.
            MonsterAI ai = GetComponent<MonsterAI>();
            if (ai != null && ai.GetTargetCreature() == null && BaseAI.IsEnemy(this, attacker))
            {
                ai.SetTarget(attacker);
                ai.SetAlerted(true);
            }
            if (hit.m_healthReturn > 0f)
            {
                attacker.Heal(hit.m_healthReturn, false);
            }
            if (hit.m_eitrAdd > 0f)
            {
                attacker.AddEitr(hit.m_eitrAdd);
            }
        }
    }

    // Lowers health by the hit's total; at zero the character dies and drops its loot.
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        if (IsDead())
        {
            return;
        }
        // showDamageText and triggerEffects are ignored here; the game uses them to show the
        // damage number and play hit effects.
        float damage = hit.GetTotalDamage() * ModifierFactor(mod);
        m_lastHit = hit;
        if (damage <= 0f)
        {
            return;
        }
        m_currentHealth -= damage;
        m_staggerDamage += damage * hit.m_staggerMultiplier;
        if (m_staggerDamage >= m_health * 0.4f)
        {
            m_staggerDamage = 0f;
            m_staggerUntil = Time.time + 2f;
        }
        Player player = this as Player;
        if (player != null)
        {
            player.OnDamaged(hit);
        }
        if (m_currentHealth <= 0f)
        {
            m_currentHealth = 0f;
            OnDeath();
            CharacterDrop drop = GetComponent<CharacterDrop>();
            if (drop != null)
            {
                GiveDrops(drop.GenerateDropList(), hit.GetAttacker() as Player);
            }
        }
    }

    private static float ModifierFactor(HitData.DamageModifier mod)
    {
        switch (mod)
        {
            case HitData.DamageModifier.Resistant:
                return 0.5f;
            case HitData.DamageModifier.VeryResistant:
                return 0.25f;
            case HitData.DamageModifier.Weak:
                return 1.5f;
            case HitData.DamageModifier.VeryWeak:
                return 2f;
            case HitData.DamageModifier.Immune:
            case HitData.DamageModifier.Ignore:
                return 0f;
            default:
                return 1f;
        }
    }

    // The loot goes straight into the killer's pack.
    private void GiveDrops(List<KeyValuePair<GameObject, int>> drops, Player killer)
    {
        // The game spawns each drop as an item on the ground, but this stub only prints it and
        // puts it into the killer's inventory, so a kill by a non-player loses the loot.
        foreach (KeyValuePair<GameObject, int> drop in drops)
        {
            if (drop.Key == null || drop.Value <= 0)
            {
                continue;
            }
            System.Console.WriteLine(m_name + " dropped " + drop.Value + " x " + drop.Key.name);
            if (killer != null)
            {
                killer.GetInventory().AddItem(drop.Key, drop.Value);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath()
    {
        // This only prints; the game's OnDeath also plays death effects and destroys the object,
        // so here a dead character stays in the registry.
        System.Console.WriteLine((m_name.Length > 0 ? m_name : name) + " died");
    }
}
