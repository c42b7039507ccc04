/*
 * Tests the mod's safety layer: WorldSafety's check of forged prefabs against the scene and
 * recorded hashes, the SafeMode switch it trips, and DerivedSeal's file of derived item names and
 * hashes kept between starts. The first test feeds Verify lookups that report some prefabs missing
 * or hashing wrongly. It then checks that forging and station conversions are refused, and its
 * finally block resets both and verifies again with all-passing lookups so safe mode is off
 * afterwards. The seal tests run on temporary folders, and the last one reloads and settles the
 * real seal when it is done.
 */
using System;
using System.IO;
using Seldenor.Content;
using Seldenor.Safety;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Core
{
    [CleanGame]
    public class SafetyTests
    {
        [Fact]
        public void DisagreementsTripSafeModeAndStopForging()
        {
            TheGame.Run();
            try
            {
                // Clears any earlier safe-mode state so only this test's reasons are counted.
                SafeMode.ResetForTests();
                WorldSafety.ResetForTests();

                // Two wrong hashes, one forged prefab missing from the scene, one unforged one missing too.
                WorldSafety.Verify(
                    name => name != "nsg_salami" && name != "nsg_baguette",
                    name => name == "nsg_flour" || name == "nsg_sugar" ? 1 : name.GetStableHashCode(),
                    name => name != "nsg_baguette");

                Assert.True(SafeMode.Active);
                // Three reasons are expected: two wrong hashes and one line for failed
                // registration.
                Assert.Equal(3, SafeMode.Why.Count);
                Assert.Contains(SafeMode.Why, r => r.StartsWith("prefab 'nsg_flour' hashes to 1 but -821358617 was recorded"));
                Assert.Contains(SafeMode.Why, r => r.StartsWith("prefab 'nsg_sugar' hashes to 1 but 1094594779 was recorded"));
                Assert.Contains("1 prefab(s) failed to register: nsg_salami", SafeMode.Why);
                Assert.False(SafeMode.Allow("build a test"));
                // Forging is refused, returning null and adding no name.
                Assert.Null(PrefabForge.Make(new GameObject("nsg_test_donor"), "nsg_test_safety_clone", true));
                Assert.DoesNotContain("nsg_test_safety_clone", PrefabForge.Names);

                // A station placed now converts nothing.
                float cycle = PrefabForge.Find("nsg_station_animalhovel_iron").GetComponent<AutoStation>().SecondsPerCycle;
                // The final "put" with no item lists the station's contents.
                string placed = TheGame.Run("spawn nsg_station_animalhovel_iron", "spawn Carrot 3", "put Carrot 3", "wait 15",
                    "wait " + (cycle + 20f).ToString(System.Globalization.CultureInfo.InvariantCulture), "put");
                // The three carrots are still there after a full cycle.
                Assert.EndsWith("holds: 3 x Carrot", placed.TrimEnd());
                Assert.Contains("Safe mode: refusing to run a station's conversions.", placed);
            }
            finally
            {
                SafeMode.ResetForTests();
                WorldSafety.ResetForTests();
                // Verifies again with every prefab present and correctly hashed, which together
                // with the resets ends safe mode for later tests.
                WorldSafety.Verify(name => true, name => name.GetStableHashCode());
            }
            // Checked after the finally block, which confirms the cleanup really ended safe mode.
            Assert.False(SafeMode.Active);
        }

        // Job 57: a start seals the derived items the scene received (fried foods, jerky, pies once on);
        // a later start that no longer makes some names them, and nothing trips safe mode.
        [Fact]
        public void Job57_StartsSealTheDerivedItemsAndNameTheOnesNoLongerMade()
        {
            string dir = Path.Combine(Path.GetTempPath(), "seldenor-seal-" + Guid.NewGuid().ToString("N"));
            string cfg = Path.Combine(dir, "config", "brasarex.seldenor.cfg");
            string seal = Path.Combine(dir, "config", "Seldenor", "brasarex.seldenor.prefabs.txt");
            try
            {
                // A first start with the default config writes the seal file.
                string first = Start.StartTests.RunHost(dir, "quit");
                string[] lines = File.ReadAllLines(seal);
                // Each seal line has the form "name hash".
                foreach (string name in new[] { "NSG_Fried_CookedMeat", "NSG_Jerky_CookedMeat" })
                    Assert.Contains(name + " " + name.GetStableHashCode(), lines);
                // Pies are off by default, so no pie is sealed.
                Assert.DoesNotContain(lines, l => l.StartsWith("NSG_Pie_"));

                // Turns Pies on by editing the config file the first start wrote.
                File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("Pies = false", "Pies = true"));
                string pies = Start.StartTests.RunHost(dir, "quit");
                Assert.Contains("NSG_Pie_CookedMeat_Carrot " + "NSG_Pie_CookedMeat_Carrot".GetStableHashCode(), File.ReadAllLines(seal));

                File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("Pies = true", "Pies = false"));
                // Turning Pies off again: "nsg.forge" prints the forge report, which must name the
                // pie as no longer made.
                string off = Start.StartTests.RunHost(dir, "nsg.forge", "quit");
                Assert.Matches(@"\d+ prefab\(s\) this install has made before are not being made now: .*NSG_Pie_CookedMeat_Carrot", off);
                Assert.Contains("NOT being made now", off);
                foreach (string output in new[] { first, pies, off })
                {
                    Assert.DoesNotContain("SAFE MODE", output);
                    // Every start verifies exactly as many prefabs as PrefabRegistry.Sealed holds.
                    Assert.Contains($"World safety: {PrefabRegistry.Sealed.Count} prefab(s) verified", output);
                }
                // Neither the first start nor the pie start had anything missing.
                Assert.DoesNotContain("not being made now", first + pies);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DerivedSealNamesLostPrefabsAndKeepsFirstHash()
        {
            TheGame.Run();
            string dir = Path.Combine(Path.GetTempPath(), "seldenor-seal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "brasarex.seldenor.prefabs.txt");
            // A comment line followed by two remembered name and hash pairs.
            File.WriteAllLines(file, new[] { "# remembered", "nsg_old_pie 11", "nsg_kept_pie 22" });
            try
            {
                DerivedSeal.ResetForTests();
                DerivedSeal.Load(dir);

                Assert.True(DerivedSeal.WasMadeBefore("nsg_old_pie"));
                // Recording a known name with its stored hash succeeds.
                Assert.True(DerivedSeal.Record("nsg_kept_pie", 22));
                // A different hash for a known name is refused, so the first hash is kept.
                Assert.False(DerivedSeal.Record("nsg_kept_pie", 23));
                Assert.True(DerivedSeal.Record("nsg_new_pie", 33));

                // Settling with the names made now marks nsg_old_pie as missing.
                DerivedSeal.Settle(new[] { "nsg_kept_pie", "nsg_new_pie" });

                Assert.Equal(new[] { "nsg_old_pie" }, DerivedSeal.Missing);
                string[] lines = File.ReadAllLines(file);
                // The file still keeps the old name with its first hash, alongside the new entry.
                Assert.Contains("nsg_old_pie 11", lines);
                Assert.Contains("nsg_kept_pie 22", lines);
                Assert.Contains("nsg_new_pie 33", lines);
            }
            finally
            {
                DerivedSeal.ResetForTests();
                // Reloads the plugin's real seal and settles it with the forged names, so later
                // tests see the usual state.
                DerivedSeal.Load(Plugin.ConfigDirectory);
                DerivedSeal.Settle(PrefabForge.Names);
                Directory.Delete(dir, true);
            }
        }
    }
}
