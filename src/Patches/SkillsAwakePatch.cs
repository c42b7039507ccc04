/*
 * Runs after Skills.Awake has filled m_skills (and from nsg.reload, on the local player's skills)
 * and walks every real skill. Each skill is noted with ForeignSkills and collected for a one-time
 * log. A skill is marked when PerkDatabase has no tree for its key. Marked skills get a display
 * name registered with SkillKeys and, if GenerateStubTrees is on, a generated tree added to
 * PerkDatabase.
 */
using System.Collections.Generic;
using HarmonyLib;
using Seldenor.Config;
using Seldenor.Data;
using Seldenor.Util;

namespace Seldenor.Patches
{
    /// <summary>
    /// Fires after Skills.Awake and after other patches on it (lowest
    /// priority = runs last), when m_skills holds every registered skill.
    ///
    /// Reports the registered skills once, and for each skill without an
    /// authored tree registers its display name and, when enabled,
    /// generates a stub tree.
    /// </summary>
    [HarmonyPatch(typeof(Skills), nameof(Skills.Awake))]
    internal static class SkillsAwakePatch
    {
        /// <summary>
        /// Static, so the registration report is logged on the first Awake only, while the stub
        /// pass runs on every Awake.
        /// </summary>
        private static bool _reported;

        [HarmonyPostfix, HarmonyPriority(Priority.Last)]
        internal static void Postfix(Skills __instance)
        {
            if (__instance?.m_skills == null) return;

            List<string> names = new List<string>();
            List<Skills.SkillType> customs = new List<Skills.SkillType>();

            foreach (var info in __instance.m_skills)
            {
                if (info == null) continue;
                Skills.SkillType type = info.m_skill;

                if (!SkillKeys.IsRealSkill(type)) continue;

                // Every skill is noted before the report below, so the found and installed counts
                // include this pass.
                ForeignSkills.NoteRegistered(type);
                string key = SkillKeys.Key(type);
                names.Add($"{key} ({(int)type})");

                // The lookup is by string key, so a skill that already has a tree under its key is
                // not marked.
                if (PerkDatabase.Tree(key) == null)
                    customs.Add(type);
            }

            if (!_reported)
            {
                Log.Info($"Skills registered at Awake: {names.Count}");
                Log.Debug("  " + string.Join(", ", names));

                // Which other mods' skills with authored trees actually landed.
                if (ForeignSkills.DeclaredCount > 0)
                {
                    Log.Info($"Authored trees for other mods' skills: " +
                             $"{ForeignSkills.PresentCount} of {ForeignSkills.DeclaredCount} " +
                             "installed.");
                    foreach (var kv in ForeignSkills.All)
                        Log.Debug("  " + kv.Value + " -> " +
                                  (ForeignSkills.IsPresent(kv.Key) ? "found" : "not installed"));
                }

                _reported = true;
            }

            if (customs.Count == 0) return;

            // With generation off, these skills stay without a tree, and no display names are
            // registered for them either.
            if (!ModConfig.GenerateStubTrees.Value)
            {
                Log.Info($"{customs.Count} skill(s) have no authored tree and stub generation " +
                         "is off. They will not appear in the perk panel.");
                return;
            }

            foreach (Skills.SkillType type in customs)
            {
                string display = DisplayName(__instance, type);
                SkillKeys.RegisterCustom(type, display);

                string key = SkillKeys.Key(type);
                // Idempotency guard: a tree may already exist for this key.
                if (PerkDatabase.Tree(key) == null)
                {
                    PerkDatabase.AddTree(StubTreeGenerator.Build(type, display));
                    Log.Info($"Generated a stub tree for '{display}' ({key}).");
                }
            }
        }

        private static string DisplayName(Skills skills, Skills.SkillType type)
        {
            // Enum ToString gives the member name, or the number as text for a value with no named
            // member.
            string name = type.ToString();
            return string.IsNullOrEmpty(name) ? "Unknown skill" : name;
        }
    }
}
