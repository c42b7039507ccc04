// Stand-in for the game's Skills: a character's skill levels, raised by use, with the registered skill definitions.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None,
        Swords,
        Knives,
        Clubs,
        Polearms,
        Spears,
        Blocking,
        Axes,
        Bows,
        Crossbows = 14,
        ElementalMagic = 9,
        BloodMagic = 10,
        Unarmed = 11,
        Pickaxes = 12,
        WoodCutting = 13,
        Jump = 100,
        Sneak = 101,
        Run = 102,
        Swim = 103,
        Fishing = 104,
        Cooking = 105,
        Farming = 106,
        Crafting = 107,
        Ride = 110
    }

    public class SkillDef
    {
        public SkillType m_skill;
        public string m_description = "";
        public float m_increaseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info)
        {
            m_info = info;
        }

        // Experience needed to go from the current level to the next.
        public float GetNextLevelRequirement()
        {
            return (float)System.Math.Pow(m_level + 1f, 1.5f) * 0.5f + 0.5f;
        }
    }

    internal static readonly List<Skills> s_instances = new List<Skills>();

    public List<SkillDef> m_skills = new List<SkillDef>();

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    private Player m_player;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        // This stub builds one definition per SkillType except None, with the default step, and
        // then adds the definitions registered with Jotunn's SkillManager; in the game the list is
        // set on the player prefab, and Awake only looks up the Player component.
        m_skills = new List<SkillDef>();
        foreach (SkillType type in System.Enum.GetValues(typeof(SkillType)))
        {
            if (type == SkillType.None)
            {
                continue;
            }
            SkillDef def = new SkillDef();
            def.m_skill = type;
            m_skills.Add(def);
        }
        foreach (SkillDef def in Jotunn.Managers.SkillManager.s_defs)
        {
            m_skills.Add(def);
        }
        if (!s_instances.Contains(this))
        {
            s_instances.Add(this);
        }
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    private Player GetPlayer()
    {
        if (m_player == null)
        {
            m_player = GetComponent<Player>();
        }
        return m_player;
    }

    private SkillDef GetSkillDef(SkillType type)
    {
        foreach (SkillDef def in m_skills)
        {
            if (def.m_skill == type)
            {
                return def;
            }
        }
        return null;
    }

    // The skill's record, made on first use; null for a type no definition names.
    internal Skill GetSkill(SkillType type)
    {
        if (m_skillData.TryGetValue(type, out Skill skill))
        {
            return skill;
        }
        SkillDef def = GetSkillDef(type);
        if (def == null)
        {
            return null;
        }
        skill = new Skill(def);
        m_skillData[type] = skill;
        return skill;
    }

    public List<Skill> GetSkillList()
    {
        List<Skill> list = new List<Skill>();
        foreach (SkillDef def in m_skills)
        {
            Skill skill = GetSkill(def.m_skill);
            if (skill != null)
            {
                list.Add(skill);
            }
        }
        return list;
    }

    public float GetSkillLevel(SkillType skillType)
    {
        Skill skill = GetSkill(skillType);
        float level = skill != null ? skill.m_level : 0f;
        Player player = GetPlayer();
        if (player != null)
        {
            player.GetSEMan().ModifySkillLevel(skillType, ref level);
        }
        return level;
    }

    public void ResetSkill(SkillType skillType)
    {
        Skill skill = GetSkill(skillType);
        if (skill != null)
        {
            skill.m_level = 0f;
            skill.m_accumulator = 0f;
        }
    }

    // Adds experience; calls Player.OnSkillLevelup on every whole level gained.
    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        Skill skill = GetSkill(skillType);
        if (skill == null || skill.m_level >= 100f)
        {
            return;
        }
        Player player = GetPlayer();
        if (player != null)
        {
            player.GetSEMan().ModifyRaiseSkill(skillType, ref factor);
        }
        skill.m_accumulator += skill.m_info.m_increaseStep * factor;
        while (skill.m_level < 100f && skill.m_accumulator >= skill.GetNextLevelRequirement())
        {
            skill.m_accumulator -= skill.GetNextLevelRequirement();
            skill.m_level = Mathf.Min(100f, (float)System.Math.Floor(skill.m_level) + 1f);
            if (player != null)
            {
                player.OnSkillLevelup(skillType, skill.m_level);
            }
        }
    }

    // Sets a level outright (called by tests).
    public void SetSkillLevel(SkillType skillType, float level)
    {
        Skill skill = GetSkill(skillType);
        if (skill != null)
        {
            skill.m_level = Mathf.Clamp(level, 0f, 100f);
            skill.m_accumulator = 0f;
        }
    }

    internal void Save(ZPackage pkg)
    {
        List<Skill> list = GetSkillList();
        // Unlike the game's save, which writes a data version before the count and lists only the
        // skills already used, this record starts with the count and lists every defined skill.
        pkg.Write(list.Count);
        foreach (Skill skill in list)
        {
            pkg.Write((int)skill.m_info.m_skill);
            pkg.Write(skill.m_level);
            pkg.Write(skill.m_accumulator);
        }
    }

    internal void Load(ZPackage pkg)
    {
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            SkillType type = (SkillType)pkg.ReadInt();
            float level = pkg.ReadSingle();
            float accumulator = pkg.ReadSingle();
            Skill skill = GetSkill(type);
            if (skill != null)
            {
                skill.m_level = level;
                skill.m_accumulator = accumulator;
            }
        }
    }
}
