using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seldenor.Tests
{
    /// <summary>
    /// The game as the host starts it, once per test run: the plug-in's Awake, the scene, the object
    /// database and the local player. Run types lines as a user would and returns what they printed
    /// (console and log alike).
    /// </summary>
    internal static class TheGame
    {
        private static bool _started;

        internal static string DataDir { get; private set; }
        internal static string StartOutput { get; private set; }

        internal static void Start()
        {
            if (_started) return;
            _started = true;
            DataDir = Path.Combine(Path.GetTempPath(), "seldenor-tests-" + Guid.NewGuid().ToString("N"));
            StartOutput = Capture(() => Host.Game.Start(DataDir));
        }

        internal static string Run(params string[] lines)
        {
            Start();
            return Capture(() =>
            {
                foreach (string line in lines) Host.Game.Run(line);
            });
        }

        internal static Player Player
        {
            get { Start(); return Player.m_localPlayer; }
        }

        private static string Capture(Action action)
        {
            var writer = new StringWriter();
            TextWriter oldOut = System.Console.Out, oldErr = System.Console.Error;
            System.Console.SetOut(writer);
            System.Console.SetError(writer);
            try { action(); }
            finally
            {
                System.Console.SetOut(oldOut);
                System.Console.SetError(oldErr);
            }
            return writer.ToString();
        }
    }
}
