/*
 * Sends one line of command output to the log every time, then to the console if it exists,
 * otherwise to chat. If neither exists, it goes to the log only.
 */
using Seldenor.Util;

namespace Seldenor.Commands
{
    /// <summary>
    /// Where command text goes: always the log, then the console if there is
    /// one, otherwise the chat window.
    /// </summary>
    internal static class Output
    {
        internal static void Print(string message)
        {
            // Null becomes an empty line, so the log and terminals never receive null.
            if (message == null) message = string.Empty;
            Log.Info(message);

            Console console = Console.instance;
            if (console != null)
            {
                console.Print(message);
                // The return keeps a line from showing in both the console and the chat.
                return;
            }

            Terminal chat = Chat.instance;
            if (chat != null) chat.AddString(message);
        }
    }
}
