using System.Linq;
using Seldenor.Core;
using Seldenor.Data;
using Xunit;

namespace Seldenor.Tests.Progression
{
    /// <summary>Set-up for the progression tests: a clean slate, perks bought through the console, skill records.</summary>
    internal static class Perks
    {
        /// <summary>Every tree cleared (no earlier perk or its buff runs on), hands and body bare, full health.</summary>
        internal static void Clean()
        {
            TheGame.Run(PerkDatabase.Trees.Keys.Select(k => "nsg.clear " + k).ToArray());
            Player p = TheGame.Player;
            foreach (var it in p.GetInventory().GetAllItems().ToList())
                if (it.m_equipped) p.UnequipItem(it, false);
            TheGame.Run("block off", "sneak off");
            p.SetHealth(p.GetMaxHealth());
            TheGame.Run("wait 0.3");
        }

        /// <summary>Buys one rank of the perk through nsg.buy: its tree (or the sector's members) at 100, its first
        /// prerequisite first when none is held, and points enough.</summary>
        internal static string Buy(string id)
        {
            PerkNode node = PerkDatabase.Node(id);
            Assert.NotNull(node);
            PerkTree tree = PerkDatabase.Tree(node.TreeKey);
            foreach (string key in tree.IsSector ? tree.Members.ToArray() : new[] { tree.Key })
                TheGame.Run("nsg.sethw " + key + " 100");
            string printed = "";
            if (node.Requires.Count > 0 && node.Requires.All(r => PerkState.Current.GetRank(r) <= 0))
                printed += Buy(node.Requires[0]);
            foreach (string spare in new[] { "fishing", "farming", "crafting", "ride", "swim", "run" })
            {
                if (PointMath.Available(PerkState.Current) > 0) break;
                TheGame.Run("nsg.sethw " + spare + " 100");
            }
            printed += TheGame.Run("nsg.buy " + id);
            Assert.DoesNotContain("Blocked", printed);
            return printed;
        }

        /// <summary>The player's record of a skill (raw level and experience).</summary>
        internal static Skills.Skill Skill(Skills.SkillType type)
        {
            return TheGame.Player.GetSkills().GetSkillList().First(s => s.m_info.m_skill == type);
        }

        /// <summary>The value of the perk's first effect of that kind at a rank.</summary>
        internal static float Value(string id, Seldenor.Effects.EffectKind kind, int rank = 1)
        {
            return PerkDatabase.Node(id).Effects.First(e => e.Kind == kind).ValueAt(rank);
        }
    }
}
