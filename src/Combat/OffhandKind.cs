/*
 * What the off hand can hold: nothing, a shield, a torch or a weapon.
 */
namespace Seldenor.Combat
{
    internal enum OffhandKind
    {
        Empty,
        Shield,
        Torch,
        Weapon
    }
}
