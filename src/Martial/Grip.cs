/*
 * Grips from empty hands to dual wield; Empty is zero.
 */
namespace Seldenor.Martial
{
    internal enum Grip
    {
        Empty,
        OneHand,
        SwordAndBoard,
        TwoHanded,
        DualWield
    }
}
