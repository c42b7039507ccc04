/*
 * Prints a first-run checklist to the console, one line per subsystem, by reading counters and
 * flags that the combat, effects, emote and kitchen code expose. The database line compares this
 * client's fingerprint with the one received through config. The dual-wield and parry lines read
 * self-disabled flags. Most remaining lines go through Report, which shows an armed count next to
 * a fired count. Nothing is changed, so the command can be run any number of times.
 */
using Jotunn.Entities;
using Seldenor.Config;
using Seldenor.Combat;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Effects;
using Seldenor.Emotes;

namespace Seldenor.Commands
{
    /// <summary>
    /// One line per subsystem: did it arm, has it fired, and what would make it
    /// fire.
    /// </summary>
    internal sealed class CheckCommand : ConsoleCommand
    {
        public override string Name => "nsg.check";
        public override string Help => "The first-run checklist: which subsystems are armed, and which have fired.";

        public override void Run(string[] args)
        {
            Print("--- Seldenor check ---");

            var mine = DatabaseGuard.Mine;
            var theirs = ModConfig.DatabaseFingerprint?.Value;
            // A null or empty received fingerprint prints OK, just like a match, so playing alone
            // never reports a mismatch.
            if (string.IsNullOrEmpty(theirs))
                Print($"  database   OK      {DatabaseGuard.Describe(mine)}");
            else if (theirs == mine)
                Print($"  database   OK      {DatabaseGuard.Describe(mine)}");
            else
                Print($"  database   MISMATCH server has {DatabaseGuard.Describe(theirs)}, " +
                      $"you have {DatabaseGuard.Describe(mine)} - see nsg.fingerprint");

            Print(DualWieldEquip.Available ? "  dualwield  armed" : "  dualwield  OFF     " +
                "it could not find what it needed and disabled itself");
            Print(Guard.ParryWindowAvailable ? "  parry      armed" : "  parry      OFF     " +
                "window widening disabled itself; other block perks fine");

            // For triggers, the armed column is TriggerRuntime's perk count and the fired column
            // is the number of observed trigger entries with a positive count, so many fires of
            // one entry still count once.
            Report("triggers", TriggerRuntime.TriggeredPerkCount, TriggerCount(), "chop a tree, land a parry, tap a fermenter");
            Report("splash", Splash.ClauseCount, Splash.HitsThisSession, "hit something with a crowd behind it");
            Report("afflict", Afflictions.ClauseCount, Afflictions.AppliedThisSession, "land a knife hit with Venom Work");
            // Passing -1 as armed prints a dash column instead of a number. Emotes pass -1 as
            // fired, so their row always reads quiet.
            Report("yields", -1, Progression.Yields.GrantedThisSession, "mine a vein with Rich Seam");
            Report("flight", -1, Projectiles.ShotsShapedThisSession, "loose an arrow with Long Shot");
            Report("emotes", EmoteLibrary.All.Count, -1, "try nsg.emote rawr");
            Print(Kitchen.Pies.Scanned
                ? $"  pies       {Kitchen.Pies.Count,3}  planned from this " + "modlist's ingredients - nsg.pies to see them"
                : "  pies       larder not read yet - run this in a world");

            // This line appears only when some clause names an unknown status effect; at zero it
            // is left out entirely.
            var unresolved = Afflictions.UnresolvedCount();
            if (unresolved > 0)
                Print($"  effects    {unresolved} affliction clause(s) name a status effect " +
                      "this game does not have. Run nsg.effects and fix the name in perks.json.");

            Print("Zero under 'fired' is not a failure - it means you have not done the thing yet. " +
                  "Run this again after a fight.");
        }

        /// <summary>
        /// Counts the TriggerBus.Observed entries whose value is above zero; for example, values 3,
        /// 0 and 1 give 2.
        /// </summary>
        private static int TriggerCount()
        {
            var n = 0;
            foreach (var kv in TriggerBus.Observed) if (kv.Value > 0) n++;
            return n;
        }

        /// <summary>
        /// A fired count above zero picks the FIRED wording, otherwise quiet plus the hint. For
        /// example, armed 4 with fired 0 pads to "  4  " and then "not seen yet - ...".
        /// </summary>
        private static void Report(string label, int armed, int fired, string how)
        {
            var a = armed < 0 ? "  -  " : armed.ToString().PadLeft(3) + "  ";
            if (fired > 0) Print($"  {label,-10} FIRED   {a}{fired} so far");
            else Print($"  {label,-10} quiet   {a}not seen yet - {how}");
        }

        private static void Print(string s) => Console.instance?.Print(s);
    }
}
