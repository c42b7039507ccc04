// Stand-in for Jotunn's managers: CommandManager (console commands), SkillManager (custom skills), GUIManager (UI root)
// and SynchronizationManager (the server's config).
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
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

    public class SynchronizationManager
    {
        // Host hook: this client has joined a server whose BepInEx config folder is given. Every plug-in entry whose
        // ConfigurationManagerAttributes say IsAdminOnly takes the value the server's file holds; returns how many did.
        public static int ApplyServerConfig(string serverConfigPath)
        {
            int synced = 0;
            foreach (BaseUnityPlugin plugin in UnityEngine.Object.FindObjectsOfType<BaseUnityPlugin>())
            {
                ConfigFile server = new ConfigFile(Path.Combine(serverConfigPath, Path.GetFileName(plugin.Config.m_path)));
                foreach (ConfigEntryBase entry in plugin.Config.m_entries)
                {
                    string raw;
                    if (entry.Description != null && Array.Exists(entry.Description.Tags, t => t is ConfigurationManagerAttributes a && a.IsAdminOnly)
                        && server.m_read.TryGetValue(entry.Section + "\n" + entry.Key, out raw))
                    {
                        entry.SetSerializedValue(raw);
                        synced++;
                    }
                }
            }
            return synced;
        }
    }
}
