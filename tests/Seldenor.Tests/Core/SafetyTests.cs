using System;
using System.IO;
using System.Linq;
using Seldenor.Content;
using Seldenor.Kitchen;
using Seldenor.Safety;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Core
{
    [CleanGame]
    public class SafetyTests
    {
        [Fact]
        public void ShippedRegistryVerifiesAtStartWithoutSafeMode()
        {
            TheGame.Run();

            Assert.False(SafeMode.Active, string.Join("; ", SafeMode.Why));
            Assert.Empty(WorldSafety.Absent);
            Assert.Contains($"World safety: {PrefabRegistry.Sealed.Count} prefab(s) verified", TheGame.StartOutput);
        }

        [Fact]
        public void DisagreementsTripSafeModeAndStopForging()
        {
            TheGame.Run();
            try
            {
                SafeMode.ResetForTests();
                WorldSafety.ResetForTests();

                // Two wrong hashes, one forged prefab missing from the scene, one unforged one missing too.
                WorldSafety.Verify(
                    name => name != "nsg_salami" && name != "nsg_baguette",
                    name => name == "nsg_flour" || name == "nsg_sugar" ? 1 : name.GetStableHashCode(),
                    name => name != "nsg_baguette");

                Assert.True(SafeMode.Active);
                Assert.Equal(3, SafeMode.Why.Count);
                Assert.Contains(SafeMode.Why, r => r.StartsWith("prefab 'nsg_flour' hashes to 1 but -821358617 was recorded"));
                Assert.Contains(SafeMode.Why, r => r.StartsWith("prefab 'nsg_sugar' hashes to 1 but 1094594779 was recorded"));
                Assert.Contains("1 prefab(s) failed to register: nsg_salami", SafeMode.Why);
                Assert.False(SafeMode.Allow("build a test"));
                Assert.Null(PrefabForge.Make(new GameObject("nsg_test_donor"), "nsg_test_safety_clone", true));
                Assert.DoesNotContain("nsg_test_safety_clone", PrefabForge.Names);

                // A station placed now converts nothing.
                float cycle = PrefabForge.Find("nsg_station_animalhovel_iron").GetComponent<AutoStation>().SecondsPerCycle;
                string placed = TheGame.Run("spawn nsg_station_animalhovel_iron", "spawn Carrot 3", "put Carrot 3", "wait 15",
                    "wait " + (cycle + 20f).ToString(System.Globalization.CultureInfo.InvariantCulture), "put");
                Assert.EndsWith("holds: 3 x Carrot", placed.TrimEnd());
                Assert.Contains("Safe mode: refusing to run a station's conversions.", placed);
            }
            finally
            {
                SafeMode.ResetForTests();
                WorldSafety.ResetForTests();
                WorldSafety.Verify(name => true, name => name.GetStableHashCode());
            }
            Assert.False(SafeMode.Active);
        }

        // Job 57: one start writes the seal file with every derived item it made (fried foods, jerky).
        [Fact]
        public void Job57_OneStartSealsTheDerivedItemsItMade()
        {
            TheGame.Run();
            string file = Path.Combine(TheGame.DataDir, "config", "Seldenor", "brasarex.seldenor.prefabs.txt");

            string[] lines = File.ReadAllLines(file);
            var derived = Fryer.Results.Select(r => r.PrefabName).Concat(Jerky.All.Select(Jerky.NameFor)).ToList();
            Assert.Equal(Fryer.Count + Jerky.Count, derived.Count(n => PrefabForge.Has(n)));
            foreach (string name in derived) Assert.Contains(name + " " + name.GetStableHashCode(), lines);
            Assert.Empty(DerivedSeal.Missing);
        }

        [Fact]
        public void DerivedSealNamesLostPrefabsAndKeepsFirstHash()
        {
            TheGame.Run();
            string dir = Path.Combine(Path.GetTempPath(), "seldenor-seal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "brasarex.seldenor.prefabs.txt");
            File.WriteAllLines(file, new[] { "# remembered", "nsg_old_pie 11", "nsg_kept_pie 22" });
            try
            {
                DerivedSeal.ResetForTests();
                DerivedSeal.Load(dir);

                Assert.True(DerivedSeal.WasMadeBefore("nsg_old_pie"));
                Assert.True(DerivedSeal.Record("nsg_kept_pie", 22));
                Assert.False(DerivedSeal.Record("nsg_kept_pie", 23));
                Assert.True(DerivedSeal.Record("nsg_new_pie", 33));

                DerivedSeal.Settle(new[] { "nsg_kept_pie", "nsg_new_pie" });

                Assert.Equal(new[] { "nsg_old_pie" }, DerivedSeal.Missing);
                string[] lines = File.ReadAllLines(file);
                Assert.Contains("nsg_old_pie 11", lines);
                Assert.Contains("nsg_kept_pie 22", lines);
                Assert.Contains("nsg_new_pie 33", lines);
            }
            finally
            {
                DerivedSeal.ResetForTests();
                DerivedSeal.Load(Plugin.ConfigDirectory);
                DerivedSeal.Settle(PrefabForge.Names);
                Directory.Delete(dir, true);
            }
        }
    }
}
