/*
 * Lists or sets the attack style for each weapon skill. With fewer than two arguments it prints
 * every styleable skill's current style, the player's level and the damage profile StyleProfile
 * derives from the two. Otherwise it checks the skill and the style name before handing them to
 * StyleDirector.
 */
using Jotunn.Entities;
using UnityEngine;
using Seldenor.Core;
using Seldenor.Styles;
using Seldenor.Util;
namespace Seldenor.Commands
{
    internal sealed class StyleCommand : ConsoleCommand
    {
        public override string Name => "nsg.style";
        public override string Help => "nsg.style [<skill> <wide|narrow|balanced>] - how you swing. No arguments lists them.";

        public override void Run(string[] args)
        {
            // May be null at the main menu; the listing then uses level 0.
            Player player = Player.m_localPlayer;

            // A single argument also lists, rather than reporting an error.
            if (args.Length < 2)
            {
                Output.Print("Attack styles - they grow more pronounced as the skill does:");
                foreach (string key in StyleDirector.StyleableSkills)
                {
                    AttackStyle style = PerkState.Current.GetStyle(key);

                    // An unresolved key or a missing player gives level 0, so the profile shows
                    // its weakest form.
                    float level = player != null && SkillKeys.TryResolve(key, out Skills.SkillType skill)
                        ? player.GetSkills().GetSkillLevel(skill) : 0f;

                    // The profile depends on both style and level, which is why the listing shows
                    // the level beside the style.
                    StyleProfile profile = StyleProfile.For(style, level);
                    string shape = profile.HasSplash
                        ? $"{profile.PrimaryDamage:0.00}x primary, {profile.SplashShare:0.00}x to {profile.SplashRadius:0.0}m"
                        : $"{profile.PrimaryDamage:0.00}x primary, no splash";

                    Output.Print($"  {key,-11} {style,-9} lv{level,3:0}   {shape}");
                }
                return;
            }

            // The skill is checked before the style, so a bad skill is reported even when the
            // style is also wrong.
            if (!StyleDirector.IsStyleable(args[0]))
            {
                Output.Print($"'{args[0]}' has no styles. Weapon skills only.");
                return;
            }
            if (!StyleDirector.TryParse(args[1], out AttackStyle chosen))
            {
                Output.Print($"'{args[1]}' is not a style. Use wide, narrow or balanced.");
                return;
            }

            // The skill is passed on exactly as typed.
            StyleDirector.SetStyle(args[0], chosen);
            Output.Print($"{args[0]} is now fought {chosen}.");
        }
    }
}
