/*
 * Holds the values one food was read with, shared by the pie, fryer and jerky planners.
 */
namespace Seldenor.Kitchen
{
    /// <summary>One food read from ObjectDB, with the values the kitchen works from.</summary>
    internal sealed class PieIngredient
    {
        internal string PrefabName = string.Empty;
        internal string DisplayName = string.Empty;
        internal string Shortened = string.Empty;

        internal float Health;
        internal float Stamina;
        internal float Duration;
        internal float Eitr;

        /// <summary>
        /// Every food not marked as meat is treated as a green when pies are paired.
        /// </summary>
        internal bool IsMeat;
    }
}
