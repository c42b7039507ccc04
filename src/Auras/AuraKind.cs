/*
 * None is the zero default and stands for an unknown or unmapped aura code.
 */
namespace Seldenor.Auras
{
    internal enum AuraKind
    {
        None,
        Crafting,
        Gathering,
        Building,
        Comfort,
        Guard,
        Vigour
    }
}
