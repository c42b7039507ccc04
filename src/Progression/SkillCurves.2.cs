namespace Seldenor.Progression
{
    using UnityEngine;

    /// <summary>
    /// Skill gain curves for skills that have no natural per-use hook.
    /// They grow from damage absorbed or taken.
    /// </summary>
    internal static class SkillCurves
    {

        /// <summary>
        /// Rate multiplier for unarmoured training, banded by level.
        /// </summary>
        /// <param name="level">Current skill level, 0-100.</param>
        internal static float UnarmoredRate(float level)
        {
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
        /// Diminishing gain per hit absorbed.
        /// </summary>
        /// <param name="absorbed">Raw damage absorbed.</param>
        internal static float ArmorGain(float absorbed)
        {
            if (absorbed <= 0f)
            {
                return 0f;
            }

            float gain = Mathf.Sqrt(absorbed) * 0.12f;
            return Mathf.Clamp(gain, 0.02f, 1.5f);
        }

        /// <summary>
        /// Diminishing gain per hit taken without armour, scaled by the rate
        /// for the current level. Driven by damage taken rather than time.
        /// </summary>
        /// <param name="damageTaken">Damage taken by the hit.</param>
        /// <param name="level">Current skill level, 0-100.</param>
        internal static float UnarmoredGain(float damageTaken, float level)
        {
            if (damageTaken <= 0f)
            {
                return 0f;
            }

            float gain = Mathf.Clamp(Mathf.Sqrt(damageTaken) * 0.14f, 0.02f, 1.5f);
            return gain * UnarmoredRate(level);
        }
    }
}
