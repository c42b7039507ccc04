/*
 * Step kinds; Strike is the zero default.
 */
namespace Seldenor.Martial
{
    internal enum StepKind
    {
        Strike,
        Move,
        Finisher,
        Guard
    }
}
