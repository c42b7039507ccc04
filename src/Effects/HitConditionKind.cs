/*
 * Conditions on the target of a hit, such as its health, status, distance or awareness; Any is the
 * zero default.
 */
namespace Seldenor.Effects
{
    internal enum HitConditionKind
    {
        Any,
        TargetStaggered,
        TargetHealthBelow,
        TargetHealthAbove,
        TargetMissingHealth,
        TargetIsBoss,
        TargetIsPlayer,
        TargetHasStatus,
        TargetBlocking,
        TargetFartherThan,
        TargetCloserThan,
        TargetUnaware
    }
}
