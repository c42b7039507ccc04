/*
 * Init creates one SE_DamageOverTime prototype for each DotKind and caches the stable hash of its
 * name, and both On and Apply find a character's running wound by that hash. Apply adds damage to
 * a running wound of that kind. It adds the prototype as a new status effect only when no such
 * wound is found.
 */
using System;
using System.Collections.Generic;
using Seldenor.Effects;
using UnityEngine;

namespace Seldenor.Effects.Handlers;

/// <summary>
/// Registers one damage-over-time prototype per kind and applies wounds to
/// characters.
/// </summary>
internal static class DamageOverTime
{
    private static readonly Dictionary<DotKind, SE_DamageOverTime> Prototypes =
        new Dictionary<DotKind, SE_DamageOverTime>();

    // Cached on init.
    private static readonly Dictionary<DotKind, int> Hashes = new Dictionary<DotKind, int>();

    /// <summary>
    /// Init must run before Apply; until then Prototypes is empty, Apply does nothing and Hash
    /// returns 0.
    /// </summary>
    internal static void Init()
    {
        foreach (DotKind kind in Enum.GetValues(typeof(DotKind)))
        {
            // For Bleed the name is "SE_SeldenorBleed", and m_name becomes "$seldenor_bleed".
            string name = "SE_Seldenor" + kind;

            SE_DamageOverTime proto = ScriptableObject.CreateInstance<SE_DamageOverTime>();
            proto.name = name;
            proto.m_name = "$seldenor_" + kind.ToString().ToLowerInvariant();
            proto.m_ttl = 0f;
            proto.Kind = kind;

            Prototypes[kind] = proto;
            Hashes[kind] = name.GetStableHashCode();
        }
    }

    internal static int Hash(DotKind kind)
    {
        return Hashes.TryGetValue(kind, out int hash) ? hash : 0;
    }

    /// <summary>
    /// The wound itself, for a consumer that must read it before deciding:
    /// it is where Remaining is.
    /// </summary>
    internal static SE_DamageOverTime On(Character target, DotKind kind)
    {
        SEMan man = target?.GetSEMan();
        return man?.GetStatusEffect(Hash(kind)) as SE_DamageOverTime;
    }

    internal static void Apply(Character target, DotKind kind, float damage, Character source)
    {
        if (target == null || damage <= 0f)
        {
            return;
        }
        if (!Prototypes.TryGetValue(kind, out SE_DamageOverTime proto))
        {
            return;
        }

        SEMan man = target.GetSEMan();
        if (man == null)
        {
            return;
        }

        SE_DamageOverTime active = man.GetStatusEffect(Hash(kind)) as SE_DamageOverTime;
        if (active == null)
        {
            active = man.AddStatusEffect(proto, false, 0, 0f, -1) as SE_DamageOverTime;
        }

        if (active != null)
        {
            // The latest source replaces any earlier one on the wound.
            active.AddDamage(damage, source);
        }
    }
}
