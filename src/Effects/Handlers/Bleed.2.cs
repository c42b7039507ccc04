using Seldenor.Core;

namespace Seldenor.Effects.Handlers
{
    /// <summary>
    /// The bleed on a character: <see cref="DamageOverTime"/> with the
    /// bleed kind, kept as a seam of its own for the handlers which read or
    /// apply bleed.
    /// </summary>
    internal static class Bleed
    {
        /// <summary>The bleed on the character, or null if nothing is bleeding.</summary>
        internal static SE_DamageOverTime On(Character target)
        {
            return DamageOverTime.On(target, DotKind.Bleed);
        }

        /// <summary>Opens or tops up the bleed on the target.</summary>
        internal static void Apply(Character target, float damage, Character source)
        {
            DamageOverTime.Apply(target, DotKind.Bleed, damage, source);
        }
    }
}
