/*
 * Console command that passes straight to PerkPanel.Toggle; any arguments are ignored.
 */
using Jotunn.Entities;
using Seldenor.UI;

namespace Seldenor.Commands;

internal sealed class OpenPanelCommand : ConsoleCommand
{
    public override string Name => "nsg.panel";
    public override string Help => "Open the perk panel. Same as the hotkey.";

    public override void Run(string[] args) => PerkPanel.Toggle();
}
