/*
 * Fixes the damage-over-time kind to Bleed and forwards to DamageOverTime: On looks the effect up,
 * and Apply adds damage from a source.
 */
namespace Seldenor.Effects.Handlers;

/// <summary>
/// Bleed damage over time.
/// </summary>
internal static class Bleed
{
    internal static SE_DamageOverTime On(Character target)
    {
        return DamageOverTime.On(target, DotKind.Bleed);
    }

    internal static void Apply(Character target, float damage, Character source)
    {
        DamageOverTime.Apply(target, DotKind.Bleed, damage, source);
    }
}
