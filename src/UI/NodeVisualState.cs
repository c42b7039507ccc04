/*
 * Five visual states a perk node can be shown in, from Locked to Held.
 */
namespace Seldenor.UI
{
    internal enum NodeVisualState
    {
        Locked,
        Available,
        Taken,
        Max,
        Held
    }
}
