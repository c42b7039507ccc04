// Stand-in for Jotunn's managers: CommandManager (console commands), SkillManager (custom skills) and GUIManager (UI root).
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class CommandManager
    {
        private static CommandManager s_instance;

        private readonly List<ConsoleCommand> m_commands = new List<ConsoleCommand>();

        public static CommandManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new CommandManager();
                }
                return s_instance;
            }
        }

        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            m_commands.Add(cmd);
        }

        // The stored command whose Name matches, ignoring case; null if none.
        internal ConsoleCommand FindCommand(string name)
        {
            foreach (ConsoleCommand cmd in m_commands)
            {
                if (string.Equals(cmd.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return cmd;
                }
            }
            return null;
        }
    }

    public class SkillManager
    {
        private static SkillManager s_instance;

        internal static readonly List<Skills.SkillDef> s_defs = new List<Skills.SkillDef>();

        public static SkillManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new SkillManager();
                }
                return s_instance;
            }
        }

        // Registers the skill under the absolute stable hash of its identifier, with every live Skills too.
        public Skills.SkillType AddSkill(SkillConfig skillConfig)
        {
            Skills.SkillType type = (Skills.SkillType)Math.Abs(skillConfig.Identifier.GetStableHashCode());
            Skills.SkillDef def = s_defs.Find(d => d.m_skill == type);
            if (def == null)
            {
                def = new Skills.SkillDef();
                def.m_skill = type;
                s_defs.Add(def);
            }
            foreach (Skills skills in Skills.s_instances)
            {
                if (!skills.m_skills.Exists(d => d.m_skill == type))
                {
                    skills.m_skills.Add(def);
                }
            }
            return type;
        }
    }

    public class GUIManager
    {
        private static GUIManager s_instance;

        public static GUIManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new GUIManager();
                }
                return s_instance;
            }
        }

        public static GameObject CustomGUIFront { get; private set; }

        public static event Action OnCustomGUIAvailable;

        // No font ships with the stand-in.
        public Font AveriaSerifBold
        {
            get { return null; }
        }

        public static void BlockInput(bool state)
        {
        }

        // Host hook: the UI has come up, so the GUI root exists and listeners may build on it.
        public static void RaiseCustomGUIAvailable()
        {
            if (CustomGUIFront == null)
            {
                CustomGUIFront = new GameObject("CustomGUIFront", typeof(RectTransform));
            }
            if (OnCustomGUIAvailable != null)
            {
                OnCustomGUIAvailable();
            }
        }
    }
}
