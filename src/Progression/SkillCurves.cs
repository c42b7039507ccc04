/*
 * Pure functions that map damage to a skill raise, also using the current level for Unarmored.
 * DamageTakenPatch calls them, and nothing here holds state.
 */
using UnityEngine;

namespace Seldenor.Progression
{
    /// <summary>
    /// The mod's two armour skill curves, kept out of the patches so the shape
    /// can be inspected and tested without standing up a whole engagement.
    ///
    /// Both pay out when the player is hit.
    /// </summary>
    internal static class SkillCurves
    {
        /// <summary>
        /// Rate multiplier for Unarmored at a given skill level: a quarter of
        /// the base rate below 25, the base rate to 50, one and a half times
        /// it to 75, and two and a half times it beyond.
        /// </summary>
        internal static float UnarmoredRate(float level)
        {
            // The boundaries are strict less-than, so exactly 25 already gets 1, exactly 50 gets
            // 1.5, and exactly 75 gets 2.5.
            if (level < 25f)
            {
                return 0.25f;
            }

            if (level < 50f)
            {
                return 1f;
            }

            if (level < 75f)
            {
                return 1.5f;
            }

            return 2.5f;
        }

        /// <summary>
        /// How much Armor rises for a given amount of damage absorbed:
        /// square-root shaped and clamped, so one big hit cannot pay out a
        /// large share of the skill at once.
        /// </summary>
        internal static float ArmorGain(float absorbed)
        {
            // Zero or negative absorption pays nothing instead of the 0.02 floor below.
            if (absorbed <= 0f)
            {
                return 0f;
            }

            // For example, 1 absorbed gives 0.12 and 100 gives 1.2. The 1.5 ceiling is reached at
            // 156.25, and very small amounts are raised to 0.02.
            return Mathf.Clamp(Mathf.Sqrt(absorbed) * 0.12f, 0.02f, 1.5f);
        }

        /// <summary>
        /// How much Unarmored rises for a hit taken with every slot empty, at
        /// the level already reached: square-root shaped and clamped, then
        /// scaled by <see cref="UnarmoredRate"/>.
        /// </summary>
        internal static float UnarmoredGain(float damageTaken, float level)
        {
            // A hit with no damage pays nothing instead of the floored minimum.
            if (damageTaken <= 0f)
            {
                return 0f;
            }

            // The clamp applies before the rate, so results run from 0.005 below level 25 up to
            // 3.75 at level 75 and above. The 1.5 ceiling before the rate is reached near 115
            // damage.
            return Mathf.Clamp(Mathf.Sqrt(damageTaken) * 0.14f, 0.02f, 1.5f) * UnarmoredRate(level);
        }
    }
}
