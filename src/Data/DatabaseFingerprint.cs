/*
 * Builds an identity string for a set of perk trees. Of sorts trees and their nodes by ordinal
 * key, and Describe writes each node's id, rank limit, level requirement, effects, hit modifiers,
 * splashes and afflictions into one text. Digest then folds that text into a 32-bit hash, so any
 * change to those fields changes the result, while reordering trees or nodes does not.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Seldenor.Data;

/// <summary>
/// Identity of a skill tree database: how many nodes and trees it holds, and
/// a hash over every node's definition.
///
/// Trees are walked by ordinal key and nodes by ordinal id, so the result does
/// not depend on the order they were declared in.
/// </summary>
internal static class DatabaseFingerprint
{
    /// <returns>
    /// Node count, tree count and an FNV-1a hash of the walked text, as
    /// "{nodes}n/{trees}t/{hash}".
    /// </returns>
    internal static string Of(IEnumerable<PerkTree> trees)
    {
        if (trees == null)
        {
            // A null sequence returns a fixed all-zero hash. An empty sequence walks no text and
            // returns "0n/0t/811c9dc5", which is the FNV basis itself.
            return "0n/0t/00000000";
        }

        List<string> keys = new List<string>();
        Dictionary<string, PerkTree> byKey = new Dictionary<string, PerkTree>();
        foreach (PerkTree tree in trees)
        {
            if (tree == null || tree.Key == null)
            {
                continue;
            }
            keys.Add(tree.Key);
            // A repeated key is added to keys twice, but the dictionary keeps only the last tree
            // under it, so that tree is walked and counted twice.
            byKey[tree.Key] = tree;
        }
        // Ordinal comparison makes the order independent of culture and of declaration order.
        keys.Sort(System.StringComparer.Ordinal);

        StringBuilder text = new StringBuilder();
        int count = 0;
        foreach (string key in keys)
        {
            PerkTree tree = byKey[key];
            text.Append(key).Append('|');

            List<string> ids = new List<string>();
            Dictionary<string, PerkNode> byId = new Dictionary<string, PerkNode>();
            foreach (PerkNode node in tree.Nodes)
            {
                if (node == null || node.Id == null)
                {
                    continue;
                }
                ids.Add(node.Id);
                byId[node.Id] = node;
            }
            ids.Sort(System.StringComparer.Ordinal);

            foreach (string id in ids)
            {
                // Only nodes with an id are counted, so the node total can be below the number
                // declared.
                count++;
                Describe(text, byId[id]);
            }
        }

        return count + "n/" + keys.Count + "t/" + Digest(text.ToString());
    }

    private static void Describe(StringBuilder text, PerkNode node)
    {
        // A node with id "ax1", MaxRank 3, RequiresLevel 10 and no effects, modifiers, splashes or
        // afflictions writes "ax1:3:10:\n".
        text.Append(node.Id).Append(':').Append(node.MaxRank).Append(':')
            .Append(node.RequiresLevel).Append(':');

        foreach (Effects.EffectSpec effect in node.Effects)
        {
            // Enums are written as numbers, and the skill is written as 0 when the effect applies
            // to all skills.
            text.Append((int)effect.Kind).Append(',')
                .Append((int)effect.Condition).Append(',')
                .Append((int)effect.Condition2).Append(',')
                .Append((int)effect.Trigger).Append(',')
                .Append(effect.AppliesToAllSkills ? 0 : (int)effect.Skill).Append(',');
            foreach (float v in effect.Values)
            {
                // Invariant culture keeps '.' as the decimal mark on every machine, so values
                // {0.5, 2} write "0.5.2.".
                text.Append(v.ToString(CultureInfo.InvariantCulture)).Append('.');
            }
            text.Append(';');
        }
        foreach (Effects.HitModifier m in node.HitModifiers)
        {
            // The 'h', 's' and 'a' prefixes set hit modifiers, splashes and afflictions apart from
            // effects in the text.
            text.Append('h').Append((int)m.When).Append(',').Append((int)m.Field).Append(',');
            foreach (float v in m.Values)
            {
                text.Append(v.ToString(CultureInfo.InvariantCulture)).Append('.');
            }
            text.Append(';');
        }
        foreach (Effects.SplashSpec splash in node.Splashes)
        {
            text.Append('s').Append((int)splash.When).Append(',').Append(splash.Every).Append(',');
            foreach (float v in splash.Values)
            {
                text.Append(v.ToString(CultureInfo.InvariantCulture)).Append('.');
            }
            foreach (float r in splash.Radius)
            {
                text.Append(r.ToString(CultureInfo.InvariantCulture)).Append('.');
            }
            text.Append(';');
        }
        foreach (Effects.AfflictionSpec affliction in node.Afflictions)
        {
            text.Append('a').Append(affliction.EffectName).Append(',');
            foreach (float c in affliction.Chance)
            {
                text.Append(c.ToString(CultureInfo.InvariantCulture)).Append('.');
            }
            text.Append(';');
        }

        text.Append('\n');
    }

    private static string Digest(string text)
    {
        const uint Basis = 2166136261u;
        const uint Prime = 16777619u;
        uint hash = Basis;

        // Each UTF-16 char is XORed in and then multiplied by the prime, which is the FNV-1a
        // order, so the hash covers chars rather than encoded bytes.
        foreach (char c in text)
        {
            hash ^= c;
            hash *= Prime;
        }

        return hash.ToString("x8");
    }
}
