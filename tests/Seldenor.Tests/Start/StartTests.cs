/*
 * Checks the plug-in's start and the saving of progress across starts. The first test compares the
 * shared game's start log with the registered command list, the perks.json written to disk, the
 * embedded default, and the sealed prefab registry. The second test runs the host as a separate
 * dotnet process twice over one fresh data folder, so the second start must read back what the
 * first saved at quit. RunHost feeds the console lines on standard input and returns standard
 * output followed by standard error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Seldenor.Commands;
using Seldenor.Data;
using Seldenor.Safety;
using Xunit;

namespace Seldenor.Tests.Start
{
    public class StartTests
    {
        // Job 1: Awake registers the commands, writes and loads perks.json, and verifies the world.
        [Fact]
        public void PluginStartRegistersCommandsLoadsThePerksAndVerifiesTheWorld()
        {
            // With no lines this only makes sure the shared start has run, so StartOutput is
            // filled.
            TheGame.Run();
            string start = TheGame.StartOutput;

            Assert.Contains($"Console commands registered ({PerkConsole.Registered.Count}): "
                            + string.Join(", ", PerkConsole.Registered), start);
            Assert.Contains("nsg.status", PerkConsole.Registered);
            Assert.Contains("nsg.panel", PerkConsole.Registered);

            string onDisk = Path.Combine(TheGame.DataDir, "config", "Seldenor", "perks.json");
            Assert.True(File.Exists(onDisk));
            // The file written on first start must have the same text as the embedded default
            // resource.
            using (var stream = typeof(Plugin).Assembly.GetManifestResourceStream("Seldenor.perks.json"))
            using (var reader = new StreamReader(stream))
                Assert.Equal(reader.ReadToEnd(), File.ReadAllText(onDisk));
            Assert.Contains("Wrote the default perk database to " + onDisk, start);

            // The tree count logged is the authored one: the trees perks.json declares.
            int authored = Util.Json.Obj(Util.Json.Get(Util.Json.Parse(File.ReadAllText(onDisk)), "trees")).Count;
            Match loaded = Regex.Match(start, @"Perk database loaded: (\d+) trees, (\d+) nodes");
            Assert.True(loaded.Success);
            Assert.Equal(authored, int.Parse(loaded.Groups[1].Value));

            Assert.Contains($"World safety: {PrefabRegistry.Sealed.Count} prefab(s) verified", start);
            Assert.DoesNotContain("SAFE MODE", start);
        }

        // Job 2: ranks, high-water marks, styles and respec points survive quit and a new start.
        [Fact]
        public void CharacterProgressSurvivesQuitAndANewStart()
        {
            // A unique temporary folder, so this test never reads another run's save.
            string dir = Path.Combine(Path.GetTempPath(), "seldenor-save-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The first process sets swords to 60, buys two ranks, grants three respec points,
                // picks a style and quits to save.
                RunHost(dir, "nsg.sethw swords 60", "nsg.buy sw1", "nsg.buy sw1", "nsg.rp 3",
                        "nsg.style swords wide", "quit");
                string second = RunHost(dir, "nsg.status", "nsg.tree swords", "nsg.style", "quit");
                // The derived seal written by the first start finds everything made again.
                Assert.DoesNotContain("not being made now", second);

                // 60 levels / 10 = 6 points, 2 spent in Edge Work.
                Assert.Contains("--- Swords --- level 60, 2 spent here, 4 available from the shared pool", second);
                Assert.Matches(@"\[ 2  \] sw1 .*\(2/3\)", second);
                Assert.Contains("6 points, 2 spent, <4 to spend anywhere>, 3 respec point(s).", second);
                Assert.Matches(@"swords\s+Wide", second);
            }
            finally
            {
                // Deleted recursively, even when an assertion failed.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        internal static string RunHost(string dataDir, params string[] lines)
        {
            // The host runs through dotnet, so it needs both its dll and its runtimeconfig beside
            // the test assembly.
            string host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
            Assert.True(File.Exists(host), host);
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Host.runtimeconfig.json")));

            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(host);
            info.ArgumentList.Add(dataDir);

            using (Process process = Process.Start(info))
            {
                // Both streams are read as they fill, before any input is written, so the child
                // cannot stall on a full output pipe while the parent waits.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> errors = process.StandardError.ReadToEndAsync();
                foreach (string line in lines) process.StandardInput.WriteLine(line);
                // Closing standard input ends the input once every line, normally ending with
                // quit, has been sent.
                process.StandardInput.Close();
                // Waits at most 120000 ms, that is two minutes.
                Assert.True(process.WaitForExit(120000), "the host did not finish");
                Assert.Equal(0, process.ExitCode);
                // Standard error is appended after standard output, not interleaved with it.
                return output.Result + errors.Result;
            }
        }
    }
}
