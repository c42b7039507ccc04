/*
 * Drives progression through the plug-in's console commands and checks the printed text and live
 * state. It covers high-water marks and earned points, generated stub trees, registration of the
 * custom skills, perk effects on regen, kill healing and tree yields, prestige, and the perk
 * database fingerprint shared with a server. Most tests first call Fight.Clean and buy perks
 * through Fight.Buy. Those that change health, perks.json or the loaded database set them back at
 * the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Effects;
using Seldenor.Progression;
using Seldenor.Util;
using Xunit;

namespace Seldenor.Tests.Progression
{
    /// <summary>Jobs 32 to 39, one test each, through the plug-in as the host starts it.</summary>
    [CleanGame]
    public class ProgressionJobsTests
    {
        [Fact]
        public void Job32_LevelUpRaisesTheHighWaterMarkAndGrantsPoints()
        {
            Tests.Combat.Fight.Clean();
            PerkState state = PerkState.Current;
            // The skill level and its high-water mark are both set to 20, so the combined total
            // taken next counts swords at 20.
            TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Swords, 20f);
            TheGame.Run("nsg.sethw swords 20");
            // Taken before the raise, so the points earned by the raise can be worked out from it.
            float combined = PointMath.CombinedLevels(state);
            int interval = PerkDatabase.PointInterval;

            string printed = TheGame.Run("raiseskill Swords 2000");

            float level = Tests.Combat.Fight.Skill(Skills.SkillType.Swords).m_level;
            Assert.True(level >= 30f, printed);
            Assert.Equal(level, state.GetHighWater("swords"));
            // Swords' 20 inside the combined total is swapped for the new level. For example,
            // combined 100, level 31 and interval 10 give floor(111/10) - floor(100/10) = 11 - 10
            // = 1.
            int gained = (int)Math.Floor((combined - 20f + level) / interval) - (int)Math.Floor(combined / interval);
            Assert.True(gained >= 1);
            // One centre message per level-up that earned points, each naming what it earned.
            var shown = System.Text.RegularExpressions.Regex.Matches(printed, @"\[Center\] (\d+) perk points? - spend anywhere");
            Assert.NotEmpty(shown);
            // The messages together must account for every point gained, no more and no fewer.
            Assert.Equal(gained, shown.Sum(m => int.Parse(m.Groups[1].Value)));
        }

        [Fact]
        public void Job33_EverySkillWithoutAnAuthoredTreeGetsAGeneratedOne()
        {
            TheGame.Run();
            // Every skill the player has must resolve to a tree through its SkillKeys key,
            // authored or generated.
            foreach (Skills.SkillDef def in TheGame.Player.GetSkills().m_skills)
            {
                Assert.NotNull(PerkDatabase.Tree(SkillKeys.Key(def.m_skill)));
            }
            PerkTree fishing = PerkDatabase.Tree("fishing");
            Assert.Equal(TreeKind.Stub, fishing.Kind);
            Assert.Equal(Skills.SkillType.Fishing, fishing.SkillType);
            // The stub is announced in the start-up output under its display name and key.
            Assert.Contains("Generated a stub tree for 'Fishing' (fishing).", TheGame.StartOutput);

            string printed = TheGame.Run("nsg.tree fishing");
            // The tree command must print every node of the generated stub.
            foreach (PerkNode node in fishing.Nodes) Assert.Contains(node.Name, printed);
        }

        [Fact]
        public void Job34_CustomSkillsAreRegisteredAndUnarmoredRisesFromAHitTaken()
        {
            Tests.Combat.Fight.Clean();
            // TypeOf maps each custom id to its skill type, and each type must be in the player's
            // skill list.
            foreach (string id in new[] { CustomSkills.ArmorId, CustomSkills.UnarmoredId, CustomSkills.BrawlerId, CustomSkills.TorchId,
                CustomSkills.ShieldId, CustomSkills.DualWieldId, CustomSkills.IdolUsageId, CustomSkills.BrewingId, CustomSkills.HusbandryId,
                CustomSkills.AutomationistId, CustomSkills.DeepFryId, CustomSkills.SmokemasterId, CustomSkills.OneHandId,
                CustomSkills.TwoHandedId, CustomSkills.SwordAndBoardId })
            {
                Assert.Contains(TheGame.Player.GetSkills().m_skills, d => d.m_skill == CustomSkills.TypeOf(id));
            }
            // Level 0 fixes the second argument of the expected gain curve.
            TheGame.Player.GetSkills().SetSkillLevel(CustomSkills.Unarmored, 0f);

            TheGame.Run("spawn Boar", "struck Boar");

            // Compared to 4 decimal places against the curve's own value for 10 damage at level 0.
            Assert.Equal(SkillCurves.UnarmoredGain(10f, 0f), Tests.Combat.Fight.Skill(CustomSkills.Unarmored).m_accumulator, 4); // the boar's 10
        }

        [Fact]
        public void Job35_ABoughtRegenPerkRaisesHealthRegenByItsValue()
        {
            Tests.Combat.Fight.Clean();
            Player p = TheGame.Player;
            // Health is dropped to 10 so that a second of regen has room to show.
            p.SetHealth(10f);
            float before = p.GetHealth();
            TheGame.Run("wait 1");
            // The baseline regen for one second with no perk bought.
            float plain = p.GetHealth() - before;

            Tests.Combat.Fight.Buy("ck2");
            before = p.GetHealth();
            TheGame.Run("wait 1");

            // Hearty's first rank: +5% health regen.
            Assert.Equal(plain * 1.05f, p.GetHealth() - before, 3);
            // Full health is restored for the tests that follow.
            p.SetHealth(p.GetMaxHealth());
        }

        [Fact]
        public void Job36_AKillPaysOutThePerkThatListensForIt()
        {
            Tests.Combat.Fight.Clean();
            Tests.Combat.Fight.Buy("kn1");
            Player p = TheGame.Player;
            Assert.Contains("Equipped: SwordBronze", TheGame.Run("spawn SwordBronze", "equip SwordBronze"));
            p.SetHealth(20f);

            TheGame.Run("spawn Boar");
            // The boar is moved onto the player so the hit command reaches it.
            Character.GetAllCharacters().Last(c => c.name == "Boar").transform.position = p.transform.position;
            string printed = TheGame.Run("hit Boar");

            Assert.Contains("Boar died", printed);
            // Quick Blade: a kill heals 5% of the maximum.
            Assert.Equal(20f + p.GetMaxHealth() * 0.05f, p.GetHealth(), 3);
            p.SetHealth(p.GetMaxHealth());
        }

        [Fact]
        public void Job37_ATreeFelledWithGoodTimberGivesExtraLogs()
        {
            Tests.Combat.Fight.Clean();
            Tests.Combat.Fight.Buy("lt11");
            // Buying twice takes the second rank, which the next assert reads as a 20% tree yield.
            Tests.Combat.Fight.Buy("lt11");
            Assert.Equal(20f, EffectAggregator.Pct(EffectKind.YieldTreePct)); // Good Timber's second rank
            // Axes at 0 keeps the chop at the figure the note on the next line relies on.
            TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Axes, 0f);
            TheGame.Run("spawn Battleaxe", "equip Battleaxe", "spawn Beech1"); // 60 chop fells the 60-health beech
            // The session's granted count before the hit. The difference after it is the extra
            // logs.
            int granted = Yields.GrantedThisSession;

            string printed = TheGame.Run("hit");

            // The beech drops 10 wood; each log has the chance of one more.
            int extra = Yields.GrantedThisSession - granted;
            // The drop line must include the extra logs on top of the base 10.
            Assert.Contains($"Beech1(Clone) dropped {10 + extra} x Wood", printed);
            Assert.Equal(10 + extra, TheGame.Player.GetInventory().CountItems("Wood"));
            // Ten logs with at most one extra each give between 0 and 10 extra.
            Assert.InRange(extra, 0, 10);
        }

        // Jobs 9 (nsg.prestige) and 38: Fishing raised to 100 (10 points), one rank taken, then prestiged on the
        // default settings (2 points and 2 levels a prestige).
        [Fact]
        public void Job38_PrestigeResetsTheSkillAndLeavesAPermanentBonus()
        {
            // "wait 0.3" lets the prestige finish before Fishing is raised by 0 to print its
            // level.
            string printed = TheGame.Run("raiseskill Fishing 1000000", "nsg.buy fishing_s0", "nsg.prestige fishing", "wait 0.3",
                                         "raiseskill Fishing 0", "nsg.status");

            // The one rank taken is refunded as part of the prestige.
            Assert.Contains("Fishing prestiged to 1. 1 rank refunded, +2 points to the pool, and Fishing now counts as 2 levels higher, permanently.", printed);
            Assert.Contains("Fishing is now 2", printed);   // the skill starts over from 0, plus the bonus
            // 100 levels over 10 give 10 points, plus the 2 from prestige, which makes 12. The
            // refund leaves 0 spent.
            Assert.Contains("100 combined skill levels / 10 = 12 points, 0 spent, <12 to spend anywhere>", printed);
            Assert.Matches(@"Fishing\s+0 spent   prestige 1", printed);
        }

        [Fact]
        public void Job39_AReloadAloneAgreesWithItselfAndJoiningAServerWithAnotherPerksJsonAnnouncesTheMismatchOnce()
        {
            // Alone, the process is its own server: a reloaded file is what the server has.
            string path = Path.Combine(TheGame.DataDir, "config", "Seldenor", "perks.json");
            // The fingerprint is read from the start-up output before perks.json is touched.
            string ours = File.ReadAllText(path), mine = TheGame.Fingerprint(TheGame.StartOutput), edited;
            try
            {
                // One knives value goes from 10 to 11, which must change the fingerprint.
                File.WriteAllText(path, ours.Replace("\"values\": [10, 20, 30], \"skill\": \"knives\"", "\"values\": [11, 20, 30], \"skill\": \"knives\""));
                string alone = TheGame.Run("nsg.reload", "wait 1", "nsg.fingerprint");
                edited = TheGame.Fingerprint(alone);
                Assert.NotEqual(mine, edited);
                // Alone, the process is its own server, so the edited fingerprint is also the
                // server's and nothing is flagged.
                Assert.DoesNotContain("differs from the server's", alone);
                Assert.Contains("server: " + edited, alone);
                Assert.Contains("These agree.", alone);
            }
            finally
            {
                // The original text is written back and reloaded even if an assert failed.
                File.WriteAllText(path, ours);
                TheGame.Run("nsg.reload");
            }

            // The server's owner changed a number in perks.json and started it once.
            string server = Path.Combine(Path.GetTempPath(), "seldenor-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(server, "config", "Seldenor"));
            // A maxRank of 3 becomes 4, so the server's fingerprint differs from ours.
            File.WriteAllText(Path.Combine(server, "config", "Seldenor", "perks.json"), ours.Replace("\"maxRank\": 3", "\"maxRank\": 4"));
            // The host is started once on that folder and quit, only for the fingerprint it
            // prints.
            string theirs = TheGame.Fingerprint(Start.StartTests.RunHost(server, "quit"));
            Assert.NotEqual(mine, theirs);

            // A joined client's reload keeps the server's value, so the mismatch stands (and is announced once).
            string printed = TheGame.Run("join " + server, "wait 1", "nsg.reload", "wait 1", "nsg.fingerprint", "wait 1");
            // After joining, the reload keeps the server's value, so our fingerprint still differs
            // from the server's.
            Assert.Contains("The server has " + theirs + "; you have " + mine, printed);
            // The centre warning must appear exactly once, even across the reload and the
            // fingerprint command.
            Assert.Single(Regex.Matches(printed, Regex.Escape("[Center] Seldenor: your perk database differs from the server's.")));
            Assert.Contains("yours:  " + mine, printed);
            Assert.Contains("server: " + theirs, printed);
        }
    }
}
