/*
 * Reshapes each melee hit by the fighting style of its weapon skill. StyleDirector finds the
 * style, first from a direct choice in PerkState.Current and then from the skill's tree. It scales
 * the local player's skill level by the tree's commitment and asks StyleProfile.For for values it
 * folds into the hit: a damage factor, a stagger addition and an optional splash. The splash deals
 * every nearby creature a new, even three-way hit credited to the player. TryParse and IsStyleable
 * serve callers that pass styles and skill keys as text.
 */
using System;
using Seldenor.Core;
using Seldenor.Config;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Styles
{
    // How a chosen style reshapes a melee attack.
    //
    // Four knobs, folded into the hit as it is applied.
    internal struct StyleProfile
    {
        // Damage to the struck creature. Narrow's whole case.
        internal float PrimaryDamage;

        // Share of a swing handed to every other creature in the splash - as even damage, whatever
        // the hit was made of.
        internal float SplashShare;
        /// <summary>
        /// This is in world units, measured from the struck creature's position and compared as a
        /// square against squared distances.
        /// </summary>
        internal float SplashRadius;

        // Added to the hit's stagger multiplier.
        internal float StaggerBonus;

        /// <summary>
        /// Both values must be positive, so Narrow never splashes and Balanced splashes only once
        /// its scaled level is above zero.
        /// </summary>
        internal bool HasSplash => SplashShare > 0f && SplashRadius > 0f;

        internal static StyleProfile For(AttackStyle style, float skillLevel)
        {
            // Levels above 100 act as 100, and negative levels act as 0. For example, Wide at t =
            // 1 gives 0.82 damage, a 55% splash over 3.5 units and +0.35 stagger, while Balanced
            // at t = 1 gives 1.10, 20% over 1.2 and +0.15.
            var t = Mathf.Clamp01(skillLevel / 100f);
            switch (style)
            {
                case AttackStyle.Wide:
                    // Hitting several has never done a creature any good on its own, so reaching
                    // them pays a little. That still leaves narrow far ahead per connecting blow.
                    return new StyleProfile
                    {
                        PrimaryDamage = 1f - 0.18f * t,
                        SplashShare = 0.55f * t,
                        SplashRadius = 1.2f + 2.3f * t,
                        StaggerBonus = 0.35f * t
                    };
                case AttackStyle.Narrow:
                    return new StyleProfile { PrimaryDamage = 1f + 0.30f * t, SplashShare = 0f, SplashRadius = 0f, StaggerBonus = 0f };
                // Balanced and any other style value take this branch.
                default:
                    return new StyleProfile { PrimaryDamage = 1f + 0.10f * t, SplashShare = 0.20f * t, SplashRadius = 1.2f * t, StaggerBonus = 0.15f * t };
            }
        }
    }

    // Applies the chosen style to a melee hit, and exposes the style per skill.
    internal static class StyleDirector
    {
        // The skills a style applies to, in display order. Includes the axes the game's own sheet hides.
        internal static readonly string[] StyleableSkills =
        {
            "swords", "knives", "clubs", "polearms",
            "spears", "axes", "unarmed", "bows", "crossbows"
        };

        internal static AttackStyle StyleFor(Skills.SkillType skill)
        {
            var key = SkillKeys.Key(skill);

            // A direct choice beats the tree. Balanced counts as having none.
            var chosen = PerkState.Current.GetStyle(key);
            if (chosen != AttackStyle.Balanced) return chosen;

            return StyleTrees.StyleFrom(PerkState.Current, key);
        }

        internal static void SetStyle(string skillKey, AttackStyle style)
        {
            // Storing Balanced removes the override, so the tree decides again.
            PerkState.Current.SetStyle(skillKey, style);
            Seldenor.Util.Log.Debug($"Style for {skillKey} set to {style} (override; the style tree still " +
                "decides when this is Balanced).");
        }

        internal static void Apply(Character target, HitData hit)
        {
            var player = Player.m_localPlayer;
            if (player == null || target == null) return;

            var style = StyleFor(hit.m_skill);
            var key = SkillKeys.Key(hit.m_skill);
            // The skill level always comes from the local player.
            var skillLevel = player.GetSkills().GetSkillLevel(hit.m_skill);

            // Balanced takes the default shape at any commitment, so its commitment is not taken.
            var commitment = StyleTrees.CommitmentIn(PerkState.Current, key);
            // A style chosen directly with no tree ranks still works from a quarter of the level.
            // For example, level 60 Wide with commitment 0.5 gives 30, so t = 0.3: damage 0.946, a
            // 16.5% splash over 1.89 units and +0.105 stagger. With commitment 0 the floor gives
            // 15 instead.
            var handling = style == AttackStyle.Balanced ? 1f : Mathf.Max(0.25f, commitment);

            var profile = StyleProfile.For(style, skillLevel * handling);

            if (profile.PrimaryDamage != 1f) hit.ApplyModifier(profile.PrimaryDamage);
            if (profile.StaggerBonus > 0f) hit.m_staggerMultiplier += profile.StaggerBonus;
            if (profile.HasSplash) Splash(target, hit, profile, player);
        }

        private static void Splash(Character target, HitData hit, StyleProfile profile, Player player)
        {
            // Whatever the hit was made of, the splash is one even kind of damage, spread over
            // blunt, slash and pierce.
            var strike = hit.GetTotalDamage() * profile.SplashShare;
            // A zero share, or a hit with no damage, stops here before any search of characters.
            if (strike <= 0f) return;

            var all = Character.GetAllCharacters();
            if (all == null) return;

            var centre = target.transform.position;
            var radiusSq = profile.SplashRadius * profile.SplashRadius;

            foreach (var other in all)
            {
                // The struck creature, players and the dead are skipped, so a splash never reaches
                // a player.
                if (other == null || other == target || other.IsPlayer() || other.IsDead()) continue;
                if ((other.transform.position - centre).sqrMagnitude > radiusSq) continue;

                var splash = new HitData();
                // The three parts add up to the whole strike.
                splash.m_damage.m_blunt = strike * 0.34f;
                splash.m_damage.m_slash = strike * 0.33f;
                splash.m_damage.m_pierce = strike * 0.33f;
                splash.m_point = other.transform.position;
                splash.m_dir = (other.transform.position - centre).normalized;
                splash.m_blockable = false;
                splash.m_dodgeable = false;
                splash.m_skill = Skills.SkillType.None;
                splash.SetAttacker(player);
                other.Damage(splash);
            }
        }

        internal static bool IsStyleable(string skillKey)
        {
            // This is a linear, case-insensitive match over the nine keys.
            foreach (var key in StyleableSkills)
                if (string.Equals(key, skillKey, StringComparison.OrdinalIgnoreCase)) return true;

            return false;
        }

        internal static bool TryParse(string text, out AttackStyle style)
        {
            // Null becomes an empty string and matching ignores case. Anything else returns false
            // and leaves Balanced in the out value.
            switch ((text ?? string.Empty).ToLowerInvariant())
            {
                case "wide": style = AttackStyle.Wide; return true;
                case "narrow": style = AttackStyle.Narrow; return true;
                case "balanced": style = AttackStyle.Balanced; return true;
                default: style = AttackStyle.Balanced; return false;
            }
        }
    }
}
