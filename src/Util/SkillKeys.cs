using System;
using System.Collections.Generic;
using System.Text;

namespace Seldenor.Util
{
    /// <summary>
    /// The string key each skill is filed under in the perk database and the
    /// saved state: the lower-case enum name for the game's skills, or the key
    /// registered for a custom or foreign skill.
    /// </summary>
    internal static class SkillKeys
    {
        /// <summary>The game's "All" pseudo-skill, which no character levels.</summary>
        private const int AllSkills = 999;

        private static readonly Dictionary<Skills.SkillType, string> CustomKeys
            = new Dictionary<Skills.SkillType, string>();

        private static readonly Dictionary<string, Skills.SkillType> CustomTypes
            = new Dictionary<string, Skills.SkillType>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The key for a skill; never null.</summary>
        internal static string Key(Skills.SkillType type)
        {
            string key;
            if (CustomKeys.TryGetValue(type, out key)) return key;
            return type.ToString().ToLowerInvariant();
        }

        /// <summary>False for None and the All pseudo-skill.</summary>
        internal static bool IsRealSkill(Skills.SkillType type)
        {
            return type != Skills.SkillType.None && (int)type != AllSkills;
        }

        /// <summary>
        /// The skill for a key, ignoring case: a registered key first, then a
        /// named member of the game's enum.
        /// </summary>
        internal static bool TryResolve(string key, out Skills.SkillType type)
        {
            type = Skills.SkillType.None;
            if (string.IsNullOrEmpty(key)) return false;
            key = key.Trim();

            if (CustomTypes.TryGetValue(key, out type)) return true;

            foreach (string name in Enum.GetNames(typeof(Skills.SkillType)))
            {
                if (!string.Equals(name, key, StringComparison.OrdinalIgnoreCase)) continue;
                type = (Skills.SkillType)Enum.Parse(typeof(Skills.SkillType), name);
                return IsRealSkill(type);
            }

            type = Skills.SkillType.None;
            return false;
        }

        /// <summary>Files a skill under the given key, replacing any earlier key for it.</summary>
        internal static void RegisterCustomKey(Skills.SkillType type, string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            key = key.ToLowerInvariant();

            string old;
            if (CustomKeys.TryGetValue(type, out old)) CustomTypes.Remove(old);
            CustomKeys[type] = key;
            CustomTypes[key] = type;
        }

        /// <summary>
        /// Files another mod's skill under a key made from its display name
        /// (lower-case letters and digits). A skill that already has a key keeps it.
        /// </summary>
        internal static void RegisterCustom(Skills.SkillType type, string displayName)
        {
            if (CustomKeys.ContainsKey(type)) return;

            var sb = new StringBuilder();
            if (displayName != null)
            {
                foreach (char c in displayName)
                {
                    if (char.IsLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c));
                }
            }
            string key = sb.Length > 0 ? sb.ToString() : type.ToString().ToLowerInvariant();

            // Another skill already answers to this key: the number keeps them apart.
            Skills.SkillType taken;
            if (TryResolve(key, out taken) && taken != type) key += "_" + (int)type;
            RegisterCustomKey(type, key);
        }
    }
}
