namespace Seldenor.Effects
{
    /// <summary>
    /// One hitting area effect on one skill, with index aligned per-rank
    /// tiers.
    /// </summary>
    internal sealed class SplashSpec
    {
        /// <summary>Node id of the perk granting it.</summary>
        internal string NodeId = string.Empty;

        internal Skills.SkillType Skill;

        internal HitConditionKind When;

        /// <summary>The condition's threshold value.</summary>
        internal float ConditionValue;

        /// <summary>The condition as text, for the log.</summary>
        internal string ConditionText = string.Empty;

        /// <summary>Every how many qualifying hits the area fires.</summary>
        internal int Every = 1;

        internal float[] Radius = new float[0];

        internal float[] Values = new float[0];

        internal float StaggerPct;

        internal float RadiusAt(int rank) => At(Radius, rank);

        internal float ValueAt(int rank) => At(Values, rank);

        /// <summary>
        /// Index aligned tier list, clamped at both ends. Empty or all zero
        /// simply means the effect does not fire at this rank.
        /// </summary>
        private static float At(float[] values, int rank)
        {
            if (values.Length == 0 || rank <= 0) return 0f;
            return rank < values.Length ? values[rank - 1] : values[values.Length - 1];
        }
    }
}
