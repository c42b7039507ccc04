/*
 * Static lookup tables for the four aura kinds: the effect each applies, its sign, a one-character
 * wire code, a display name, and the fixed list used to iterate them. CodeFor and FromCode are
 * inverses for these four kinds, which lets AuraBroadcast payloads round-trip.
 */
using Seldenor.Effects;

namespace Seldenor.Auras
{
    internal static class Auras
    {
        internal const float Radius = 14f;

        internal static EffectKind EffectFor(AuraKind kind)
        {
            switch (kind)
            {
                case AuraKind.Crafting: return EffectKind.ArmorPct;
                case AuraKind.Gathering: return EffectKind.StaminaRegenPct;
                case AuraKind.Building: return EffectKind.DamageTakenPct;
                case AuraKind.Comfort: return EffectKind.HealthRegenPct;
                default: return EffectKind.Pending;
            }
        }

        /// <summary>
        /// Only Building gets -1, which turns its positive magnitude into a negative DamageTakenPct
        /// value. Every other kind keeps its sign.
        /// </summary>
        internal static float SignFor(AuraKind kind) => kind == AuraKind.Building ? -1f : 1f;

        internal static char CodeFor(AuraKind kind)
        {
            switch (kind)
            {
                case AuraKind.Crafting: return 'c';
                case AuraKind.Gathering: return 'g';
                case AuraKind.Building: return 'b';
                case AuraKind.Comfort: return 'h';
                // Unknown kinds give '?', which FromCode maps to None, so Parse skips it.
                default: return '?';
            }
        }

        internal static AuraKind FromCode(char code)
        {
            switch (code)
            {
                case 'c': return AuraKind.Crafting;
                case 'g': return AuraKind.Gathering;
                case 'b': return AuraKind.Building;
                case 'h': return AuraKind.Comfort;
                default: return AuraKind.None;
            }
        }

        internal static string NameOf(AuraKind kind)
        {
            switch (kind)
            {
                case AuraKind.Crafting: return "Smith's Work";
                case AuraKind.Gathering: return "Provision";
                case AuraKind.Building: return "Raised Roof";
                case AuraKind.Comfort: return "Hearth";
                default: return "none";
            }
        }

        /// <summary>
        /// This order fixes the order of codes in a published payload.
        /// </summary>
        internal static readonly AuraKind[] All =
        {
            AuraKind.Crafting, AuraKind.Gathering, AuraKind.Building, AuraKind.Comfort
        };
    }
}
