using System;
using System.Collections.Generic;
using Seldenor.Util;

namespace Seldenor.Data;

/// <summary>
/// Trees that level a skill belonging to another mod.
///
/// Each such tree declares the skill's English name. The skill gets a
/// SkillType derived from that name, and the tree counts as present once a
/// skill of that type has been registered.
/// </summary>
internal static class ForeignSkills
{
    private static readonly Dictionary<string, string> Declared
        = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    private static readonly HashSet<string> Present = new HashSet<string>();

    internal static void Clear()
    {
        Declared.Clear();
        Present.Clear();
    }

    /// <returns>
    /// A number derived from the skill's name, the same wherever that name is
    /// read, or None for an empty name.
    /// </returns>
    internal static global::Skills.SkillType TypeOf(string englishName)
    {
        if (string.IsNullOrEmpty(englishName))
        {
            return global::Skills.SkillType.None;
        }
        return (global::Skills.SkillType)Math.Abs(englishName.GetStableHashCode());
    }

    internal static void Declare(string treeKey, string englishName)
    {
        if (string.IsNullOrEmpty(treeKey) || string.IsNullOrEmpty(englishName))
        {
            return;
        }
        Declared[treeKey] = englishName;
        SkillKeys.RegisterCustomKey(TypeOf(englishName), treeKey);
    }

    internal static void NoteRegistered(global::Skills.SkillType type)
    {
        foreach (KeyValuePair<string, string> declaration in Declared)
        {
            if (TypeOf(declaration.Value) == type)
            {
                Present.Add(declaration.Key);
            }
        }
    }

    internal static bool IsPresent(string treeKey)
    {
        return treeKey != null && Present.Contains(treeKey);
    }

    internal static bool IsForeign(string treeKey)
    {
        return treeKey != null && Declared.ContainsKey(treeKey);
    }

    internal static string NameOf(string treeKey)
    {
        return treeKey != null && Declared.TryGetValue(treeKey, out string name) ? name : null;
    }

    internal static IEnumerable<KeyValuePair<string, string>> All
    {
        get { return Declared; }
    }

    internal static int PresentCount
    {
        get { return Present.Count; }
    }

    internal static int DeclaredCount
    {
        get { return Declared.Count; }
    }
}
