/*
 * Registers the mod's console commands with Jotunn's command manager in a single pass, then logs
 * once that they are in place.
 */
using Jotunn.Managers;
using Seldenor.Emotes;
using Seldenor.Util;

namespace Seldenor.Commands;

internal static class PerkConsole
{
    internal static void Register()
    {
        var cm = CommandManager.Instance;
        cm.AddConsoleCommand(new StatusCommand());
        cm.AddConsoleCommand(new TreesCommand());
        cm.AddConsoleCommand(new TreeCommand());
        cm.AddConsoleCommand(new BuyCommand());
        cm.AddConsoleCommand(new RefundCommand());
        cm.AddConsoleCommand(new ClearCommand());
        cm.AddConsoleCommand(new PrestigeCommand());
        cm.AddConsoleCommand(new GrantRespecCommand());
        cm.AddConsoleCommand(new SetHighWaterCommand());
        cm.AddConsoleCommand(new ReloadCommand());
        cm.AddConsoleCommand(new OpenPanelCommand());
        cm.AddConsoleCommand(new StyleCommand());
        cm.AddConsoleCommand(new TriggersCommand());
        cm.AddConsoleCommand(new PatchesCommand());
        cm.AddConsoleCommand(new EffectsCommand());
        cm.AddConsoleCommand(new FingerprintCommand());
        cm.AddConsoleCommand(new CheckCommand());
        cm.AddConsoleCommand(new EmoteCommand());
        // Adds one short command per emote definition, built from whatever EmoteLibrary.All yields
        // at the moment Register runs, so the set of emote commands is fixed by that call.
        foreach (EmoteDef def in EmoteLibrary.All) cm.AddConsoleCommand(new EmoteShortCommand(def));
        cm.AddConsoleCommand(new PiesCommand());

        // Logged only after every command above has been added, so this line appearing means
        // registration got through the whole list.
        Log.Info("Console commands registered. After a fight, run 'nsg.check'.");
    }
}
