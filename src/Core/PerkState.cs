using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Seldenor.Data;
using Seldenor.Styles;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Core;

/// <summary>
/// Everything that is saved, and nothing that is derived.
///
/// Three ratchet dictionaries, the chosen attack styles and one counter.
/// Points are computed from these at the moment they are needed (see
/// <see cref="PointMath"/>).
///
/// Stored in <c>Player.m_customData</c>, so the perks follow the character.
/// </summary>
internal sealed class PerkState
{
    private const AttackStyle DefaultStyle = AttackStyle.Balanced;

    // ---------------------------------------------------------------------
    // The ratchet records. Keys are skill keys for skills and sector keys
    // for sectors.
    // ---------------------------------------------------------------------

    /// <summary>Highest level each skill has ever been *observed* at.</summary>
    internal readonly Dictionary<string, float> HighWater = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Ranks bought per perk node.</summary>
    internal readonly Dictionary<string, int> Allocated = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Times each tree has been prestiged.</summary>
    internal readonly Dictionary<string, int> Prestige = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Attack style per skill or sector, if one has been chosen.</summary>
    internal readonly Dictionary<string, AttackStyle> Styles = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Spare respec points.</summary>
    internal int RespecPoints;

    /// <summary>
    /// True once high-water marks have been seeded from the character's real
    /// levels, or once a saved payload has been read.
    /// </summary>
    internal bool Ready;

    /// <summary>The current in-memory state.</summary>
    internal static PerkState Current { get; private set; } = new PerkState();

    /// <summary>Swaps in a freshly deserialised state.</summary>
    internal static void Replace(PerkState state) => Current = state ?? new PerkState();

    /// <summary>Back to empty.</summary>
    internal static void Reset() => Current = new PerkState();

    internal float GetHighWater(string skillKey) =>
        HighWater.TryGetValue(skillKey, out float level) ? level : 0f;

    internal int GetPrestige(string skillKey) =>
        Prestige.TryGetValue(skillKey, out int n) ? n : 0;

    internal AttackStyle GetStyle(string skillKey) =>
        Styles.TryGetValue(skillKey, out AttackStyle style) ? style : AttackStyle.Balanced;

    /// <summary>
    /// Clearing back to <see cref="AttackStyle.Balanced"/> removes the entry
    /// rather than storing a zero, so a reset skill serialises like a fresh one.
    /// </summary>
    internal void SetStyle(string skillKey, AttackStyle style)
    {
        if (style == AttackStyle.Balanced)
        {
            Styles.Remove(skillKey);
            return;
        }

        Styles[skillKey] = style;
    }

    /// <summary>Allocated ranks only - no availability rule is applied here.</summary>
    internal int GetRank(string nodeId) =>
        Allocated.TryGetValue(nodeId, out int rank) ? rank : 0;

    /// <summary>Zero removes the entry outright so a refunded node serialises as if untouched.</summary>
    internal void SetRank(string nodeId, int rank)
    {
        if (rank <= 0)
        {
            Allocated.Remove(nodeId);
            return;
        }

        Allocated[nodeId] = rank;
    }

    // ---------------------------------------------------------------------
    // High-water ratchets.
    // ---------------------------------------------------------------------

    /// <summary>
    /// Raises the recorded high-water for a skill, and reports whether it rose.
    /// Ratchets only upward - nothing in this class can ever lower a mark.
    /// </summary>
    internal bool RaiseHighWater(string skillKey, float level)
    {
        if (string.IsNullOrEmpty(skillKey)) return false;

        if (HighWater.TryGetValue(skillKey, out float known) && known >= level) return false;

        HighWater[skillKey] = level;
        return true;
    }

    /// <summary>
    /// Seeds every high-water mark from the character's *current, real* skill
    /// levels -> retroactive points.
    /// </summary>
    internal void SeedFrom(Skills skills)
    {
        if (skills == null) return;

        List<Skills.Skill> list = skills.GetSkillList();
        if (list is null) return;

        int seeded = 0;
        foreach (Skills.Skill skill in list)
        {
            if (skill?.m_info is null) continue;

            Skills.SkillType type = skill.m_info.m_skill;
            if (!SkillKeys.IsRealSkill(type)) continue;

            if (RaiseHighWater(SkillKeys.Key(type), skill.m_level)) seeded++;
        }

        Ready = true;
        Log.Info($"Seeded high-water marks for {seeded} skills. " +
                 $"Retroactive points: {PointMath.Earned(this)}.");
    }

    /// <summary>
    /// Catches any mark that has risen since the last check.
    /// </summary>
    internal void RatchetAll(Skills skills)
    {
        if (skills == null) return;

        List<Skills.Skill> list = skills.GetSkillList();
        if (list is null) return;

        foreach (Skills.Skill skill in list)
        {
            if (skill?.m_info is null) continue;
            Skills.SkillType type = skill.m_info.m_skill;
            if (!SkillKeys.IsRealSkill(type)) continue;

            RaiseHighWater(SkillKeys.Key(type), skill.m_level);
        }
    }
}

/// <summary>
/// Reads and writes <see cref="PerkState"/> to <c>Player.m_customData</c>, and
/// nothing else about saving.
/// </summary>
internal static class PerkStateStore
{
    internal const string CustomDataKey = "Seldenor.v1";

    /// <summary>
    /// The key the mod shipped under before the rename to Seldenor.
    ///
    /// Reads fall back to this key while writes go only to
    /// <see cref="CustomDataKey"/>.
    /// </summary>
    private const string LegacyKey = "NornsLoom.v1";

    private const string Version = "nl1";

    /// <summary>Serialises the state to a plain string.</summary>
    internal static string Serialise(PerkState state)
    {
        StringBuilder sb = new(256);
        sb.Append(Version);

        sb.Append("|hw");
        sb.Append(':');
        AppendFloats(sb, state.HighWater);

        sb.Append("|pk");
        sb.Append(':');
        AppendInts(sb, state.Allocated);

        sb.Append("|pz");
        sb.Append(':');
        AppendInts(sb, state.Prestige);

        sb.Append("|st");
        sb.Append(':');
        bool first = true;
        foreach (KeyValuePair<string, AttackStyle> pair in state.Styles)
        {
            if (!first) sb.Append(',');
            first = false;
            sb.Append(pair.Key).Append('=').Append((int)pair.Value);
        }

        sb.Append("|rp");
        sb.Append(':');
        sb.Append(state.RespecPoints.ToString(CultureInfo.InvariantCulture));

        return sb.ToString();
    }

    /// <summary>
    /// Rebuilds a state from a payload. Sections are optional and unknown ones are
    /// skipped rather than rejected.
    /// </summary>
    internal static PerkState Deserialise(string payload)
    {
        PerkState state = new();
        if (string.IsNullOrEmpty(payload)) return state;

        string[] sections = payload.Split('|');

        if (sections.Length == 0 || sections[0] != Version)
        {
            Log.Warn($"Perk payload has version '{(sections.Length != 0 ? sections[0] : "?")}', expected '{Version}'. " +
                     "Reading it anyway; unknown sections are ignored.");
        }

        for (int i = 1; i < sections.Length; i++)
        {
            string section = sections[i];
            int colon = section.IndexOf(':');
            if (colon < 0) continue;

            string tag = section.Substring(0, colon);
            string body = section.Substring(colon + 1);

            switch (tag)
            {
                case "hw":
                    ReadFloats(body, state.HighWater);
                    break;
                case "pk":
                    ReadInts(body, state.Allocated);
                    break;
                case "pz":
                    ReadInts(body, state.Prestige);
                    break;
                case "st":
                    foreach (KeyValuePair<string, string> pair in Split(body))
                    {
                        if (int.TryParse(pair.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                            state.SetStyle(pair.Key, (AttackStyle)n);
                    }
                    break;
                case "rp":
                    if (int.TryParse(body, NumberStyles.Integer, CultureInfo.InvariantCulture, out int rp))
                        state.RespecPoints = Math.Max(0, rp);
                    break;
                default:
                    Log.Debug($"Ignoring unknown perk payload section '{tag}'.");
                    break;
            }
        }

        state.Ready = true;
        return state;
    }

    /// <summary>
    /// Reads this character's state from its custom data without installing it.
    /// </summary>
    internal static bool TryLoadInto(Player player, out PerkState state)
    {
        state = null;
        if (player?.m_customData is null) return false;

        // Fall back to the pre-rename key only when the new key is absent or empty.
        if (!player.m_customData.TryGetValue(CustomDataKey, out string payload) ||
            string.IsNullOrEmpty(payload))
        {
            if (!player.m_customData.TryGetValue(LegacyKey, out payload) ||
                string.IsNullOrEmpty(payload))
            {
                return false;
            }

            Log.Info("Found perks saved under the old Seldenor key. Migrating - " +
                     "nothing is lost, and the old key is left in place until the next save.");
        }

        try
        {
            state = Deserialise(payload);
            return true;
        }
        catch (Exception ex)
        {
            // Never overwrite an unreadable payload. It is the only surviving
            // record of a character's perks.
            Log.Error($"Could not read saved perks: {ex.Message}");
            Log.Error("Leaving the existing payload untouched so nothing is destroyed. " +
                      "Perks will be unavailable until it is fixed or cleared.");
            return false;
        }
    }

    /// <summary>Writes the state onto the character.</summary>
    internal static void SaveInto(Player player, PerkState state)
    {
        if (player?.m_customData is null || state is null) return;

        try
        {
            player.m_customData[CustomDataKey] = Serialise(state);
        }
        catch (Exception ex)
        {
            Log.Error($"Could not write perks to the character: {ex.Message}");
        }
    }

    // ---------------------------------------------------------------------
    // Tiny "key=num,key=num" encoding.
    // ---------------------------------------------------------------------

    private static void AppendFloats(StringBuilder sb, Dictionary<string, float> map)
    {
        bool first = true;
        foreach (KeyValuePair<string, float> pair in map)
        {
            // Zero is the default for every read, so it is never stored.
            if (pair.Value <= 0f) continue;

            if (!first) sb.Append(',');
            first = false;
            sb.Append(pair.Key).Append('=')
              .Append(pair.Value.ToString("0.###", CultureInfo.InvariantCulture));
        }
    }

    private static void AppendInts(StringBuilder sb, Dictionary<string, int> map)
    {
        bool first = true;
        foreach (KeyValuePair<string, int> pair in map)
        {
            if (pair.Value <= 0) continue;

            if (!first) sb.Append(',');
            first = false;
            sb.Append(pair.Key).Append('=').Append(pair.Value.ToString(CultureInfo.InvariantCulture));
        }
    }

    private static void ReadFloats(string body, Dictionary<string, float> into)
    {
        foreach (KeyValuePair<string, string> pair in Split(body))
        {
            if (!float.TryParse(pair.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                continue;
            into[pair.Key] = v;
        }
    }

    private static void ReadInts(string body, Dictionary<string, int> into)
    {
        foreach (KeyValuePair<string, string> pair in Split(body))
        {
            if (!int.TryParse(pair.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                continue;
            if (v > 0) into[pair.Key] = v;
        }
    }

    private static IEnumerable<KeyValuePair<string, string>> Split(string body)
    {
        if (string.IsNullOrEmpty(body)) yield break;

        foreach (string part in body.Split(','))
        {
            if (part.Length == 0) continue;

            int eq = part.IndexOf('=');
            if (eq <= 0) continue;

            yield return new KeyValuePair<string, string>(part.Substring(0, eq), part.Substring(eq + 1));
        }
    }
}
