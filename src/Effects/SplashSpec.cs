/*
 * Holds one node's splash settings, with radius and value given per rank.
 */
using Seldenor.Data;
using UnityEngine;

namespace Seldenor.Effects;

/// <summary>
/// Splash damage and stagger attached to a node.
/// </summary>
internal sealed class SplashSpec
{
    internal string NodeId = string.Empty;
    internal Skills.SkillType Skill;
    internal HitConditionKind When;
    internal string ConditionText = string.Empty;
    internal float ConditionValue;
    internal int Every = 1;
    internal float[] Radius = new float[0];
    internal float[] Values = new float[0];
    internal float StaggerPct;

    internal float RadiusAt(int rank)
    {
        return At(Radius, rank);
    }

    internal float ValueAt(int rank)
    {
        return At(Values, rank);
    }

    private static float At(float[] values, int rank)
    {
        if (values.Length == 0 || rank <= 0)
        {
            return 0f;
        }

        // Rank 1 reads index 0, and ranks past the end of the array reuse the last entry. With
        // values {2, 4, 6}, rank 2 gives 4 and rank 5 gives 6. Rank 0 or an empty array gives 0.
        return rank <= values.Length ? values[rank - 1] : values[^1];
    }
}
