/*
 * Compares this client's perk database fingerprint with the one received through the server
 * config. It prints both and says whether they match.
 */
using Jotunn.Entities;
using Seldenor.Config;
using Seldenor.Core;

namespace Seldenor.Commands
{
    internal sealed class FingerprintCommand : ConsoleCommand
    {
        public override string Name => "nsg.fingerprint";
        public override string Help => "Which perk database this client has, and whether it matches the server's.";

        public override void Run(string[] args)
        {
            string mine = DatabaseGuard.Mine;
            // The ?. operator turns a missing config entry into null, which is handled the same as
            // nothing received.
            string theirs = ModConfig.DatabaseFingerprint?.Value;

            Output.Print("yours:  " + DatabaseGuard.Describe(mine));

            if (string.IsNullOrEmpty(theirs))
            {
                Output.Print("server: nothing received. Either you are playing alone, or the server has not pushed its config yet.");
                return;
            }

            Output.Print("server: " + DatabaseGuard.Describe(theirs));

            // This is a plain ordinal string comparison of the two fingerprints; any difference at
            // all counts as a disagreement.
            Output.Print(theirs == mine
                ? "These agree. Everyone is playing the same perks."
                : "These DISAGREE. Your perks do not do what the server's owner thinks "
                  + "they do. Copy their config/Seldenor/perks.json over yours, then run nsg.reload.");
        }
    }
}
