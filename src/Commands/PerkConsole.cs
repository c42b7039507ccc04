/*
 * Registers every console command with Jotunn's CommandManager and records each name in Registered
 * as it goes. The log line then lists exactly what went in. Register must run first, because Add
 * uses the manager it stores.
 */
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using Seldenor.Emotes;
using Seldenor.Util;

namespace Seldenor.Commands
{
    /// <summary>
    /// Console commands are the testing front-end.
    ///
    /// Every command tallies itself into <see cref="Registered"/> as it is
    /// added. That list IS the self-test: shown on load rather than asserted
    /// against a number, so adding a command is one line here and the log can
    /// never disagree with what actually registered.
    /// </summary>
    internal static class PerkConsole
    {
        /// <summary>
        /// Set by Register; Add would fail on null if called before it.
        /// </summary>
        private static CommandManager _manager;

        /// <summary>
        /// Holds command names in registration order and is shown in the log as the self-test.
        /// </summary>
        internal static readonly List<string> Registered = new List<string>();

        private static void Add(ConsoleCommand command)
        {
            // A null command is skipped and not counted, so the tally matches what the manager
            // received.
            if (command == null) return;
            _manager.AddConsoleCommand(command);
            Registered.Add(command.Name);
        }

        internal static void Register()
        {
            _manager = CommandManager.Instance;
            // Clearing makes a second Register list its names once rather than twice.
            Registered.Clear();

            Add(new StatusCommand());
            Add(new TreesCommand());
            Add(new TreeCommand());
            Add(new BuyCommand());
            Add(new RefundCommand());
            Add(new ClearCommand());
            Add(new PrestigeCommand());
            Add(new GrantRespecCommand());
            Add(new SetHighWaterCommand());
            Add(new ReloadCommand());
            Add(new OpenPanelCommand());
            Add(new StyleCommand());
            Add(new TriggersCommand());
            Add(new PatchesCommand());
            Add(new EffectsCommand());
            Add(new FingerprintCommand());
            Add(new CheckCommand());
            Add(new EmoteCommand());
            // One short command per emote; their names come from the emote definitions.
            foreach (EmoteDef emote in EmoteLibrary.All)
                Add(new EmoteShortCommand(emote));
            Add(new PiesCommand());
            Add(new BakeryCommand());
            Add(new ForgeCommand());
            Add(new CropCommand());
            Add(new ArsenalCommand());
            Add(new PantryCommand());
            Add(new StationCommand());
            Add(new SmokeCommand());
            Add(new FryerCommand());
            Add(new MartialCommand());

            // Count and names come from the same list, so they always agree with each other.
            Log.Info($"Console commands registered ({Registered.Count}): "
                   + string.Join(", ", Registered.ToArray()));
            Log.Info("After a fight, run 'nsg.check'.");
        }
    }
}
