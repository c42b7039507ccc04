/*
 * Holds one planned pie with its ingredient prefab names, tint and food values, and formats it for
 * the console listing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Seldenor.Kitchen
{
    /// <summary>One planned pie.</summary>
    internal sealed class PieRecipe
    {
        internal string PrefabName = string.Empty;
        internal string DisplayName = string.Empty;
        internal readonly List<string> Ingredients = new List<string>();
        internal Color Colour = Color.white;

        internal float Health;
        internal float Stamina;
        internal float Duration;

        /// <summary>One line for the console listing.</summary>
        internal string Describe()
        {
            // For a Duration of 1875 seconds this gives "A and B Pie [A + B] hp 25 st 25 for
            // 31min"; values are rounded only for display.
            return DisplayName + " [" + string.Join(" + ", Ingredients.ToArray()) + "] " +
                string.Format("hp {0:0} st {1:0} for {2:0}min", Health, Stamina, Duration / 60f);
        }
    }
}
