// Stand-in for BepInEx.Configuration: a .cfg-backed ConfigFile, its entries, descriptions and KeyboardShortcut.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        internal readonly string m_path;
        internal readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();
        // Values read from the file, keyed by "section\nkey"; kept for keys not bound yet.
        internal readonly Dictionary<string, string> m_read = new Dictionary<string, string>();
        private readonly List<string> m_readOrder = new List<string>();

        public ConfigFile(string path)
        {
            m_path = path;
            if (File.Exists(path))
            {
                Read();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            foreach (ConfigEntryBase existing in m_entries)
            {
                if (existing.Section == section && existing.Key == key)
                {
                    return (ConfigEntry<T>)existing;
                }
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            string raw;
            if (m_read.TryGetValue(section + "\n" + key, out raw))
            {
                entry.SetSerializedValue(raw);
            }
            m_entries.Add(entry);
            Save();
            return entry;
        }

        private void Read()
        {
            string section = "";
            foreach (string rawLine in File.ReadAllLines(m_path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                string id = section + "\n" + line.Substring(0, eq).Trim();
                if (!m_read.ContainsKey(id))
                {
                    m_readOrder.Add(id);
                }
                m_read[id] = line.Substring(eq + 1).Trim();
            }
        }

        // Writes every bound entry, then any value read from the file that nothing has bound.
        internal void Save()
        {
            List<string> sections = new List<string>();
            Dictionary<string, StringBuilder> bodies = new Dictionary<string, StringBuilder>();
            HashSet<string> bound = new HashSet<string>();
            foreach (ConfigEntryBase entry in m_entries)
            {
                bound.Add(entry.Section + "\n" + entry.Key);
                StringBuilder body = SectionBody(entry.Section, sections, bodies);
                if (entry.Description != null && !string.IsNullOrEmpty(entry.Description.Description))
                {
                    foreach (string line in entry.Description.Description.Split('\n'))
                    {
                        body.AppendLine("## " + line.TrimEnd('\r'));
                    }
                }
                body.AppendLine("# Setting type: " + entry.SettingType.Name);
                body.AppendLine("# Default value: " + entry.SerializeDefault());
                body.AppendLine(entry.Key + " = " + entry.GetSerializedValue());
                body.AppendLine();
            }
            foreach (string id in m_readOrder)
            {
                if (bound.Contains(id))
                {
                    continue;
                }
                string[] parts = id.Split('\n');
                SectionBody(parts[0], sections, bodies).AppendLine(parts[1] + " = " + m_read[id]).AppendLine();
            }

            StringBuilder text = new StringBuilder();
            foreach (string section in sections)
            {
                text.AppendLine("[" + section + "]");
                text.AppendLine();
                text.Append(bodies[section]);
            }
            string folder = Path.GetDirectoryName(m_path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(m_path, text.ToString());
        }

        private static StringBuilder SectionBody(string section, List<string> sections, Dictionary<string, StringBuilder> bodies)
        {
            StringBuilder body;
            if (!bodies.TryGetValue(section, out body))
            {
                body = new StringBuilder();
                bodies[section] = body;
                sections.Add(section);
            }
            return body;
        }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile ConfigFile { get; }
        internal string Section { get; }
        internal string Key { get; }
        internal ConfigDescription Description { get; }
        internal abstract Type SettingType { get; }

        protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            Description = description;
        }

        internal abstract string GetSerializedValue();
        internal abstract void SetSerializedValue(string value);
        internal abstract string SerializeDefault();

        internal static string Serialize(object value)
        {
            if (value == null)
            {
                return "";
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is IFormattable)
            {
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        internal static object Deserialize(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(KeyboardShortcut))
            {
                return KeyboardShortcut.Deserialize(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        private readonly T m_defaultValue;

        internal override Type SettingType
        {
            get { return typeof(T); }
        }

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, description)
        {
            m_defaultValue = defaultValue;
            m_value = defaultValue;
        }

        // Setting the value writes the file back.
        public T Value
        {
            get { return m_value; }
            set
            {
                // BepInEx clamps a value set here to the description's acceptable values before
                // storing it; this stub stores it unchanged, so an AcceptableValueRange never
                // limits a setting.
                m_value = value;
                ConfigFile.Save();
            }
        }

        internal override string GetSerializedValue()
        {
            return Serialize(m_value);
        }

        // A value the file holds that does not parse leaves the default in place.
        internal override void SetSerializedValue(string value)
        {
            try
            {
                m_value = (T)Deserialize(value, typeof(T));
            }
            catch (Exception)
            {
            }
        }

        internal override string SerializeDefault()
        {
            return Serialize(m_defaultValue);
        }
    }

    public class ConfigDescription
    {
        internal string Description { get; }
        internal AcceptableValueBase AcceptableValues { get; }
        internal object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }
    }

    public abstract class AcceptableValueBase
    {
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        internal T MinValue { get; }
        internal T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            // BepInEx throws when minValue is not lower than maxValue; this stub accepts any pair
            // without checking.
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }

    public struct KeyboardShortcut
    {
        private readonly KeyCode[] m_modifiers;

        public KeyCode MainKey { get; }

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            m_modifiers = modifiers ?? new KeyCode[0];
        }

        // True on the frame the main key goes down; held modifiers are not checked.
        public bool IsDown()
        {
            // BepInEx's IsDown also requires the shortcut's modifier keys to be held, where this
            // stub reacts to the main key alone.
            return Input.GetKeyDown(MainKey);
        }

        // "L", or "L + LeftShift" with modifiers.
        public override string ToString()
        {
            StringBuilder text = new StringBuilder(MainKey.ToString());
            if (m_modifiers != null)
            {
                foreach (KeyCode modifier in m_modifiers)
                {
                    text.Append(" + ").Append(modifier);
                }
            }
            return text.ToString();
        }

        internal static KeyboardShortcut Deserialize(string text)
        {
            // An unknown key name makes Enum.Parse throw here, where BepInEx returns an empty
            // shortcut instead; in this stub SetSerializedValue's catch then keeps the default.
            string[] parts = text.Split('+');
            KeyCode[] modifiers = new KeyCode[parts.Length - 1];
            for (int i = 1; i < parts.Length; i++)
            {
                modifiers[i - 1] = (KeyCode)Enum.Parse(typeof(KeyCode), parts[i].Trim(), true);
            }
            return new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), parts[0].Trim(), true), modifiers);
        }
    }
}
