using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seldenor.Progression;
using Seldenor.Util;
using Xunit;

namespace Seldenor.Tests.NewCode
{
    /// <summary>The small readers of Seldenor.Util: Json, SkillKeys, FoodNames and PatchMap.</summary>
    public class UtilTests
    {
        [Fact]
        public void JsonKeepsDocumentOrderAndReadsNumbersAsDoubles()
        {
            object root = Json.Parse("{ \"zeta\": 1, \"alpha\": [2, -3.5e1, \"x\"], \"mid\": { \"b\": true, \"a\": null }, \"zeta\": 7 }");

            Dictionary<string, object> obj = Json.Obj(root);
            Assert.Equal(new[] { "zeta", "alpha", "mid" }, obj.Keys.ToArray());
            Assert.Equal(new[] { "b", "a" }, Json.Obj(Json.Get(root, "mid")).Keys.ToArray());

            // A repeated key keeps its first place and takes the last value.
            Assert.IsType<double>(Json.Get(root, "zeta"));
            Assert.Equal(7.0, (double)Json.Get(root, "zeta"));
            List<object> arr = Json.Arr(Json.Get(root, "alpha"));
            Assert.Equal(new object[] { 2.0, -35.0, "x" }, arr.ToArray());
            Assert.Equal(7, Json.Int(root, "zeta", 0));
            Assert.Equal(7f, Json.Num(root, "zeta", 0f));
            Assert.True(Json.Bool(Json.Get(root, "mid"), "b", false));
        }

        [Fact]
        public void JsonGettersGiveTheFallbackAndStrListIsNeverNull()
        {
            object root = Json.Parse("{ \"s\": \"text\", \"n\": 2.6, \"list\": [\"a\", 1, null, \"b\"], \"notList\": \"a\" }");

            Assert.Equal("fb", Json.Str(root, "n", "fb"));
            Assert.Equal("fb", Json.Str(root, "missing", "fb"));
            Assert.Equal(4f, Json.Num(root, "s", 4f));
            Assert.Equal(3, Json.Int(root, "n", 0));
            Assert.True(Json.Bool(root, "s", true));
            Assert.Null(Json.Get(null, "s"));

            Assert.Equal(new[] { "a", "b" }, Json.StrList(root, "list"));
            Assert.NotNull(Json.StrList(root, "missing"));
            Assert.Empty(Json.StrList(root, "missing"));
            Assert.Empty(Json.StrList(root, "notList"));
            Assert.Empty(Json.StrList(null, "list"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("{ \"a\": 1 ")]
        [InlineData("{ \"a\" 1 }")]
        [InlineData("{ a: 1 }")]
        [InlineData("[1, 2")]
        [InlineData("[1 2]")]
        [InlineData("\"open")]
        [InlineData("tru")]
        [InlineData("1-2")]
        [InlineData("{} {}")]
        [InlineData("\"bad \\q escape\"")]
        public void MalformedJsonThrowsFormatException(string text)
        {
            Assert.Throws<FormatException>(() => Json.Parse(text));
        }

        [Fact]
        public void SkillKeysRoundTripGameAndRegisteredSkillsIgnoringCase()
        {
            TheGame.Run();
            Assert.True(CustomSkills.Registered);

            Assert.Equal("swords", SkillKeys.Key(Skills.SkillType.Swords));
            Assert.True(SkillKeys.TryResolve("SWORDS", out Skills.SkillType sword));
            Assert.Equal(Skills.SkillType.Swords, sword);

            string key = SkillKeys.Key(CustomSkills.OneHand);
            Assert.Equal("onehand", key);
            Assert.True(SkillKeys.TryResolve("OneHand", out Skills.SkillType custom));
            Assert.Equal(CustomSkills.OneHand, custom);

            foreach (Skills.SkillType type in new[] { Skills.SkillType.Axes, CustomSkills.TwoHanded, CustomSkills.SwordAndBoard })
            {
                Assert.True(SkillKeys.TryResolve(SkillKeys.Key(type).ToUpperInvariant(), out Skills.SkillType back));
                Assert.Equal(type, back);
            }

            Assert.False(SkillKeys.TryResolve("None", out _));
            Assert.False(SkillKeys.TryResolve("no_such_skill", out _));
            Assert.False(SkillKeys.TryResolve("", out _));
        }

        [Fact]
        public void RegisterCustomKeepsAKeyAlreadyRegistered()
        {
            TheGame.Run();
            Assert.Equal("onehand", SkillKeys.Key(CustomSkills.OneHand));
            try
            {
                SkillKeys.RegisterCustom(CustomSkills.OneHand, "Some Other Mod's One Hand");
                Assert.Equal("onehand", SkillKeys.Key(CustomSkills.OneHand));
                Assert.False(SkillKeys.TryResolve("someothermodsonehand", out _));
                Assert.True(SkillKeys.TryResolve("onehand", out Skills.SkillType back));
                Assert.Equal(CustomSkills.OneHand, back);
            }
            finally
            {
                SkillKeys.RegisterCustomKey(CustomSkills.OneHand, "onehand");
            }
        }

        [Fact]
        public void FoodNamesSplitWordsAndDropOrKeepAShortTag()
        {
            Assert.Equal("Cooked Lox Meat", FoodNames.FromPrefab("CookedLoxMeat"));
            Assert.Equal("Cooked Lox Meat", FoodNames.FromPrefab("cooked_lox_meat"));
            Assert.Equal("Egg", FoodNames.FromPrefab("rk_egg"));
            Assert.Equal("RK Egg", FoodNames.FromPrefabKeepingTag("rk_egg"));
            Assert.Equal("Cooked Lox Meat", FoodNames.FromPrefabKeepingTag("CookedLoxMeat"));
            // A leading segment longer than four letters is a word, not a tag.
            Assert.Equal("Honey Glazed", FoodNames.FromPrefab("Honey_Glazed"));
            Assert.Equal("Honey Glazed", FoodNames.FromPrefabKeepingTag("Honey_Glazed"));
        }

        [Fact]
        public void PatchMapFiltersTheLinesAndWritesTheWholeMap()
        {
            TheGame.Run();
            const string ownId = "brasarex.seldenor";
            string file = Path.Combine(Plugin.ConfigDirectory, PatchMap.FileName);
            if (File.Exists(file)) File.Delete(file);

            List<string> all = PatchMap.Report(ownId, null);
            Assert.True(File.Exists(file));
            Assert.Equal(all, File.ReadAllLines(file).ToList());
            Assert.Contains(all, l => l.StartsWith("Player.Update - ") && l.Contains(ownId + " (this mod)"));
            Assert.EndsWith("of them also patched by others.", all.Last());

            List<string> some = PatchMap.Report(ownId, "player.UPDATE");
            Assert.Contains(some, l => l.StartsWith("Player.Update - "));
            Assert.All(some.Take(some.Count - 1), l => Assert.Contains("player.update", l.ToLowerInvariant()));
            Assert.True(some.Count < all.Count);
            int patched = all.Count - 1;
            Assert.Equal((some.Count - 1) + " of " + patched + " patched method(s) match 'player.UPDATE'.", some.Last());

            // The file still holds the whole map after a filtered report.
            Assert.Equal(all, File.ReadAllLines(file).ToList());
        }
    }
}
