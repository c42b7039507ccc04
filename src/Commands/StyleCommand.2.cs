/*
 * Console command that either lists every styleable skill with its chosen attack style and the
 * damage shape that style gives at the current level, or sets one skill's style after validating
 * both names.
 */
using Jotunn.Entities;
using Seldenor.Core;
using Seldenor.Styles;

namespace Seldenor.Commands;

internal sealed class StyleCommand : ConsoleCommand
{
    public override string Name => "nsg.style";
    public override string Help => "nsg.style [<skill> <wide|narrow|balanced>] - how you swing. No arguments lists them.";

    public override void Run(string[] args)
    {
        Player player = Player.m_localPlayer;

        // Fewer than two arguments, including a lone skill name, lists the styles rather than
        // reporting an error.
        if (args.Length < 2)
        {
            Console.instance?.Print("Attack styles - they grow more pronounced as the skill does:");
            foreach (string skill in StyleDirector.StyleableSkills)
            {
                AttackStyle style = PerkState.Current.GetStyle(skill);
                // With no local player or a skill key that does not resolve, the level falls back
                // to 0, so the profile shown is the style at level 0.
                float level = player != null && Util.SkillKeys.TryResolve(skill, out var type)
                    ? player.GetSkills().GetSkillLevel(type) : 0f;

                StyleProfile profile = StyleProfile.For(style, level);
                // Splash share and radius are printed only when the profile has splash; otherwise
                // only the primary multiplier appears.
                string shape = profile.HasSplash
                    ? $"{profile.PrimaryDamage:0.00}x primary, {profile.SplashShare:0.00}x to {profile.SplashRadius:0.0}m"
                    : $"{profile.PrimaryDamage:0.00}x primary, no splash";

                // Skill and style are padded into 11- and 9-character columns and the level
                // right-aligned in 3, so the rows line up.
                Console.instance?.Print($"  {skill,-11} {style,-9} lv{level,3:0}   {shape}");
            }
            return;
        }

        // The skill is checked before the style, so a bad skill is reported even when the style
        // name is also wrong.
        if (!StyleDirector.IsStyleable(args[0]))
        {
            Console.instance?.Print($"'{args[0]}' has no styles. Weapon skills only.");
            return;
        }
        if (!StyleDirector.TryParse(args[1], out AttackStyle chosen))
        {
            Console.instance?.Print($"'{args[1]}' is not a style. Use wide, narrow or balanced.");
            return;
        }

        StyleDirector.SetStyle(args[0], chosen);
        Console.instance?.Print($"{args[0]} is now fought {chosen}.");
    }
}
