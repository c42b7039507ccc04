/*
 * Runs the mod's console commands through TheGame.Run and checks each report against values read
 * directly from the mod's state, config and Harmony's patch list. Most checks rebuild the expected
 * line with the same padding and wording the command prints, so any change to a report's layout
 * fails here. Tests that change skill levels, styles, config values or safe mode put them back in
 * finally. Several checks divide a Count result by two, because the tests expect each such line to
 * appear twice in the captured output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using Seldenor.Config;
using Seldenor.Content;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Effects;
using Seldenor.Emotes;
using Seldenor.Kitchen;
using Seldenor.Martial;
using Seldenor.Safety;
using Seldenor.Styles;
using Xunit;

namespace Seldenor.Tests.Commands
{
    /// <summary>Jobs 14 to 31: the console commands, typed as a user would, checked against the state they report.</summary>
    [CleanGame]
    public class CommandJobsTests
    {
        /// <summary>
        /// Counts non-overlapping ordinal matches by resuming the search after each one, so "aaaa"
        /// holds "aa" twice, not three times.
        /// </summary>
        private static int Count(string text, string part)
        {
            int n = 0;
            for (int at = text.IndexOf(part, StringComparison.Ordinal); at >= 0; at = text.IndexOf(part, at + part.Length, StringComparison.Ordinal)) n++;
            return n;
        }

        // ---------------------------------------------------------------- one test per job

        [Fact]
        public void Job14_StyleSetsAndListsTheProfileForTheLevel()
        {
            Player player = TheGame.Player;
            // The old level is kept so finally can put it back, together with the balanced style.
            float before = player.GetSkills().GetSkillLevel(Skills.SkillType.Swords);
            try
            {
                player.GetSkills().SetSkillLevel(Skills.SkillType.Swords, 50f);
                string output = TheGame.Run("nsg.style swords wide", "nsg.style");

                // Wide at level 50: 1 - 0.18 * 0.5 primary, 0.55 * 0.5 splash over 1.2 + 2.3 * 0.5 m.
                Assert.Contains("swords is now fought Wide.", output);
                // The report shows 0.275 as 0.28 and 2.35 m as 2.4m.
                Assert.Contains("  swords      Wide      lv 50   0.91x primary, 0.28x to 2.4m", output);
            }
            finally
            {
                TheGame.Run("nsg.style swords balanced");
                player.GetSkills().SetSkillLevel(Skills.SkillType.Swords, before);
            }
        }

        [Fact]
        public void Job15_TriggersCountsAHit()
        {
            TheGame.Run("spawn Boar");
            // Spawning a boar and hitting guarantees at least one Hit trigger before the report is
            // taken.
            string output = TheGame.Run("hit", "nsg.triggers");

            int hits = TriggerBus.CountOf(TriggerKind.Hit);
            Assert.True(hits > 0);
            // The kind is left-aligned in 14 columns and the count right-aligned in 4.
            Assert.Contains($"  {TriggerKind.Hit,-14} {hits,4}x   last", output);
            // The silent list is every trigger kind still at zero, in enum order, joined by
            // commas.
            var silent = Enum.GetValues(typeof(TriggerKind)).Cast<TriggerKind>().Where(k => TriggerBus.CountOf(k) == 0).Select(k => k.ToString());
            Assert.Contains("silent: " + string.Join(", ", silent), output);
            Assert.Contains("yield bonus items granted this session: " + Seldenor.Progression.Yields.GrantedThisSession, output);
        }

        [Fact]
        public void Job16_PatchesFiltersTheHarmonyMap()
        {
            string output = TheGame.Run("nsg.patches Player");

            var methods = Harmony.GetAllPatchedMethods().ToList();
            // The filter matches a case-insensitive substring of the declaring type's full name
            // joined to the method name.
            int matching = methods.Count(m => (m.DeclaringType.FullName + "." + m.Name).IndexOf("Player", StringComparison.OrdinalIgnoreCase) >= 0);
            Assert.True(matching > 0);
            Assert.Contains($"{matching} of {methods.Count} patched method(s) match 'Player'.", output);
            Assert.Contains("Player.Update - postfix: brasarex.seldenor (this mod)", output);
            // The written patch map has one line per patched method plus one more.
            Assert.Equal(methods.Count + 1, File.ReadAllLines(Path.Combine(Plugin.ConfigDirectory, "patchmap.txt")).Length);
        }

        [Fact]
        public void Job17_EffectsFiltersTheGamesStatusEffects()
        {
            string output = TheGame.Run("nsg.effects poison");

            List<string> names = Afflictions.KnownNames();
            List<string> hits = names.Where(n => n.ToLowerInvariant().Contains("poison")).ToList();
            Assert.NotEmpty(hits);
            // Each matching effect is printed on its own line, indented two spaces; the match
            // ignores case.
            foreach (string name in hits) Assert.Contains("  " + name + Environment.NewLine, output);
            Assert.Contains($"{hits.Count} of {names.Count} match 'poison'.", output);
        }

        [Fact]
        public void Job18_FingerprintComparesOursWithTheServers()
        {
            // Ours as the start's log line gives it: "<nodes>n/<trees>t/<hash>".
            string ours = TheGame.Fingerprint(TheGame.StartOutput);

            // Before any join, the server side shows the same fingerprint as ours.
            string output = TheGame.Run("nsg.fingerprint");
            Assert.Contains("yours:  " + ours, output);
            Assert.Contains("server: " + ours, output);
            Assert.Contains("These agree.", output);

            // The same database read where numbers are written with a decimal comma.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Reloading under a culture that writes a decimal comma must yield the same
            // fingerprint; the old culture is restored even if the run throws.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { output = TheGame.Run("nsg.reload", "nsg.fingerprint"); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
            Assert.Contains("yours:  " + ours, output);

            // Servers whose settings hold another fingerprint, and none.
            string[] servers = new[] { "0n/0t/deadbeef", "" }.Select(f =>
            {
                // Each fake server is a temp directory whose config file holds only the
                // DatabaseFingerprint setting; the second one holds an empty value.
                string dir = Path.Combine(Path.GetTempPath(), "seldenor-server-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(dir, "config"));
                File.WriteAllText(Path.Combine(dir, "config", "brasarex.seldenor.cfg"), "[Content]\nDatabaseFingerprint = " + f + "\n");
                return dir;
            }).ToArray();

            output = TheGame.Run("join " + servers[0], "nsg.fingerprint", "nsg.check");
            // "0n/0t/deadbeef" is read back as 0 nodes across 0 trees, with the hash in
            // parentheses.
            Assert.Contains("server: 0 nodes across 0 trees (deadbeef)", output);
            Assert.Contains("These DISAGREE.", output);
            Assert.Contains("  database   MISMATCH server has 0 nodes across 0 trees (deadbeef), you have " + ours, output);

            output = TheGame.Run("join " + servers[1], "nsg.fingerprint", "nsg.check");
            // An empty setting counts as nothing received, and the database check then passes.
            Assert.Contains("server: nothing received.", output);
            Assert.Contains("  database   OK      " + ours, output);
        }

        [Fact]
        public void Job19_CheckCountsTheDatabaseAndTheEmotes()
        {
            string before = TheGame.Run("nsg.trees", "nsg.check");
            string output = TheGame.Run("rawr", "nsg.check");

            // The database row counts what nsg.trees lists; the emotes row counts the rawr just performed.
            MatchCollection trees = Regex.Matches(before, @"\n\S+ +\w+ +(\d+) nodes / ");
            int nodes = trees.Cast<Match>().Sum(m => int.Parse(m.Groups[1].Value));
            Assert.Contains($"  database   {trees.Count} tree(s), {nodes} node(s), ", output);
            // The performed count is read before the rawr, so the later report must show one more.
            int performed = int.Parse(Regex.Match(before, @"  emotes     done +\d+ +- +(\d+) performed").Groups[1].Value);
            Assert.Matches($@"  emotes     done +\d+ +- +{performed + 1} performed this session", output);

            // The rows' hints name Long Shot and Venom Work: bought, each counts in its row, and its shot or hit fires it.
            Tests.Combat.Fight.Clean();
            Tests.Combat.Fight.Take("bows", 10, "bw1");
            // Skill 100 makes kn5 available; Venom Work is the second afflict perk counted in its
            // row.
            Tests.Combat.Fight.Take("knives", 100, "kn5"); // after Cold Steel, which chills only the wounded
            output = TheGame.Run("nsg.check");
            // The status column may read quiet or FIRED depending on earlier tests, but the bought
            // counts must be 1 and 2.
            Assert.Matches(@"  flight     (quiet |FIRED) +\d+     1   ", output);
            Assert.Matches(@"  afflict    (quiet |FIRED) +\d+     2   ", output);
            // The session counters are read before the knife hit and the bow shot, so each "so
            // far" must be exactly one higher.
            int shots = Seldenor.Combat.Projectiles.ShotsShapedThisSession, applied = Afflictions.AppliedThisSession;
            TheGame.Run("spawn Troll", "spawn KnifeCopper", "equip KnifeCopper", "hit", "spawn Bow", "equip Bow", "hit");
            output = TheGame.Run("nsg.check");
            Assert.Matches(@"  flight     FIRED +\d+     1   " + (shots + 1) + " so far", output);
            Assert.Matches(@"  afflict    FIRED +\d+     2   " + (applied + 1) + " so far", output);
        }

        [Fact]
        public void Job20_EmoteListsAndPerformsWithAnotherAnimation()
        {
            string list = TheGame.Run("nsg.emote");
            Assert.Contains("  rawr       RAWR.  (rides 'roar', heard 28m away)", list);

            // Another animation this once; the emote itself keeps riding its roar.
            Assert.Contains("emotes: cheer", TheGame.Run("nsg.emote rawr cheer"));
            Assert.Contains("emotes: roar", TheGame.Run("rawr"));
        }

        [Fact]
        public void Job21_RawrRunsFromTheConsoleItsOwnCommandAndTheChat()
        {
            string output = TheGame.Run("rawr", "rawr loud", "chat /rawr", "chat /rawr loud");

            // The console, the command with an argument and both chat forms must each perform the
            // emote once.
            Assert.Equal(4, Count(output, "emotes: roar"));
            Assert.DoesNotContain("Unknown command", output);
            Assert.DoesNotContain("not allowed", output);
        }

        [Fact]
        public void Job22_PiesListsTheMatchingPlannedPies()
        {
            string output = TheGame.Run("nsg.pies turnip");

            // Pies match on their display name, ignoring case.
            List<PieRecipe> matching = Pies.Recipes.Where(r => r.DisplayName.ToLowerInvariant().Contains("turnip")).ToList();
            Assert.NotEmpty(matching);
            foreach (PieRecipe r in matching) Assert.Contains("  " + r.Describe(), output);
            // Each matching pie accounts for two occurrences of " Pie [" in the output.
            Assert.Equal(matching.Count, Count(output, " Pie [") / 2);
            Assert.Contains($"{Pies.Count} pie(s) planned from what this modlist has. Baking is " + (ModConfig.PiesEnabled.Value ? "ON" : "OFF"), output);
        }

        [Fact]
        public void Job23_BakeryWalksItsStagesWhenOn()
        {
            bool was = ModConfig.BakeryEnabled.Value;
            try
            {
                ModConfig.BakeryEnabled.Value = true;
                string output = TheGame.Run("nsg.bakery");

                // Found mirrors the report's own yes/NO wording.
                string Found(bool ok) => ok ? "yes" : "NO";
                bool counter = ZNetScene.instance.GetPrefab("nsg_bakery_counter") != null;
                bool pie = ZNetScene.instance.GetPrefab("nsg_raspberry_pie") != null;
                // The counter source is looked up among ZNetScene prefabs and the pie source among
                // ObjectDB item prefabs.
                Assert.Contains($"     counter from '{ModConfig.BakeryCounterSource.Value}'   " + Found(ZNetScene.instance.GetPrefab(ModConfig.BakeryCounterSource.Value) != null), output);
                Assert.Contains($"     pie from     '{ModConfig.BakeryPieSource.Value}'   " + Found(ObjectDB.instance.GetItemPrefab(ModConfig.BakeryPieSource.Value) != null), output);
                Assert.Contains("     ZNetScene knows nsg_bakery_counter   " + Found(counter), output);
                Assert.Contains("     ZNetScene knows nsg_raspberry_pie    " + Found(pie), output);
                // The summary line passes only when both clones are registered.
                Assert.Contains(counter && pie ? "Prefab creation works." : "Prefab creation did NOT work.", output);
            }
            finally
            {
                ModConfig.BakeryEnabled.Value = was;
            }
        }

        [Fact]
        public void Job24_ForgeCountsWhatWasMadeAndListsItAll()
        {
            string output = TheGame.Run("nsg.forge all");

            Assert.Contains($"  {PrefabForge.Count} prefab(s) made this session.", output);
            Assert.Contains($"    items    {PrefabForge.AllItems.Count()}", output);
            Assert.Contains($"    recipes  {PrefabForge.AllRecipes.Count()}", output);
            foreach (string tool in PrefabForge.PieceTools)
                Assert.Contains($"    pieces   {PrefabForge.PiecesFor(tool).Count()} on the {tool.ToLowerInvariant()}", output);
            Assert.True(PrefabForge.Count > 0);
            foreach (string name in PrefabForge.Names) Assert.Contains("      " + name + Environment.NewLine, output);
        }

        [Fact]
        public void Job25_CropsReportEachCrop()
        {
            string output = TheGame.Run("nsg.crops");

            Assert.Contains($"  {Crops.BuiltCount} of {CropLibrary.All.Count} crop(s) built.", output);
            foreach (CropDef crop in CropLibrary.All)
                Assert.Contains(string.Format("  {0,-12} ", crop.Display) + (Crops.RefusedKeys.ContainsKey(crop.Key) ? "NO" : PrefabForge.Has(crop.ItemName) ? "ok     " + crop.SaplingSource : "-"), output);
        }

        [Fact]
        public void Job26_ArsenalReportsEachPiece()
        {
            string output = TheGame.Run("nsg.arsenal");

            Assert.Contains($"  {Arsenal.BuiltCount} of {ArsenalLibrary.All.Count} piece(s) built.", output);
            foreach (ArsenalDef def in ArsenalLibrary.All)
                Assert.Contains(string.Format("  {0,-22} ", def.Display) + (Arsenal.RefusedKeys.ContainsKey(def.Key) ? "NO" : PrefabForge.Has(def.Name) ? "ok    from " + def.Source : "-"), output);
            Assert.Contains($"  boots      {ClownBoots.Drawn} creature(s) drawn", output);
        }

        [Fact]
        public void Job27_PantryReportsEachItemAndTheChains()
        {
            string output = TheGame.Run("nsg.pantry");

            Assert.Contains($"  {Pantry.BuiltCount} of {PantryLibrary.All.Count} item(s) built.", output);
            foreach (PantryDef def in PantryLibrary.All)
                Assert.Contains($"  {def.Display,-16} " + (Pantry.RefusedKeys.ContainsKey(def.Key) ? "NO" : PrefabForge.Has(def.Name) ? "ok" : "-"), output);
            Assert.Contains($"  chains     {Conversions.Added} added to stations", output);
        }

        [Fact]
        public void Job28_StationsCountTheirTiers()
        {
            string output = TheGame.Run("nsg.stations");

            // The buildable total is every station definition times every tier.
            Assert.Contains($"  {Stations.BuiltCount} of {AutoStationLibrary.All.Count * StationTiers.Count} buildable(s) made.", output);
            foreach (AutoStationDef def in AutoStationLibrary.All)
            {
                // Tiers are counted by asking the forge for each tier's name, then printed over a
                // fixed 4.
                int tiers = Enum.GetValues(typeof(StationTier)).Cast<StationTier>().Count(t => PrefabForge.Has(def.NameFor(t)));
                Assert.Contains($"  {def.Display,-16} {tiers}/4 tiers", output);
            }
            Assert.Contains($"  adopted    {Stations.AdoptedChains} conversion(s)", output);
            Assert.Contains($"  cycles     {AutoStation.CyclesThisSession} batch(es)", output);
        }

        [Fact]
        public void Job29_SmokeReportsTheHookAndEachMeat()
        {
            string output = TheGame.Run("nsg.smoke");

            Assert.Contains("  hook       " + (SmokeHook.HookBuilt ? "built" : "NOT built"), output);
            Assert.Contains($"  {Jerky.Count} meat(s) can be hung:", output);
            foreach (PieIngredient meat in Jerky.All)
                Assert.Contains($"    {(PrefabForge.Has(Jerky.NameFor(meat)) ? "ok " : "-  ")} {Jerky.DisplayFor(meat),-22} from {meat.DisplayName}", output);
            // The footer reads either "Nothing was left out." or the count of skipped meats.
            Assert.Contains(Jerky.SkippedMeats.Count == 0 ? "  Nothing was left out." : $"  {Jerky.SkippedMeats.Count} left out:", output);
        }

        [Fact]
        public void Job30_FryerListsTheMatchingFoodsAndTheSkipped()
        {
            string output = TheGame.Run("nsg.fryer turnip", "nsg.fryer skipped");

            // Foods match on either their display name or their source name.
            List<FryResult> matching = Fryer.Results.Where(r => r.DisplayName.ToLowerInvariant().Contains("turnip") || r.SourceName.ToLowerInvariant().Contains("turnip")).ToList();
            Assert.NotEmpty(matching);
            foreach (FryResult r in matching) Assert.Contains("  " + r.Describe(), output);
            Assert.Contains($"  {Fryer.BuiltCount} of {Fryer.Count} made", output);
            Assert.Contains($"{matching.Count} of {Fryer.Count} shown.", output);
            Assert.Contains($"{Fryer.SkippedCount} food(s) left out:", output);
        }

        [Fact]
        public void Job31_MartialShowsTheGripsArtAndEveryBeat()
        {
            Player player = TheGame.Player;
            TheGame.Run("spawn SwordBronze");
            // The sword is matched by either its shared name or its drop prefab name.
            ItemDrop.ItemData sword = player.GetInventory().GetAllItems().Last(i => i.m_shared.m_name == "SwordBronze" || (i.m_dropPrefab != null && i.m_dropPrefab.name == "SwordBronze"));
            try
            {
                Assert.True(player.EquipItem(sword));
                string output = TheGame.Run("nsg.martial all");

                Grip grip = Grips.Of(player);
                // Holding the sword must give a grip other than Empty, so one kata can be marked
                // as the player's.
                Assert.NotEqual(Grip.Empty, grip);
                Assert.Contains("  grip        " + Grips.Describe(grip), output);
                foreach (Kata kata in KataLibrary.All)
                {
                    // A kata with no required perk is shown as free.
                    string line = $"    {kata.Name} ({Grips.Describe(kata.Grip)}, {kata.Length} beats, {(string.IsNullOrEmpty(kata.RequiresPerk) ? "free" : "needs " + kata.RequiresPerk)})";
                    // Only katas whose grip equals the player's carry the " <- yours" marker.
                    Assert.Contains(line + (kata.Grip == grip ? " <- yours" : string.Empty) + Environment.NewLine, output);
                    foreach (KataStep step in kata.Steps) Assert.Contains("        " + step.Describe(), output);
                }
            }
            finally
            {
                // The sword is unequipped before it is removed from the inventory.
                player.UnequipItem(sword);
                player.GetInventory().RemoveItem(sword);
            }
        }

        // ---------------------------------------------------------------- the rules they rest on

        [Fact]
        public void WrongArgumentsGetUsageOrNotFound()
        {
            // The current style is saved so the test can show the bad arguments left it unchanged.
            AttackStyle before = PerkState.Current.GetStyle("swords");
            string style = TheGame.Run("nsg.style sword zz", "nsg.style swords zz", "nsg.style swords");
            Assert.Contains("'sword' has no styles. Weapon skills only.", style);
            // Only "swords zz" reaches the style check; "sword" fails earlier because it is not a
            // weapon skill.
            Assert.Equal(1, Count(style, "'zz' is not a style. Use wide, narrow or balanced." + Environment.NewLine) / 2);
            Assert.Contains("Attack styles - they grow more pronounced", style);
            Assert.Equal(before, PerkState.Current.GetStyle("swords"));

            int total = Harmony.GetAllPatchedMethods().Count();
            // Even with no matches, the totals line is still printed.
            Assert.Contains($"0 of {total} patched method(s) match 'zzzz'.", TheGame.Run("nsg.patches zzzz"));
            Assert.Contains($"0 of {Afflictions.KnownNames().Count} match 'zzzz'.", TheGame.Run("nsg.effects zzzz"));
            Assert.Contains("No emote called 'zzzz'. Run nsg.emote with no name for the list.", TheGame.Run("nsg.emote zzzz"));

            string pies = TheGame.Run("nsg.pies zzzz");
            Assert.DoesNotContain(" Pie [", pies);
            Assert.Contains($"{Pies.Count} pie(s) planned", pies);

            string forge = TheGame.Run("nsg.forge zzzz");
            Assert.Contains("    (nsg.forge all to list them)", forge);
            // Without "all", the forge prints a hint instead of its names.
            Assert.DoesNotContain("      " + PrefabForge.Names.First() + Environment.NewLine, forge);

            Assert.Contains($"0 of {Fryer.Count} shown.", TheGame.Run("nsg.fryer zzzz"));

            string martial = TheGame.Run("nsg.martial zzzz");
            Assert.Contains("  nsg.martial all to see every beat.", martial);
            // Without "all", no beat is printed.
            Assert.DoesNotContain(KataLibrary.All.First().Steps[0].Describe(), martial);
        }

        [Fact]
        public void ChatRunsOnlyWhatItAllowsAndSaysTheRest()
        {
            int before = Emotes.Emotes.PerformedThisSession;
            string output = TheGame.Run("chat /nsg.status", "chat rawr");

            // A slash command outside the chat's allowed set is refused by name.
            Assert.Contains("Command nsg.status is not allowed here", output);
            Assert.Contains(TheGame.Player.GetPlayerName() + ": rawr", output);
            // Plain chat text is spoken, not performed, so the emote count stays put.
            Assert.Equal(before, Emotes.Emotes.PerformedThisSession);
        }

        [Fact]
        public void ContentReportsStopWithTheReasonsInSafeModeAndBakeryWhenOff()
        {
            bool was = ModConfig.BakeryEnabled.Value;
            TheGame.Run();
            // The test must start outside safe mode, or the tripped reason below would not be its
            // own.
            Assert.False(SafeMode.Active);
            try
            {
                ModConfig.BakeryEnabled.Value = false;
                Assert.Contains("  OFF. Set Content.Bakery = true and restart.", TheGame.Run("nsg.bakery"));

                ModConfig.BakeryEnabled.Value = true;
                // Once tripped, each of the seven reports prints the reason in place of its body.
                SafeMode.Trip("a test reason");
                string output = TheGame.Run("nsg.forge", "nsg.crops", "nsg.arsenal", "nsg.pantry", "nsg.stations", "nsg.smoke", "nsg.bakery");
                Assert.Equal(7, Count(output, "    a test reason" + Environment.NewLine) / 2);
                Assert.DoesNotContain("prefab(s) made this session", output);
                Assert.DoesNotContain("crop(s) built", output);
                Assert.DoesNotContain("1. clone sources", output);
            }
            finally
            {
                // Safe mode is reset before the bakery setting is restored.
                SafeMode.ResetForTests();
                ModConfig.BakeryEnabled.Value = was;
            }
        }
    }
}
