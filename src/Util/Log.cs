/*
 * Sends the mod's messages to the BepInEx log source given to Init. Before Init runs, they go to
 * the console with a level prefix instead. Debug also drops its message unless the Verbose config
 * entry exists and is on.
 */
using BepInEx.Logging;
using Seldenor.Config;

namespace Seldenor.Util
{
    /// <summary>The mod's log, on the plug-in's logger. Debug lines only while the Verbose setting is on.</summary>
    internal static class Log
    {
        private static ManualLogSource _source;

        internal static void Init(ManualLogSource source) { _source = source; }

        internal static void Info(string msg) { if (_source != null) _source.LogInfo(msg); else System.Console.WriteLine("[Info] " + msg); }
        internal static void Warn(string msg) { if (_source != null) _source.LogWarning(msg); else System.Console.WriteLine("[Warning] " + msg); }
        internal static void Error(string msg) { if (_source != null) _source.LogError(msg); else System.Console.WriteLine("[Error] " + msg); }

        internal static void Debug(string msg)
        {
            // A null Verbose means the setting is not bound yet, so debug output stays silent
            // until then.
            if (ModConfig.Verbose == null || !ModConfig.Verbose.Value) return;
            if (_source != null) _source.LogDebug(msg); else System.Console.WriteLine("[Debug] " + msg);
        }
    }
}
