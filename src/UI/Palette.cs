/*
 * The panel's colours in one place: three grounds from darkest up, the line colour, three inks from
 * brightest down, and four accents. The node methods map a NodeVisualState to its border, fill and
 * label colour. The accents and inks match the hexes the rich text in the panel writes by hand.
 */
using System;
using UnityEngine;

namespace Seldenor.UI
{
    /// <summary>
    /// The panel's colours. Every colour is opaque.
    /// </summary>
    internal static class Palette
    {
        internal static readonly Color Ground = Hex("0E1318");
        internal static readonly Color Panel  = Hex("151C23");
        internal static readonly Color Panel2 = Hex("1E2832");
        internal static readonly Color Panel3 = Hex("2A3642");
        internal static readonly Color Line   = Hex("3A4855");

        internal static readonly Color Ink    = Hex("D8E0E8");
        internal static readonly Color Ink2   = Hex("A9B6C1");
        internal static readonly Color InkDim = Hex("75858F");

        internal static readonly Color Gold   = Hex("E9B45F");
        internal static readonly Color Frost  = Hex("6FA9C4");
        internal static readonly Color Ember  = Hex("DE7430");
        internal static readonly Color Blood  = Hex("A8413F");

        // Taken ranks burn ember, a full or held node is gold, one that can be bought is frost.
        internal static Color NodeBorder(NodeVisualState state)
        {
            switch (state)
            {
                case NodeVisualState.Available: return Frost;
                case NodeVisualState.Taken:     return Ember;
                case NodeVisualState.Max:       return Gold;
                case NodeVisualState.Held:      return Gold;
                default:                        return Line;
            }
        }

        internal static Color NodeFill(NodeVisualState state)
        {
            switch (state)
            {
                case NodeVisualState.Taken: return Hex("3A2416");
                case NodeVisualState.Max:   return Hex("3D3019");
                case NodeVisualState.Held:  return Panel3;
                default:                    return Panel2;
            }
        }

        internal static Color NodeLabel(NodeVisualState state)
        {
            switch (state)
            {
                case NodeVisualState.Available: return Ink;
                case NodeVisualState.Taken:     return Ink;
                case NodeVisualState.Max:       return Gold;
                case NodeVisualState.Held:      return Gold;
                default:                        return InkDim;
            }
        }

        // Six hex digits, RRGGBB, no leading '#'.
        private static Color Hex(string rgb)
        {
            int v = Convert.ToInt32(rgb, 16);
            return new Color(((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f, 1f);
        }
    }
}
