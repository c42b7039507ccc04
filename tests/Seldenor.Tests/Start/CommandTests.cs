/*
 * Drives the perk console commands through TheGame.Run, which types each line into the shared game
 * and returns everything those lines printed. The tests then check that text with substring and
 * regex assertions, and read PerkState.Current for the stored numbers. The CleanGame attribute
 * resets the shared game before and after every test, so each one starts from the start's ranks,
 * marks, respec points and settings. Most tests first raise a high-water mark with nsg.sethw so
 * the shared pool has points to spend. The reload test puts perks.json back itself, because the
 * reset restores state and settings but not files.
 */
using System.IO;
using System.Text.RegularExpressions;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Data;
using Xunit;

namespace Seldenor.Tests.Start
{
    /// <summary>The perk console commands (jobs 3 to 13), typed as a user types them.</summary>
    [CleanGame]
    public class CommandTests
    {
        /// <summary>
        /// Evaluated on every access rather than cached, so each assertion sees the record as the
        /// commands just left it.
        /// </summary>
        private static PerkState State => PerkState.Current;

        // Job 3
        [Fact]
        public void StatusShowsThePoolAndWherePointsWent()
        {
            TheGame.Run("nsg.sethw knives 20");
            // Several lines in one Run call return their output joined, so the buy's reply and the
            // status report land in one string.
            string output = TheGame.Run("nsg.buy kn1", "nsg.status");

            // A fresh start has no marks: 20 levels / 10 = 2 points, one spent on kn1.
            Assert.Contains("--- Seldenor Skill Growth --- 20 combined skill levels / 10 = 2 points, 1 spent, <1 to spend anywhere>, "
                            + "0 respec point(s). 10 levels to the next point.", output);
            Assert.Contains("[Skill]", output);
            // The whitespace run allows for the padding between the tree name and its spent count.
            Assert.Matches(@"Knives\s+1 spent", output);
        }

        // Job 4
        [Fact]
        public void TreesListsEveryTreeWithItsSize()
        {
            string output = TheGame.Run("nsg.trees");

            // A row for each tree the start loaded, and for each it generated for a skill without one.
            int authored = int.Parse(Regex.Match(TheGame.StartOutput, @"Perk database loaded: (\d+) trees").Groups[1].Value);
            // Each tree the start generated for a skill without one logs this line once, so the
            // count of lines is the count of stub trees.
            int generated = Regex.Matches(TheGame.StartOutput, "Generated a stub tree").Count;
            // A row starts after a newline with a key, a kind word, a node count and a rank count,
            // so counting matches counts rows. If the start loaded N trees and generated M, the
            // output must hold exactly N + M rows.
            Assert.Equal(authored + generated, Regex.Matches(output, @"\n\S+ +\w+ +\d+ nodes / +\d+ ranks  ").Count);
            // perks.json's swords: sw1 3, sw2 3, sw3 2, sw4 3, sw11 1, sw12 1 ranks; its homestead sector's members.
            Assert.Contains("swords         Skill    6 nodes / 13 ranks  ", output);
            Assert.Contains("Homestead  members: cooking,brewing,husbandry,automationist,deepfry,smokemaster", output);
            // Sailing still gets a row, with its counts left free and a reason for hiding it.
            Assert.Matches(@"sailing\s+Skill\s+\d+ nodes / +\d+ ranks  hidden: mod not installed", output);
        }

        // The visibility column follows the rail: a mark or a taken perk shows a tree.
        [Fact]
        public void TreesSayWhyATreeIsHiddenOrShown()
        {
            // Kept so the finally block can put the setting back even when an assertion throws.
            bool hide = ModConfig.HideUnlearnedSkills.Value;
            ModConfig.HideUnlearnedSkills.Value = true;
            try
            {
                // With hiding on and no bows mark or perk, the row gives the missing condition.
                Assert.Matches(@"\nbows\s+Skill .*hidden: needs bows", TheGame.Run("nsg.trees"));
                // A sailing mark of 10 gives 10 / 10 = 1 point, so bw1 can be bought with no bows
                // mark at all, proving that a taken perk alone shows the tree.
                TheGame.Run("nsg.sethw sailing 10");
                Assert.Matches(@"\nbows\s+Skill .*  shown +Bows", TheGame.Run("nsg.buy bw1", "nsg.trees"));
                // Clearing bows removes the taken perk, so here a bows mark alone is what shows
                // it.
                Assert.Matches(@"\nbows\s+Skill .*  shown +Bows", TheGame.Run("nsg.clear bows", "nsg.sethw bows 5", "nsg.trees"));
                // Unarmed is shown regardless of marks or perks.
                Assert.Matches(@"unarmed\s+Skill .*shown \(always\)", TheGame.Run("nsg.trees"));
            }
            finally
            {
                ModConfig.HideUnlearnedSkills.Value = hide;
            }
        }

        // Job 5
        [Fact]
        public void TreeShowsEveryNodeWithItsState()
        {
            // The sailing mark only feeds the shared pool. The clubs header and the node gates
            // still use the clubs level of 15.
            TheGame.Run("nsg.sethw clubs 15", "nsg.sethw sailing 15");
            string output = TheGame.Run("nsg.buy cl1", "nsg.tree clubs");

            // 15 + 15 levels / 10 = 3 points, one spent on cl1.
            Assert.Contains("--- Clubs --- level 15, 1 spent here, 2 available from the shared pool", output);
            Assert.Matches(@" \[ 1  \] cl1 +lv  0  .*\(1/3\)", output);
            // cl2 asks for level 10, which 15 reaches, so it is open with nothing bought.
            Assert.Matches(@" \[open\] cl2 +lv 10  .*\(0/2\)", output);
            // cl5 asks for level 25, above 15, so it is shut.
            Assert.Matches(@" \[ -- \] cl5 +lv 25  .*\(0/2\)", output);
        }

        // Tags: maxed, held ranks below a lowered level, and nodes shut by the level.
        [Fact]
        public void TreeMarksMaxedAndHeldBelowRequirement()
        {
            // 15 + 25 = 40 levels / 10 = 4 points, enough for the four buys that follow.
            TheGame.Run("nsg.sethw clubs 15", "nsg.sethw sailing 25");
            // Three buys max cl1 at 3/3 and one goes to cl2. Lowering clubs to 5 then puts cl2's
            // level-10 requirement above the mark.
            string output = TheGame.Run("nsg.buy cl1", "nsg.buy cl1", "nsg.buy cl1", "nsg.buy cl2",
                                        "nsg.sethw clubs 5", "nsg.tree clubs");

            // The header still counts all four ranks, including the one held below its
            // requirement.
            Assert.Contains("--- Clubs --- level 5, 4 spent here", output);
            Assert.Matches(@" \[MAX\] cl1 .*\(3/3\)\r?\n", output);
            Assert.Matches(@" \[ 1  \] cl2 .*\(1/2\)  \(held below requirement, still applying\)", output);
            // cl3 has no ranks, so it carries no held tag and its line ends right after the count.
            Assert.Matches(@" \[ -- \] cl3 .*\(0/2\)\r?\n", output);
        }

        // Job 6
        [Fact]
        public void BuySpendsOnePointOnOneRank()
        {
            TheGame.Run("nsg.sethw spears 10");

            string output = TheGame.Run("nsg.buy sp1", "nsg.tree spears");

            // 10 levels / 10 = 1 point, now spent.
            Assert.Matches(@"\n\S.* rank 1: \S", output);
            Assert.Contains("--- Spears --- level 10, 1 spent here, 0 available from the shared pool", output);
            Assert.Matches(@" \[ 1  \] sp1 .*\(1/", output);
        }

        // Job 7
        [Fact]
        public void RefundTakesOneRankAndCascadesDownstream()
        {
            // 10 + 20 = 30 levels / 10 = 3 points for the three buys, and two respec points to pay
            // for the refunds.
            TheGame.Run("nsg.sethw spears 10", "nsg.sethw sailing 20", "nsg.rp 2");
            TheGame.Run("nsg.buy sp1", "nsg.buy sp1", "nsg.buy sp2");
            // Each refund is expected to cost one respec point unless FreeRespec is on.
            int cost = ModConfig.FreeRespec.Value ? 0 : 1;
            string sp1 = PerkDatabase.Node("sp1").Name;

            // The first refund only lowers sp1 from 2 to 1, so sp2 still depends on a held rank
            // and nothing cascades.
            Assert.Contains($"Refunded one rank of {sp1}.", TheGame.Run("nsg.refund sp1"));
            Assert.Equal(1, State.GetRank("sp1"));
            // The second refund takes sp1 to zero, and sp2's single rank goes with it.
            Assert.Contains($"Refunded one rank of {sp1}, plus 1 downstream rank that depended on it.", TheGame.Run("nsg.refund sp1"));
            Assert.Equal(0, State.GetRank("sp2"));
            // Two refunds at cost 1 leave 2 - 2 = 0 points, or 2 when free. The cascaded rank
            // costs nothing extra.
            Assert.Equal(2 - 2 * cost, State.RespecPoints);
            // A refund with no ranks is blocked rather than going negative.
            Assert.Contains($"Blocked: {sp1} has no ranks to refund.", TheGame.Run("nsg.refund sp1"));
        }

        // Job 8
        [Fact]
        public void ClearRefundsAWholeTreeForFree()
        {
            // 10 + 20 = 30 levels / 10 = 3 points, all spent on the three ranks below.
            TheGame.Run("nsg.sethw polearms 10", "nsg.sethw sailing 20");
            TheGame.Run("nsg.buy pa1", "nsg.buy pa1", "nsg.buy pa2");

            Assert.Contains("Cleared 3 rank(s) from Polearms.", TheGame.Run("nsg.clear polearms"));
            Assert.Contains("--- Polearms --- level 10, 0 spent here, 3 available from the shared pool", TheGame.Run("nsg.tree polearms"));
            // No respec points were granted and none went below zero, so clearing spends none.
            Assert.Equal(0, State.RespecPoints);
            // Clearing an empty tree reports zero ranks instead of blocking.
            Assert.Contains("Cleared 0 rank(s) from Polearms.", TheGame.Run("nsg.clear polearms"));
        }

        // Prestige refusals: below level 100, a sector, the cap (job 9's own test is Job38 in Progression).
        [Fact]
        public void PrestigeIsRefusedBelowHundredForSectorsAndAtTheCap()
        {
            // The live level is set directly, one under the prestige gate.
            TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Bows, 99f);
            Assert.Contains("Blocked: Bows must be at level 100 to prestige; it is at 99.", TheGame.Run("nsg.prestige bows"));
            Assert.Contains("Blocked: Sectors cannot be prestiged directly", TheGame.Run("nsg.prestige homestead"));

            // With the level still at 99, the cap refusal still wins, so the cap is checked before
            // the level. The Clean reset restores the setting afterwards.
            ModConfig.PrestigeCap.Value = 0;
            Assert.Contains("Blocked: Bows is at the prestige cap (0).", TheGame.Run("nsg.prestige bows"));
        }

        // Job 10
        [Fact]
        public void RpGrantsRespecPointsAndPrintsTheTotal()
        {
            Assert.Contains("Respec points: 3", TheGame.Run("nsg.rp 3"));
            Assert.Equal(3, State.RespecPoints);
        }

        // Without a number (or with one that does not parse) the per-item amount is granted; nothing below one.
        [Fact]
        public void RpFallsBackToThePerItemAmountAndIgnoresNonPositive()
        {
            // Read from the setting so the sums hold for whatever the per-item amount is.
            int each = ModConfig.RespecPointsPerItem.Value;
            int before = State.RespecPoints;
            Assert.Contains($"Respec points: {before + each}", TheGame.Run("nsg.rp"));
            // "lots" does not parse, so it falls back to the same per-item grant, making before +
            // 2 × each.
            Assert.Contains($"Respec points: {before + 2 * each}", TheGame.Run("nsg.rp lots"));
            // A non-positive amount grants nothing, so the total stays at before + 2 × each.
            Assert.Contains($"Respec points: {before + 2 * each}", TheGame.Run("nsg.rp -4"));
            Assert.Equal(before + 2 * each, State.RespecPoints);
        }

        // Job 11
        [Fact]
        public void SethwSetsTheMarkAndRecomputesThePool()
        {
            // The key is typed capitalised but stored and looked up as "knives".
            string output = TheGame.Run("nsg.sethw Knives 40");

            Assert.Equal(40f, State.GetHighWater("knives"));
            // 40 / 10 = 4 points, all open because none are spent.
            Assert.Contains("Knives high-water 40 -> 4 points (4 open).", output);

            // It overwrites, so it lowers a mark too; a key with no tree is stored without points.
            TheGame.Run("nsg.sethw knives 12.5");
            // The fraction is kept as given, and the lower value replaces the higher one.
            Assert.Equal(12.5f, State.GetHighWater("knives"));
            // The unknown key is lower-cased, stored, and yields no points.
            Assert.Contains("High-water for 'nosuchskill' set to 7. No tree by that key, so no points.", TheGame.Run("nsg.sethw NoSuchSkill 7"));
            Assert.Equal(7f, State.GetHighWater("nosuchskill"));
        }

        // Job 12
        [Fact]
        public void ReloadRereadsPerksJsonFromTheConfigFolder()
        {
            string path = Path.Combine(Plugin.ConfigDirectory, "perks.json");
            string original = File.ReadAllText(path);
            // Stub trees are not in the file, so the expected count after reload adds them to the
            // file's own trees.
            int generated = 0;
            foreach (PerkTree tree in PerkDatabase.Trees.Values)
                if (tree.Kind == TreeKind.Stub) generated++;
            TheGame.Run("nsg.sethw pickaxes 30"); // a generated tree's skill counts toward the pool
            // Captured before the edit, so it can be compared with the status printed after the
            // reload.
            string status = TheGame.Run("nsg.status");
            try
            {
                // A new name, and a level requirement the fingerprint covers.
                File.WriteAllText(path, original.Replace("\"name\": \"Clubs\"", "\"name\": \"Cudgels\"")
                    .Replace("\"id\": \"cl1\",", "\"id\": \"cl1\", \"requiresLevel\": 5,"));
                // One call runs the reload and then reads the views, so they reflect the edited
                // file.
                string output = TheGame.Run("nsg.reload", "nsg.tree clubs", "nsg.status", "nsg.tree pickaxes", "nsg.fingerprint");
                // Counted from the unedited file, because the edit adds no trees.
                int authored = Util.Json.Obj(Util.Json.Get(Util.Json.Parse(original), "trees")).Count;
                Assert.Contains($"Reloaded: {authored + generated} trees.", output);
                Assert.Contains("--- Cudgels ---", output);
                // As a fresh start has them: the generated trees, and the pool they count toward.
                Assert.Contains(status, output);
                Assert.Contains("--- Pickaxes ---", output);

                // A cut-off file, and one with no trees, load nothing.
                foreach (string broken in new[] { "{ \"trees\": ", "{ \"economy\": { \"pointInterval\": 5 } }" })
                {
                    // Each broken file has to fail and leave the database unloaded, not
                    // half-loaded.
                    File.WriteAllText(path, broken);
                    Assert.Contains("Reload failed - see the BepInEx log.", TheGame.Run("nsg.reload"));
                    Assert.False(PerkDatabase.Loaded);
                }
            }
            finally
            {
                // Writing the file back and reloading leaves the original database for the checks
                // below and for later tests.
                File.WriteAllText(path, original);
                TheGame.Run("nsg.reload");
            }
            Assert.Contains("These agree.", TheGame.Run("nsg.fingerprint"));
            Assert.True(PerkDatabase.Loaded);
            // Confirms the renamed tree is back under its authored name.
            Assert.Equal("Clubs", PerkDatabase.Tree("clubs").Name);
        }

        // Every command that takes an argument prints its usage without one and a not-found line for a wrong one.
        [Fact]
        public void CommandsAnswerMissingAndUnknownArguments()
        {
            // nsg.sethw is typed once with no arguments and once with only a key, and each prints
            // its usage.
            string output = TheGame.Run("nsg.tree", "nsg.buy", "nsg.refund", "nsg.clear", "nsg.prestige", "nsg.sethw", "nsg.sethw knives");
            Assert.Contains("nsg.tree <key> - every node in a tree with its current state.", output);
            Assert.Contains("nsg.buy <perkId> - spend a point on one rank.", output);
            Assert.Contains("nsg.refund <perkId> - refund one rank, cascading anything downstream.", output);
            Assert.Contains("nsg.clear <treeKey> - refund a whole tree for free.", output);
            Assert.Contains("nsg.prestige <treeKey> - at level 100, reset the live skill for permanent bonuses.", output);
            // Counting from the start of a line gives exactly the two nsg.sethw usage lines.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(output, "\nnsg.sethw <skillKey> <level> - set a high-water mark for testing.").Count);

            // Each argument names nothing that exists, except the last, whose level is not a
            // number.
            output = TheGame.Run("nsg.tree zzz", "nsg.buy zz1", "nsg.refund zz2", "nsg.clear zz3", "nsg.prestige zz4", "nsg.sethw knives lots");
            Assert.Contains("No tree 'zzz'. Try nsg.trees.", output);
            Assert.Contains("No perk 'zz1'.", output);
            Assert.Contains("No perk 'zz2'.", output);
            Assert.Contains("No tree 'zz3'.", output);
            Assert.Contains("No tree 'zz4'.", output);
            Assert.Contains("'lots' is not a number.", output);

        }
    }
}
