/*
 * Turns an attack style and an effective skill level into combat numbers, and applies them to a
 * hit. StyleDirector.Apply picks the style (a stored override, or else the one derived from the
 * style tree). For any style other than Balanced, it scales the player's skill level by tree
 * commitment. It then asks StyleProfile.For for the numbers and changes the hit's damage and
 * stagger. If the profile has splash, Splash deals a share of the hit's damage to other living
 * non-player characters near the target.
 */
using System;
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Styles
{
    /// <summary>
    /// Translates a weapon style + training level into combat numbers.
    ///
    /// Level 0-100 maps onto the full curve. The profile is computed against
    /// the skill level it is given, so a character scales with their weapon
    /// skill whether or not they have spent points in the tree.
    /// </summary>
    internal struct StyleProfile
    {
        /// <summary>
        /// PrimaryDamage is passed to ApplyModifier on the hit. SplashShare is the fraction of the
        /// hit's total damage dealt to each nearby character. SplashRadius is a distance from the
        /// target's position. StaggerBonus is added to the hit's stagger multiplier.
        /// </summary>
        internal float PrimaryDamage;
        internal float SplashShare;
        internal float SplashRadius;
        internal float StaggerBonus;

        /// <summary>
        /// Both values must be positive. Balanced at level 0 has a radius of 0, so it has no
        /// splash.
        /// </summary>
        internal bool HasSplash { get { return SplashShare > 0f && SplashRadius > 0f; } }

        internal static StyleProfile For(AttackStyle style, float skillLevel)
        {
            // Levels above 100 are clamped to 1, and negative levels to 0. Wide at level 50 gives
            // t = 0.5: damage 0.91, share 0.275, radius 2.35, stagger 0.175.
            float t = Mathf.Clamp01(skillLevel / 100f);

            switch (style)
            {
                case AttackStyle.Wide:
                    return new StyleProfile
                    {
                        PrimaryDamage = 1f - 0.18f * t,
                        SplashShare = 0.55f * t,
                        SplashRadius = 1.2f + 2.3f * t,
                        StaggerBonus = 0.35f * t
                    };

                case AttackStyle.Narrow:
                    // Narrow gives up splash and stagger for damage alone. At level 100 the hit
                    // deals 1.3 times its damage.
                    return new StyleProfile
                    {
                        PrimaryDamage = 1f + 0.30f * t,
                        SplashShare = 0f,
                        SplashRadius = 0f,
                        StaggerBonus = 0f
                    };

                // Any style other than Wide or Narrow lands here. At level 100 it gives 1.1
                // damage, a 0.2 share, a radius of 1.2 and 0.15 stagger.
                default: // balanced
                    return new StyleProfile
                    {
                        PrimaryDamage = 1f + 0.10f * t,
                        SplashShare = 0.20f * t,
                        SplashRadius = 1.2f * t,
                        StaggerBonus = 0.15f * t
                    };
            }
        }
    }

    /// <summary>
    /// Entry point: given a player and their current style for a weapon
    /// type, decorates a HitData before it lands.
    ///
    /// For any style other than Balanced, the skill level is scaled by how
    /// committed the character is in that skill's style tree, never less than
    /// 0.25.
    /// </summary>
    internal static class StyleDirector
    {
        internal static AttackStyle StyleFor(Skills.SkillType skill)
        {
            string key = SkillKeys.Key(skill);

            AttackStyle chosen = PerkState.Current.GetStyle(key);
            // A stored override wins unless it is Balanced. Balanced means "let the style tree
            // decide".
            if (chosen != AttackStyle.Balanced) return chosen;

            return StyleTrees.StyleFrom(PerkState.Current, key);
        }

        internal static void SetStyle(string skillKey, AttackStyle style)
        {
            PerkState.Current.SetStyle(skillKey, style);
            Log.Debug("Style for " + skillKey + " set to " + style + " (override; the style tree still " +
                "decides when this is Balanced).");
        }

        internal static void Apply(Character target, HitData hit)
        {
            Player player = Player.m_localPlayer;
            // Only the local player's own skills and tree are read, whoever the hit's attacker is.
            if (player == null || target == null)
            {
                return;
            }

            AttackStyle style = StyleFor(hit.m_skill);
            string key = SkillKeys.Key(hit.m_skill);

            float level = player.GetSkills().GetSkillLevel(hit.m_skill);

            float commitment = StyleTrees.CommitmentIn(PerkState.Current, key);

            // Balanced uses the full level. Other styles are scaled by commitment with a floor of
            // 0.25. Level 80 with commitment 0.5 gives 40. An override with no tree ranks has
            // commitment 0, which is raised to 0.25 and gives 20.
            float effective = style == AttackStyle.Balanced ? 1f : Mathf.Max(0.25f, commitment);

            StyleProfile profile = StyleProfile.For(style, level * effective);

            // A value of exactly 1 leaves the hit untouched. That happens for Narrow and Balanced
            // at level 0.
            if (profile.PrimaryDamage != 1f)
            {
                hit.ApplyModifier(profile.PrimaryDamage);
            }

            if (profile.StaggerBonus > 0f)
            {
                hit.m_staggerMultiplier += profile.StaggerBonus;
            }

            // Splash runs after the primary modifier, so the splash is a share of the already
            // modified total.
            if (profile.HasSplash)
            {
                Splash(target, hit, profile, player);
            }
        }

        private static void Splash(Character target, HitData hit, StyleProfile profile, Player player)
        {
            // A total of 100 with a share of 0.275 gives 27.5 to each character in range. It is
            // not divided among them.
            float splashDamage = hit.GetTotalDamage() * profile.SplashShare;
            if (splashDamage <= 0f)
            {
                return;
            }

            List<Character> all = Character.GetAllCharacters();
            if (all == null)
            {
                return;
            }

            Vector3 origin = target.transform.position;
            // Comparing squared distances avoids a square root for each character.
            float radiusSq = profile.SplashRadius * profile.SplashRadius;

            foreach (Character other in all)
            {
                // Players, the struck target itself and dead characters never take splash.
                if (other == null || other == target || other.IsPlayer() || other.IsDead())
                {
                    continue;
                }

                if ((other.transform.position - origin).sqrMagnitude > radiusSq)
                {
                    continue;
                }

                HitData splash = new HitData();
                // The three fractions add up to 1, so the whole splash amount is dealt, split
                // across blunt, slash and pierce.
                splash.m_damage.m_blunt = splashDamage * 0.34f;
                splash.m_damage.m_slash = splashDamage * 0.33f;
                splash.m_damage.m_pierce = splashDamage * 0.33f;
                splash.m_point = other.transform.position;
                splash.m_dir = (other.transform.position - origin).normalized;
                // The target cannot block or dodge the splash hit.
                splash.m_blockable = false;
                splash.m_dodgeable = false;
                // The splash hit carries no weapon skill. When it reaches Apply, its style and
                // level are looked up for SkillType.None.
                splash.m_skill = Skills.SkillType.None;
                splash.SetAttacker(player);

                other.Damage(splash);
            }
        }

        /// <summary>
        /// Skill keys that carry a style. Kept here so the tree/UI don't each
        /// have to keep their own copy of the same list.
        /// </summary>
        internal static readonly string[] StyleableSkills =
        {
            "swords", "knives", "clubs", "polearms", "spears", "axes", "unarmed", "bows", "crossbows"
        };

        /// <summary>
        /// The comparison ignores case, unlike the dictionary lookups in StyleTrees.
        /// </summary>
        internal static bool IsStyleable(string skillKey)
        {
            foreach (string styleable in StyleableSkills)
            {
                if (string.Equals(styleable, skillKey, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        internal static bool TryParse(string text, out AttackStyle style)
        {
            // Null is treated as an empty string. Unrecognised text returns false, with the style
            // set to Balanced.
            switch ((text ?? "").ToLowerInvariant())
            {
                case "wide": style = AttackStyle.Wide; return true;
                case "narrow": style = AttackStyle.Narrow; return true;
                case "balanced": style = AttackStyle.Balanced; return true;
                default: style = AttackStyle.Balanced; return false;
            }
        }
    }
}
