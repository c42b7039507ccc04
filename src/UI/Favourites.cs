/*
 * The trees the player pinned to the front of the rail, kept as comma-separated tree keys in the
 * Interface.FavouriteTrees setting. All reads the setting each time; Toggle adds a key at the end
 * or removes it, and writes the setting back.
 */
using System.Collections.Generic;
using Seldenor.Config;

namespace Seldenor.UI
{
    internal static class Favourites
    {
        /// <summary>
        /// The pinned keys in the order they were pinned, blanks and repeats dropped. Empty when
        /// the setting is unbound.
        /// </summary>
        internal static List<string> All
        {
            get
            {
                List<string> keys = new List<string>();
                string raw = ModConfig.FavouriteTrees?.Value;
                if (string.IsNullOrEmpty(raw)) return keys;
                foreach (string part in raw.Split(','))
                {
                    string key = part.Trim();
                    if (key.Length > 0 && !keys.Contains(key)) keys.Add(key);
                }
                return keys;
            }
        }

        /// <summary>Pins the tree if it is not pinned, unpins it if it is.</summary>
        internal static void Toggle(string key)
        {
            if (string.IsNullOrEmpty(key) || ModConfig.FavouriteTrees == null) return;
            List<string> keys = All;
            if (!keys.Remove(key)) keys.Add(key);
            ModConfig.FavouriteTrees.Value = string.Join(",", keys.ToArray());
        }
    }
}
