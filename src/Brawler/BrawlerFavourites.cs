/*
 * Decides which inventory items the improvised-weapon code must not take. An item is protected
 * when it is equipped, in grid row 0 (unless the config turns that off), or has a custom-data key
 * containing any configured word. Reason gives a short label for the first of these that applies.
 */
using System;
using Seldenor.Config;

namespace Seldenor.Brawler
{
    // What the brawler is allowed to pick up and swing - and refuses to.
    // Protected means: equipped, on the quickslot row (unless the config says
    // otherwise), or carrying custom data whose key matches one of the
    // favourite words.
    internal static class BrawlerFavourites
    {
        // Quickslot row only - never the whole main band.
        private const int HotbarRow = 0;

        // The words matched, case-insensitively, against an item's custom data
        // keys when the config gives none of its own.
        internal const string DefaultFavouriteKeys =
            "favorit,favourit,lock,pin,quickslot";

        // What the brawler refuses to use: equipped, on the row, or carrying
        // a mark - never the unmarked remainder.
        internal static bool IsProtected(ItemDrop.ItemData item)
        {
            // Null counts as protected, so callers never get a null candidate.
            if (item == null) return true;
            if (item.m_equipped) return true;
            // With no config entry bound, the hotbar is spared.
            if (InHotbar(item) && (ModConfig.BrawlerSpareHotbar?.Value ?? true)) return true;
            return HasFavouriteFlag(item);
        }

        // The quickslot row.
        private static bool InHotbar(ItemDrop.ItemData item) =>
            item.m_gridPos.y == HotbarRow;

        private static bool HasFavouriteFlag(ItemDrop.ItemData item)
        {
            var data = item.m_customData;
            if (data == null || data.Count == 0) return false;

            // An empty or missing config value falls back to the default words.
            string words = ModConfig.BrawlerFavouriteKeys?.Value;
            if (string.IsNullOrEmpty(words)) words = DefaultFavouriteKeys;

            foreach (string key in data.Keys)
            {
                if (string.IsNullOrEmpty(key)) continue;
                foreach (string word in words.Split(','))
                {
                    string needle = word.Trim();
                    if (needle.Length == 0) continue;
                    // A substring match on the key: a key of "QuickslotPin" matches both "pin" and
                    // "quickslot".
                    if (key.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks in the same order as IsProtected, with the same hotbar setting.
        /// </summary>
        internal static string Reason(ItemDrop.ItemData item)
        {
            if (item == null) return "nothing there";
            if (item.m_equipped) return "equipped";
            if (InHotbar(item) && (ModConfig.BrawlerSpareHotbar?.Value ?? true)) return "on the hotbar";
            if (HasFavouriteFlag(item)) return "favourited";
            return "available";
        }

    }
}
