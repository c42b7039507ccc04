using System.Collections.Generic;
using System.Text;

namespace Seldenor.Util
{
    /// <summary>
    /// Readable names made from food prefab names: "CookedLoxMeat" reads
    /// "Cooked Lox Meat". A short leading tag that another mod puts before an
    /// underscore ("rk_egg") is dropped by <see cref="FromPrefab"/> and kept,
    /// upper-cased, by <see cref="FromPrefabKeepingTag"/> ("RK Egg").
    /// </summary>
    internal static class FoodNames
    {
        /// <summary>A leading segment this long or shorter, before an underscore, is a tag.</summary>
        private const int MaxTagLength = 4;

        /// <summary>The prefab name as words, without its tag.</summary>
        internal static string FromPrefab(string prefabName)
        {
            string tag;
            string rest = Split(prefabName, out tag);
            return Words(rest);
        }

        /// <summary>The prefab name as words, its tag kept in front.</summary>
        internal static string FromPrefabKeepingTag(string prefabName)
        {
            string tag;
            string rest = Split(prefabName, out tag);
            string words = Words(rest);
            return tag.Length == 0 ? words : (tag.ToUpperInvariant() + " " + words).Trim();
        }

        /// <summary>Separates a leading tag ("rk" in "rk_egg") from the rest of the name.</summary>
        private static string Split(string prefabName, out string tag)
        {
            tag = string.Empty;
            if (string.IsNullOrEmpty(prefabName)) return string.Empty;

            int cut = prefabName.IndexOf('_');
            if (cut > 0 && cut <= MaxTagLength && cut < prefabName.Length - 1)
            {
                tag = prefabName.Substring(0, cut);
                return prefabName.Substring(cut + 1);
            }
            return prefabName;
        }

        /// <summary>Splits on underscores and at lower-to-upper case changes, each word capitalised.</summary>
        private static string Words(string name)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '_' || c == ' ' || c == '-')
                {
                    Flush(word, words);
                    continue;
                }
                if (word.Length > 0 && char.IsUpper(c) && char.IsLower(name[i - 1]))
                {
                    Flush(word, words);
                }
                word.Append(word.Length == 0 ? char.ToUpperInvariant(c) : c);
            }
            Flush(word, words);
            return words.Count == 0 ? name : string.Join(" ", words.ToArray());
        }

        private static void Flush(StringBuilder word, List<string> words)
        {
            if (word.Length == 0) return;
            words.Add(word.ToString());
            word.Length = 0;
        }
    }
}
