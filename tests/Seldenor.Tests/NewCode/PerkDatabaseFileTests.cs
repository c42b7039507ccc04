/*
 * Checks that the shipped perks.json is written at first start, and that loading it into an empty
 * folder writes the default and loads every expected tree and node with no warning or error lines.
 * A second test checks that each New tree without a foreign skill has the key SkillKeys gives its
 * skill type. PerkDatabase is static and shared, so a test that loads from a temporary folder
 * reloads the real database before deleting that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seldenor.Data;
using Xunit;

namespace Seldenor.Tests.NewCode
{
    /// <summary>The shipped perks.json and how PerkDatabase.Load treats a file.</summary>
    public class PerkDatabaseFileTests
    {
        /// <summary>
        /// Node ids looked up directly, each of which must exist in the default database.
        /// </summary>
        private static readonly string[] HardCodedIds =
        {
            "tb1", "tb2", "tb3", "tb5", "tb6", "tb10", "tb11", "dw1", "dw2", "sh2", "sh5", "sh8", "sh12", "tr1", "tr9",
            "id2", "id3", "id6", "id7", "lt1", "lt2", "lt3", "lt4", "lt5", "lt6", "lt7", "lt8", "lt9", "lt12",
            "bl7", "kn5", "kn6", "uw2", "uw5", "uw7", "uw9", "uw10", "uw12", "ax4", "ax5", "ax9", "ax13",
            "sw2", "sw4", "sw11", "sw12", "cl5", "jp11", "jp12", "wf9",
        };

        /// <summary>
        /// Each prefix is the key of a Style tree, and the prefix followed by 2 to 7 must name a
        /// node.
        /// </summary>
        private static readonly string[] StylePrefixes = { "ysw", "ykn", "ycl", "ypa", "ysp", "yax", "yuw", "ybw", "ycb" };

        /// <summary>
        /// Tree keys that must load.
        /// </summary>
        private static readonly string[] NamedTrees =
        {
            "swords", "knives", "clubs", "polearms", "spears", "blocking", "axes", "bows", "unarmed", "crossbows",
            "jump", "onehand", "twohanded", "swordandboard",
        };

        private static string TempDir()
        {
            // The "N" format gives 32 hex digits without hyphens. Each call makes its own folder,
            // and the caller deletes it.
            string dir = Path.Combine(Path.GetTempPath(), "seldenor-newcode-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void ReloadReal()
        {
            // The console output is passed as the assert message, so a failed reload shows what
            // was printed.
            string printed = TheGame.Run("nsg.reload");
            Assert.True(PerkDatabase.Loaded, printed);
        }

        [Fact]
        public void ShippedDatabaseIsWrittenAtFirstStartAndLoadsEveryNamedTreeAndNodeWithoutWarnings()
        {
            TheGame.Run();
            // The start-up output is the failure message, so a missing file shows why.
            Assert.True(File.Exists(Path.Combine(Plugin.ConfigDirectory, PerkDatabase.FileName)), TheGame.StartOutput);

            string dir = TempDir();
            try
            {
                // The fresh folder holds no perks.json, so Load writes the default there and loads
                // it. The next asserts check both steps.
                string printed = TheGame.Capture(() => PerkDatabase.Load(dir));
                Assert.True(PerkDatabase.Loaded, printed);
                Assert.True(File.Exists(Path.Combine(dir, PerkDatabase.FileName)), printed);
                Assert.Contains("Wrote the default perk database", printed);

                // Complaints are found line by line by their "[Warning" or "[Error" marker.
                string[] complaints = printed.Split('\n')
                    .Where(l => l.Contains("[Warning") || l.Contains("[Error")).ToArray();
                Assert.True(complaints.Length == 0, string.Join("\n", complaints));

                var missingTrees = NamedTrees.Concat(StylePrefixes).Where(k => PerkDatabase.Tree(k) == null).ToList();
                Assert.True(missingTrees.Count == 0, "missing trees: " + string.Join(", ", missingTrees));
                // The default must include a Sector tree with at least one member and at least one
                // Fork tree.
                Assert.Contains(PerkDatabase.Trees.Values, t => t.Kind == TreeKind.Sector && t.Members.Count > 0);
                Assert.Contains(PerkDatabase.Trees.Values, t => t.Kind == TreeKind.Fork);

                var ids = new List<string>(HardCodedIds);
                foreach (string prefix in StylePrefixes)
                    for (int i = 2; i <= 7; i++) ids.Add(prefix + i);
                var missingNodes = ids.Where(id => PerkDatabase.Node(id) == null).ToList();
                Assert.True(missingNodes.Count == 0, "missing nodes: " + string.Join(", ", missingNodes));

                foreach (string prefix in StylePrefixes)
                {
                    PerkTree style = PerkDatabase.Tree(prefix);
                    Assert.Equal(TreeKind.Style, style.Kind);
                    // StyleFor must name a tree that exists, the one the style belongs to.
                    Assert.NotNull(PerkDatabase.Tree(style.StyleFor));
                }
            }
            finally
            {
                // The temporary copy replaced the loaded database, so the real one is reloaded
                // before the folder is removed.
                ReloadReal();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EveryNewSkillTreeIsTiedToTheRegisteredSkillItsKeyNames()
        {
            TheGame.Run();
            Assert.True(Seldenor.Progression.CustomSkills.Registered);
            // Trees tied to a foreign skill are exempt. Each failure reads "key -> skill type (key
            // SkillKeys gives it)".
            var wrong = PerkDatabase.Trees.Values
                .Where(t => t.Kind == TreeKind.New)
                .Where(t => string.IsNullOrEmpty(t.ForeignSkill))
                .Where(t => Seldenor.Util.SkillKeys.Key(t.SkillType) != t.Key)
                .Select(t => t.Key + " -> " + t.SkillType + " (" + Seldenor.Util.SkillKeys.Key(t.SkillType) + ")")
                .ToList();
            Assert.True(wrong.Count == 0, string.Join("; ", wrong));
        }
    }
}
