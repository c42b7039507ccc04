namespace Seldenor.Patches
{
    using HarmonyLib;

    using Seldenor.Brawler;
    using Seldenor.Core;
    using Seldenor.Data;
    using Seldenor.Effects;
    using Seldenor.UI;
    using Seldenor.Util;

    using UnityEngine;

    /// <summary>
    /// Applies the perk graph when a character loads, and persists it when one saves.
    ///
    /// The main menu's character preview also runs Player.Save and Player.Load while
    /// no live player exists; those calls are skipped, so the perk state is never
    /// stamped onto unrelated preview characters.
    /// </summary>
    internal static class PlayerPersistencePatch
    {
        /// <summary>
        /// The menu preview runs before any real player exists.
        /// </summary>
        private static bool IsCharacterPreview()
        {
            return FejdStartup.instance != null && Player.m_localPlayer == null;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Save))]
        internal static class SavePatch
        {
            [HarmonyPrefix]
            [HarmonyPriority(Priority.Last)]
            private static void Prefix(Player __instance)
            {
                if (__instance == null)
                {
                    return;
                }

                if (IsCharacterPreview())
                {
                    Log.Debug("Skipping perk save: character preview, not a live player.");
                    return;
                }

                if (__instance != Player.m_localPlayer)
                {
                    return;
                }

                PerkState state = PerkState.Current;
                if (!state.Ready)
                {
                    // Writing here would overwrite a genuine save with an empty graph.
                    Log.Debug("Skipping perk save: state not initialised yet.");
                    return;
                }

                // Persist what the skills have actually reached, then write.
                state.RatchetAll(__instance.GetSkills());
                PerkStateStore.SaveInto(__instance, state);
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Load))]
        internal static class LoadPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance)
            {
                if (__instance == null || IsCharacterPreview())
                {
                    return;
                }

                // Nothing a loaded character must carry over from the last one.
                PerkEffectDriver.OnCharacterChanged();

                if (PerkStateStore.TryLoadInto(__instance, out PerkState loaded))
                {
                    PerkState.Replace(loaded);

                    // Bring the loaded state up to the skill levels the character
                    // already has.
                    loaded.RatchetAll(__instance.GetSkills());

                    Log.Info(
                        $"Loaded perks: {loaded.Allocated.Count} allocated node(s), " +
                        $"{PointMath.Earned(loaded)} points earned, " +
                        $"{loaded.RespecPoints} respec point(s).");

                    PerkEvents.RaiseAllocationChanged();
                    return;
                }

                // No saved perk data: start from the character's own skill levels.
                PerkState fresh = new PerkState();
                fresh.SeedFrom(__instance.GetSkills());
                PerkState.Replace(fresh);

                PerkEvents.RaiseAllocationChanged();
            }
        }
    }

    /// <summary>
    /// Drives the effect system and the input handlers from the local player's update.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    internal static class PlayerUpdatePatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance)
        {
            if (__instance == null || __instance != Player.m_localPlayer)
            {
                return;
            }

            PerkEffectDriver.Tick(__instance);

            // The perk panel's toggle keys poll here, not in the panel's own
            // Update: an inactive panel has no Update, and the keys with it.
            PerkPanelInput.Tick(__instance);

            BrawlerInput.Tick(__instance);
        }
    }

    /// <summary>
    /// Sees vanilla skill level-ups, which is how perk points are earned.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.OnSkillLevelup))]
    internal static class SkillLevelupPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance, Skills.SkillType skill, float level)
        {
            if (__instance == null || __instance != Player.m_localPlayer)
            {
                return;
            }

            if (!SkillKeys.IsRealSkill(skill))
            {
                return;
            }

            PerkState state = PerkState.Current;
            string skillKey = SkillKeys.Key(skill);

            int earnedBefore = PointMath.Earned(state);

            if (!state.RaiseHighWater(skillKey, level))
            {
                return;
            }

            int earnedAfter = PointMath.Earned(state);
            if (earnedAfter <= earnedBefore)
            {
                return;
            }

            int gained = earnedAfter - earnedBefore;
            __instance.Message(
                MessageHud.MessageType.Center,
                $"{gained} perk point{(gained == 1 ? string.Empty : "s")} - spend anywhere");

            Log.Debug($"{skillKey} reached {level:0}; pool now {earnedAfter}.");
        }
    }

    /// <summary>
    /// Reports which skills the game actually registered, and generates stub trees
    /// for skills that have no authored tree. It runs after everything else has had
    /// its turn to register.
    /// </summary>
    [HarmonyPatch(typeof(Skills), nameof(Skills.Awake))]
    internal static class SkillsAwakePatch
    {
        private static bool _reported;

        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Skills __instance)
        {
            if (__instance?.m_skills == null)
            {
                return;
            }

            System.Collections.Generic.List<string> found =
                new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<Skills.SkillType> uncovered =
                new System.Collections.Generic.List<Skills.SkillType>();

            foreach (Skills.SkillDef def in __instance.m_skills)
            {
                if (def == null)
                {
                    continue;
                }

                Skills.SkillType type = def.m_skill;

                if (!SkillKeys.IsRealSkill(type))
                {
                    continue;
                }

                // Record every real skill, whether or not it got a tree.
                ForeignSkills.NoteRegistered(type);

                string key = SkillKeys.Key(type);
                found.Add($"{key} ({(int)type})");

                // The perk panel can only show skills it has a tree for.
                if (PerkDatabase.Tree(key) == null)
                {
                    uncovered.Add(type);
                }
            }

            if (!_reported)
            {
                Log.Info($"Skills registered at Awake: {found.Count}");
                Log.Debug("  " + string.Join(", ", found));

                if (ForeignSkills.DeclaredCount > 0)
                {
                    Log.Info(
                        "Authored trees for other mods' skills: " +
                        $"{ForeignSkills.PresentCount} of {ForeignSkills.DeclaredCount} " +
                        "installed.");

                    foreach (System.Collections.Generic.KeyValuePair<string, string> entry
                        in ForeignSkills.All)
                    {
                        Log.Debug(
                            $"  {entry.Value} -> " +
                            (ForeignSkills.IsPresent(entry.Key) ? "found" : "not installed"));
                    }
                }

                _reported = true;
            }

            if (uncovered.Count == 0)
            {
                return;
            }

            if (!Config.ModConfig.GenerateStubTrees.Value)
            {
                Log.Info(
                    $"{uncovered.Count} skill(s) have no authored tree and stub generation " +
                    "is off. They will not appear in the perk panel.");
                return;
            }

            foreach (Skills.SkillType type in uncovered)
            {
                string name = DisplayName(__instance, type);

                // Register the name first, so the key matches the stub tree's.
                SkillKeys.RegisterCustom(type, name);
                string key = SkillKeys.Key(type);

                if (PerkDatabase.Tree(key) != null)
                {
                    // Never replace an existing tree.
                    continue;
                }

                // A skill nobody authored gets a token tree, so its points
                // count and can be managed from the panel.
                PerkTree stub = StubTreeGenerator.Build(type, name);

                PerkDatabase.AddTree(stub);
                Log.Info($"Generated a stub tree for '{name}' ({key}).");
            }
        }

        /// <summary>
        /// The skill type's name, falling back to a fixed label when it is empty,
        /// so a custom skill never gets an empty name.
        /// </summary>
        private static string DisplayName(Skills skills, Skills.SkillType type)
        {
            string name = type.ToString();
            return string.IsNullOrEmpty(name) ? "Unknown skill" : name;
        }
    }
}
