// Stand-in for BepInEx's ManualLogSource: log lines go to standard error, apart from the console's standard output.
namespace BepInEx.Logging
{
    /// <summary>
    /// Prints directly; BepInEx's source instead hands each line to its registered log listeners.
    /// </summary>
    public class ManualLogSource
    {
        private readonly string m_sourceName;

        public ManualLogSource(string sourceName)
        {
            m_sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Write("Info", data);
        }

        public void LogWarning(object data)
        {
            Write("Warning", data);
        }

        public void LogError(object data)
        {
            Write("Error", data);
        }

        public void LogDebug(object data)
        {
            Write("Debug", data);
        }

        private void Write(string level, object data)
        {
            System.Console.Error.WriteLine("[" + level + ": " + m_sourceName + "] " + data);
        }
    }
}
