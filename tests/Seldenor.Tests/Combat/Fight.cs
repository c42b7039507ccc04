using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Combat
{
    /// <summary>Shared set-up for the combat tests: perks bought through the console, hands, hits.</summary>
    internal static class Fight
    {
        /// <summary>Every tree cleared (no earlier perk or its buff runs on), hands and body bare, guard down, full health.</summary>
        internal static void Clean()
        {
            TheGame.Run(Seldenor.Data.PerkDatabase.Trees.Keys.Select(k => "nsg.clear " + k).ToArray());
            EmptyHands();
            TheGame.Run("block off", "sneak off");
            TheGame.Player.SetHealth(TheGame.Player.GetMaxHealth());
            TheGame.Run("wait 0.3");
        }

        /// <summary>Clears the tree, gives it a high-water mark and buys the ids (repeat an id for rank 2).</summary>
        internal static string Take(string tree, int level, params string[] ids)
        {
            TheGame.Run("nsg.clear " + tree, "nsg.sethw " + tree + " " + level);
            string printed = "";
            foreach (string id in ids) printed += BuyRank(id);
            Assert.DoesNotContain("Blocked", printed);
            Assert.DoesNotContain("No perk", printed);
            return printed;
        }

        /// <summary>Buys one rank of the perk through nsg.buy with its tree (or the sector's members) at 100.</summary>
        internal static string Buy(string id)
        {
            Seldenor.Data.PerkTree tree = Seldenor.Data.PerkDatabase.Tree(Seldenor.Data.PerkDatabase.Node(id).TreeKey);
            foreach (string key in tree.IsSector ? tree.Members.ToArray() : new[] { tree.Key })
                TheGame.Run("nsg.sethw " + key + " 100");
            string printed = BuyRank(id);
            Assert.DoesNotContain("Blocked", printed);
            return printed;
        }

        /// <summary>Buys one rank, after the first prerequisite when none is held; points come from spare marks when short.</summary>
        private static string BuyRank(string id)
        {
            var node = Seldenor.Data.PerkDatabase.Node(id);
            Assert.NotNull(node);
            string printed = "";
            if (node.Requires.Count > 0 && node.Requires.All(r => Seldenor.Core.PerkState.Current.GetRank(r) <= 0))
                printed += BuyRank(node.Requires[0]);
            foreach (string spare in new[] { "fishing", "farming", "crafting", "ride", "swim", "run" })
            {
                if (Seldenor.Core.PointMath.Available(Seldenor.Core.PerkState.Current) > 0) break;
                TheGame.Run("nsg.sethw " + spare + " 100");
            }
            return printed + TheGame.Run("nsg.buy " + id);
        }

        /// <summary>Puts everything in the hands away.</summary>
        internal static void EmptyHands()
        {
            Player p = TheGame.Player;
            foreach (var it in p.GetInventory().GetAllItems().ToList())
                if (it.m_equipped) p.UnequipItem(it, false);
        }

        /// <summary>The item from the inventory (spawned when missing), equipped if asked.</summary>
        internal static ItemDrop.ItemData Give(string name, bool equip = true)
        {
            Func<ItemDrop.ItemData, bool> named = i => i.m_shared.m_name == name || i.m_dropPrefab?.name == name;
            var item = TheGame.Player.GetInventory().GetAllItems().LastOrDefault(named);
            if (item == null)
            {
                TheGame.Run("spawn " + name);
                item = TheGame.Player.GetInventory().GetAllItems().Last(named);
            }
            if (equip) Assert.True(TheGame.Player.EquipItem(item));
            return item;
        }

        /// <summary>Waits out the attack string, sets the weapon skill and hits; returns the damage printed.</summary>
        internal static float Hit(string target, Skills.SkillType skill, float level = 0f)
        {
            TheGame.Run("wait 2");
            return Strike(target, skill, level);
        }

        /// <summary>Sets the weapon skill and hits at once (the string goes on); returns the damage printed.</summary>
        internal static float Strike(string target, Skills.SkillType skill, float level = 0f)
        {
            TheGame.Player.GetSkills().SetSkillLevel(skill, level);
            return Damage(TheGame.Run("hit " + target));
        }

        internal static float Damage(string printed)
        {
            Match m = Regex.Match(printed, @"Hit \S+ for ([-0-9.]+):");
            Assert.True(m.Success, printed);
            return float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>Stands the player 2 m from the target, looking at it along z; returns a restore action.</summary>
        internal static Action FaceFrom(Character target, float metres = 2f)
        {
            Transform t = TheGame.Player.transform;
            Vector3 pos = t.position;
            Quaternion rot = t.rotation;
            t.position = target.transform.position - new Vector3(0f, 0f, metres);
            t.rotation = Quaternion.identity;
            return () => { t.position = pos; t.rotation = rot; };
        }

        /// <summary>The creature of that name spawned last.</summary>
        internal static Character Spawned(string name)
        {
            TheGame.Run("spawn " + name);
            return Character.GetAllCharacters().Last(c => c.name == name);
        }

        /// <summary>The player's record of a skill (raw level and experience).</summary>
        internal static Skills.Skill Skill(Skills.SkillType type)
        {
            return TheGame.Player.GetSkills().GetSkillList().First(s => s.m_info.m_skill == type);
        }

        /// <summary>The value of the perk's first effect of that kind at a rank.</summary>
        internal static float Value(string id, Seldenor.Effects.EffectKind kind, int rank = 1)
        {
            return Seldenor.Data.PerkDatabase.Node(id).Effects.First(e => e.Kind == kind).ValueAt(rank);
        }
    }
}
