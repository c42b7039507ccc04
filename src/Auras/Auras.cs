/*
 * Holds the fixed tables for each aura kind: the effect it feeds and with what sign, the letter
 * that stands for it in the broadcast string, its display name, the reach and the order of kinds.
 * AuraReceiver combines EffectFor and SignFor when it hands totals to the effect aggregator, and
 * AuraBroadcast uses CodeFor, FromCode and All.
 */
using Seldenor.Effects;
using UnityEngine;

namespace Seldenor.Auras
{
    // A passive presence that covers players within Radius of the one
    // radiating it. Each kind maps to one effect, a sign, a one-letter code
    // for the broadcast string and a display name.
    internal static class Auras
    {
        internal static EffectKind EffectFor(AuraKind kind)
        {
            switch (kind)
            {
                case AuraKind.Crafting: return EffectKind.ArmorPct;
                case AuraKind.Gathering: return EffectKind.StaminaRegenPct;
                case AuraKind.Building: return EffectKind.DamageTakenPct;
                case AuraKind.Comfort: return EffectKind.HealthRegenPct;
                case AuraKind.Guard: return EffectKind.DamageTakenPct;
                case AuraKind.Vigour: return EffectKind.StaminaRegenPct;
                // Pending is the no-effect answer; AuraReceiver skips it, so a kind added without
                // a case here is received but never applied.
                default: return EffectKind.Pending;
            }
        }

        // Guard and Building both reduce the damage taken, so their
        // magnitude is applied negated.
        internal static float SignFor(AuraKind kind)
        {
            switch (kind)
            {
                case AuraKind.Building:
                case AuraKind.Guard:
                    // Example: a received Guard of 17 reaches the aggregator as DamageTakenPct of
                    // -17.
                    return -1f;
                default:
                    return 1f;
            }
        }

        internal static char CodeFor(AuraKind kind)
        {
            switch (kind)
            {
                case AuraKind.Crafting: return 'c';
                case AuraKind.Gathering: return 'g';
                case AuraKind.Building: return 'b';
                case AuraKind.Comfort: return 'h';
                case AuraKind.Guard: return 'd';
                case AuraKind.Vigour: return 'v';
                // None is not in All, so '?' is never written; if it were, FromCode would read it
                // back as None.
                default: return '?';
            }
        }

        internal static AuraKind FromCode(char code)
        {
            // This must stay the exact inverse of CodeFor, or a published aura is read as another
            // kind or dropped.
            switch (code)
            {
                case 'c': return AuraKind.Crafting;
                case 'g': return AuraKind.Gathering;
                case 'b': return AuraKind.Building;
                case 'h': return AuraKind.Comfort;
                case 'd': return AuraKind.Guard;
                case 'v': return AuraKind.Vigour;
                default: return AuraKind.None;
            }
        }

        // Display name for the HUD and tooltip readouts.
        internal static string NameOf(AuraKind kind)
        {
            switch (kind)
            {
                case AuraKind.Crafting: return "Smith's Work";
                case AuraKind.Gathering: return "Provision";
                case AuraKind.Building: return "Raised Roof";
                case AuraKind.Comfort: return "Hearth";
                case AuraKind.Guard: return "Shield Wall";
                case AuraKind.Vigour: return "Beacon";
                default: return "none";
            }
        }

        /// <summary>
        /// Measured in metres; AuraReceiver compares squared distances, so the bound it uses is
        /// 196.
        /// </summary>
        internal const float Radius = 14f;

        /// <summary>
        /// Sets the order of the broadcast string and leaves out None.
        /// </summary>
        internal static readonly AuraKind[] All =
        {
            AuraKind.Crafting,
            AuraKind.Gathering,
            AuraKind.Building,
            AuraKind.Comfort,
            AuraKind.Guard,
            AuraKind.Vigour,
        };
    }
}
