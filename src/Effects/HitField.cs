/*
 * Parts of a hit that can be altered; Damage is the zero default.
 */
namespace Seldenor.Effects
{
    internal enum HitField
    {
        Damage,
        Stagger,
        Knockback,
        Backstab,
        Lifesteal,
        Unblockable
    }
}
