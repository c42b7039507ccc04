/*
 * Damage-over-time kinds: Bleed, then Poison.
 */
namespace Seldenor.Effects.Handlers
{
    internal enum DotKind
    {
        Bleed,
        Poison
    }
}
