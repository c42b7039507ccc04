/*
 * Prints this client's database fingerprint and the one received from the server, each through
 * DatabaseGuard.Describe, and says whether the two strings are equal.
 */
using Jotunn.Entities;
using Seldenor.Config;
using Seldenor.Core;

namespace Seldenor.Commands
{
    /// <summary>
    /// <c>nsg.fingerprint</c> - what this client thinks the database is, and what
    /// the server said it should be.
    /// </summary>
    internal sealed class FingerprintCommand : ConsoleCommand
    {
        public override string Name => "nsg.fingerprint";
        public override string Help => "Which perk database this client has, and whether it matches the server's.";

        public override void Run(string[] args)
        {
            var mine = DatabaseGuard.Mine;
            var theirs = ModConfig.DatabaseFingerprint?.Value;
            Print($"yours:  {DatabaseGuard.Describe(mine)}");
            // A null or empty value means nothing was received, so the command stops after the
            // client's line rather than reporting a mismatch.
            if (string.IsNullOrEmpty(theirs)) { Print("server: nothing received. Either you are playing alone, or the server has not pushed its config yet."); return; }
            Print($"server: {DatabaseGuard.Describe(theirs)}");
            // This is plain string equality, so any difference at all is reported as a
            // disagreement.
            Print(theirs == mine
                ? "These agree. Everyone is playing the same perks."
                : "These DISAGREE. Your perks do not do what the server's owner thinks they do. " +
                  "Copy their config/Seldenor/perks.json over yours, then run nsg.reload.");
        }

        private static void Print(string s) => Console.instance?.Print(s);
    }
}
